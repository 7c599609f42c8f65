using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code;

public class PrizeDescrrptionLayoutGroup : MonoBehaviour
{

    public RectTransform prizeArea;

    public RectTransform modalBackground;

    public RectTransform prizeLogoArea;

    public RectTransform prizeDescription;

    public RectTransform CircleArea;

    float PaddingArea = .009f;

    public void Start()
    {
        Sort();
    }

    public void CircleAreNotThere()
    {
        CircleArea = null;
    }

    public void Sort()
    {
        //gets the percentage of our prize to modal space
        float prizeAreaToModal = prizeArea.GetHeight() / modalBackground.GetHeight();

        //based on that percentage, sets our anchorY
        float maxAnchorYForPrizeArea = prizeArea.anchorMax.y - prizeAreaToModal;

        float maxAnchorYForPrizeDescription = maxAnchorYForPrizeArea - PaddingArea;

        if (CircleArea == null)
        {
            float oldMaxX = prizeDescription.anchorMax.x;

            prizeDescription.anchorMax = new Vector2(oldMaxX, maxAnchorYForPrizeDescription);
        }
        else
        {
            //similar to above, but the circle keeps its height
            float maxAnchorXForCircle = CircleArea.anchorMax.x;
            float minAnchorXForCircle = CircleArea.anchorMin.x;

            float circleToModal = CircleArea.anchorMax.y - CircleArea.anchorMin.y;

            float maxAnchorYForCircle = maxAnchorYForPrizeDescription - circleToModal;

            CircleArea.anchorMax = new Vector2(maxAnchorXForCircle, maxAnchorYForPrizeDescription);
            CircleArea.anchorMin = new Vector2(minAnchorXForCircle, maxAnchorYForCircle);

            //now our description box max y is our circlearea min y - padding
            maxAnchorXForCircle = prizeDescription.anchorMax.x;
            maxAnchorYForPrizeDescription = maxAnchorYForCircle - PaddingArea;

            prizeDescription.anchorMax = new Vector2(maxAnchorXForCircle, maxAnchorYForPrizeDescription);
        }

    }

}
