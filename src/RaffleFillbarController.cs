/*
 * Animates an image fill toward the share of taps made toward the next raffle ticket, driven by
 * NextRaffleTicketChanged, and shakes when a ticket is earned. FirstTime sets it up either at once
 * or after DataManager's update.
 */
using Assets;
using Assets.Code;
using Assets.Code.Managers;
using UnityEngine;
using UnityEngine.UI;

public class RaffleFillbarController : MonoBehaviour
{
  public Image FillAreaImage;

  bool _isAnimating = false;
  public bool WaitToStart;
  public bool IsRaffleCenter = false;

  public float PercentAmount;

  public void Start()
  {
    FillAreaImage.fillAmount = 0f;
    if (WaitToStart)
      DataManager.Instance.UpdateFinished += FirstTime;
    else
    {
      FirstTime();
    }
  }

  public void Update()
  {
    if (_isAnimating)
    {
      SetRaffleFill();
      return;
    }
  }

  public void OnDestroy()
  {
    DataManager.Instance.UpdateFinished -= FirstTime;
    Player.Instance.NextRaffleTicketChanged -= SetRaffleFill;
  }

  public void FirstTime()
  {
    DataManager.Instance.UpdateFinished -= FirstTime;
    Player.Instance.NextRaffleTicketChanged += SetRaffleFill;
    // E.g. 10 taps per ticket gives 0.091 per tap.
    PercentAmount = 0.91f / CurrencyManager.Instance.TapsForRaffleTicket;
    FillAreaImage.fillAmount = GetFillAmount();
  }

  public void SetRaffleFill()
  {
    _isAnimating = true;
    SetRafflePosFill(GetFillAmount());
  }

  bool animatingTicketIncrement;
  public void SetRafflePosFill(float fillGoal)
  {
    if (FillAreaImage == null)
      return;
    // Zero or below means a ticket was earned: the bar fills, shakes once, and the shake's
    // oncomplete calls resetTapTillTicketCount by name.
    if (Player.Instance.NextTicketCount <= 0)
    {
      _isAnimating = false;

      if (!animatingTicketIncrement)
      {
        iTween.ShakeRotation(gameObject, iTween.Hash("amount", new Vector3(0f, 0f, 7f), "islocal", true, "time", 0.75f,
          "ignoretimescale", true, "oncomplete", "resetTapTillTicketCount", "oncompletetarget", gameObject));
        animatingTicketIncrement = true;
        FillAreaImage.fillAmount = 1f;
      }
      
      return;
    }

    // Grows by 80% of the goal per second, so an empty bar reaches it in 1.25 s; a bar already
    // past it snaps back.
    FillAreaImage.fillAmount += (fillGoal * 0.8f * Time.deltaTime);

    if (FillAreaImage.fillAmount >= fillGoal)
    {
      FillAreaImage.fillAmount = fillGoal;
      _isAnimating = false;
    }
  }

  void resetTapTillTicketCount()
  {
    animatingTicketIncrement = false;
    // Off the raffle screen the tap countdown restarts; on it the shown ticket count rises.
    if (!IsRaffleCenter)
    {
      TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.EarnRaffleTicket, true);

      Player.Instance.NextTicketCount += CurrencyManager.Instance.TapsForRaffleTicket;
    }
    if (IsRaffleCenter && RaffleCenter.Instance != null)
    {
      RaffleCenter.Instance.IncrementTickets();
    }
  }

  public float GetFillAmount()
  {
    float goalFill = 0f;
    // With 10 taps per ticket and 4 left, 6 are done: the raffle screen gives 0.6, otherwise 0.04
    // + 6 × 0.091 = 0.586.
    float tapsTowardTicket = (float)CurrencyManager.Instance.TapsForRaffleTicket - (float)Player.Instance.NextTicketCount;
    if (IsRaffleCenter)
      goalFill = tapsTowardTicket / CurrencyManager.Instance.TapsForRaffleTicket;
    else
      goalFill = 0.04f + (tapsTowardTicket * PercentAmount);

    return goalFill;
  }
}
