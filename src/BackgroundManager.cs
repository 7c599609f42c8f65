/*
 * Chooses the backdrop texture and tint for an upcoming prize. It reads cached images from disk
 * through ImageManager and falls back to a default texture tinted by the prize's colour. Awake
 * publishes the component as the static Instance, so other code must not use it before this object
 * has woken. Missing images are queued for download so a later call can find them on disk.
 */
using Assets.Code.Managers;
using UnityEngine;

public class BackgroundManager : MonoBehaviour {

	public static BackgroundManager Instance;
	
	public static string BackgroundPrefix =  "background_";
    public Texture2D           DefaultBackground;
    public bool           isWaitingForRealBackground;
    public GameObject      oldBG;
	

    public ImageManager.ReturnFunctionClass returnClass;
    public int timespentLoading;
	Scroller scroller;
	
    void Update()
    {
    }

	void Awake()
	{
		Instance = this;
        returnClass = new ImageManager.ReturnFunctionClass();
        returnClass.ID = 0;
	}

	public void PrecacheAllCurrentBackgrounds()
	{
		if (PrizeManager.Instance.Prizes.Count > 0) {
			foreach (Prize prize in PrizeManager.Instance.Prizes.Values) {
                ImageManager.Instance.PreloadImage("scenes/background_" + prize.BackgroundID + ".jpg", "background_" + prize.BackgroundID + ".jpg");
			}
		}
	}

	/// <summary>
	/// Each prize's image is stored under the key background_&lt;BackgroundID&gt;.jpg and
	/// downloaded from scenes/ under the same name. An image found on disk gets a plain white,
	/// untinted colour.
	/// </summary>
	public BackgroundImageData GetBackground(Prize upcomingPrize)
	{
		var backgroundId                = upcomingPrize.BackgroundID;
        var backgroundImageData         = new BackgroundImageData ();
        backgroundImageData.color       = new Color(1F, 1F, 1F, 1F);
        backgroundImageData.texture     = ImageManager.Instance.ReturnTextureFromDisk("background_" + backgroundId + ".jpg");
        // With no file yet, the default texture is shown tinted by the prize, and the download is
        // queued so the next call for this background finds it on disk.
        if (backgroundImageData.texture == null)
		{
			backgroundImageData.texture = DefaultBackground;
			backgroundImageData.color = SaturateDefaultBackground(upcomingPrize);
			ImageManager.Instance.PreloadImage("scenes/background_" + upcomingPrize.BackgroundID + ".jpg", "background_" + upcomingPrize.BackgroundID + ".jpg");
		}

        return backgroundImageData;
	}

	public Color SaturateDefaultBackground(Prize prize)
	{
		return prize != null? BrightenColor(prize.TapAmountColor) : new Color(1f, 1f, 1f, 1f);

	}

	/// <summary>
	/// Lightens each channel toward white by 35% of the remaining gap on a 0–255 scale. For
	/// example, red 0.5 becomes 127.5, then (255 − 127.5) × 0.35 + 127.5 = 172.125, which is
	/// returned as 0.675. Alpha is always 1.
	/// </summary>
	public Color BrightenColor(Color color)
	{
        var brushDelta    = 255.0F;
        var percentDelta  = 0.35F;

        var rValue      = color.r * brushDelta;
        var gValue      = color.g * brushDelta;
        var bValue      = color.b * brushDelta;

		var percent = percentDelta;

	
		// A negative percentage would scale each channel down instead, so −0.35 would keep 65% of
		// it.
		if (percent < 0)    //REDUCE BY PERCENTAGE
		{
			percent = 1 + percent;
			rValue *= percent;
			gValue *= percent;
			bValue *= percent;
		}
		else                  //INCREASE BY PERCENTAGE
		{
			rValue = ((brushDelta - rValue) * percent) + rValue;
			gValue = ((brushDelta - gValue) * percent) + gValue;
			bValue = ((brushDelta - bValue) * percent) + bValue;
		}

		return new Color(rValue / brushDelta, gValue / brushDelta, bValue / brushDelta, 1f);

	}
}

public struct BackgroundImageData
{
    public Texture2D  texture;
    public Color      color;
}
