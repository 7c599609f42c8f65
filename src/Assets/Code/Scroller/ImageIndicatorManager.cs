/*
 * Keeps one on/off indicator per scroller item, keyed by item ID, laid out in a centred horizontal
 * row, and lights the one for the selected item. When the scroller finishes initialising,
 * indicators are built from its items, spaced one indicator width apart, and the reported ID is
 * lit. Later selection changes relight the matching indicator. With one or no indicators, the
 * layout group is told the circles are absent and re-sorted, and this GameObject is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Scroller
{
    public class ImageIndicatorManager : MonoBehaviour
    {
        public GameObject ImageIndicator;
        public AvatarScroller AvatarScroller;

        private Dictionary<int, ImageIndicator> _imageIndicators;
        private ImageIndicator _selectedIndicator;

        public PrizeDescrrptionLayoutGroup layoutGroup;

        public void Awake()
        {
            // The dictionary is created here because both subscribed handlers read it as soon as
            // the scroller raises its events.
            _imageIndicators = new Dictionary<int, ImageIndicator>();
            AvatarScroller.FinishedInit += SetCount;
            AvatarScroller.SelectedIDChanged += TurnOnSelectedIndicator;
        }

        public void SetCount(int id)
        {
			// After unsubscribing, later FinishedInit events no longer rebuild from the scroller's
			// item list.
			AvatarScroller.FinishedInit -= SetCount;
			SetCount(AvatarScroller._items);
            TurnOnSelectedIndicator(id);
        }

        public void SetCount(List<ScrollerItem> items)
        {
            float posX = 0;
            for (int i = 0; i < items.Count; i++ )
            {
                // Items whose ID already has an indicator are skipped, so calling this again only
                // adds indicators for new IDs.
                if (_imageIndicators.ContainsKey(items[i].ID))
                    continue;

                GameObject _go = GameObject.Instantiate<GameObject>(ImageIndicator);
                // The clone's scale, offsets and positions are zeroed so every indicator starts
                // from the same spot before the layout below moves it horizontally.
                _go.transform.SetParent(this.transform);
                _go.transform.localScale = new Vector3(1, 1, 1);
                _go.transform.localPosition = new Vector3(0, 0, 0);
                _go.transform.position = new Vector3(0, 0, 0);
                RectTransform _rT = _go.transform.GetComponent<RectTransform>();
                _rT.offsetMax = new Vector3(0, 0, 0);
                _rT.offsetMin = new Vector3(0, 0, 0);
                _rT.anchoredPosition = new Vector3(0, 0, 0);

                if (i == 0)
                {
                    // The first item's rect width becomes the spacing; if item 0 was skipped as
                    // existing, the spacing stays 0.
                    posX = _rT.rect.size.x;
                }

                var indicator = _go.GetComponent<ImageIndicator>();
                indicator.TurnOn(false);

                var _item = items[i];

                if (_item != null)
                {
                    _imageIndicators.Add(_item.ID, indicator);
                }
            }

            // The layout looks indicators up by keys 0 to Count-1, so it relies on item IDs being
            // exactly those values. With an odd count the middle key sits at x 0 and its
            // neighbours step one width outward; for example, 3 indicators of width 40 land at
            // -40, 0 and 40.
            int middleIndicator = _imageIndicators.Count / 2;
            //odd
            if (_imageIndicators.Count % 2 != 0)
            {
                var image = _imageIndicators[middleIndicator];
                image.transform.localPosition = new Vector3(0, 0, 0);
                for (int i = middleIndicator + 1; i < _imageIndicators.Count; i++)
                {
                    image = _imageIndicators[i];
                    image.transform.localPosition = new Vector3(_imageIndicators[i - 1].transform.localPosition.x + posX, 0, 0);
                }

                for (int i = middleIndicator - 1; i >= 0; i--)
                {
                    image = _imageIndicators[i];
                    image.transform.localPosition = new Vector3(_imageIndicators[i + 1].transform.localPosition.x - posX, 0, 0);
                }

            }
            //even
            else if (_imageIndicators.Count > 1)
            {
                // With an even count the two middle indicators straddle their start by half a
                // width each; for example, 4 indicators of width 40 starting at x 0 land at -60,
                // -20, 20 and 60.
                for (int i = middleIndicator - 1; i >= 0; i--)
                {
                    ImageIndicator image = _imageIndicators[i];
                    if (i == middleIndicator - 1)
                    {
                        image.transform.localPosition = new Vector3(image.transform.localPosition.x - posX / 2, 0, 0);
                    }
                    else
                    {
                        image.transform.localPosition = new Vector3(_imageIndicators[i + 1].transform.localPosition.x - posX, 0, 0);
                    }

                }

                for (int i = middleIndicator; i < _imageIndicators.Count; i++)
                {
                    ImageIndicator image = _imageIndicators[i];
                    image.transform.localPosition = new Vector3(_imageIndicators[i - 1].transform.localPosition.x + posX, 0, 0);
                }
            }

            if (_imageIndicators.Count <= 1)
            {
                layoutGroup.CircleAreNotThere();
                layoutGroup.Sort();
                Destroy(gameObject);
            }
        }

        public void TurnOnSelectedIndicator(int ID)
        {
            if (_imageIndicators.Count == 0)
                return;

            // An ID with no indicator throws here, and the previously lit indicator is turned off
            // only when a different one is chosen.
            var newImage = _imageIndicators[ID];
            if (_selectedIndicator != null && newImage != _selectedIndicator)
            {
                _selectedIndicator.TurnOn(false);
            }

            if(_imageIndicators.Count >0)
            {
                _selectedIndicator = newImage;
                _selectedIndicator.TurnOn(true);
            }
        }
    }
}
