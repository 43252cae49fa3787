/*
 * Builds a WARNING_ACKNOWLEDGEMENT request that adds no parameters of its own.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests
{
	public class WarningAcknowledgement : EPRequest
	{
		public WarningAcknowledgement() : base("WARNING_ACKNOWLEDGEMENT")
		{

		}
	}
}
