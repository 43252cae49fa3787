using UnityEngine;

namespace Wellezo
{
	public class PokerWebRequest : Zdk.UnityWebRequest
	{
		public PokerWebRequest() : base()
		{
			// Without levers, the multiplier keeps the value the base class set.
			if (Casino.CasinoApp.instance.levers != null)
			{
				hardTimeoutMultiplier = Casino.CasinoApp.instance.levers.Get<float>(Zdk.UnityWebRequest.HardTimeoutMultiplierName, 5.0f);
			}
		}
	}
}
