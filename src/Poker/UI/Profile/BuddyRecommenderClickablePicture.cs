/*
 * Holds one recommended buddy's identity and selection state for the recommender popup.
 * UpdateFromDictionary fills the identity from one buddy entry. Each press released over the
 * collider flips the selection, and the green check is then shown or hidden to match.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.Profile;

namespace Wellezo.Poker.UI.Profile
{
    public class BuddyRecommenderClickablePicture : Behavior
    {
        public Snid snid { get; private set; }
        public Uid uid { get; private set; }
        public bool isSelected { get; private set; }
        public string playerName { get; private set; }
        public int filterValue { get; private set; }

        [SerializeField]
        private GameObject greenCheckSprite;

        [SerializeField]
        protected Collider pictureCollider;
        private const string SnidKey = "sn";
        private const string UidKey = "uid";
        private const string FilterValueKey = "fv";
        private const string PlayerNameKey = "n";

        protected virtual void Awake()
        {
            // Every recommendation starts selected. The check sprite is only updated in OnPress,
            // so until the first press it keeps whatever state the scene gives it.
            isSelected = true;
        }

        protected virtual void OnPress(bool isDown)
        {
            // Without a collider a press never toggles selection, but the check sprite is still
            // refreshed.
            if (pictureCollider != null)
            {
                //toggle the selection only when the press was released over our collider
                if(!isDown && UnityExtensionMethods.DidPressStayInsideSelf(pictureCollider))
                {
                    isSelected = !isSelected;
                }
            }

            if (isSelected)
            {
                greenCheckSprite.SetActive(true);
            }
            else
            {
                greenCheckSprite.SetActive(false);
            }
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            // Called per slot by the popup, overwriting any earlier values.
            snid = new Snid(dictionary.GetIntStrict(SnidKey));
            uid = new Uid(dictionary.GetStringStrict(UidKey));
            filterValue = dictionary.GetIntStrict(FilterValueKey);
            playerName = dictionary.GetStringStrict(PlayerNameKey);
        }
    }
}
