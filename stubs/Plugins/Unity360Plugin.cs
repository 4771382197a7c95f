// Stand-in for the Qihoo 360 sign-in and payment SDK (Unity360Plugin, Unity360PluginMsgManager).
// Nobody is signed in: login answers onAuthorizationCodeEvent with an empty code on a later frame (no auth
// code ever arrives). Nothing is paid: pay answers payFailedEvent (with the product name) on a later frame.
// Only a test's own calls to authorizationCode / paySuccessful raise a code or a payment.
using System;

public static class Unity360Plugin
{
    public static void init()
    {
    }

    public static void login()
    {
        PluginCallbacks.send(() => Unity360PluginMsgManager.authorizationCode(string.Empty));
    }

    public static void pay(string itemmallId, string accessToken, string username, string qihooUserId, string orderGuid,
        string productName, string priceRMB, string exchangeRate, string appName, string notifyUri, string appExt1, string appExt2)
    {
        PluginCallbacks.send(() => Unity360PluginMsgManager.raisePayFailed(productName));
    }
}

public static class Unity360PluginMsgManager
{
    public static event Action<string> onAuthorizationCodeEvent;
    public static event Action<string> paySuccessfulEvent;
    public static event Action<string> payCancelledEvent;
    public static event Action<string> payFailedEvent;

    // The stand-in calls this with an empty code; a test may call it with a code, at once.
    public static void authorizationCode(string authorCode)
    {
        if (onAuthorizationCodeEvent != null)
        {
            onAuthorizationCodeEvent(authorCode);
        }
    }

    // For tests only: reports a payment as the SDK would, at once.
    public static void paySuccessful(string orderGuid)
    {
        if (paySuccessfulEvent != null)
        {
            paySuccessfulEvent(orderGuid);
        }
    }

    internal static void raisePayFailed(string error)
    {
        if (payFailedEvent != null)
        {
            payFailedEvent(error);
        }
    }
}
