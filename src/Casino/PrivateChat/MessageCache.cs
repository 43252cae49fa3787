/*
 * Caches each conversation's recent private messages as JSON under the temporary cache path, with
 * one folder per user and an in-memory layer in front. AddMessages merges incoming messages by id,
 * keeps only the newest maxCachedMessages, and saves them with a flag saying older messages exist.
 * The read methods return the tail of that stored list, which SaveMessages writes in ascending id
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// Allows the caller to cache the messages for each conversation on the local device.
	/// </summary>
	internal sealed class MessageCache
	{
		private readonly ITypedStorage<long, MessageCollection> messageStorage;
		private readonly int maxCachedMessages;
		private const string MessageIdKeyPrefix = "PrivateChat_LastMessageId_";

		public MessageCache(string zid, int maxCachedMessages)
		{
			if (string.IsNullOrEmpty(zid))
			{
				throw new ArgumentException("Zid is null");
			}

			if (maxCachedMessages < 0)
			{
				throw new ArgumentOutOfRangeException("Max cached messages is negative");
			}

			// Each user gets a separate folder, and each conversation is stored under its id
			// converted to a string.
			string path = Path.Combine(Application.temporaryCachePath, "PrivateChat_Cache/" + zid);
			messageStorage =
				new CachedTypedStorage<long, MessageCollection>(
				new TypedFileJsonStorage<long, MessageCollection>(
					path,
					MessageCollection.FromDictionary,
					zLiveId => zLiveId.ToString()));

			this.maxCachedMessages = maxCachedMessages;
		}

		public int GetFirstMessageId(long zLiveId)
		{
			var messages = GetMessages(zLiveId);
			// Ids are the sort keys, so index 0 holds the lowest id and the last index the
			// highest; an empty conversation gives 0.
			return messages.Count > 0 ? (int)messages.GetKey(0) : 0;
		}

		public int GetLastMessageId(long zLiveId)
		{
			var messages = GetMessages(zLiveId);
			return messages.Count > 0 ? (int)messages.GetKey(messages.Count - 1) : 0;
		}

		public void AddMessages(long zLiveId, IList<PrivateChatMessage> messages, bool? hasEarlier = null)
		{
			var messageObjects = GetMessages(zLiveId);
			// A null hasEarlier keeps the flag already stored.
			bool hasEarlierMessages = hasEarlier ?? GetMessageCollection(zLiveId).hasEarlierMessages;
			foreach (var message in messages)
			{
				// Indexing by id makes a message that arrives again replace its cached copy
				// instead of adding a second one.
				messageObjects[message.messageId] = message;
			}

			// Drops the lowest ids first and records that earlier messages exist. With a limit of
			// 3, ids 1,2,3 plus a new 4 leave 2,3,4 and a true flag; a limit of 0 empties the
			// conversation.
			while (messageObjects.Count > maxCachedMessages && messageObjects.Count > 0)
			{
				messageObjects.RemoveAt(0);
				hasEarlierMessages = true;
			}

			SaveMessages(zLiveId, messageObjects.GetValueList(), hasEarlierMessages);
		}

		public void ClearMessages(long zLiveId)
		{
			// Also resets the earlier-messages flag to false.
			messageStorage.Set(zLiveId, MessageCollection.Empty);
		}

		private void SaveMessages(long zLiveId, IList messages, bool hasEarlierMessages)
		{
			IList<PrivateChatMessage> messageList = new List<PrivateChatMessage>(messages.Count);
			foreach (PrivateChatMessage message in messages)
			{
				messageList.Add(message);
			}

			var messageCollection = new MessageCollection(messageList, hasEarlierMessages);
			messageStorage.Set(zLiveId, messageCollection);
		}

		/// <summary>
		/// SortedList.Add throws on a repeated id; saved lists come from a SortedList's values, so
		/// their ids are unique.
		/// </summary>
		private SortedList GetMessages(long zLiveId)
		{
			var sortedMessages = new SortedList();
			var collection = GetMessageCollection(zLiveId);
			foreach (var message in collection.messages)
			{
				sortedMessages.Add(message.messageId, message);
			}

			return sortedMessages;
		}

		public IList<PrivateChatMessage> GetMessages(long zLiveId, int messageCount, out bool hasEarlierMessages)
		{
			var collection = GetMessageCollection(zLiveId);
			hasEarlierMessages = collection.hasEarlierMessages;

			var messageObjects = collection.messages;
			return Skip(messageObjects, messageCount);
		}

		public IList<PrivateChatMessage> GetMessages(long zLiveId, int messageCount)
		{
			var messages = GetMessageCollection(zLiveId).messages;
			return Skip(messages, messageCount);
		}

		/// <summary>
		/// Returns the newest messageCount entries. With 5 stored and a count of 2, 3 are skipped;
		/// a count at or above the size returns every message.
		/// </summary>
		private IList<PrivateChatMessage> Skip(IList<PrivateChatMessage> messages, int messageCount)
		{
			var skip = Math.Max(0, messages.Count - messageCount);
			return messages.Skip(skip).ToList();
		}

		private MessageCollection GetMessageCollection(long zLiveId)
		{
			return messageStorage.Get(zLiveId) ?? MessageCollection.Empty;
		}
	}
}
