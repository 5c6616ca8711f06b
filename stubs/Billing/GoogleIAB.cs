// Stand-in for the billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo). Billing is
// supported and the inventory holds no purchases. A purchase answers unpaid (purchaseFailedEvent) half a second
// later; only a test's own call to PayForPurchases makes it succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId;

	public GooglePurchase(Dictionary<string, object> dict)
	{
		object id;
		if (dict.TryGetValue("productId", out id))
			productId = id.ToString();
	}

	public override string ToString() { return "<GooglePurchase> productId: " + productId; }
}

public class GoogleSkuInfo
{
	/// <summary>
	/// Only productId is filled, whereas the plug-in's sku info also carries price, title and
	/// description.
	/// </summary>
	public string productId;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void InventoryQueried(List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(new List<GooglePurchase>(), skus); }

	internal static void Purchased(string sku)
	{
		if (purchaseSucceededEvent != null)
			purchaseSucceededEvent(new GooglePurchase(new Dictionary<string, object> { { "productId", sku } }));
	}

	internal static void PurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
}

public static class GoogleIAB
{
	static bool s_pays;

	/// <summary>For tests only: from now on a purchase is paid.</summary>
	internal static void PayForPurchases() { s_pays = true; }

	public static void enableLogging(bool shouldEnable) { }

	public static void init(string publicKey)
	{
		Console.WriteLine("[billing] init");
		Engine.Post(0f, GoogleIABManager.BillingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
			infos.Add(new GoogleSkuInfo { productId = sku });
		Engine.Post(0f, () => GoogleIABManager.InventoryQueried(infos));
	}

	public static void purchaseProduct(string sku)
	{
		Console.WriteLine("[billing] purchase " + sku + (s_pays ? " paid" : " unpaid"));
		if (s_pays)
			Engine.Post(0.5f, () => GoogleIABManager.Purchased(sku));
		else
			Engine.Post(0.5f, () => GoogleIABManager.PurchaseFailed("the purchase was not paid"));
	}

	/// <summary>
	/// Only printed: no consume event is raised, whereas the plug-in answers a consume with a
	/// succeeded or failed event.
	/// </summary>
	public static void consumeProduct(string sku) { Console.WriteLine("[billing] consume " + sku); }
}
