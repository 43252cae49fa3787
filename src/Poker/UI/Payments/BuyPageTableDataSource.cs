/*
 * Feeds a purchase-items table with chip or gold products, picked by productType. CompleteSetup
 * registers one product component per products key, each paired with an image prefab key, and
 * GetPurchaseableProductList then looks up the component for the current type, so the lookups
 * assume CompleteSetup has already run.
 */
namespace Wellezo.Poker.UI.Payments
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Unity.Assets;
	using Wellezo.Casino.Unity.DataBinding;
	using Wellezo.Casino.Unity.UI;
	using Wellezo.Casino.Payments;

	/// <summary>
	/// Buy page table data source.<see cref="PurchaseItemsTableDataSource"/>
	/// </summary>
	public class BuyPageTableDataSource : PurchaseItemsTableDataSource 
	{
		/// <summary>
		/// Sets the Channel used for Logger events.
		/// It's used by the DataBindingTableDataSource too!
		/// </summary>
		public new const string Channel = "BuyPageTableDataSource";

		private const string ChipProductsKey = "chip_products";
		private const string GoldProductsKey = "gold_products";

		private const string chipProductAtlasKey = "ChipImagesPrefab";
		private const string goldProductAtlasKey = "CoinImagesPrefab";

		/// <summary>
		/// Serialized, so a value set on the prefab or scene overrides this default.
		/// </summary>
		[SerializeField]
		private string cellPrefabName = "BuyPageItem";

		public PurchaseableItem.ProductType productType;
		
		// set up game specific queries
		protected override void CompleteSetup()
		{
			this.purchaseableComponents.Add(ChipProductsKey, new PurchaseableProductComponent(ChipProductsKey, chipProductAtlasKey));
			this.purchaseableComponents.Add(GoldProductsKey, new PurchaseableProductComponent(GoldProductsKey, goldProductAtlasKey));
		}

		protected override PurchaseItemsTableDataSource.PurchaseableProductComponent GetPurchaseableProductList()
		{
			switch(this.productType)
			{
				// ProductType.PurchaseableItem is the chip case, mapped to the chip products
				// component.
				case PurchaseableItem.ProductType.PurchaseableItem:
					return this.purchaseableComponents[ChipProductsKey];
				case PurchaseableItem.ProductType.GoldProduct:
					return this.purchaseableComponents[GoldProductsKey];
				// Any other product type logs an error and returns null, leaving the table without
				// a product list.
				default:
					Singleton<Log>.instance.Error("Unhandled ProductType={0}", this.productType);
					return null;
			}
		}

		// the cell prefab for this table
		public override string GetCellPrefabName() 
		{
			return this.cellPrefabName;
		}
	}
}
