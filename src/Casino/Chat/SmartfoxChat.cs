/*
 * Connects chat to the active SmartFox session. Outgoing public messages are checked,
 * entity-encoded and sent as packets, and incoming "pubMsg" packets are classified, decoded and
 * broadcast. Init attaches the packet handler and follows session replacements; Dispose detaches
 * both. Chat macros come from a GetChatInfoRequest, and both HandleSuccess and HandleFailure
 * finish initialization. Muting is passed to the cached MutedUsers feature.
 */
#define CASINO_LOG
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Smartfox;

namespace Wellezo.Casino.Chat
{
	[CasinoFeature(Name)]
	public class SmartfoxChat : Chat
	{
		private const char DisplayAmpersand = '&';
		private const char DisplayLessThan = '<';
		private const char DisplayGreaterThan = '>';
		private const char DisplayQuote = '"';
		private const char DisplayApostrophe = '\'';

		/// <summary>
		/// EncodeString writes these entity forms and smartfoxToDisplay maps them back, so both
		/// must cover the same five characters.
		/// </summary>
		private const string SmartfoxAmpersand = "&amp;";
		private const string SmartfoxLessThan = "&lt;";
		private const string SmartfoxGreaterThan = "&gt;";
		private const string SmartfoxQuote = "&quot;";
		private const string SmartfoxApostrophe = "&apos;";
		
		/// <summary>
		/// DecodeMessage reads everything from '&amp;' through the next ';' as one entity.
		/// </summary>
		private const char SmartfoxStartCharacter = '&';
		private const char SmartfoxEndCharacter = ';';
		
		private const char UnknownDisplayCharacter = '?';
		
		/// <summary>
		/// A raw '&gt;' as the first character of an incoming message marks it as a moderator
		/// message.
		/// </summary>
		private const char ModeratorMessagePrefix = '>';
		/// <summary>
		/// A recipient id of 0 means a message has no private recipient.
		/// </summary>
		private const int InvalidPrivateMessageRecipientId = 0;
		private const int LobbyRoomId = 1;
		private const string MacrosKey = "macros";
		
		/// <summary>
		/// Admin text arrives as fixed English. GetLocalizedAdminMessage needs an exact match
		/// against one of these strings to pick a localization token; any other wording is shown in
		/// English.
		/// </summary>
		private static readonly AdminMessage[] AdminMessages =
		{
			new AdminMessage("You're sending too many chat messages and will be kicked out if you continue.", "chat.message.warning.tooManyMessages"),
			new AdminMessage("You are being kicked from the room for sending too many chat messages.", "chat.message.kickMessage.tooManyMessages"),
			new AdminMessage("Stop Flooding! You have been banned for one hour.", "chat.message.banMessage.tooManyMessages"),
			new AdminMessage("No swearing!", "chat.message.warning.noSwearing"),
			new AdminMessage("You've been warned! No swearing! Now you're kicked!", "chat.message.kickMessage.noSwearing"),
			new AdminMessage("Stop swearing! You're being banned!", "chat.message.banMessage.noSwearing"),
			new AdminMessage("You have been banned!", "chat.message.banMessage.youHaveBeenBanned"),
			new AdminMessage("This server will reboot in 30 minutes. Please finish your current game, then select another casino from the lobby.", "chat.message.rebootWarnMessage.30"),
			new AdminMessage("This server will reboot in 20 minutes. Please finish your current game, then select another casino from the lobby.", "chat.message.rebootWarnMessage.20"),
			new AdminMessage("This server will reboot in 10 minutes. Please go to the lobby and select another casino.", "chat.message.rebootWarnMessage.10"),
			new AdminMessage("Server will reboot in 5 minutes. Please go to the lobby and select another casino.", "chat.message.rebootWarnMessage.5"),
			new AdminMessage("Server will reboot in 3 minutes. Please go to the lobby and select another casino.", "chat.message.rebootWarnMessage.3"),
			new AdminMessage("Server will reboot in 2 minutes. Please go to the lobby and select another casino.", "chat.message.rebootWarnMessage.2"),
			new AdminMessage("Server will reboot in 1 minute. Please go to the lobby and select another casino.", "chat.message.rebootWarnMessage.1"),
			new AdminMessage("This server will shutdown in 60 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.60"),
			new AdminMessage("This server will shutdown in 30 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.30"),
			new AdminMessage("This server will shutdown in 10 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.10"),
			new AdminMessage("Server will shutdown in 5 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.5"),
			new AdminMessage("Server will shutdown in 3 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.3"),
			new AdminMessage("Server will shutdown in 2 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.2"),
			new AdminMessage("Server will shutdown in 1 minutes. Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.1"),
			new AdminMessage("Server is shutting down now... Please go to the lobby and select another casino.", "chat.message.shutdownWarnMsg.0")
		};

