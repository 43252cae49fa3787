using System;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.TableGifts;
using Wellezo.Poker.Slots.Common.Model;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Server JSON read by the game's own parsers through JSONDictionary, CheckableDictionary and
    /// CheckableList: present keys, missing keys and values of the wrong kind.
    /// </summary>
    [Collection("Core")]
    public class ServerDataTests
    {
        [Fact]
        public void AjaxEnvelopeAndLoyaltyDataTakeTypedValuesAndDefaultTheRest()
        {
            AjaxResponse response = new AjaxResponse(
                "{\"action\":\"Loyalty_Get\",\"responseSuccess\":true,\"responseCode\":200,\"responseMessage\":\"ok\"," +
                "\"responseData\":{\"loyaltyPoints\":12345678901," +
                "\"currentTier\":{\"tierIndex\":2,\"tierName\":\"Gold\",\"minPoints\":1000,\"maxPoints\":\"5000\"," +
                "\"tierBenefits\":{\"tierClientId\":3,\"benefitDetails\":{" +
                "\"chips\":{\"enabled\":true,\"multiplier\":1.5,\"percent\":20}," +
                "\"xp\":{\"enabled\":\"yes\",\"multiplier\":\"2\"}}}}}}");

            Assert.Equal("Loyalty_Get", response.action);
            Assert.True(response.success);
            Assert.Equal(200, response.code);
            Assert.Equal("ok", response.message);
            Assert.True(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response));

            UserLoyaltyData loyalty = new UserLoyaltyData(response.responseData);
            // A JSON whole number beyond the int range stays a long.
            Assert.Equal(12345678901L, loyalty.currentLoyaltyPoints);
            Assert.Equal(UserLoyaltyData.DefaultUnseenLoyaltyPoints, loyalty.unseenLoyaltyPoints);

            Tier tier = loyalty.currentTier;
            Assert.Equal(2, tier.tierIndex);
            Assert.Equal(Tier.InvalidTierId, tier.tierClientId);
            Assert.Equal("Gold", tier.tierName);
            Assert.Equal(1000L, tier.minTierPoints);
            // A number sent as text is of the wrong kind for a number getter.
            Assert.Equal(Tier.InvalidPointsRange, tier.maxTierPoints);
            Assert.Equal(string.Empty, tier.tierPrefabName);

            TierBenefits benefits = tier.tierBenefits;
            Assert.Equal(3, benefits.tierClientId);
            Assert.True(benefits.IsBenefitEnabledForTier("chips"));
            Assert.Equal(1.5, benefits.GetBenefitMultiplier("chips"));
            Assert.Equal(20.0, benefits.GetBenefitMultiplierPercent("chips"));
            Assert.False(benefits.IsBenefitEnabledForTier("xp"));
            Assert.Equal(TierBenefits.DefaultMultiplier, benefits.GetBenefitMultiplier("xp"));
            Assert.False(benefits.IsBenefitEnabledForTier("gold"));
            Assert.Equal(TierBenefits.DefaultMultiplierPercent, benefits.GetBenefitMultiplierPercent("gold"));
        }

        [Fact]
        public void EnvelopeWithWrongTypesMissingDataOrBrokenTextFallsBackToDefaults()
        {
            foreach (string json in new[] { "{\"responseSuccess\":\"true\",\"responseCode\":\"200\",\"responseData\":[1,2]}", "not json", "[1,2,3]" })
            {
                AjaxResponse response = new AjaxResponse(json);
                Assert.Equal("UnknownAction", response.action);
                Assert.False(response.success);
                Assert.Equal(-1, response.code);
                Assert.Equal("No Message", response.message);
                Assert.Null(response.responseData);
                Assert.False(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response));
            }

            // A missing tier dictionary gives the tier's sentinels, not an exception.
            UserLoyaltyData loyalty = new UserLoyaltyData(new JSONDictionary("{\"loyaltyPoints\":-5,\"currentTier\":7}"));
            Assert.Equal(-5L, loyalty.currentLoyaltyPoints);
            Assert.Equal(Tier.InvalidTierIndex, loyalty.currentTier.tierIndex);
            Assert.Equal(TierBenefits.DefaultMultiplier, loyalty.currentTier.tierBenefits.GetBenefitMultiplier("chips"));
        }

        [Fact]
        public void GiftValuesSentAsTextAreParsedOnlyWhereTheParserAsksForIt()
        {
            GiftInfo gift = new GiftInfo(new JSONDictionary(
                "{\"gift_id\":\"42\",\"price\":150,\"premium\":\"x\",\"unlock_level\":\"7.5\",\"permanent\":\" 1 \"," +
                "\"non_replaceable\":\"1\",\"gift_name\":\"Rose\",\"pic_url\":17}"));

            Assert.Equal(42, gift.id);
            Assert.Equal(150, gift.price);
            Assert.Equal(0, gift.premium);
            Assert.Equal(0, gift.unlockLevel);
            Assert.Equal(1, gift.permanent);
            Assert.Equal(0, gift.userFilter);
            // GetInt takes numbers only, so the text "1" gives the default.
            Assert.Equal(0, gift.nonReplaceable);
            Assert.Equal("Rose", gift.name);
            Assert.Equal(string.Empty, gift.pictureUrl);
        }

        [Fact]
        public void SlotMachineListsKeepDefaultsForMissingEntriesAndStrictReadsRejectWrongKinds()
        {
            SlotMachineInfo info = new SlotMachineInfo(new JSONDictionary(
                "{\"themeName\":\"classic\",\"betIncrements\":[100,250]," +
                "\"winStates\":[{\"type\":\"big\",\"multiplier\":5},{\"type\":\"small\",\"multiplier\":\"3\"}]," +
                "\"symbols\":{\"low\":[{\"symbolName\":\"A\",\"height\":2,\"superStack\":true},{\"symbolName\":\"B\"}]}," +
                "\"reels\":[{\"height\":4,\"symbols\":[\"A\",\"B\"]},{\"symbols\":[]},{\"symbols\":[\"B\"]},{\"height\":5,\"symbols\":\"A\"}]," +
                "\"payLines\":[[0,1,2],[2,1,0]]," +
                "\"rules\":[{},{\"type\":\"scatter\",\"entries\":[{\"type\":\"x\",\"count\":3}]},{\"type\":\"none\"}]}"));

            Assert.Equal("classic", info.themeName);
            Assert.Equal(SlotMachineInfo.MachineTypeDefault, info.machineType);
            Assert.Null(info.machineMappings);
            Assert.Equal(new[] { 100, 250 }, info.betIncrements);

            Assert.Equal(2, info.winStates.Count);
            Assert.Equal(5, info.winStates[0].multiplier);
            Assert.Equal(1, info.winStates[1].multiplier);

            Assert.Equal(2, info.symbols.Count);
            Assert.Equal("low", info.GetSymbol("B").symbolGroup);
            Assert.Equal(2, info.GetSymbol("A").height);
            Assert.True(info.GetSymbol("A").isSuperStack);
            Assert.Equal(1, info.GetSymbol("B").height);
            Assert.False(info.GetSymbol("B").isSuperStack);

            // The empty reel and the one whose symbols are not a list are dropped.
            Assert.Equal(2, info.reels.Count);
            Assert.Equal(4, info.reels[0].height);
            Assert.Equal(new[] { "A", "B" }, info.reels[0].symbols);
            Assert.Equal(SlotMachineInfo.Reel.HeightDefault, info.reels[1].height);

            Assert.Equal(new[] { 2, 1, 0 }, info.payLines[1]);
            Assert.Single(info.rules);
            Assert.Equal(3L, info.rules[0].entries[0].Get<long>("count"));

            Assert.Throws<InvalidCastException>(() => new SlotMachineInfo(new JSONDictionary("{\"reels\":[{\"symbols\":[\"A\",7]}]}")));
            Assert.Throws<InvalidCastException>(() => new SlotMachineInfo(new JSONDictionary("{\"payLines\":[[0],5]}")));
            Assert.Throws<InvalidCastException>(() => new SlotMachineInfo(new JSONDictionary("{\"rules\":[{\"entries\":[\"x\"]}]}")));
        }
    }
}
