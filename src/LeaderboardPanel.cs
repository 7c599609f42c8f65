/*
 * Shows one leaderboard entry by copying its rank, name, count and type strings into four assigned
 * UI text fields.
 */
using UnityEngine;

using Assets.Code;
using UnityEngine.UI;

public class LeaderboardPanel : MonoBehaviour {

    public Text placeText;
    public Text displayNameText;
    public Text tapcountText;
    public Text typeText;

    public void SetValues(LeaderboardItem item)
    {
        placeText.text = item.rank;
        displayNameText.text = item.name;
        tapcountText.text = item.countValue;
        typeText.text = item.type;
    }
}
