// Stand-in for Prime31's Google Play in-app billing plugin (GoogleIAB, GoogleIABManager). The store
// here takes no payment: billing is reported as supported, the inventory holds only what was bought
// here, and a purchase fails as not paid (user canceled). Every answer arrives through
// GoogleIABManager's events on the next frame, as the native store's do.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
	internal const int ResponseUserCanceled = 1;

	static string publicKey;
	static GooglePurchase testPurchase;
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

	/// <summary>
	/// For tests only (nothing in the game or the start program calls it): the next purchase of
	/// this product completes with this purchase instead of failing as not paid. Null clears it.
	/// </summary>
	public static void SetTestPurchase(GooglePurchase purchase)
	{
		testPurchase = purchase;
	}

	public static void init(string publicKey)
	{
		GoogleIAB.publicKey = publicKey;
		PluginCallbacks.Post(GoogleIABManager.RaiseBillingSupported);
	}

	public static void unbindService()
	{
		publicKey = null;
	}

	public static void queryInventory(string[] skus)
	{
		if (publicKey == null)
		{
			PluginCallbacks.Post(() => GoogleIABManager.RaiseQueryInventoryFailed("billing service is not set up: call init first"));
			return;
		}
		List<GooglePurchase> purchases = owned.FindAll(p => Array.IndexOf(skus, p.productId) >= 0);
		PluginCallbacks.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, new List<GoogleSkuInfo>()));
	}

	public static void purchaseProduct(string sku)
	{
		GooglePurchase purchase = testPurchase;
		if (publicKey == null || purchase == null || purchase.productId != sku)
		{
			Debug.Log("GoogleIAB: purchase of " + sku + " not paid");
			PluginCallbacks.Post(() => GoogleIABManager.RaisePurchaseFailed("Purchase not paid: user canceled", ResponseUserCanceled));
			return;
		}
		testPurchase = null;
		owned.Add(purchase);
		PluginCallbacks.Post(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		if (purchase == null)
		{
			PluginCallbacks.Post(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
			return;
		}
		owned.Remove(purchase);
		PluginCallbacks.Post(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
	}
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
	}

	internal static void RaiseQueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
	internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
	internal static void RaisePurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }

	internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}

	internal static void RaiseConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

/// <summary>A completed purchase: the product, the store's signed JSON and its signature.</summary>
public class GooglePurchase
{
	public string productId { get; set; }
	public string originalJson { get; set; }
	public string signature { get; set; }
}

/// <summary>A product listing of the store; the store here lists none.</summary>
public class GoogleSkuInfo
{
}
