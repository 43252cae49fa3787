/*
 * Supplies the first time buyer table with chip products stored under a single key and extends
 * each cell's data from the base class's dictionary. CompleteSetup registers the product component
 * that GetPurchaseableProductList later returns, so it must run first.
 */
using System.Collections.Generic;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;
using UnityEngine;


namespace Wellezo.Poker.UI.Payments
{
    public class FirstTimeBuyerDataSource : PurchaseItemsTableDataSource
    {
        public const string Channel = "FirstTimeBuyerDataSource";
        private const string ChipProductsKey = "ftb_rtl";
        private const string chipProductAtlasKey = "ChipImagesPrefab";
        public const string OldPriceKey = "OldPrice";

        public Popup originPopup;

        protected override void CompleteSetup()
        {
            purchaseableComponents.Add(ChipProductsKey, new PurchaseableProductComponent(ChipProductsKey, chipProductAtlasKey));
        }
        
        protected override PurchaseableProductComponent GetPurchaseableProductList()
        {
            // Throws KeyNotFoundException if CompleteSetup has not yet added the component.
            return purchaseableComponents[ChipProductsKey];
        }

        protected override Dictionary<string, object> CreateDictionaryFromPurchaseableItem(PurchaseableProductComponent purchaseableItemComponent, int index)
        {
            Dictionary<string, object> tempDict = base.CreateDictionaryFromPurchaseableItem(purchaseableItemComponent, index);

            // Extra entries are added only when the base produced a non-empty dictionary; null or
            // empty results are returned unchanged.
            if(tempDict != null && tempDict.Count > 0)
            {
                PurchaseableItem purchaseableItem = purchaseableItemComponent.products[index] as PurchaseableItem;

                // Dictionary.Add throws if the base dictionary already holds any key added here,
                // including the index string, e.g. "2" for index 2.
                tempDict.Add(OldPriceKey, "[s]" + purchaseableItem.localizedOldPrice + "[/s]");

                //added for New Buyer Item UI
                tempDict.Add(index.ToString(), index);

                // The phylum uses the same key string as NewBuyerItemCreatorButton.phylumKey and
                // is added only when an origin popup is assigned.
                if(originPopup != null)
                {
                    tempDict.Add("zTrackPhylum", originPopup.GetZTrackPhylum());
                }
            }

            return tempDict;
        }

        public override string GetCellPrefabName()
        {
            return "NewBuyerItem";
        }
    }
}
