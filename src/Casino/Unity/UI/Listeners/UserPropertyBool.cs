/*
 * Shows one of the user's bool properties on a label as "True" or "False" and updates the label
 * when the user data reports a change to that property.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Auth;

namespace Wellezo.Casino.Unity.UI.Listeners
{
    [RequireComponent(typeof(UILabel))]
    public class UserPropertyBool : Behavior
    {                
        public string propertyName;
        public UILabel label;
        
        private UserData userData;
        
        public void Awake()
        {
            AssertTrue(label != null, "this.label was null", "UserProperty");
            AssertTrue(!string.IsNullOrEmpty(propertyName), "this.propertyName was null or empty", "UserProperty");
            
            var user                = CasinoApp.instance.user;
            // If there is no user or user data at Awake, nothing is subscribed and the label keeps
            // its existing text.
            if (user != null
                && user.userData != null)
            {
                this.userData       = user.userData;
                this.userData.BoolInfoChanged += OnPlayerInfoChanged;
                
                bool value     = this.userData.GetBoolProperty(propertyName);
                label.text  = Convert.ToString(value);
            }
        }
        
        public void OnDestroy()
        {
            if (this.userData != null)
            {
                // Unsubscribes so the user data stops calling into this destroyed component.
                this.userData.BoolInfoChanged -= OnPlayerInfoChanged;
            }
        }
        
        public void OnPlayerInfoChanged(UserData user, string propertyName, bool oldValue, bool newValue)
        {
            // The parameter shadows the field, and only changes to the configured property update
            // the label.
            if (propertyName == this.propertyName)
            {
                label.text = Convert.ToString(newValue);
            }
        }
    }
}
