namespace Assets.Code.Modals
{
    using UnityEngine;
    using UnityEngine.UI;

    //The store modal (ModalTypes.AvatarBoostModal): boosts as prefab default; Setup picks boosts, merchandise or avatars.
    public class BoostModal : MonoBehaviour
    {
        public Text Title;
        public GameObject Boosts;
        public GameObject Avatars;
        public GameObject Merchandise;

        public void Setup(bool showBoosts, bool showMerchandise)
        {
            Boosts.SetActive(showBoosts);
            Merchandise.SetActive(!showBoosts && showMerchandise);
            Avatars.SetActive(!showBoosts && !showMerchandise);
            Title.text = showBoosts ? "BOOSTS" : showMerchandise ? "MERCHANDISE" : "AVATARS";
        }
    }
}
