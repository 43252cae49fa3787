/*
 * A coroutine polls once per frame until the user's anonymous ID exists, then writes its zLiveId
 * into the label a single time.
 */
using System.Collections;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity.DataBinding;

namespace Wellezo.Casino.Unity.Debug
{
	public class AnonymousIdLabel : Behavior 
	{
		[SerializeField]
		private UILabel label = null;
		
		private void Awake()
		{
			AssertTrue(this.label != null, "Anonymous ID label is null.");
			StartCoroutine(WaitForAnonymousId());
		}
		
		private IEnumerator WaitForAnonymousId()
		{
			while (UserData.anonymousId == null)
			{
				// Resumes next frame. After the label is set, it is never updated again.
				yield return null;
			}

			this.label.text = string.Format("AnonymousID: {0}", UserData.anonymousId.zLiveId);
		}
	}
}
