using System;
using Facebook;

//A Facebook call waiting for FB.Init or FB.Login to finish (FacebookManager.waitingCallback).
public struct FBManagerCallback
{
    public FacebookDelegate callback;
    public Action<FacebookDelegate> method;
}
