/*
 * Fills a sponsor details modal from either the selected prize or a private game. Each setup path
 * writes the name and description and moves the logo up when there is no name. It shows the given
 * logo, or fetches one with a spinner that appears only after a delay. It keeps just the contact
 * buttons whose value is non-empty before ButtonCenter spreads them around the centre. The kept
 * values go into the public string fields that the button handlers open with Application.OpenURL.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ThreadNinja;
using Assets.Code;
using System.Collections;

public class SponsorModal : MonoBehaviour
{
	public RectTransform LogoArea;
	public RectTransform SponsorName;
	public RectTransform SponsorDescription;
    public UnityEngine.UI.Text SponsorNameText;
    public UnityEngine.UI.Text SponsorDescritpionText;
    public UnityEngine.UI.Image Logo;
	public UnityEngine.UI.Image LogoBackground;
	/// <summary>
	/// Kept contact buttons are appended here in a fixed order (phone, Google Plus, Twitter,
	/// Facebook, Instagram, LinkedIn, email, web) and laid out in that order; nothing in this class
	/// clears the list.
	/// </summary>
	public List<GameObject> SponsorButtons;
    public GameObject Telephone;
    public GameObject GooglePlus;
    public GameObject Twitter;
    public GameObject FaceBook;
    public GameObject Instgram;
    public GameObject LinkedIn;
    public GameObject Email;
    public GameObject Web;
	public UnityEngine.UI.Image TopFadeImage;
	public UnityEngine.UI.Image BottomFadeImage;
	public UnityEngine.UI.ScrollRect scrollArea;

    public string PhoneNumber;
    public string GooglePlusLink;
    public string TwitterLink;
    public string FacebookLink;
    public string InstagramLink;
    public string LinkedinLink;
    public string EmailAdress;
    public string WebsiteUrl;

	/// <summary>
	/// Measured in anchor units, so 0.05 is five percent of the parent's height, placed between the
	/// logo's bottom and the description's top.
	/// </summary>
	private float PaddingArea = .05f;
	/// <summary>
	/// Id of the pending logo request; replies carrying any other id are ignored.
	/// </summary>
	private int ID;
	private SpinnerRotation logoSpinner;
	/// <summary>
	/// Cleared when the logo reply arrives, so a later CheckLogoDelay does not create a spinner.
	/// </summary>
	private bool ShouldShowLogoSpinner;
	private bool fadedIn;
	private bool fadedOut;

	// Use this for initialization
	void Start () 
	{
		// At position 0 both fades are hidden; any other position lets FadeImageTop choose them.
		if (scrollArea.verticalNormalizedPosition == 0)
		{
			TopFadeImage.color = new Color(1,1,1,0);
			BottomFadeImage.color = new Color(1,1,1,0);
		}
		else
		{
			FadeImageTop();
		}
	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Shows the top fade unless the view is near the top (above 0.95) and the bottom fade unless
	/// it is near the bottom (below 0.05). At 0.5 both show, at 0.97 only the bottom one shows, and
	/// exactly 0 hides both.
	/// </summary>
	public void FadeImageTop()
	{
		if (scrollArea.verticalNormalizedPosition == 0)
		{
			TopFadeImage.color = new Color(1,1,1,0);
			BottomFadeImage.color = new Color(1,1,1,0);
			return;
		}

		if (scrollArea.verticalNormalizedPosition > .95)
		{
			TopFadeImage.color = new Color(1,1,1,0);
			fadedIn = false;
		}
		else
		{
			TopFadeImage.color = new Color(1,1,1,1);
			fadedIn = true;
		}

		if (scrollArea.verticalNormalizedPosition < .05)
		{
			BottomFadeImage.color = new Color(1,1,1,0);
			fadedOut = false;
		}
		else
		{
			BottomFadeImage.color = new Color(1,1,1,1);
			fadedOut = true;
		}
	}

	/// <summary>
	/// When PG is null, the prize comes from RecentPrizePage's selection if that page exists, and
	/// otherwise from PrizeManager. If the page exists but has no entry for the selected key,
	/// nothing is set up.
	/// </summary>
	public void SetId(int id, Sprite logo, PrivateGame PG = null)
	{
		Prize currentPrize = null;
		if (PG == null)
		{
			if (RecentPrizePage.Instance == null)
			{
				currentPrize = PrizeManager.Instance.GetCurrentPrize();
			}
			else
			{
				if (RecentPrizePage.Instance.Prizes.ContainsKey(RecentPrizePage.SelectedPrize))
				{
					currentPrize = RecentPrizePage.Instance.Prizes[RecentPrizePage.SelectedPrize];
				}
			}
		}
		
		// A prize is only looked up when PG is null, so a given PG always takes the private game
		// path.
		if (currentPrize != null)
		{
			SetupPrizeSponsor(currentPrize, logo);
		}
		else if (PG != null)
		{
			SetupPrivateGameSponsor(PG, logo);
		}
	}

    public void SetupPrizeSponsor(Prize currentPrize, Sprite logo)
    {
        if (currentPrize.SponsorName != string.Empty)
        {
            SponsorNameText.text = currentPrize.SponsorName;
        }
        else
        {
            // With no name, the logo keeps its height but moves up so its top sits at the name's
            // top: logo anchors of 0.5 to 0.7 with a name top of 0.9 become 0.7 to 0.9.
            var difference = LogoArea.anchorMin.y - SponsorDescription.anchorMax.y;
            var oldLogoHeight = LogoArea.anchorMax.y - LogoArea.anchorMin.y;
			LogoArea.anchorMax = new Vector2(LogoArea.anchorMax.x, SponsorName.anchorMax.y);
			LogoArea.anchorMin = new Vector2(LogoArea.anchorMin.x, SponsorName.anchorMax.y - oldLogoHeight);

			Destroy(SponsorNameText.gameObject);
        }

        // Runs after any logo move, so the description starts PaddingArea below the logo: a logo
        // bottom of 0.7 gives a description top of 0.65.
        SponsorDescription.anchorMax = new Vector2(SponsorDescription.anchorMax.x, LogoArea.anchorMin.y - PaddingArea);
        SponsorDescritpionText.text = currentPrize.SponserDescription;

        // Passing the default sprite means no logo is loaded yet. One is then requested from
        // LogoUrl, using the URL's last path segment as the file name (a/b/logo.png gives
        // logo.png) and tagged with the prize id.
        if (logo != ImageManager.Instance.DefaultSprite)
        {
            Logo.sprite = logo;
        }
        else
        {
            Logo.sprite = ImageManager.Instance.DefaultSprite;
            ID = currentPrize.Id;
            ImageManager.Instance.GetOnlineImageOrFile(currentPrize.LogoUrl, currentPrize.LogoUrl.Split('/').Last(), LogoImageReturn, currentPrize.Id);
			ShouldShowLogoSpinner = true;
			// Starts the delayed spinner check through Main; the spinner shows only if no logo
			// reply has arrived after 500 ms.
			Main.Instance.StartCoroutineAsync(CheckLogoDelay(500));
        }
        // Each contact follows the same rule: an empty string destroys its button, and any other
        // value adds the button to SponsorButtons and stores the value for its handler.
        if (currentPrize.TelephoneNumber == string.Empty)
        {
            Destroy(Telephone);
        }
        else
        {
            SponsorButtons.Add(Telephone);
            PhoneNumber = currentPrize.TelephoneNumber;
        }
        if (currentPrize.GooglePlus == string.Empty)
        {
            Destroy(GooglePlus);
        }
        else
        {
            SponsorButtons.Add(GooglePlus);
            GooglePlusLink = currentPrize.GooglePlus;
        }
        if (currentPrize.TwitterLink == string.Empty)
        {
            Destroy(Twitter);
        }
        else
        {
            SponsorButtons.Add(Twitter);
            TwitterLink = currentPrize.TwitterLink;
        }
        if (currentPrize.FacebookLink == string.Empty)
        {
            Destroy(FaceBook);
        }
        else
        {
            SponsorButtons.Add(FaceBook);
            FacebookLink = currentPrize.FacebookLink;
        }
        if (currentPrize.InstagramLink == string.Empty)
        {
            Destroy(Instgram);
        }
        else
        {
            SponsorButtons.Add(Instgram);
            InstagramLink = currentPrize.InstagramLink;
        }
        // The LinkedIn button and LinkedinLink carry the prize's MapURL.
        if (currentPrize.MapURL == string.Empty)
        {
            Destroy(LinkedIn);
        }
        else
        {
            SponsorButtons.Add(LinkedIn);
            LinkedinLink = currentPrize.MapURL;
        }
        if (currentPrize.EmailLink == string.Empty)
        {
            Destroy(Email);
        }
        else
        {
            SponsorButtons.Add(Email);
            EmailAdress = currentPrize.EmailLink;
        }
        if (currentPrize.WebsetUrl == string.Empty)
        {
            Destroy(Web);
        }
        else
        {
            SponsorButtons.Add(Web);
            WebsiteUrl = currentPrize.WebsetUrl;
        }

		// Runs last, once SponsorButtons holds every kept button.
		ButtonCenter();
    }

    /// <summary>
    /// Takes the same steps as SetupPrizeSponsor, except that the name test uses SponsoredByText,
    /// the name shown is pg.Name, and the description is SponsoredByText.
    /// </summary>
    public void SetupPrivateGameSponsor(PrivateGame pg, Sprite logo)
    {
        if (pg.SponsoredByText != string.Empty)
        {
            SponsorNameText.text = pg.Name;
        }
        else
        {
            var difference = LogoArea.anchorMin.y - SponsorDescription.anchorMax.y;
            var oldLogoHeight = LogoArea.anchorMax.y - LogoArea.anchorMin.y;
			LogoArea.anchorMax = new Vector2(LogoArea.anchorMax.x, SponsorName.anchorMax.y);
			LogoArea.anchorMin = new Vector2(LogoArea.anchorMin.x, SponsorName.anchorMax.y - oldLogoHeight);

			Destroy(SponsorNameText.gameObject);
        }

        SponsorDescription.anchorMax = new Vector2(SponsorDescription.anchorMax.x, LogoArea.anchorMin.y - PaddingArea);
        SponsorDescritpionText.text = pg.SponsoredByText;

        if (logo != ImageManager.Instance.DefaultSprite)
        {
            Logo.sprite = logo;
        }
        else
        {
            Logo.sprite = ImageManager.Instance.DefaultSprite;
            ID = pg.ID;
            // Requests the logo from pg.Logo, tagged with pg.ID, which LogoImageReturn checks
            // against ID.
            ImageManager.Instance.GetOnlineImageOrFile(pg.Logo, pg.Logo.Split('/').Last(), LogoImageReturn, pg.ID);
			ShouldShowLogoSpinner = true;
			Main.Instance.StartCoroutineAsync(CheckLogoDelay(500));
        }
        if (pg.Phone == string.Empty)
        {
            Destroy(Telephone);
        }
        else
        {
            SponsorButtons.Add(Telephone);
            PhoneNumber = pg.Phone;
        }
        if (pg.GooglePlusURL == string.Empty)
        {
            Destroy(GooglePlus);
        }
        else
        {
            SponsorButtons.Add(GooglePlus);
            GooglePlusLink = pg.GooglePlusURL;
        }
        if (pg.TwitterURL == string.Empty)
        {
            Destroy(Twitter);
        }
        else
        {
            SponsorButtons.Add(Twitter);
            TwitterLink = pg.TwitterURL;
        }
        if (pg.FacebookURL == string.Empty)
        {
            Destroy(FaceBook);
        }
        else
        {
            SponsorButtons.Add(FaceBook);
            FacebookLink = pg.FacebookURL;
        }
        if (pg.InstagramURL == string.Empty)
        {
            Destroy(Instgram);
        }
        else
        {
            SponsorButtons.Add(Instgram);
            InstagramLink = pg.InstagramURL;
        }
        if (pg.LinkedinURL == string.Empty)
        {
            Destroy(LinkedIn);
        }
        else
        {
            SponsorButtons.Add(LinkedIn);
            LinkedinLink = pg.LinkedinURL;
        }
        if (pg.Email == string.Empty)
        {
            Destroy(Email);
        }
        else
        {
            SponsorButtons.Add(Email);
            EmailAdress = pg.Email;
        }
        if (pg.SponsorWebsite == string.Empty)
        {
            Destroy(Web);
        }
        else
        {
            SponsorButtons.Add(Web);
            WebsiteUrl = pg.SponsorWebsite;
        }

		ButtonCenter();
    }

	/// <summary>
	/// Spreads the buttons in list order at steps of the first button's width, centred on x = 0.
	/// With a width of 100, three buttons go to -100, 0 and 100. Four buttons go to -150, -50, 50
	/// and 150: the middle one (index 2) is first set to 0, then index 1 goes to -50 and index 0 to
	/// -150, and the right loop starting at index 2 rebuilds 50 and 150 from the left neighbours.
	/// </summary>
	public void ButtonCenter()
	{
		if (SponsorButtons.Count == 0)
		{
			return;
		}

		var buttonSize = SponsorButtons[0].GetComponent<RectTransform>().rect.size.x;
		var middleButton = SponsorButtons.Count / 2;
		SponsorButtons[middleButton].transform.localPosition = new Vector3(0,0,0);
		if (SponsorButtons.Count % 2 != 0)
		{
			var lastButton = SponsorButtons[middleButton];
			for (int i = middleButton + 1; i < SponsorButtons.Count; i++)
			{
				lastButton = SponsorButtons[i];
				lastButton.transform.localPosition = new Vector3(SponsorButtons[i -1].transform.localPosition.x + buttonSize,0,0);
			}

			for (int i = middleButton - 1; i >= 0; i--)
			{
				lastButton = SponsorButtons[i];
				lastButton.transform.localPosition = new Vector3(SponsorButtons[i + 1].transform.localPosition.x - buttonSize,0,0);
			}
		}
		else
		{
			if (SponsorButtons.Count <= 1)
			{
				return;
			}

			var lastButton = SponsorButtons[middleButton];
			
			for (int i = middleButton - 1; i >= 0; i--)
			{
				lastButton = SponsorButtons[i];
				if (i == middleButton - 1)
				{
					lastButton.transform.localPosition = new Vector3(-buttonSize / 2, 0,0);
				}
				else
				{
					lastButton.transform.localPosition = new Vector3(SponsorButtons[i + 1].transform.localPosition.x - buttonSize, 0,0);
				}
			}
			
			for (int i = middleButton; i < SponsorButtons.Count; i++)
			{
				lastButton = SponsorButtons[i];
				lastButton.transform.localPosition = new Vector3(SponsorButtons[i -1].transform.localPosition.x + buttonSize,0,0);
			}
		}
	}

	/// <summary>
	/// The spinner and its flag are cleared for any reply, even one that is then ignored as empty
	/// or stale.
	/// </summary>
	public void LogoImageReturn(Sprite sprite, int id, Texture2D texture)
	{
		ShouldShowLogoSpinner = false;
		DestroySpinner(logoSpinner);

		if (sprite == null || sprite.texture == null || id != ID)
		{
			return;
		}

		if (logoSpinner)
		{
			Destroy(logoSpinner.gameObject);
			logoSpinner = null;
		}

		Logo.sprite = sprite;
		// Releases assets that nothing references any more after the sprite swap.
		Resources.UnloadUnusedAssets();
		UtilityFunctions.LogoBackgroundResize(Logo, LogoBackground);
	}

	/// <summary>
	/// Assigning null only clears the local parameter; the caller's field keeps its reference to
	/// the destroyed spinner.
	/// </summary>
	private void DestroySpinner(SpinnerRotation spinner)
	{
		if (spinner != null)
		{
			Destroy(spinner.gameObject);

			spinner = null;
		}
	}

	/// <summary>
	/// Runs as a ThreadNinja coroutine started with StartCoroutineAsync, so Thread.Sleep blocks a
	/// background thread. JumpToUnity moves to the main thread before any Unity object is touched,
	/// and JumpBack returns to the background after the spinner is built.
	/// </summary>
	private IEnumerator CheckLogoDelay(int msDelay)
	{
		Thread.Sleep(msDelay);

		yield return Ninja.JumpToUnity;

		if (ShouldShowLogoSpinner && logoSpinner == null && Logo != null)
		{
			// Loaded from Resources and parented to the logo without keeping its world position,
			// then reset to unit scale at the logo's centre.
			logoSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
			logoSpinner.transform.SetParent(Logo.transform, false);
			logoSpinner.transform.localScale = new Vector3(1,1,1);
			logoSpinner.transform.localPosition = new Vector3();
			yield return Ninja.JumpBack;
		}
	}

    //buttons
    public void MakePhone()
    {
        var finalNumber = "tel://" + PhoneNumber;

        Application.OpenURL(finalNumber);
    }

    public void GoToGooglePlus()
    {
        Application.OpenURL(GooglePlusLink);
    }

    public void GoToTwitter()
    {
        Application.OpenURL(TwitterLink);
    }

    public void GoToFacebook()
    {
        Application.OpenURL(FacebookLink);
    }

    public void GoToInstagram()
    {
        Application.OpenURL(InstagramLink);
    }

    public void GoToLinkedIn()
    {
        Application.OpenURL(LinkedinLink);
    }

    public void MakeEmail()
    {
        Application.OpenURL("mailto:" + EmailAdress); 
    }

    public void GoToWebsite()
    {
        Application.OpenURL(WebsiteUrl);
    }
}
