using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ChipGift;
using Wellezo.Poker.Unity.ChipGifts;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J48 and J49: chip gifts between players through ChipGiftsFeature (EP ZMC_*) and the inbox
    /// row's handler, against the gifts the game server stand-in keeps.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class ChipGiftTests : EconomyTestBase
    {
        private StandIn.Player friend;

        private string GiveGiftFromFriend()
        {
            lock (StandIn.GameState.instance.sync)
            {
                if (friend == null)
                {
                    friend = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Friend");
                }
                var gift = new StandIn.ChipGift { id = StandIn.GameState.instance.NewGiftId(), fromZid = friend.zid, amount = StandIn.Web.EpService.ChipGiftAmount };
                player.giftsReceived.Add(gift);
                return gift.id.ToString();
            }
        }

        private static ChipGiftsMessageHandler Row(string giftId, string senderZid)
        {
            ChipGiftsMessageHandler row = new GameObject("ChipGiftsReceivedCell").AddComponent<ChipGiftsMessageHandler>();
            row.UpdateFromDictionary(new CheckableDictionary(new Dictionary<string, object> { { "giftId", giftId }, { "zid", senderZid } }));
            return row;
        }

        /// <summary>
        /// J48: the inbox lists the gifts waiting; Accept on a row collects its chips on the
        /// server, Delete drops the gift, and a gift already collected is not paid twice.
        /// </summary>
        [Fact]
        public void InboxGiftIsCollectedOnceAndAnIgnoredGiftIsDropped()
        {
            LogInGuest();
            string first = GiveGiftFromFriend();
            string second = GiveGiftFromFriend();
            long chipsBefore = player.chips;
            ChipGiftsFeature feature = RequestFeature<ChipGiftsFeature>();
            Assert.NotNull(feature);

            CheckableList gifts = null;
            feature.ChipGiftsReceived += list => gifts = list;
            feature.GetChipGifts();
            RunFramesUntil(() => gifts != null);
            Assert.Equal(2, gifts.Count);
            CheckableDictionary listed = gifts.GetDictionaryCheckable<CheckableDictionary>(0);
            Assert.Equal(first, listed.GetString("id", null));
            Assert.Equal(friend.zid, listed.GetString("sender", null));

            var accepted = new List<string>();
            long chipsAwarded = 0;
            string pressed = null;
            feature.ChipGiftAcceptPressed += id => pressed = id;
            feature.ChipGiftAccepted += (chips, eventId, message) => { accepted.Add(eventId); chipsAwarded += chips; };
            Row(first, friend.zid).OnAcceptPressed();
            Assert.Equal(first, pressed);
            RunFramesUntil(() => accepted.Count == 1);
            Assert.Equal(first, accepted[0]);
            Assert.Equal(StandIn.Web.EpService.ChipGiftAmount, chipsAwarded);
            Assert.Equal(chipsBefore + StandIn.Web.EpService.ChipGiftAmount, player.chips);

            string ignored = null;
            feature.ChipGiftIgnored += id => ignored = id;
            Row(second, friend.zid).OnDeletePressed();
            RunFramesUntil(() => ignored != null);
            Assert.Equal(second, ignored);
            Assert.Empty(player.giftsReceived);

            // The server no longer has the first gift: a second accept is refused and pays nothing.
            feature.AcceptChipGift(first);
            WaitForWarning("Failed response in OnChipGiftAcceptResponse");
            Assert.Single(accepted);
            Assert.Equal(chipsBefore + StandIn.Web.EpService.ChipGiftAmount, player.chips);
        }

        /// <summary>
        /// J48 with the accept-and-send lever on: accepting a gift also sends one back to its sender.
        /// </summary>
        [Fact]
        public void AcceptAndSendReturnsAGiftToTheSender()
        {
            LogInGuest();
            string gift = GiveGiftFromFriend();
            CasinoApp.instance.levers.Set("feature.UnifiedClient.ZSCMobileChipGiftAcceptAndSend", true);
            ChipGiftsFeature feature = RequestFeature<ChipGiftsFeature>();
            string accepted = null;
            feature.ChipGiftAccepted += (chips, eventId, message) => accepted = eventId;

            Row(gift, friend.zid).OnAcceptPressed();
            RunFramesUntil(() => accepted != null);

            Assert.Equal(gift, accepted);
            Assert.Empty(player.giftsReceived);
            Assert.Contains(friend.giftsReceived, g => g.fromZid == player.zid);
        }

        /// <summary>
        /// J48 accept all: gifts go out ten to a request, the next batch only after the last one
        /// succeeded, until every gift is collected.
        /// </summary>
        [Fact]
        public void AcceptAllCollectsEveryGiftInBatchesOfTen()
        {
            LogInGuest();
            long chipsBefore = player.chips;
            string[] ids = Enumerable.Range(0, 12).Select(i => GiveGiftFromFriend()).ToArray();
            ChipGiftsFeature feature = RequestFeature<ChipGiftsFeature>();
            var batches = new List<int>();
            feature.AllChipGiftsAccepted += result => batches.Add(result.keys.Count);

            feature.StartAcceptAllChipGifts(ids);
            RunFramesUntil(() => batches.Count == 2);

            Assert.Equal(new[] { 10, 2 }, batches);
            Assert.Empty(player.giftsReceived);
            Assert.Equal(chipsBefore + 12 * StandIn.Web.EpService.ChipGiftAmount, player.chips);
        }

        /// <summary>
        /// J49: gifts sent to friends reach them and put them on the gift cooldown list; a friend
        /// already sent a gift today gets none, and the send reports no recipients.
        /// </summary>
        [Fact]
        public void SentGiftsReachFriendsOncePerDay()
        {
            LogInGuest();
            StandIn.Player alice = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Alice");
            StandIn.Player bob = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Bob");
            ChipGiftsFeature feature = RequestFeature<ChipGiftsFeature>();
            string[] sentTo = null;
            feature.ChipGiftsSent += zids => sentTo = zids;

            feature.SendChipGifts(new[] { alice.zid, bob.zid });
            RunFramesUntil(() => sentTo != null);

            Assert.Equal(new[] { alice.zid, bob.zid }, sentTo);
            Assert.Contains(alice.giftsReceived, g => g.fromZid == player.zid);
            Assert.Contains(bob.giftsReceived, g => g.fromZid == player.zid);

            bool fetched = false;
            feature.chipsGiftsIneligibleUsersFetched += ok => fetched = ok;
            feature.GetUsersNotEligibleForChipGifts();
            RunFramesUntil(() => fetched);
            Assert.Equal(new[] { alice.uidText, bob.uidText }, feature.uidsOnGiftCooldown.OrderBy(u => u));

            sentTo = null;
            feature.SendChipGift(alice.zid);
            WaitForWarning("Failed response in OnChipGiftsSendResponse");
            Assert.Null(sentTo);
            Assert.Single(alice.giftsReceived);
        }
    }
}
