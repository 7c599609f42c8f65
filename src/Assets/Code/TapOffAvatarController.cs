/*
 * Shows up to four tap-off avatars for the current prize, each slot pairing an Image with a
 * nameplate and a name text by index. Start builds one AvatarController per Image, subscribes to
 * PrizeManager's tap-off ping and selected-prize change, and fills the slots. Every later refresh
 * goes through SetupAvatars, which reads the current prize, fills slots in order and clears the
 * rest. Each AvatarController asks ImageManager for a sprite only when its id changes, and ignores
 * replies for an id it no longer holds.
 */
using Assets.Code.ThreadsAndTasks;

using System;
using System.Collections.Generic;

using ThreadNinja;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code
{
    internal class TapOffAvatarController : MonoBehaviour
    {
        //The 4 avatar images
        public Image Avatar1;
        public Image Avatar2;
        public Image Avatar3;
        public Image Avatar4;

        public GameObject [] AvatarNamePlates = new GameObject[4];
        public Text [] AvatarNames = new Text[4];

        //All the avatars grouped into a nice looking list
        private List<AvatarController> Avatars = new List<AvatarController>();

        private Prize _prize;

        //On start we need to create our avatar controllers
        public void Start()
        {
            //Setup the avatars once we load the first time
            for (var i = 0; i < 4; i++)
            {
                if (i == 0)
                {
                    Avatars.Add(new AvatarController(Avatar1));
                }
                else if (i == 1)
                {
                    Avatars.Add(new AvatarController(Avatar2));
                }
                else if (i == 2)
                {
                    Avatars.Add(new AvatarController(Avatar3));
                }
                else if (i == 3)
                {
                    Avatars.Add(new AvatarController(Avatar4));
                }

                // Requests the -1 avatar for every slot; because _id starts at 0, this first call
                // always reaches ImageManager.
                Avatars[i].GetAvatar(-1);
            }
            //Update the avatars on every ping and when the selected prize changes
            PrizeManager.Instance.TapOffUpdate += TapOffPing;

            PrizeManager.Instance.SelectedPrizeChanged += SetupAvatars;

            SetupAvatars();
        }

        //The first enable runs before Start has made the avatar controllers: Start sets them up then
        public void OnEnable()
        {
            if (Avatars.Count != 0)
            {
                SetupAvatars();
            }
        }

        //When we get a ping for new data
        public void TapOffPing(int prizeID)
        {
            // The prize id of the ping is not used; the slots are rebuilt from whatever prize is
            // current.
            SetupAvatars();
        }

        //Setup or update our avatars for the controller
        private void SetupAvatars()
        {
            try
            {
                var count = 0;
                _prize = PrizeManager.Instance.GetCurrentPrize();
                // With no prize, or a tap-off prize with no avatar IDs, all four slots go back to
                // -1 with hidden nameplates and empty names.
                if (_prize == null || (_prize.IsTapOff && _prize.TapOffAvatarIDs.Count == 0))
                {
                    foreach (var avatar in Avatars)
                    {
                        avatar.GetAvatar(-1);
                    }
                    foreach (var nameplate in AvatarNamePlates)
                    {
                        nameplate.SetActive(false);
                    }
                    foreach (var name in AvatarNames)
                    {
                        name.text = string.Empty;
                    }
                    return;
                }
                foreach (var id in _prize.TapOffAvatarIDs)
                {
                    //Set this one
                    Avatars[count].GetAvatar(id);
                    //If we have a name for this set the name
                    if (_prize.TapOffAvatarNames.Count > count)
                    {
                        // When the names list is shorter than the ID list, the slot keeps the
                        // displayName it had from an earlier setup.
                        Avatars[count].displayName = _prize.TapOffAvatarNames[count] ?? string.Empty;
                    }

                    AvatarNamePlates[count].SetActive(true);
                    AvatarNames[count].text = Avatars[count].displayName;

                    count++;
                }

                // Slots past the last ID are cleared: with two IDs, slots 2 and 3 are hidden and
                // reset to -1.
                for (var i = count; i < Avatars.Count; i++)
                {
                    AvatarNamePlates[i].SetActive(false);
                    AvatarNames[i].text = string.Empty;
                    Avatars[i].GetAvatar(-1);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the setup where it happened, so slots filled before it keep
                // their new values.
                Debug.LogError("Exception in setupavatars: " + ex);
            }
        }

        private class AvatarController
        {
            private readonly Image _avatar;
            private int _id;
            public string displayName;
            private bool _hasBeenSet;

            public AvatarController(Image avatar)
            {
                _avatar = avatar;
            }

            public void GetAvatar(int id)
            {
                // Both tests reduce to id == _id, so a request is sent only when the id changes.
                if ((_hasBeenSet && id == _id) || id == _id)
                {
                    return;
                }

                if (id != -1)
                {
                    _hasBeenSet = true;
                }
                _id = id;
                ImageManager.Instance.GetAvatar(id, SpriteReturn);
            }

            public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
            {
                // Drops replies for an id this slot has since moved away from, so a late sprite
                // for an earlier avatar cannot overwrite the current one.
                if (sprite == null || _avatar == null || id != _id)
                {
                    return;
                }

                _avatar.sprite = sprite;
            }
        }
    }
}
