using System;
using System.Linq;
using Wellezo.Poker.Features.CustomSale;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J51: the custom sale the chips button leads to, through the feature the registry gives: its
    /// packs come from the server, and buying one goes to the store, which answers unpaid.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class CustomSaleTests : StoreTestBase
    {
        private static (bool success, CustomSaleData data) RequestSale(BaseCustomizedSaleFeature sale, object requester, string type)
        {
            bool? success = null;
            CustomSaleData data = null;
            sale.RequestCustomSaleData(requester, type, (t, d, s) => { data = d; success = s; }, false);
            RunFramesUntil(() => success.HasValue);
            return (success.Value, data);
        }

        [Fact]
        public void SalePacksComeFromTheServerAndBuyingOneEndsUnpaid()
        {
            LogInWithStore();
            long chipsBefore = player.chips;
            CustomizedSaleFeature sale = RequestFeature<CustomizedSaleFeature>();
            Assert.NotNull(sale);
            object requester = new object();

            (bool success, CustomSaleData data) = RequestSale(sale, requester, BaseCustomizedSaleFeature.GetChipsDestinationSaleType);
            Assert.True(success);
            Assert.True(sale.IsCustomSaleDataAvailable(BaseCustomizedSaleFeature.GetChipsDestinationSaleType));
            Assert.True(data.expirationTimeInSeconds > 0);
            Assert.Equal(StandIn.Web.AjaxService.ChipProducts.Select(p => p.pid), data.saleItems.Select(p => p.GetPackageId()));
            Assert.All(data.saleItems, p => Assert.Equal(PackageType.PurchasablePackage, p.GetPackageType()));

            // The pack goes to the store, which takes no payment: the grant fails, nothing is added.
            bool? granted = null;
            Assert.True(data.saleItems[0].GrantPackageAsync((s, type, amount, d) => granted = s));
            RunFramesUntil(() => granted.HasValue);
            Assert.False(granted.Value);
            Assert.Equal(chipsBefore, player.chips);

            // A sale the server doesn't run fails and leaves nothing cached.
            (bool otherSuccess, CustomSaleData other) = RequestSale(sale, requester, "noSuchSale");
            Assert.False(otherSuccess);
            Assert.Null(other);
            Assert.False(sale.IsCustomSaleDataAvailable("noSuchSale"));
            GC.KeepAlive(requester);
        }
    }
}
