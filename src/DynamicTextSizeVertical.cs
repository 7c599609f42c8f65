using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DynamicTextSizeVertical : MonoBehaviour
{

    public Text myText;
    public float mValue = 2.6f;

    // Use this for initialization
    void Start()
    {
        // The font is mValue percent of the screen height, truncated. At 1920 px and 2.6, that
        // gives 19.2 × 2.6 = 49.92, so 49.
        float h = Screen.height / 100f;
        myText.fontSize = (int)(h * mValue);
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame, also in the editor, so the size follows resizes and rotation.
        float h = Screen.height / 100f;
        myText.fontSize = (int)(h * mValue);
    }
}
