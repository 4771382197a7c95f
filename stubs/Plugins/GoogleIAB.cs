// Stand-in for the Google Play in-app billing plugin (Prime31 GoogleIAB: GoogleIAB, GoogleIABManager,
// GooglePurchase, GoogleSkuInfo). Billing is supported and the inventory holds no purchases, but nothing is
// ever bought: purchaseProduct answers purchaseFailedEvent (with the sku) on a later frame, and consumeProduct
// answers consumePurchaseFailedEvent, as nothing is owned. Only a test's own call to
// GoogleIABManager.purchaseCompleteAwaitingVerification raises the purchase-made event.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
    public string originalJson;
    public string signature;
}

public class GoogleSkuInfo
{
}

public static class GoogleIAB
{
    public static void init(string publicKey)
    {
        PluginCallbacks.send(GoogleIABManager.raiseBillingSupported);
    }

    public static void setAutoVerifySignatures(bool shouldVerify)
    {
    }

    public static void queryInventory(string[] skus)
    {
        PluginCallbacks.send(() => GoogleIABManager.raiseQueryInventorySucceeded(new List<GooglePurchase>(), new List<GoogleSkuInfo>()));
    }

    public static void purchaseProduct(string sku, string developerPayload)
    {
        PluginCallbacks.send(() => GoogleIABManager.raisePurchaseFailed(sku));
    }

    public static void consumeProduct(string sku)
    {
        PluginCallbacks.send(() => GoogleIABManager.raiseConsumePurchaseFailed(sku));
    }

    public static void unbindService()
    {
    }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    // For tests only: reports a purchase as Google would, at once.
    public static void purchaseCompleteAwaitingVerification(string purchaseData, string signature)
    {
        if (purchaseCompleteAwaitingVerificationEvent != null)
        {
            purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
        }
    }

    internal static void raiseBillingSupported()
    {
        if (billingSupportedEvent != null)
        {
            billingSupportedEvent();
        }
    }

    internal static void raiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null)
        {
            queryInventorySucceededEvent(purchases, skus);
        }
    }

    internal static void raisePurchaseFailed(string error)
    {
        if (purchaseFailedEvent != null)
        {
            purchaseFailedEvent(error);
        }
    }

    internal static void raiseConsumePurchaseFailed(string error)
    {
        if (consumePurchaseFailedEvent != null)
        {
            consumePurchaseFailedEvent(error);
        }
    }
}
