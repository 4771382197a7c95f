// Stand-in for the China Unicom VAC payment SDK (UnicomVACPlugin, UnicomVACPluginMsgManager).
// Nothing is paid: purchase answers purchaseFailEvent (with the product id) on a later frame. Only a test's
// own call to UnicomVACPluginMsgManager.purchaseOK raises a payment.
using System;

public static class UnicomVACPlugin
{
    public static void init()
    {
    }

    public static void purchase(string productIdentifier, string productName, string priceRMB, string orderGuid)
    {
        PluginCallbacks.send(() => UnicomVACPluginMsgManager.raisePurchaseFail(productIdentifier));
    }
}

public static class UnicomVACPluginMsgManager
{
    public static event Action<string> purchaseOKEvent;
    public static event Action<string> purchaseFailEvent;
    public static event Action<string> purchaseCancelEvent;

    // For tests only: reports a payment as the SDK would, at once.
    public static void purchaseOK(string productIdentifier)
    {
        if (purchaseOKEvent != null)
        {
            purchaseOKEvent(productIdentifier);
        }
    }

    internal static void raisePurchaseFail(string error)
    {
        if (purchaseFailEvent != null)
        {
            purchaseFailEvent(error);
        }
    }
}
