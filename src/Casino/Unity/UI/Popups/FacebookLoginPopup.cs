/*
 * One-button popup that starts the Facebook login of a FacebookLogin component found on itself or
 * on a parent in Start.
 */
using UnityEngine;
using Wellezo.Poker.Auth.Unity;

namespace Wellezo.Casino.Unity.UI.Popups
{
    public class FacebookLoginPopup : OneButtonPopup
    {
        private FacebookLogin facebookLogin = null;

        public override void Start()
        {
            base.Start();
            
            facebookLogin = this.gameObject.GetComponentInParent<FacebookLogin>();
        }
        
        public void LoginButtonPressed()
        {
            // Pressing the button before Start has run, or without a FacebookLogin found, does
            // nothing.
            if(facebookLogin != null)
            {
                facebookLogin.StartLogin();
            }
        }
    }

}
