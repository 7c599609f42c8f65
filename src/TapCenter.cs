/*
 * Shows the player's tap statistics, name, start date and avatar. Awake requests the player
 * overview from the API and schedules a spinner that appears only if no reply has come within 500
 * ms. Start fills the available taps, name and stored start date from Player and subscribes to
 * avatar changes. ProcessPlayerStats parses the reply and stores the counts and any changed start
 * date, then DisplayeInfo writes the texts. OnDestroy removes the avatar subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using ThreadNinja;
using System.Threading;
using System.Collections;
using System;
using SimpleJSON;
using Assets.Code.Managers;
using Assets;

public class TapCenter : MonoBehaviour
{
	public UnityEngine.UI.Text AvailableTaps;
    public UnityEngine.UI.Text TotalUsedTaps;
    public UnityEngine.UI.Text WeekTaps;
    public UnityEngine.UI.Text DayTaps;
    public UnityEngine.UI.Text GameTotalTaps;
    public UnityEngine.UI.Text PlayerStartDateText;
    public UnityEngine.UI.Text PrizesWon;
    public UnityEngine.UI.Text UserName;
	private int AvatarId;
	public UnityEngine.UI.Image AvatarImage;
	public GameObject SpinnerCenter;
	private SpinnerRotation imageSpinner;
	private bool ShouldShowSpinner;

    private int currentTaps;
    private int totalTapsTapped;
    private int weeklyTapsTapped;
    private int dailyTapsTapped;
    private int gameTotalTapsTapped;
    private int gameTotalPrizesWon;
    private DateTime playerStartDate;

    public void Awake()
    {
		// Awake runs before Start, so the request is already out when Start fills the local
		// fields.
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetPlayerOverview, ProcessPlayerStats));

		ShouldShowSpinner = true;
		Main.Instance.StartCoroutineAsync(CheckApiDelay(500));
    }

    // Use this for initialization
    public void Start ()
    {
		GlobalOptimizations.Instance.OptimizationUpdate();
        currentTaps = Player.Instance.Taps;
        AvailableTaps.text = UtilityFunctions.AddCommas(currentTaps);
        UserName.text = Player.Instance.DisplayName;
        
        // DateTime.MinValue marks an unknown start date, in which case the label is left as it is.
        if (Player.Instance.PlayerStartDate > DateTime.MinValue)
        {
            playerStartDate = Player.Instance.PlayerStartDate;
            PlayerStartDateText.text = "PLAYER SINCE " + playerStartDate.ToLocalTime().ToShortDateString();
        }

        totalTapsTapped = 0;
        weeklyTapsTapped = 0;
        dailyTapsTapped = 0;

		// Paired with the removal in OnDestroy, so Player keeps no handler pointing at a destroyed
		// modal.
		Player.Instance.AvatarChanged += AvatarChanged;
		ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), SpriteReturn);
    }           
                    
    public void ProcessPlayerStats(string data)
    {
		// The spinner is stopped for every reply, failed ones included.
		ShouldShowSpinner = false;
		DestroySpinner(imageSpinner);
        JSONNode result = JSON.Parse(data);

        // A missing or false Success leaves the counters at their earlier values, yet DisplayeInfo
        // still writes them.
        bool Success = UtilityFunctions.GetDataBool(result, "Success", false);

        if(Success)
        {
            totalTapsTapped			= UtilityFunctions.GetDataInt(result, "LifetimeTaps", 0);
            weeklyTapsTapped		= UtilityFunctions.GetDataInt(result, "WeeklyTaps", 0);
            dailyTapsTapped			= UtilityFunctions.GetDataInt(result, "DailyTaps", 0);
            gameTotalTapsTapped		= UtilityFunctions.GetDataInt(result, "GameLifetimeTaps", 0);
            gameTotalPrizesWon		= UtilityFunctions.GetDataInt(result, "GameLifetimePrizes", 0);
			DateTime created;
			// A date that cannot be parsed keeps the previous playerStartDate.
			if (DateTime.TryParse((string)result["DatePlayerWasCreated"], out created))
			{
				playerStartDate		= created;
			}

			// The date is saved to Player only when it has changed and is known.
			if (Player.Instance.PlayerStartDate != playerStartDate && playerStartDate != DateTime.MinValue)
			{
				Player.Instance.PlayerStartDate = playerStartDate;
				Player.Instance.SaveUserData();
			}
        } 
        DisplayeInfo();
    }

	/// <summary>
	/// Three-argument form for ImageManager callbacks; the two-argument form below serves
	/// AvatarChanged.
	/// </summary>
	public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
	{
		if (sprite != null && id == Player.Instance.GetAvatar() && AvatarImage != null)
		{
			AvatarImage.sprite = sprite;
		}
	}

    public void DisplayeInfo()
    {
        // DayTaps stands for the whole layout: if it is null or destroyed, no text is written.
        if (DayTaps == null)
        {
            return;
        }

        DayTaps.text				= UtilityFunctions.AddCommas(dailyTapsTapped);
        WeekTaps.text				= UtilityFunctions.AddCommas(weeklyTapsTapped);
        TotalUsedTaps.text			= UtilityFunctions.AddCommas(totalTapsTapped);
        GameTotalTaps.text			= UtilityFunctions.AddCommas(gameTotalTapsTapped);
        PrizesWon.text				= UtilityFunctions.AddCommas(gameTotalPrizesWon);
        PlayerStartDateText.text	= "PLAYER SINCE " + playerStartDate.ToLocalTime().ToShortDateString();
    }

    public void GoToSpinCenter()
    {
        // The spin center is created before this modal is removed.
        ModalManager.Instance.InstanceModal(ModalTypes.SpinCenter, null);
        ModalManager.Instance.RemoveModal(ModalTypes.TapCenter);
    }

	/// <summary>
	/// Follows the same delayed pattern as the logo spinner: it sleeps on a background thread, then
	/// builds the spinner on the main thread under SpinnerCenter if the reply is still pending.
	/// </summary>
	private IEnumerator CheckApiDelay(int msDelay)
	{
		Thread.Sleep(msDelay);

		yield return Ninja.JumpToUnity;

		if (ShouldShowSpinner && imageSpinner == null && SpinnerCenter != null)
		{
			imageSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
			imageSpinner.transform.SetParent(SpinnerCenter.transform, false);
			imageSpinner.transform.localScale = new Vector3(1,1,1);
			imageSpinner.transform.localPosition = new Vector3();
			yield return Ninja.JumpBack;
		}
	}

	/// <summary>
	/// Handler for Player.AvatarChanged. It passes the id just read from Player, which SpriteReturn
	/// compares with a fresh read of the same value, so mainly a null sprite or a missing image
	/// blocks the update.
	/// </summary>
	public void AvatarChanged(Sprite sprite)
	{
		AvatarId = Player.Instance.GetAvatar();
		SpriteReturn(sprite, AvatarId);
	}

	public void SpriteReturn(Sprite sprite, int id)
	{
		AvatarId = Player.Instance.GetAvatar();
		if (sprite != null && id == AvatarId && AvatarImage != null)
		{
			AvatarImage.sprite = sprite;
		}
	}

	public void LaunchAvatarSelection()
	{
		var modal = ModalManager.Instance.InstanceModal(ModalTypes.AvatarBoostModal, null);
		modal.GetComponent<Assets.Code.Modals.BoostModal>().Setup(false, false);
	}

	private void DestroySpinner(SpinnerRotation spinner)
	{
		if (spinner != null)
		{
			Destroy(spinner.gameObject);

			spinner = null;
		}
	}

	public void OnDestroy()
	{
		Player.Instance.AvatarChanged -= AvatarChanged;
		// Undoes the subscription made in Start.
		GlobalOptimizations.Instance.RunOptimizationUpdate();
	}

}
