/*
 * Types out a Text label by wrapping a growing prefix in an opaque black color tag while the rest
 * keeps StartingColor. Start captures the plain text and starts Typer, which recurses. Click first
 * speeds typing up, then closes the modal.
 */
namespace Assets.Code.Modals
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using SimpleJSON;


    public class TextTyper : MonoBehaviour
    {
		public delegate void FinishedTypeing();

		public Text TextToType;
        public Modal ThisModal;
        public Color StartingColor = Color.white;
        public FinishedTypeing FinishedTyping;

		private string _text;
        private int _count;
        private float _waitForSeconds = .001f;

        public void Awake()
        {
            TextToType.color = StartingColor;
        }

        public void Start()
        {
            // Captured once, so later passes cut the plain string rather than text already wrapped
            // in markup.
            _text = TextToType.text;
            StartCoroutine(Typer());
        }

        public IEnumerator Typer()
        {
            // Clamp for the pass after the count steps past the end. With 5 characters the counts
            // go 0, 2, 4, then 6 is clamped to 5 so the whole string is shown.
            if (_count > _text.Length)
            {
                _count = _text.Length;
            }

            TextToType.text = "<color=#000000ff>" + _text.Substring(0, _count) + "</color>" + _text.Substring(_count, _text.Length - _count);

            int prevCount = _count;
            
            _count += 2;

            // After a click sets the wait to zero, each pass advances four characters instead of
            // two.
            if (_waitForSeconds == 0 && _count <= _text.Length)
            {
                _count += 2;
            }

            yield return new WaitForSeconds(_waitForSeconds * Time.deltaTime);

            // Recurse while the previous pass had not yet shown the whole text. The finished
            // callback therefore fires only after a fully colored pass, when _count is already
            // past the length.
            if (prevCount < _text.Length)
            {
                StartCoroutine (Typer());
            }
            else
            {
                if (FinishedTyping != null)
                {
					FinishedTyping.DynamicInvoke();
                }
            }
        }

        public void Click()
        {
            // A click during typing switches to the zero wait.
            if (_waitForSeconds != 0 && _count <= _text.Length)
            {
                _waitForSeconds = 0;
            }
            else
            {
                // After typing ends, the modal is removed once. Clearing the reference makes
                // further clicks do nothing.
                if (_count > _text.Length && ThisModal != null)
                {
                    ThisModal.RemoveModal();
                    ThisModal = null;
                }
            }
        }
    }
}