		/// <summary>
		/// Built in Init and used by DecodeMessage.
		/// </summary>
		private Dictionary<string, char> smartfoxToDisplay;
		public const string Name = "UnifiedChat";
		private const string DealerChatSeperator = " ";
		public List<string> chatMacros = new List<string>(); 

		private struct AdminMessage
		{
			public string englishMessage;
			public string localizationToken;
			public AdminMessage(string englishMessage, string localizationToken)
			{
				this.englishMessage = englishMessage;
				this.localizationToken = localizationToken;
			}
		}

		protected override void Init()
		{
			// Without an active session, Init stops early: no handler, no session-change
			// subscription, no decode table, no MutedUsers request, and base.Init is not called.
			SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;
			if(session == null)
			{
				Log.instance.Error("Smartfox chat is being initialized but there is not active smartfox session.  This is likely unintended.");
				FinishInitialization(false, true);
				return;
			}
			else
			{
				AddHandlersToSmartfoxSession(session);
			}
			
			// Moves the packet handler to each replacement session so incoming messages keep
			// arriving.
			SmartfoxConnectionManager.instance.newActiveSession += NewSmartfoxSession;
			
			smartfoxToDisplay = new Dictionary<string, char>();
			smartfoxToDisplay.Add(SmartfoxAmpersand, DisplayAmpersand);
			smartfoxToDisplay.Add(SmartfoxLessThan, DisplayLessThan);
			smartfoxToDisplay.Add(SmartfoxGreaterThan, DisplayGreaterThan);
			smartfoxToDisplay.Add(SmartfoxQuote, DisplayQuote);
			smartfoxToDisplay.Add(SmartfoxApostrophe, DisplayApostrophe);

			// The MuteUser, UnmuteUser and IsUserMuted methods below look this feature up with
			// GetCached.
			CasinoApp.instance.features.Request<MutedUsers>(false);
			
			base.Init();
		}
		
		protected override void Dispose(bool isDisposing)
		{
			SmartfoxConnectionManager.instance.newActiveSession -= NewSmartfoxSession;
			
			SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;
			if(session != null)
			{
				RemoveHandlersFromSmartfoxSession(session);
			}

			base.Dispose(isDisposing);
		}
		
		protected override AjaxRequest GetRequest()
		{
			GetChatInfoRequest request = new GetChatInfoRequest();
			return request;
		}

		protected override bool ValidateResponse(AjaxResponse response)
		{	
			// A response is valid only if it succeeded with data and holds a non-empty "macros"
			// array.
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			
			CheckableList macros = response.responseData.GetArrayCheckable<CheckableList>(MacrosKey);
			if (macros == null || macros.Count <= 0)
			{
				return false;
			}
			return true;
		}

		protected override void HandleFailure(AjaxResponse response)
		{
			Log.instance.Error("Could not retrieve chat macros, request failed");
			// Initialization still finishes without macros, so chatMacros keeps its previous
			// contents.
			FinishInitialization(true);
		}

		protected override void HandleSuccess(AjaxResponse response)
		{
			CheckableList macros = response.responseData.GetArrayCheckable<CheckableList>(MacrosKey);
			// The list is replaced, not cleared, and each entry is read with string.Empty passed
			// as the fallback value.
			chatMacros = new List<string>();
			int macrosCount = macros.Count;
			for (int i = 0; i < macrosCount; ++i)
			{
				chatMacros.Add(macros.GetString(i, string.Empty));
			}
			
			FinishInitialization(true);
		}
		
