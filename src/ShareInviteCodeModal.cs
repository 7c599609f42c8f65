/*
 * Fills the invite code and prize text on Start, then right away captures a band of the screen
 * shaped like the invite image. The capture is saved as a timestamped PNG under
 * persistentDataPath. Outside the editor, the PNG and an invite message are handed to an Android
 * ACTION_SEND intent.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Managers;

public class ShareInviteCodeModal : MonoBehaviour
{
    public UnityEngine.UI.Text InviteCode;
    public UnityEngine.UI.Text ThirdText;
    public UnityEngine.UI.Image inviteImage;

    /// <summary>
    /// Pixel size and bottom edge of the captured band, all set by TakeSnapshot.
    /// </summary>
    private int width;
    private int height;
    float StartingY;

    public void Start()
    {
        InviteCode.text = Player.Instance.MyInviteCode;
        ThirdText.text = CurrencyManager.Instance.InviteWonPrize + " WHEN YOU WIN A PRIZE!";
        ShareCodePressed();
    }

    public void ShareCodePressed()
    {
        StartCoroutine(TakeSnapshot(inviteImage.rectTransform));
    }



    public IEnumerator TakeSnapshot(RectTransform targetRect)
    {
        yield return new WaitForSeconds(.25f);
        var targetHeight = targetRect.GetHeight();
        var targetWidth = targetRect.GetWidth();

        width = Screen.width;
        // The band spans the full screen width, is scaled to the target's aspect and is centred
        // vertically: with a 1080x1920 screen and a 540x300 target, difference is 2, height is 600
        // and StartingY is 960 - 300 = 660.
        var difference = width / targetWidth;
        height = (int)(targetHeight * difference);
        StartingY = (Screen.height / 2f) - (height / 2f);
        // ReadPixels must run after rendering of the frame is done, or it reads an incomplete
        // image.
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D(width, height, TextureFormat.RGB24, true);
        // Rect coordinates are screen pixels measured from the bottom-left corner.
        texture.ReadPixels(new Rect(0, StartingY, width,height), 0, 0);
        texture.Apply();
        var title = "Let's play AlmeRia";
        var subject = "Let's play AlmeRia";
        var body = "Use the invite code " + Player.Instance.MyInviteCode + " to play AlmeRia with me and we can win an extra $10 GIFT CARD when you win a prize!  AlmeRia is available on the Google Play Store, Apple App Store, or from www.gamesite.example/download.html";
        
        var imageCoded = texture.EncodeToPNG();
        // Only the encoded bytes are needed from here on, so the texture is freed.
        Destroy(texture);
        // The name has a resolution of one second, so two captures within the same second write
        // the same file.
        var destination = Path.Combine(Application.persistentDataPath, System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".png");
        File.WriteAllBytes(destination, imageCoded);

        if (!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), body);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TITLE"), subject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }

        yield break;
    }
}
