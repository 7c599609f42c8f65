/*
 * Sets this object's Image to the sprite that ImageManager returns for the chosen SpriteTypes
 * value and ignores replies for other ids; ExecuteInEditMode makes Start request it in the editor
 * too.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Code;

[ExecuteInEditMode]
public class GenericSprite : MonoBehaviour
{
    public SpriteTypes type;

    private ImageManager _ImageManager;

	public void Start ()
    {
        ImageManager.Instance.GetAvatar((int)type, SpriteReturn);
    }

    public void Update()
    {
    }

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {        
        Image im = GetComponent<Image>();

        if (sprite != null && id == (int)type && im != null)
        {
            im.sprite = sprite;
            im.preserveAspect = true;
        }
    }
}
