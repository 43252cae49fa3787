/*
 * On start, writes the user's zid and zLiveId on two lines into this object's UILabel; nothing
 * changes if the label, user or user data is null.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Popups
{
    public class ShowUserInfoScript : Behavior
    {
        public void Start()
        {
            UILabel userLabel = gameObject.GetComponent<UILabel>();

            if (userLabel != null && CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null) {
                userLabel.text = "sn:uid=" + CasinoApp.instance.user.zid + "\nzid=" + CasinoApp.instance.user.userData.zLiveId;
            }
        }
    }
}
