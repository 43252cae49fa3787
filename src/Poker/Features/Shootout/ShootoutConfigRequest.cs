using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Shootout
{
	/// <summary>
	/// Request for the Tournaments_ShootoutConfig endpoint.
	/// </summary>
	public class ShootoutConfigRequest : AjaxRequest
	{
		public ShootoutConfigRequest() : base("Tournaments_ShootoutConfig")
		{
		}
	}
}
