/*
 * Drives one loading bar through a static instance that is set in Awake and cleared in OnDestroy.
 * The static calls do nothing while no instance exists. Each UpdateProgress call advances the bar
 * by one step of the total set by SetCount.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code;

namespace Assets.Code
{
    class LoadingBar : MonoBehaviour
    {
        public Text LoadingText;
        public Image LoadingImage;

        private int _step = 0;
        private int _steps = 22;
        
        private static LoadingBar _instance = null;
        public void Awake()
		{
			_instance = this;
            LoadingImage.fillAmount = 0.0f;
		}

		public static void UpdateProgress(string text)
		{
			if(_instance == null){ return; }
            if (_instance.LoadingText != null)
            {
                _instance.LoadingText.text = text;
            }
            _instance.UpdateLoadingBar();
		}

        public static void Error(string text)
        {
            if (_instance == null) { return; }
            _instance.LoadingText.text = text;
        }

        public static void SetCount(int count)
        {
            if (_instance == null) { return; }
            _instance._steps = count;
        }

        public void UpdateLoadingBar()
        {
            if (_step > _steps) {
                _step = _steps; 
            }
            _step++;

            Debug.Log("LoadingBar Step: " + _step);
            // The fill is the step count over the total. With the default 22 steps, the third
            // update fills 3/22, about 0.14.
            LoadingImage.fillAmount = (float)_step / (float)_steps;
        }

        public void OnDestroy()
        {
            _instance = null;
        }

        

	}
}
