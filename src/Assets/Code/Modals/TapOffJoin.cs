/*
 * Shows a details text and fills the Avatar image with the player's current avatar sprite once
 * ImageManager returns it.
 */
namespace Assets.Code.Modals
{
    using UnityEngine;
    using UnityEngine.UI;

    class TapOffJoin : MonoBehaviour
    {
        public Image Avatar;
		public Text TextDetails;

        public void Setup(string details)
        {
			TextDetails.text = details;

			ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), SpriteReturn);
		}

		public void SpriteReturn(Sprite sprite, int id, Texture texture)
		{
			Image img = GetComponent<Image>();
			// Ignores replies for an older avatar id, and replies that arrive when this object
			// carries no Image component.
			if (sprite != null && (id == Player.Instance.GetAvatar()) && img != null)
			{
				Avatar.sprite = sprite;
				Avatar.preserveAspect = true;
			}
		}
    }
}
