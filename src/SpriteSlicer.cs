using UnityEngine;

public class SpriteSlicer
{
    public static Sprite sliceTexture(Texture2D sprite, Rect imageSpot)
    {
        Vector2 pivot = new Vector2(imageSpot.x + imageSpot.width / 2, imageSpot.y + imageSpot.height / 2);

        Sprite newSprite = Sprite.Create(sprite, imageSpot, pivot);

        return newSprite;
    }
}
