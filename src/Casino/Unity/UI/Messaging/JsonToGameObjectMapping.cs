using System;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// Ties an object of a messaging popup to the server values named after a prefix: with prefix
    /// "title" the popup reads "titleTxt" (and "titleTxtCol") into the object's label, "titleImg"
    /// into its texture and, for a button, "titleAct" and "titleDest" for its press. An object
    /// that gets neither text nor image is removed.
    /// </summary>
    [Serializable]
    public class JsonToGameObjectMapping
    {
        public string prefix;

        public GameObject target;

        public bool isButton;
    }
}
