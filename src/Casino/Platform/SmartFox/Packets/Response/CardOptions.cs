/*
 * Reads a "cardOptions" shout that holds a zid and a raw buddy-status string. The first read of
 * buddyRequestStatus turns the raw string into a BuddyRequestStatus and caches the result.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class CardOptions : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public static string Command = "cardOptions";

		public enum BuddyRequestStatus
		{
			PossibleBuddy,
			RequestIgnored,
			IgnoringAllRequests,
			Unknown
		};

		[SPath(RoomPacketElementIndex.Data)]
		public string zid;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public string rawBuddyRequestStatus;
		/// <summary>
		/// This is set once the status has been worked out, so later reads reuse
		/// internalBuddyRequestStatus without comparing the strings again.
		/// </summary>
		private bool isRawBuddyRequestParsed = false;

		private const string PossibleBuddy = "addBuddy";
		private const string RequestIgnored = "ignoreBuddy";
		private const string IgnoringAllRequests = "ignoreAllBuddy";

		private BuddyRequestStatus internalBuddyRequestStatus;
		public BuddyRequestStatus buddyRequestStatus
		{
			get
			{
				// Because the result is cached, changing rawBuddyRequestStatus after the first
				// read does not change the returned status.
				if (!isRawBuddyRequestParsed)
				{
					DetermineBuddyRequestStatus();
					isRawBuddyRequestParsed = true;
				}
				return internalBuddyRequestStatus;
			}
		}

		/// <summary>
		/// Compares the raw text exactly against the three constants. "ignoreBuddy" gives
		/// RequestIgnored, while null, empty or any other text gives Unknown.
		/// </summary>
		private void DetermineBuddyRequestStatus()
		{
			if (string.IsNullOrEmpty(rawBuddyRequestStatus))
			{
				internalBuddyRequestStatus = BuddyRequestStatus.Unknown;
			}
			else if (rawBuddyRequestStatus == PossibleBuddy)
			{
				internalBuddyRequestStatus = BuddyRequestStatus.PossibleBuddy;
			}
			else if (rawBuddyRequestStatus == RequestIgnored)
			{
				internalBuddyRequestStatus = BuddyRequestStatus.RequestIgnored;
			}
			else if(rawBuddyRequestStatus == IgnoringAllRequests)
			{
				internalBuddyRequestStatus = BuddyRequestStatus.IgnoringAllRequests;
			}
			else
			{
				internalBuddyRequestStatus = BuddyRequestStatus.Unknown;
			}
		}

		public override string commandKey
		{
			get { return Command; }
		}
	}
}
