namespace Wellezo.Poker.UI.Payments
{
	using Wellezo.Casino;
	using Wellezo.Casino.Payments;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.DataBinding;
	using Wellezo.Casino.Utility;
	using Unity = UnityEngine;
	using Wellezo.Poker.Payments;
	using Wellezo.Poker.StatTracking;
	using Wellezo.Casino.Tracking.ZTrack;

	/// <summary>
	/// Chip product item creator button. This is the prefab is though the button element is a part of the cell to track clicks.<see cref="BuyPageItem"/>.
	/// </summary>
	public class BuyPageItemCreatorButton : Behavior
	{
		/// <summary>
		/// The dictionary key.
		/// </summary>
		[Unity.SerializeField]
		private string dictionaryKey;

		/// <summary>
		/// Purchaseable information currently set to this chip product creator.
		/// </summary>
		protected PurchaseableItem purchaseableItem;
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			// The key must be set on the prefab, since every update reads the product stored under
			// it.
			Behavior.AssertTrue(!string.IsNullOrEmpty(this.dictionaryKey), "Cannot update label from dictionary because Dictionary Key is not set!");
		}
		
		/// <summary>
		/// Used by the TableComponent to update the data in this prefab.
		/// 
		/// NOTE: dictionary is a parameter required by the TableComponent.
		/// </summary>
		public virtual void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			object chipProductObject = dictionary.GetObject(this.dictionaryKey);
			// A missing or wrong-typed value only logs a warning and keeps the previous product.
			if(chipProductObject is PurchaseableItem){
				this.purchaseableItem = chipProductObject as PurchaseableItem;
			}else{
				Singleton<Log>.instance.Warning("The object that was stored in the BuyPageItem cell is not a chip product");
			}
		}

		/// <summary>
		/// Called when the card object is pressed.
		/// </summary>
		/// <param name="isDown">True if down.</param>
		public void OnPress(bool isDown)
		{
			// Acts only on a release over this same object. PurchaseItem is checked last, so it
			// runs only after the other conditions pass, and the click is tracked only when it
			// returns true.
			if (!isDown && UICamera.currentTouch.current == gameObject && this.purchaseableItem != null && PurchaseUtility.PurchaseItem(this.purchaseableItem))
			{
				this.TrackItemSelection();			
			}
		}

		protected virtual void TrackItemSelection()
		{
			bool shouldTrack = false;
			string ztrackStat = "purchases";
			string szCount = null; //quantity
			string szProgressPoints = "buy";
			string ztrackPhylumName = null; //location
			string szZclass = null;	//Premium product type for now
			string szFamily = null; //product id
			string ztrackGenus = "click";

			// If the product is missing or the phylum is null, the same values go to
			// FailedToMakeZTrackCall instead of the counter.
			if (this.purchaseableItem == null)
			{
				Singleton<Log>.instance.Error("PurchaseableItem not set in BuyPageItemCreatorButton TrackItemSelection");
				shouldTrack = true;
			}
			else
			{
				szZclass = PurchaseManager.GetZTrackProductType(this.purchaseableItem.productType);
				szFamily = this.purchaseableItem.pid;
				// Example: a quantity of 50000 is sent as "50000".
				szCount = this.purchaseableItem.quantity.ToString();
			}

			//The stat tracker might have the location of the device which 
			// overrides the current source without the sku attached
			ztrackPhylumName = Singleton<BuyPageStatTrackManager>.instance.GetZtrackPhylumName();

			if(ztrackPhylumName == null)
			{
				shouldTrack = true;
			}

			if(shouldTrack)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(ztrackStat, szCount, szProgressPoints, ztrackPhylumName, szZclass, szFamily, ztrackGenus);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ztrackStat,
																	szCount,
																	szProgressPoints,
																	ztrackPhylumName,
																	szZclass,
																	szFamily,
																	ztrackGenus);
			}
		}
	}
}
