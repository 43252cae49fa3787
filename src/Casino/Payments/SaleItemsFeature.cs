/*
 * Requests the sale product list through an Ajax request and reports when it has finished.
 * RefreshProductList stores the caller's callback and sends the request. On success,
 * initialization is finished as successful and the callback then runs; on failure, initialization
 * is finished as failed and the callback is not invoked. productCatalog is not assigned in this
 * class; its setter is protected.
 */
using UnityEngine;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Payments;


namespace Wellezo.Casino.Payments
{
	public abstract class SaleItemsFeature : AjaxFeature
	{
		public delegate void OnRefreshCompleteHandler();

		public const string Name = "SaleItemsFeature";

		public CheckableDictionary productCatalog { get; protected set; }
		private OnRefreshCompleteHandler callback;

		protected SaleItemsFeature() : base()
		{
		}

		protected override AjaxRequest GetRequest()
		{
			return new GetSaleItemsRequest();
		}

		public void RefreshProductList(OnRefreshCompleteHandler onRefreshCompleteHandler)
		{
			AjaxRequest request = GetRequest();
			if(request == null)
			{
				// When no request can be built, the method returns before storing the new
				// callback, so that callback never runs.
				FinishInitialization(false, true);
				return;
			}
			
			this.callback = onRefreshCompleteHandler;
			request.Send(ValidateResponse, HandleSuccess, HandleFailure);
		}

		protected override void HandleFailure(AjaxResponse response)
		{
			FinishInitialization(false);
		}

		protected override void HandleSuccess(AjaxResponse response)
		{	
			// FinishInitialization runs before the callback, so the callback sees the feature
			// already marked as initialized.
			FinishInitialization(true);
			HandleResponse(response);
		}

		private void HandleResponse(AjaxResponse response)
		{
			if (callback != null)
			{
				callback();
			}
		}
	}
}
