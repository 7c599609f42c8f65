using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DynamicTextSize : MonoBehaviour
{

    public Text myText;
    public float mValue = 2.6f;

    // Use this for initialization
    void Start()
    {
        // The font is mValue percent of the screen width, truncated. At 1080 px and 2.6, that
        // gives 10.8 × 2.6 = 28.08, so 28.
        float w = Screen.width / 100f;
        myText.fontSize = (int)(w * mValue);
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame, also in the editor, so the size follows resizes and rotation.
        float w = Screen.width / 100f;
        myText.fontSize = (int)(w * mValue);
    }
}
