// Stand-in for the Play168 sign-in and payment UI, a component on "Play168Object".
// Nobody signs in: loginMGameBypass answers nothing. Nothing is paid: the order page (OnOrderDetail) and the
// payment (CallPayment) are closed unpaid, and the shop is told on a later frame the way the SDK talks to
// Unity, by the message purchaseCancelled (with the product id) to the "ItemMallManager" object.
// SetState names the object and method for a paid answer, which never comes.
using UnityEngine;

public class Play168UI : MonoBehaviour
{
    public void SetState(string objectName, string methodName)
    {
    }

    public void OnOrderDetail(string productIdentifier)
    {
        cancelPayment(productIdentifier);
    }

    public void CallPayment(string productIdentifier, string productName, string desc, string itemmallId, string priceUSD, string orderGuid)
    {
        cancelPayment(productIdentifier);
    }

    public void loginMGameBypass(int bypassId)
    {
        Debug.Log("Play168UI: not signed in (bypass " + bypassId + ")");
    }

    private void cancelPayment(string productIdentifier)
    {
        PluginCallbacks.send(() =>
        {
            GameObject shop = GameObject.Find("ItemMallManager");
            if (shop != null)
            {
                shop.SendMessage("purchaseCancelled", productIdentifier, SendMessageOptions.DontRequireReceiver);
            }
        });
    }
}
