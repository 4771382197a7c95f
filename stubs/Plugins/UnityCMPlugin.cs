// Stand-in for the China Mobile (CM) SMS payment SDK (UnityCMPlugin, UnityCMPluginMsgManager).
// Nothing is paid: sendSms answers purchaseFailEvent (with the product id) on a later frame. The SDK shows
// no exit screen (exitGameUI is false) and keeps the game's music setting. Only a test's own call to
// UnityCMPluginMsgManager.purchaseOK raises a payment.
using System;

public static class UnityCMPlugin
{
    public static void init()
    {
    }

    public static bool isBackgroundMusicEnable(bool defaultValue)
    {
        return defaultValue;
    }

    public static void sendSms(string productIdentifier, string orderGuid)
    {
        PluginCallbacks.send(() => UnityCMPluginMsgManager.raisePurchaseFail(productIdentifier));
    }

    public static bool exitGameUI()
    {
        return false;
    }
}

public static class UnityCMPluginMsgManager
{
    public static event Action<string> purchaseOKEvent;
    public static event Action<string> purchaseCancelEvent;
    public static event Action<string> purchaseFailEvent;

    // For tests only: reports a payment as the SDK would, at once.
    public static void purchaseOK(string orderId)
    {
        if (purchaseOKEvent != null)
        {
            purchaseOKEvent(orderId);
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
