/*
 * On Start, adds the Border prefab from Resources under the target rect, stretched to fill it and
 * grown outward by the four paddings.
 */
using UnityEngine;

public class ButtonBorder : MonoBehaviour
{
    public RectTransform buttonTranform;
    public float topPadding;
    public float bottomPadding;
    public float leftPadding;
    public float rightPadding;

    private void Start()
    {
        if (Resources.Load("Prefabs/Border"))
        {
            var border = Instantiate(Resources.Load("Prefabs/Border")) as GameObject;

            border.transform.SetParent(buttonTranform);
            border.transform.localScale = new Vector3(1, 1, 1);
            border.transform.localPosition = new Vector3();

            var rTransform = border.GetComponent<RectTransform>();
            rTransform.anchorMax = new Vector2(1, 1);
            rTransform.anchorMin = new Vector2(0, 0);
            // Negative min and positive max offsets push the edges outward; for example,
            // leftPadding 4 puts the left edge 4 units outside.
            rTransform.offsetMin = new Vector2(-leftPadding, -bottomPadding);
            rTransform.offsetMax = new Vector2(rightPadding, topPadding);
        }
    }
}
