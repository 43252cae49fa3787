/*
 * Builds the chat transcript as children of an NGUI UITable. Player bubbles, buddy bubbles, one
 * date separator per local day and a load-earlier button are each instantiated from a prefab,
 * filled by broadcasting "UpdateFromDictionary", and given a name built so that string order
 * follows timestamp and then id. Confirmed messages arrive one frame late through a coroutine and
 * are tracked by server id in chatMessages. Pending player messages are tracked by temporary id
 * until they are confirmed, rebuilt or removed. Every insertion schedules at most one table
 * reposition for the next frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.SocialHub
{
	public class PrivateChatWindow : Behavior
	{
		/// <summary>
		/// Decimal digits reserved for the temporary id in TransformMessageId. Temporary ids must
		/// stay below 100000 or they spill into the message-id digits.
		/// </summary>
		private const int TemporaryIdReservedDigits = 5;

		[SerializeField]
		private UIWidget playerChatMessagePrefab = null;
		
		[SerializeField]
		private UIWidget buddyChatMessagePrefab = null;

		[SerializeField]
		private UIWidget dateSeparatorPrefab = null;

		[SerializeField]
		private UIWidget loadEarlierButtonPrefab = null;
		
		[SerializeField]
		private UITable messageTable = null;

		[SerializeField]
		private GameObject leftAnchor = null;

		[SerializeField]
		private GameObject rightAnchor = null;

		[SerializeField]
		private TimestampLocalizationSettings dateSeparatorLocSettings = null;

		/// <summary>
		/// Highest server id passed to AddMessage so far. Pending messages borrow it so they sort
		/// after the newest confirmed message that has the same timestamp.
		/// </summary>
		private int lastMessageId = 0;
		/// <summary>
		/// Keyed by the temporary (client) id. An entry remains after a failed send so that a
		/// resend can find and remove the bubble.
		/// </summary>
		private readonly IDictionary<int, GameObject> pendingMessageGridObjects = new Dictionary<int, GameObject>();
		/// <summary>
		/// Set while a next-frame Reposition is queued, so that several additions in one frame
		/// cause only one layout pass.
		/// </summary>
		private bool isRepositionScheduled = false;
		/// <summary>
		/// Keyed by local midnight in Unix milliseconds, so there is one separator per local
		/// calendar day.
		/// </summary>
		private Dictionary<long, GameObject> dateSeparatorObjects = new Dictionary<long, GameObject>();
		/// <summary>
		/// The local date on which separator texts were last localized; a change triggers a refresh
		/// in AddDateSeparator.
		/// </summary>
		private System.DateTime todayLocalDate;
		private GameObject loadEarlierButton;
		/// <summary>
		/// Keyed by server message id; AddMessage and ConfirmPendingPlayerMessage use it to avoid
		/// showing the same message twice.
		/// </summary>
		private Dictionary<int, GameObject> chatMessages = new Dictionary<int, GameObject>();

		private void Awake()
		{
			AssertTrue(playerChatMessagePrefab != null, "playerChatMessagePrefab is not set");
			AssertTrue(buddyChatMessagePrefab != null, "buddyChatMessagePrefab is not set");
			AssertTrue(dateSeparatorPrefab != null, "dateSeparatorPrefab is not set");
			AssertTrue(messageTable != null, "messageTable is not set");
			AssertTrue(leftAnchor != null, "leftAnchor is not set");
			AssertTrue(rightAnchor != null, "rightAnchor is not set");
			AssertTrue(dateSeparatorLocSettings != null, "dateSeparatorLocSettings is not set.");

			// Anchors are set on the prefabs themselves, so every instance created in
			// SetupNewMessage starts out already anchored to the two side objects.
			AssignAnchors(playerChatMessagePrefab);
			AssignAnchors(buddyChatMessagePrefab);
			AssignAnchors(dateSeparatorPrefab);
			AssignAnchors(loadEarlierButtonPrefab);

			todayLocalDate = System.DateTime.Now.Date;
		}
		
		private void AssignAnchors(UIWidget widget)
		{
			// Allow relative movement for manual "gluing" of the messages on the left or right sides of the grid.
			widget.leftAnchor.Set(leftAnchor.transform);
			// A relative value of 0.5 ties the edge to the horizontal middle of its anchor object
			// rather than to its left or right side.
			widget.leftAnchor.relative = 0.5f;
			widget.rightAnchor.Set(rightAnchor.transform);
			widget.rightAnchor.relative = 0.5f;
		}

		private void OnDestroy()
		{
			// Drops any RepositionGrid callback still queued for this object, so it cannot run
			// after the table is destroyed.
			CasinoUtility.CancelInvokeByRequester(this);
		}

		private void OnDisable()
		{
			// Stops pending AddMessage coroutines; a message still waiting for its one-frame delay
			// is not added.
			this.StopAllCoroutines();
		}

		public void AddPlayerMessage(int messageId, long timestamp, CheckableDictionary messageInfo)
		{
			// Display is deferred one frame through AddMessage; the server id is recorded in
			// lastMessageId immediately.
			StartCoroutine(AddMessage(playerChatMessagePrefab, messageId, timestamp, messageInfo));
		}

		public void AddBuddyMessage(int messageId, long timestamp, CheckableDictionary messageInfo)
		{
			StartCoroutine(AddMessage(buddyChatMessagePrefab, messageId, timestamp, messageInfo));
		}

		/// <summary>
		/// Unlike confirmed messages, a pending bubble is created immediately. Example: with
		/// lastMessageId 12, temporary id 3 and timestamp t, the name is t padded to 13 digits
		/// followed by "_000000001200003".
		/// </summary>
		public void AddPendingPlayerMessage(int temporaryId, long timestamp, CheckableDictionary messageInfo)
		{
			AddDateSeparator(timestamp);
			pendingMessageGridObjects[temporaryId] = SetupNewMessage(playerChatMessagePrefab, MessageName(lastMessageId, temporaryId, timestamp), messageInfo);
		}
		
		/// <summary>
		/// Moves the pending bubble under its server id and keeps its temporary-based name, so it
		/// does not move. If a bubble for that id already exists (for example, one delivered by the
		/// feed), that bubble is destroyed in favour of the pending one. Unknown temporary ids are
		/// ignored.
		/// </summary>
		public void ConfirmPendingPlayerMessage(int temporaryId, int messageId)
		{
			GameObject pendingGridObject = null;
			if (pendingMessageGridObjects.TryGetValue(temporaryId, out pendingGridObject))
			{
				GameObject existingGridObject;
				if (chatMessages.TryGetValue(messageId, out existingGridObject))
				{
					DestroyImmediate(existingGridObject);
					RepositionGrid();
				}
				chatMessages[messageId] = pendingGridObject;
				pendingMessageGridObjects.Remove(temporaryId);
			}
		}

		/// <summary>
		/// Rebuilds the bubble from new data under the same name, so its place in the table stays
		/// the same. On success the temporary id is forgotten. On failure the new object stays
		/// registered so that RemovePendingPlayerMessage can find it later.
		/// </summary>
		public void ConfirmPendingPlayerMessage(int temporaryId, CheckableDictionary messageInfo, bool wasSuccess)
		{
			GameObject pendingGridObject = null;
			if (!pendingMessageGridObjects.TryGetValue(temporaryId, out pendingGridObject))
			{
				Singleton<Log>.instance.Error("ConfirmPendingPlayerMessage - no pendingMessage with temporaryId={0}", temporaryId);
			}
			else if (pendingGridObject == null)
			{
				// A destroyed object compares equal to null in Unity, so the stale entry is
				// dropped without rebuilding anything.
				pendingMessageGridObjects.Remove(temporaryId);
			}
			else
			{
				string pendingName = pendingGridObject.name;
				// Destroy takes effect at the end of the frame, so for that frame the old and new
				// bubbles briefly share the same name.
				Destroy(pendingGridObject);
				GameObject grid = SetupNewMessage(playerChatMessagePrefab, pendingName, messageInfo);
				if (wasSuccess)
				{
					pendingMessageGridObjects.Remove(temporaryId);
				}
				else
				{
					pendingMessageGridObjects[temporaryId] = grid;
				}
			}
		}

		/// <summary>
		/// Destroys the bubble and forgets its temporary id; a missing or already destroyed entry
		/// is logged instead.
		/// </summary>
		public void RemovePendingPlayerMessage(int temporaryId)
		{
			GameObject pendingGridObject = null;
			if (!pendingMessageGridObjects.TryGetValue(temporaryId, out pendingGridObject))
			{
				Singleton<Log>.instance.Error("ConfirmPendingPlayerMessage - no pendingMessage with temporaryId={0}", temporaryId);
			}
			else if (pendingGridObject == null)
			{
				Singleton<Log>.instance.Error("ConfirmPendingPlayerMessage - null message GameObject for temporaryId={0}", temporaryId);
				pendingMessageGridObjects.Remove(temporaryId);
			}
			else
			{
				Destroy(pendingGridObject);
				pendingMessageGridObjects.Remove(temporaryId);
			}
		}

		public void AddLoadEarlierButton(CheckableDictionary messageInfo)
		{
			RemoveLoadEarlierButton();
			// The name is thirteen zeros followed by "_" and fifteen zeros, which sorts before any
			// name that begins with a real timestamp, so the button sits above all messages and
			// separators.
			loadEarlierButton = SetupNewMessage(loadEarlierButtonPrefab, MessageName(0, 0, 0), messageInfo);
		}

		public void UpdateLoadEarlierButton(CheckableDictionary messageInfo)
		{
			if (loadEarlierButton != null)
			{
				// BroadcastMessage reaches the button root and every child, so any bound component
				// can read the new state.
				loadEarlierButton.BroadcastMessage("UpdateFromDictionary", messageInfo, SendMessageOptions.DontRequireReceiver);
			}
		}

		public void RemoveLoadEarlierButton()
		{
			if (loadEarlierButton != null)
			{
				Destroy(loadEarlierButton);
			}
		}
		
		/// <summary>
		/// The id is recorded before the yield, so pending messages added in the same frame already
		/// sort after it. After one frame the message is skipped if a live bubble with that id
		/// exists; an entry whose object has been destroyed is replaced.
		/// </summary>
		private IEnumerator AddMessage(UIWidget messageBoundWidget, int messageId, long timestamp, CheckableDictionary messageInfo)
		{
			UpdateLastMessageId(messageId);
			
			yield return null;

			GameObject existingGridObject;
			if (chatMessages.TryGetValue(messageId, out existingGridObject) && existingGridObject != null)
			{
				yield break;
			}

			AddDateSeparator(timestamp);
			chatMessages[messageId] = SetupNewMessage(messageBoundWidget, MessageName(messageId, 0, timestamp), messageInfo);
		}

		private void UpdateLastMessageId(int messageId)
		{
			// Only raises the value; a lower or repeated id leaves it unchanged.
			if (lastMessageId < messageId)
			{
				lastMessageId = messageId;
			}
		}
		
		// Turn (12,3) into a number of the form 1200003
		// This allows sorting by message id first (leftmost digits), and by temporaryId next
		private long TransformMessageId(int messageId, int temporaryId)
		{
			// Uses long because shifting by five digits overflows int for large ids. For example,
			// 2147483647 times 100000 does not fit in an int but does fit in a long.
			long value = messageId;
			for (int i = 0 ; i < TemporaryIdReservedDigits ; i++)
			{
				value *= 10;
			}
			return value + temporaryId;
		}

		// Opaque message name creator for sorting by timestamp first, then by transformed message id.
		private string MessageName(int messageId, int temporaryId, long timestamp)
		{
			// Zero padding to 13 and 15 digits makes string order match numeric order for
			// non-negative values within those widths. For example, timestamp 1700000000000 with
			// id 12 gives "1700000000000_000000001200000".
			return string.Format("{0:D13}_{1:D15}", timestamp, TransformMessageId(messageId, temporaryId));
		}

		private void AddDateSeparator(long timestamp)
		{
			// Rounds the message time down to local midnight and converts it back to milliseconds,
			// so every message from the same local day maps to one key. The separator's name is
			// that 13-digit value alone, which sorts before every message name from that day.
			long localThisDateInMs = timestamp.FromUnixTimeInMilliseconds().ToLocalTime().Date.ToUnixTimeInMilliseconds();

			if (dateSeparatorObjects.ContainsKey(localThisDateInMs))
			{
				// Do nothing, separator is already added
				return;
			}

			CheckableDictionary newMessageInfo = new CheckableDictionary(
				new Dictionary<string, object>(1)
				{
					{"dateSeparatorText",  dateSeparatorLocSettings.LocalizeTimestamp(localThisDateInMs)}
				});
			dateSeparatorObjects.Add(localThisDateInMs, SetupNewMessage(dateSeparatorPrefab, localThisDateInMs.ToString("D13"), newMessageInfo));

			// Notice "relativeDate" mark messages, "today" until midnight passes, then they update to "yesterday".
			System.DateTime dateNow = System.DateTime.Now.Date;
			// The refresh below only runs when a new separator is created, that is, when a message
			// lands on a day that has no separator yet.
			if (todayLocalDate == dateNow)
			{
				return;
			}
			todayLocalDate = dateNow;

			foreach (KeyValuePair<long, GameObject> pair in dateSeparatorObjects)
			{
				CheckableDictionary each_separator = new CheckableDictionary(
					new Dictionary<string, object>(1)
					{
						{"dateSeparatorText",  dateSeparatorLocSettings.LocalizeTimestamp(pair.Key)}
					});
				// Re-localizes every separator from its stored key, so labels that depend on the
				// current date pick up the new day.
				pair.Value.transform.SendMessage("UpdateFromDictionary", each_separator, SendMessageOptions.DontRequireReceiver);
				pair.Value.transform.BroadcastMessage("UpdateFromDictionary", each_separator, SendMessageOptions.DontRequireReceiver);
			}
		}

		#region UITable methods

		private GameObject SetupNewMessage(UIWidget messagePrefab, string name, CheckableDictionary messageInfo)
		{
			// Instantiates the prefab as a child of the table, copying the anchors set in
			// AssignAnchors.
			GameObject instance = NGUITools.AddChild(messageTable.gameObject, messagePrefab.gameObject);
			UIWidget widget = instance.GetComponent<UIWidget>();
			if (widget != null)
			{
				// Re-resolves the copied anchors on the new instance and applies them right away.
				widget.ResetAnchors();
				widget.UpdateAnchors();
			}

			instance.transform.SendMessage("UpdateFromDictionary", messageInfo, SendMessageOptions.DontRequireReceiver);
			instance.transform.BroadcastMessage("UpdateFromDictionary", messageInfo, SendMessageOptions.DontRequireReceiver);

			// The name is set after binding and before reposition, because the name is what orders
			// the entry in the table.
			instance.name = name;
			RepositionGrid();

			return instance;
		}

		/// <summary>
		/// Coalesces requests: the first call in a frame queues a single Reposition, and later
		/// calls in that frame do nothing until it runs.
		/// </summary>
		private void RepositionGrid()
		{
			if (!isRepositionScheduled)
			{
				isRepositionScheduled = true;
				CasinoUtility.InvokeOnNextFrame(this, () =>
				                                {
					isRepositionScheduled = false;
					messageTable.Reposition();
				});
			}
		}

		#endregion
	}
}
