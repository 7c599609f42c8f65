/*
 * Wraps Sprite.Create to cut a texture rectangle into a sprite pivoted at its center.
 */
using UnityEngine;

public class SpriteSlicer
{
    public static Sprite sliceTexture(Texture2D texture, Rect imageSpot)
    {
        Vector2 pivot = new Vector2(0.5f, 0.5f);

        Sprite newSprite = Sprite.Create(texture, imageSpot, pivot);

        return newSprite;
    }
}