		/// <summary>
		/// A message needs an active session. Public is refused in the lobby room, Private needs a
		/// nonzero recipient, and Dealer, Moderator and Admin are refused. Any other type passes.
		/// </summary>
		protected override bool IsMessageValid(ChatMessage message)
		{
			if (message == null)
			{
				Log.instance.Error("Smartfox Chat: Trying to send a null message!");
				return false;
			}
			
			SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;

			if (session == null)
			{
				Log.instance.Error("Smartfox Chat: Trying to send a message with no active session!");
				return false;
			}
			
			switch (message.type)
			{
				case ChatMessage.MessageType.Public:
					if (session.roomId == LobbyRoomId)
					{
						Log.instance.Error("Smartfox Chat: Trying to send a public message from the lobby");	
						return false;
					}
					break;
				case ChatMessage.MessageType.Private:
					if (message.recipientUserId == InvalidPrivateMessageRecipientId)
					{
						Log.instance.Error("Smartfox Chat: Trying to send a private message without a recipient");	
						return false;
					}
					break;
				case ChatMessage.MessageType.Dealer:
				case ChatMessage.MessageType.Moderator:
				case ChatMessage.MessageType.Admin:
					Log.instance.Error("Smartfox Chat: Cannot send a message of type {0}", message.type);	
					return false;
				default:
					break;
			}
			
			return true;
		}
		
		protected override ChatMessage FormatMessage(ChatMessage message)
		{
			// The text is replaced on the caller's own object, which is then returned.
			message.text = EncodeString(message.text);
			return message;
		}

		protected override void TransmitMessage(ChatMessage message)
		{	
			// Only Public produces a packet; every other type is logged and not sent.
			switch (message.type)
			{
			case ChatMessage.MessageType.Public:
				PubMessage pubMessage = new PubMessage();
				pubMessage.message = message.text;
			
				SmartfoxConnectionManager.instance.SendMessage(pubMessage);
				break;
			default:
				Log.instance.Error("Only public messages are supported");
				break;
			}
		}
		
		/// <summary>
		/// Both helpers ignore null, so a null old or new session is handled.
		/// </summary>
		private void NewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			RemoveHandlersFromSmartfoxSession(oldSession);
			AddHandlersToSmartfoxSession(newSession);	
		}
		
		private void AddHandlersToSmartfoxSession(SmartfoxSession session)
		{
			if(session != null)
			{
				session.AddResponseHandler("pubMsg", SmartfoxPacketHandler);
			}
		}
		
		private void RemoveHandlersFromSmartfoxSession(SmartfoxSession session)
		{
			if(session != null)
			{
				session.RemoveResponseHandler("pubMsg", SmartfoxPacketHandler);
			}
		}
		
		/// <summary>
		/// Only sender id and text are copied, so recipientId stays 0 and MessageReceived never
		/// reclassifies these messages as Private.
		/// </summary>
		private void SmartfoxPacketHandler(string commandKey, Wellezo.Casino.Platform.SmartFox.ISmartFoxPacket packet)
		{
			if (commandKey == "pubMsg")
			{
				Wellezo.Casino.Platform.SmartFox.Packets.Response.PubMessage message = packet as Wellezo.Casino.Platform.SmartFox.Packets.Response.PubMessage;
				MessageReceivedEventArgs eventArgs = new MessageReceivedEventArgs();
				eventArgs.senderId = int.Parse(message.userId);
				eventArgs.message = message.message;
				MessageReceived(eventArgs);
			}
		}
		
