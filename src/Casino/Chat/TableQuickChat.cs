/*
 * Loads the table quick-chat settings from the server through the AjaxFeature flow. GetRequest
 * builds the request, and ValidateResponse checks that the reply holds the config entry.
 * HandleSuccess or HandleFailure then ends with FinishInitialization. HandleSuccess turns the
 * server's macro lists into a dictionary keyed by Event and reads the side flag and the timeout.
 * GetMacros then hands callers copies of those lists, and the static EventsByName table links the
 * server's key names to Event values.
 */
using System.Collections.Generic;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Casino.Chat
{
    [PokerFeature(Name)]
    public sealed class TableQuickChat : AjaxFeature
	{
		public enum Event
		{
			FoldHandEnds,
			LoseShowdown,
			WinByFold,
			WinShowdown,
			FoldHandDoesNotEnd,
		}

        public const string Name = "feature.UnifiedClient.TableQuickChat";
		
		private const string MacrosKey = "m";
		private const string ConfigKey = "c";
		private const string SideKey = "s";
		private const string TimeoutKey = "t";
		/// <summary>
		/// Maps the camelCase keys used in the response to Event values; keys not in this table are
		/// ignored when parsing.
		/// </summary>
		private static readonly IDictionary<string, Event> EventsByName;
		
		public bool side { get; private set; }

		public long timeout { get; private set; }
		
		private IDictionary<Event, IList<string>> macros = new Dictionary<Event, IList<string>>();

		#region implemented abstract members of AjaxFeature
		protected override AjaxRequest GetRequest ()
		{
			return new TableQuickChatRequest();
		}

		protected override bool ValidateResponse (AjaxResponse response)
		{
			// Only the top-level config entry is checked here; the nested macro, side and timeout
			// entries are read in HandleSuccess.
			return response.responseData.Contains(ConfigKey);
		}
		#endregion

		public IList<string> GetMacros(Event evt)
		{
			IList<string> list;
			if (macros.TryGetValue(evt, out list))
			{
				// Returns a copy, so callers can change the list without touching the stored
				// macros. An event with no entry gets a new empty list.
				return new List<string>(list);
			}
			return new List<string>();
		}
		
		static TableQuickChat()
		{
			EventsByName = new Dictionary<string, Event>(5);
			EventsByName["foldHandEnds"] = Event.FoldHandEnds;
			EventsByName["loseShowdown"] = Event.LoseShowdown;
			EventsByName["winByFold"] = Event.WinByFold;
			EventsByName["winShowdown"] = Event.WinShowdown;
			EventsByName["foldHandDoesNotEnd"] = Event.FoldHandDoesNotEnd;
		}

		#region implemented abstract members of AjaxFeature

		protected override void HandleSuccess (AjaxResponse response)
		{
			CheckableDictionary config = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ConfigKey);
			// This local shadows the field of the same name, which is why the field is written as
			// this.macros below.
			CheckableDictionary macros = config.GetDictionaryCheckable<CheckableDictionary>(MacrosKey);
			// The stored dictionary is replaced before parsing, so an early return below leaves
			// only the events parsed up to that point.
			this.macros = new Dictionary<Event, IList<string>>(macros.keys.Count);
			foreach (string key in macros.keys)
			{
				Event evt;
				if (EventsByName.TryGetValue(key, out evt))
				{
					CheckableList list = macros.GetArrayCheckable<CheckableList>(key);
					// An empty list for any known event fails the whole feature, and side and
					// timeout keep their earlier values.
					if (list.Count == 0)
					{
						FinishInitialization(false);
						return;
					}
					IList<string> array = new List<string>(list.Count);
					for (int i = 0; i < list.Count; i++)
					{
						// Entries that are not strings come back as null and are dropped, so
						// ["gg", null, "nh"] becomes ["gg", "nh"].
						string value = list.GetString(i, null);
						if (value != null)
						{
							array.Add(value);
						}
					}
					this.macros[evt] = array;
				}
			}
			// A missing side flag falls back to false and a missing timeout falls back to 0.
			side = config.GetBool(SideKey, false);
			timeout = config.GetLong(TimeoutKey, 0L);
			FinishInitialization(true);
		}

		protected override void HandleFailure (AjaxResponse response)
		{
			FinishInitialization(false);
		}
		#endregion
	}
    
	public class TableQuickChatRequest : AjaxRequest
	{
		public TableQuickChatRequest ()
			:base("TableQuickChat_GetMacros")
		{}
	}
}
