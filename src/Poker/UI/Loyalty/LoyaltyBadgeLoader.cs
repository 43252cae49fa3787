/*
 * Displays a spinning 3D badge for the player's current loyalty tier. When the loyalty feature
 * loads or its data is fetched, the badge prefab for that tier is requested from the prefab pool
 * under this transform. When it arrives, it is scaled, set rotating and remembered as badgeObject.
 * This object and its children are moved to the configured layer right after the request, and
 * again by Update while the badge is off that layer. A missing tier, a missing prefab name, a
 * feature load failure or a null prefab may deactivate the object, depending on deactivateOnFail.
 */
namespace Wellezo.Poker.UI.Loyalty
{
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Features;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Message;

using UnityEngine;

public class LoyaltyBadgeLoader : LoyaltyUIUpdater
{
    [RequireField, UnityEngine.SerializeField] 
    private Vector3 scale;
	
    [UnityEngine.SerializeField]
    private string layerName = "3dLoyaltyGems";	
	
	/// <summary>
	/// Assigned only in OnBadgeLoaded; while it is null, Update does no layering.
	/// </summary>
	private GameObject badgeObject;

	[UnityEngine.SerializeField]
	private bool deactivateOnFail = true;


    private void Update()
    {
        // Layering waits until a badge exists and stops once the badge is on the layer. Only the
        // badge's layer is checked.
        if(badgeObject == null || badgeObject.layer == LayerMask.NameToLayer(this.layerName))
        {
            return;
        }

        SetLayerOfGameObjectAndChildren(this.layerName);
    }

    protected override void HandleOnDestroy()
    {
        if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
        {
            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
        }
    }

    protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
    {
        RequestBadgePrefab(loyaltyFeature.GetCurrentLoyaltyTier());
    }

    protected override void HandleFeatureLoadFail()
    {
        OnBadgeImageLoadFailed();
    }

    protected override void HandleFetchDataSuccess(LoyaltyFeature loyaltyFeature)
    {
        RequestBadgePrefab(loyaltyFeature.GetCurrentLoyaltyTier());
    }

    private void RequestBadgePrefab(Tier currentTier)
	{
		if (currentTier == null || string.IsNullOrEmpty(currentTier.tierPrefabName))
		{
		    OnBadgeImageLoadFailed();
            return;
		}

		// Destroys the previous badge before requesting the new tier's badge, so a refetch does
		// not leave two badges.
		if (badgeObject != null)
		{
			Destroy(badgeObject);
		}

        BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, currentTier.tierPrefabName, this.transform, OnBadgeLoaded);
        // Layer is applied right after the request; Update reapplies it while the badge is off the
        // layer.
        SetLayerOfGameObjectAndChildren(this.layerName);
	}

	private void OnBadgeImageLoadFailed()
	{

		// Only acts while the object is active in the hierarchy. With deactivateOnFail false,
		// SetActive(true) leaves the object as it is.
		if (this.gameObject.activeInHierarchy == true)
		{
		    this.gameObject.SetActive(deactivateOnFail == false);
		}
	}

     private void OnBadgeLoaded(GameObject badgePrefab)
     {
         if (badgePrefab == null)
         {
             Singleton<Log>.instance.Error("Badge prefab is null in LoyaltyBadgeLoader.OnBadgeLoaded");
             OnBadgeImageLoadFailed();
             return;
         }

         badgePrefab.transform.localScale = this.scale;
         // The rotator is optional; a prefab without one is shown still.
         RotateOverMultipleAxis rotator = badgePrefab.GetComponent<RotateOverMultipleAxis>();
         if(rotator != null)
         {
             rotator.StartRotating();
         }
         // Assigned last, so Update starts checking the layer only after the badge is scaled and
         // set rotating.
         badgeObject = badgePrefab;
     }

     void SetLayerOfGameObjectAndChildren(string layerName)
     {
         // Applies to this GameObject and all its children, not only the badge.
         CasinoUtility.SetLayerOfGameObjectAndChildren(this.gameObject, LayerMask.NameToLayer(layerName));
     }
}
}
