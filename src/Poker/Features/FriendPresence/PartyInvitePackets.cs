/*
 * Defines the three party packets the server sends and the one answer the client sends back. Every
 * incoming packet goes through PartyResponseBase.Parse, which turns the SmartFox data into a JSON
 * dictionary, reads the shared id and then lets the subclass read its own fields. A packet is
 * accepted only when the id is non-empty and the subclass's Read returns true. The outgoing reply
 * writes its invite id under the same IdKey the responses read.
 */
using System.Collections.Generic;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.FriendPresence
{
    /// <summary>
    /// Base of the party messages: the JSON data of the message read into a dictionary.
    /// </summary>
    public abstract class PartyResponseBase : JsonXtResponseBase, ISmartFoxJsonResponsePacket
    {
        public const string IdKey = "id";

        public string id { get; private set; }

        protected abstract bool Read(CheckableDictionary data);

        public override bool Parse(SmartFoxDataObject data)
        {
            if (data == null)
            {
                return false;
            }

            // The data goes through a JSON string so subclasses can read plain dictionaries;
            // anything that is not a JSON object, such as an array, makes Parse return false.
            Dictionary<string, object> values = Json.Deserialize(data.ToJsonString()) as Dictionary<string, object>;
            if (values == null)
            {
                return false;
            }

            CheckableDictionary dictionary = new CheckableDictionary(values);
            id = dictionary.GetString(IdKey, string.Empty);
            // The && stops early: with an empty id, Read is never called and the subclass fields
            // keep their defaults.
            return !string.IsNullOrEmpty(id) && Read(dictionary);
        }
    }

    /// <summary>
    /// "partyInvite": friends ("zids", the player among them) ask the player to move with them to a
    /// new table of the given small blind, speed and size.
    /// </summary>
    [SmartFoxPacket]
    public class PartyInvite : PartyResponseBase
    {
        public const string Command = "partyInvite";

        public List<string> zids { get; private set; }
        public long smallBlind { get; private set; }
        public string speed { get; private set; }
        public int maximumPlayers { get; private set; }

        public override string commandKey
        {
            get { return Command; }
        }

        protected override bool Read(CheckableDictionary data)
        {
            // Non-null entries are kept through ToString, so numeric ids become text; null entries
            // are skipped.
            zids = new List<string>();
            List<object> values = data.GetArray("zids");
            if (values != null)
            {
                foreach (object value in values)
                {
                    if (value != null)
                    {
                        zids.Add(value.ToString());
                    }
                }
            }

            // A missing number becomes 0 and a missing speed an empty string; only an empty zids
            // list rejects the invite. For example, zids [null] leaves zero entries and Read
            // returns false.
            smallBlind = data.GetLong("smallBlind", 0L);
            speed = data.GetString("speed", string.Empty);
            maximumPlayers = data.GetInt("maxPlayers", 0);
            return zids.Count > 0;
        }
    }

    /// <summary>
    /// "partyInviteReply": another member of the party answered.
    /// </summary>
    [SmartFoxPacket]
    public class PartyInviteAnswer : PartyResponseBase
    {
        public const string Command = "partyInviteReply";

        public string fromZid { get; private set; }
        public bool accepted { get; private set; }

        public override string commandKey
        {
            get { return Command; }
        }

        protected override bool Read(CheckableDictionary data)
        {
            // A missing accepted reads as false, so such a reply counts as a no; a missing fromZid
            // rejects the packet.
            fromZid = data.GetString("fromZid", string.Empty);
            accepted = data.GetBool("accepted", false);
            return !string.IsNullOrEmpty(fromZid);
        }
    }

    /// <summary>
    /// "partyDead": the party broke up (someone declined, left or the invite ran out).
    /// </summary>
    [SmartFoxPacket]
    public class PartyDead : PartyResponseBase
    {
        public const string Command = "partyDead";

        public override string commandKey
        {
            get { return Command; }
        }

        protected override bool Read(CheckableDictionary data)
        {
            // Only the id matters here, and Parse has already required it.
            return true;
        }
    }

    /// <summary>
    /// The player's answer to a party invite.
    /// </summary>
    public class PartyInviteReply : XtJsonRequestBase
    {
        public PartyInviteReply(string inviteId, bool accepted)
        {
            this.inviteId = inviteId;
            this.accepted = accepted;
        }

        public string inviteId { get; private set; }
        public bool accepted { get; private set; }

        public override string commandKey
        {
            // This is the same command text as PartyInviteAnswer.Command, sent to the Lobby
            // extension.
            get { return "partyInviteReply"; }
        }

        protected override ExtensionType extensionType
        {
            get { return ExtensionType.Lobby; }
        }

        protected override void PopulateParameters(Dictionary<string, object> parameters)
        {
            parameters[PartyResponseBase.IdKey] = inviteId;
            parameters["accepted"] = accepted;
        }
    }
}
