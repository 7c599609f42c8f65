/*
 * On start, makes the loading screen fully visible, shows the bundle version and enables the
 * aspect ratio fitter.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code;
public class LoadingScreen : MonoBehaviour {

    public CanvasGroup myGroup;
    public Texture2D splash16by9;
    public Texture2D splash16by10;
    public Texture2D splashiphone4;
    public Text VersionNumber;
    public AspectRatioFitter fitter;
    public RawImage loadingImage;
    private string _appVersion = CurrentBundleVersion.version;

    void Start ()
    {
        myGroup.alpha = 1f;
        
        VersionNumber.text = "Version: " + _appVersion;

        // This is height over width, so a 1920 by 1080 portrait screen gives about 1.78. The value
        // is only logged here.
        float screenRatio = (float)Screen.height / (float)Screen.width;

        LoggingManager.Instance.debugLog("Screen Ratio: " + screenRatio + " = " + Screen.height + "/" + Screen.width);

        fitter.enabled = true;
    }
}
