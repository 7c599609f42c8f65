/*
 * Shows the raffle screen: a countdown or drawing status, the user's ticket count, taps per
 * ticket, the last winner and the prize image. It also records view metrics. Start sends a
 * GetRaffleDetails request, and RaffleReturn fills the UI from the reply. After the raffle ends,
 * Update keeps requesting details until a new raffle arrives. Spinners appear only if a reply is
 * still pending 500 ms later, and the view metrics go to SetMetrics on pause and on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets;
using Assets.Code.Managers;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class RaffleCenter : MonoBehaviour
{
  /// <summary>
  /// Set in Start and cleared in OnDestroy, so the fill bar reaches this screen only while it is
  /// open.
  /// </summary>
  public static RaffleCenter Instance;

  public Text TimeText;
  public Text CurrentlyInText;
  public Text NextTicketTapText;
  public Text PrevWinnerText;
  public Image PrevWinnerAvatarImage;
  public RawImage ProductImage;
  public GameObject SpinnerCenter, MainSpinnerCenter;
  public GameObject RaffleTicket;

  public CanvasGroup PrevWinnerCanvasGroup;

  /// <summary>
  /// Cleared when the matching reply arrives; the delayed coroutines check them, so a fast reply
  /// never shows a spinner.
  /// </summary>
  bool ShouldShowImageSpinner, ShouldShowMainImageSpinner;
  int timesViewed = 1;
  bool GotFirstCall;

  public int ID;

  SpinnerRotation imageSpinner;
  /// <summary>
  /// True while the raffle has ended and the screen waits for the next one; Update then polls
  /// instead of only refreshing the countdown.
  /// </summary>
  bool _withinMinute;

  DateTime _startTime;
  int timesOnRaffleDetails;

  private void Start()
  {
    timesOnRaffleDetails = 0;
    _startTime = DateTime.UtcNow;
    Instance = this;
    TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.EntersRafflePage, true);

    _lastAPITime = DateTime.UtcNow;
    tag = "menu";
    GlobalOptimizations.Instance.OptimizationUpdate();
    if (RaffleManager.Instance.RaffleHasEnded())
    {
      TimeText.text = "Drawing is being held.";
      _withinMinute = true;
    }
    else
      TimeText.text = RaffleManager.Instance.GetLongTime();
    ShouldShowMainImageSpinner = true;
    // Runs on a worker thread so the 500 ms sleep does not block the frame; the spinner is built
    // after jumping to the Unity thread.
    ThreadNinjaMonoBehaviourExtensions.StartCoroutineAsync(Main.Instance, CheckMainDelay(500));
    StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetRaffleDetails, RaffleReturn));
    _gettingData = true;
    _dataStartTime = DateTime.UtcNow;
    RaffleManager.Instance.currentRaffle = new Raffle();
  }

  bool _gettingData;
  DateTime _dataStartTime;
  /// <summary>
  /// In ended state, a request with no reply after one minute is sent again. With no request
  /// pending, another goes out 20 seconds after the last reply while the raffle still reads as
  /// ended; otherwise the countdown returns. Outside that state the text is rewritten each frame.
  /// </summary>
  void Update()
  {
    if (_withinMinute)
    {
      if (_gettingData)
      {
        if (DateTime.UtcNow > _dataStartTime.AddMinutes(1d))
        {
          StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetRaffleDetails, RaffleReturn));
          _dataStartTime = DateTime.UtcNow;
        }
      }
      else if (RaffleManager.Instance.RaffleHasEnded())
      {
        if (DateTime.UtcNow > _lastAPITime.AddSeconds(20d))
        {
          _gettingData = true;
          StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetRaffleDetails, RaffleReturn));
          _dataStartTime = DateTime.UtcNow;
        }
      }
      else if(!RaffleManager.Instance.RaffleHasEnded())
      {
        _withinMinute = false;
        TimeText.text = RaffleManager.Instance.GetLongTime();
      }
    }
    else
    {
      if (RaffleManager.Instance.RaffleHasEnded())
      {
        TimeText.text = "Drawing is being held.";
        _withinMinute = true;
      }
      else
        TimeText.text = RaffleManager.Instance.GetLongTime();
    }
  }

  /// <summary>
  /// On resume the timer restarts. On pause the elapsed time and counters are reported and then
  /// zeroed, so OnDestroy reports only what came after.
  /// </summary>
  private void OnApplicationPause(bool pauseStatus)
  {
    if(!pauseStatus)
      _startTime = DateTime.UtcNow;
    else
    {
      var time = DateTime.UtcNow;
      var ts = time.Subtract(_startTime);
      if (RaffleManager.Instance.currentRaffle != null)
      {
        RaffleManager.Instance.SetMetrics(RaffleManager.Instance.currentRaffle.Id, ts.TotalMilliseconds, timesViewed, timesOnRaffleDetails);
        timesOnRaffleDetails = 0;
        timesViewed = 0;
      }
    }
  }

  private void OnDestroy()
  {
    var time = DateTime.UtcNow;
    var ts = time.Subtract(_startTime);
    if (RaffleManager.Instance.currentRaffle != null)
      RaffleManager.Instance.SetMetrics(RaffleManager.Instance.currentRaffle.Id, ts.TotalMilliseconds, timesViewed, timesOnRaffleDetails);
    tag = "Untagged";
    Resources.UnloadUnusedAssets();
    GlobalOptimizations.Instance.RunOptimizationUpdate();
    Instance = null;
  }

  DateTime RaffleMetricTime;
  DateTime _lastAPITime;
  int _currentTickets;
  /// <summary>
  /// Handles every reply, from Start or from polling; _gettingData is cleared first so Update can
  /// schedule the next poll even after a failed reply.
  /// </summary>
  public void RaffleReturn(string data)
  {

    _lastAPITime = DateTime.UtcNow;
    _gettingData = false;
    ShouldShowMainImageSpinner = false;
    DestroySpinner(imageSpinner);
    var jsonNode = SimpleJSON.JSON.Parse(data);
    var success = UtilityFunctions.GetDataBool(jsonNode, "Success");
    if (!success)
      return;
    _currentTickets = UtilityFunctions.GetDataInt(jsonNode, "UserCurrentRaffleTickets");
    var nextRaffleTicket = UtilityFunctions.GetDataInt(jsonNode, "TapsToUserNextRaffleTicket");
    // A missing label means the screen is gone, so the rest of the UI is left alone.
    if (CurrentlyInText == null)
    {
      return;
    }
    CurrentlyInText.text = "YOU HAVE " + _currentTickets.PluralCheck("TICKET", "S", true) +"\nIN THE DRAWING";
    NextTicketTapText.text = "Every " + CurrencyManager.Instance.TapsForRaffleTicket.PluralCheck("TAP", "S", true) + "\nearns a TICKET";
    var rafflePrizeData = jsonNode["rafflePrize"];
    // While polling after the end, a reply for the same raffle id changes nothing, so polling
    // continues.
    if (_withinMinute && GotFirstCall && RaffleManager.Instance.currentRaffle != null && RaffleManager.Instance.currentRaffle.Id == UtilityFunctions.GetDataInt(rafflePrizeData, "Id"))
      return;
    // A different id means the next raffle is live: the timer is reset to a fixed value and the
    // countdown resumes.
    if (_withinMinute && GotFirstCall && RaffleManager.Instance.currentRaffle != null && RaffleManager.Instance.RaffleHasEnded())
    {
      RaffleManager.Instance.SetTimer(604799940L);
      _withinMinute = false;
      TimeText.text = RaffleManager.Instance.GetLongTime();
    }
    GotFirstCall = true;
    var winner = UtilityFunctions.GetDataString(jsonNode, "WinnerDisplayName", false);
    if (!string.IsNullOrEmpty(winner))
    {
      var winnerCustomImageId = UtilityFunctions.GetDataInt(jsonNode, "WinnerAvatarId");
      ImageManager.Instance.GetAvatar(winnerCustomImageId, ReturnAvatar);
      PrevWinnerText.text = "LAST WEEK'S WINNER \n" + winner;
      PrevWinnerCanvasGroup.alpha = 1f;
    }

    RaffleManager.Instance.AddBasicDataToRaffle(rafflePrizeData);
    var raffle = RaffleManager.Instance.currentRaffle;

    if (raffle == null)
      return;
    ID = raffle.Id;

    // Loads by the first key and caches under its last path segment, e.g. a key ending
    // "/prize.png" gives "prize.png".
    if (RaffleManager.Instance.currentRaffle.ImageKeys != null && raffle.ImageKeys.Count > 0)
    {
      ImageManager.Instance.GetOnlineImageOrFile(raffle.ImageKeys.First(), raffle.ImageKeys.First().Split('/').Last(), ProductImageReturn, ID, true, false, true);
      ShouldShowImageSpinner = true;
      ThreadNinjaMonoBehaviourExtensions.StartCoroutineAsync(Main.Instance, CheckProductDelay(500));
    }

    raffle.HasBuyNowBonus = UtilityFunctions.GetDataBool(jsonNode, "HasBonus");
  }

  /// <summary>
  /// Called by the fill bar when a ticket is earned here; it raises the local count without a
  /// server call.
  /// </summary>
  public void IncrementTickets()
  {
    CurrentlyInText.text = "YOU HAVE " + (_currentTickets += 1).PluralCheck("TICKET", "S", true)+"\nIN THE DRAWING";
  }

  IEnumerator CheckProductDelay(int msDelay)
  {
    Thread.Sleep(msDelay);
    yield return Ninja.JumpToUnity;
    if (ShouldShowImageSpinner && imageSpinner == null && SpinnerCenter != null)
    {
      imageSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
      imageSpinner.transform.SetParent(SpinnerCenter.transform, false);
      imageSpinner.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
      imageSpinner.transform.localPosition = Vector3.zero;
      yield return Ninja.JumpBack;
    }
  }

  IEnumerator CheckMainDelay(int msDelay)
  {
    Thread.Sleep(msDelay);
    yield return Ninja.JumpToUnity;
    if (ShouldShowMainImageSpinner && imageSpinner == null && MainSpinnerCenter != null)
    {
      imageSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
      imageSpinner.transform.SetParent(MainSpinnerCenter.transform, false);
      imageSpinner.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
      imageSpinner.transform.localPosition = Vector3.zero;
      yield return Ninja.JumpBack;
    }
  }

  public void ProductImageReturn(Sprite sprite, int id, Texture2D texture)
  {
    ShouldShowImageSpinner = false;
    DestroySpinner(imageSpinner);
    // The spinner is removed even on failure; a texture for an id other than the current raffle is
    // dropped.
    if (texture == null || id != ID || ProductImage == null) return;
    ProductImage.texture = texture;
  }

  private void DestroySpinner(SpinnerRotation spinner)
  {
    if (spinner == null) return;
    Destroy(spinner.gameObject);
    spinner = null;
  }

  public void SpawnRaffleDetails()
  {
    timesOnRaffleDetails++;
    ModalManager.Instance.InstanceModal(ModalTypes.RaffleDetails);
  }

  public void ReturnAvatar(Sprite sprite, int id, Texture2D texture)
  {
    if (PrevWinnerAvatarImage == null) return;
    PrevWinnerAvatarImage.sprite = sprite;
  }
}