		/// <summary>
		/// Escapes characters one at a time. For example, "Tom &amp; Jerry's" becomes "Tom
		/// &amp;amp; Jerry&amp;apos;s". Other characters, ';' included, are copied unchanged.
		/// </summary>
		private string EncodeString(string message)
		{
			StringBuilder stringBuilder = new StringBuilder();
			
			foreach (char c in message)
			{
				switch (c)
				{
				case DisplayAmpersand:
					stringBuilder.Append(SmartfoxAmpersand);
					break;
				case DisplayLessThan:
					stringBuilder.Append(SmartfoxLessThan);
					break;
				case DisplayGreaterThan:
					stringBuilder.Append(SmartfoxGreaterThan);
					break;
				case DisplayQuote:
					stringBuilder.Append(SmartfoxQuote);
					break;
				case DisplayApostrophe:
					stringBuilder.Append(SmartfoxApostrophe);
					break;
				default:
					stringBuilder.Append(c);
					break;
				}
			}
			
			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Reverses EncodeString by looking up each '&amp;'…';' run as a whole. "a&amp;lt;b"
		/// becomes "a&lt;b", an unknown entity such as "&amp;nbsp;" becomes a single '?', and a
		/// '&amp;' with no later ';' empties the whole result.
		/// </summary>
		private string DecodeMessage(string message)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < message.Length; ++i)
			{
				if (message[i] == SmartfoxStartCharacter)
				{
					StringBuilder optCandidate = new StringBuilder();
					// The loop stops on the ';', so the outer ++i resumes just after the entity.
					while (i < message.Length && message[i] != SmartfoxEndCharacter)
					{
						optCandidate.Append(message[i]);
						++i;	
					}
					if (i >= message.Length)
					{
						Log.instance.Error("Error: Malformed chat message from smartfox: {0}", message);
						// The empty result makes MessageReceived drop the message.
						return string.Empty;
					}
					
					optCandidate.Append(message[i]);
					
					string parsedCandidate = optCandidate.ToString();
					if (smartfoxToDisplay.ContainsKey(parsedCandidate))
					{
						stringBuilder.Append(smartfoxToDisplay[optCandidate.ToString()]);
					}
					else
					{
						stringBuilder.Append(UnknownDisplayCharacter);
					}
				}
				else
				{
					stringBuilder.Append(message[i]);
				}
			}
			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Matching is an exact, case-sensitive Equals over the table; text with no match is logged
		/// and returned unchanged.
		/// </summary>
		private string GetLocalizedAdminMessage(string message)
		{
			foreach (AdminMessage adminMessage in AdminMessages)
			{
				if (adminMessage.englishMessage.Equals(message))
				{
					return Localization.Manager.instance.Localize(adminMessage.localizationToken);
				}
			}
			Log.instance.Error("Smartfox Chat: Unable to find translation for admin message: {0}", message);
			return message;
		}
		
		/// <summary>
		/// Goes straight to dealer listeners, with no decoding and no empty check.
		/// </summary>
		public void ShowDealerMessage(string message)
		{
			BroadcastDealerMessageReceived(message);
		}

		public void AddDealerChatSeparator()
		{
			ShowDealerMessage(DealerChatSeperator);
		}
		
		/// <summary>
		/// Order matters here. Admin is checked first and localized; otherwise a leading '&gt;' is
		/// stripped and marks Moderator; otherwise a nonzero recipient marks Private; otherwise the
		/// incoming type is kept. The '&gt;' test runs before decoding, and EncodeString turns
		/// every typed '&gt;' into "&amp;gt;". Decoding then runs for every type, including
		/// localized admin text.
		/// </summary>
		public void MessageReceived(MessageReceivedEventArgs eventArgs)
		{
			if (string.IsNullOrEmpty(eventArgs.message))
			{
				return;
			}
			if (eventArgs.messageType == ChatMessage.MessageType.Admin)
			{
				eventArgs.message = GetLocalizedAdminMessage(eventArgs.message);
			}
			else if (eventArgs.message[0] == ModeratorMessagePrefix)
			{
				eventArgs.message = eventArgs.message.Substring(1);
				eventArgs.messageType = ChatMessage.MessageType.Moderator;
			}
			else if (eventArgs.recipientId != InvalidPrivateMessageRecipientId)
			{
				eventArgs.messageType = ChatMessage.MessageType.Private;
			}

            eventArgs.message = DecodeMessage(eventArgs.message);

			// Messages that decode to an empty string, malformed ones included, are dropped.
			// Dealer messages go to the dealer broadcast and all others to the general one.
			if (eventArgs.message.Length > 0)
			{
				if (eventArgs.messageType == ChatMessage.MessageType.Dealer)
				{
					BroadcastDealerMessageReceived(eventArgs.message);
				}
				else
				{
					BroadcastMessageReceived(eventArgs);
				}
			}
		}
		
		/// <summary>
		/// Does nothing while MutedUsers is not cached.
		/// </summary>
		public void MuteUser(string obfuscatedUid)
		{
			MutedUsers users = CasinoApp.instance.features.GetCached<MutedUsers>();
			if (users != null)
			{
				users.MuteUser(obfuscatedUid);
			}
		}
		
		public void UnmuteUser(string obfuscatedUid)
		{
			MutedUsers users = CasinoApp.instance.features.GetCached<MutedUsers>();
			if (users != null)
			{
				users.UnmuteUser(obfuscatedUid);
			}
		}
		
		public bool IsUserMuted(string obfuscatedUid)
		{
			MutedUsers users = CasinoApp.instance.features.GetCached<MutedUsers>();
			// Reports not muted when MutedUsers is not cached.
			return users != null ? users.IsUserMuted(obfuscatedUid) : false;
		}
	}
}
