// Stand-in for Unity's UI (UnityEngine.UI) and event system interfaces (UnityEngine.EventSystems): plain data that
// holds what the game sets. Nothing is drawn; a driver calls the game's handlers with a PointerEventData.
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
		public bool fillClockwise = true;
		public bool preserveAspect;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Text : MaskableGraphic
	{
		public string text = string.Empty;
		public int fontSize = 14;
	}

	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors;
		/// <summary>
		/// The setter ignores its value and the getter looks up an Image component, unlike Unity,
		/// where this property reads and sets the target graphic.
		/// </summary>
		public Image image { get { return GetComponent<Image>(); } set { } }
	}

	public class Button : Selectable { }

	public class ScrollRect : UIBehaviour
	{
		public Vector2 normalizedPosition;
		public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition.y = value; } }
	}

	public class Mask : UIBehaviour
	{
		public bool showMaskGraphic = true;
	}

	public class CanvasScaler : UIBehaviour
	{
		/// <summary>
		/// Unity's default here is 800 by 600.
		/// </summary>
		public Vector2 referenceResolution = new Vector2(1080, 1920);
	}

	public class AspectRatioFitter : UIBehaviour { }
}
