/*
 * Keeps the buddy's status and the table big blind received through data binding, and reports a
 * "join" counter for the private chat window built from them.
 */
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.SocialHub
{
	public class PrivateChatWindowBuddyInfoTracker : Behavior, IDictionaryDataBindingUpdater
	{
		private string buddyStatus;
		private string tableBigBlind;
		
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			buddyStatus = dictionary.GetString("playerStatus",string.Empty);
			tableBigBlind = dictionary.GetString("bigBlind",string.Empty);
		}

		public void TrackJoin()
		{
			string family = "social";
			string phylum = "chat_window";
			string action = "join";
			string genus = SocialHubZTrackUtil.PlayerStatus(buddyStatus);
			string species = tableBigBlind;
			
			// GetString defaults to an empty string, so species is non-null once
			// UpdateFromDictionary has run. Before that it is null, and the call is reported as
			// failed.
			if(genus != null &&  species != null)
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(family, species, phylum, action, genus);
			}
			else
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(family, species, phylum, action, genus);
			}
		}
	}
}
