// Stand-in for the Qihoo 360 game-center (friends) SDK (Unity360GameCenterPlugin,
// Unity360GameCenterPluginMsgManager). Nobody is signed in: login answers onAuthorizationCodeEvent with an
// empty code; the friend lists and the contact list come back empty; invite and accept-friend answer
// "not signed in". Every answer arrives on a later frame, as JSON text in the 360 open-API shape.
// Only a test's own call to authorizationCode raises a code.
public static class Unity360GameCenterPlugin
{
    private const string EMPTY_FRIEND_LIST = "{\"errno\":\"0\",\"errmsg\":\"ok\",\"data\":[]}";
    private const string EMPTY_CONTACT_LIST = "{\"count\":\"0\",\"content\":[]}";
    private const string NOT_SIGNED_IN = "{\"errno\":\"-1\",\"errmsg\":\"not signed in\"}";

    public static void init()
    {
    }

    public static void login()
    {
        PluginCallbacks.send(() => Unity360GameCenterPluginMsgManager.authorizationCode(string.Empty));
    }

    public static void getFriendList(string token)
    {
        PluginCallbacks.send(() => Unity360GameCenterPluginMsgManager.getFriendListAnswer(EMPTY_FRIEND_LIST));
    }

    public static void getGameFriendList(int start, int count, string token)
    {
        PluginCallbacks.send(() => Unity360GameCenterPluginMsgManager.getGameFriendListAnswer(EMPTY_FRIEND_LIST));
    }

    public static void getContactList()
    {
        PluginCallbacks.send(() => Unity360GameCenterPluginMsgManager.getContactListAnswer(EMPTY_CONTACT_LIST));
    }

    public static void inviteFriend(string phone, string id, string message, string token)
    {
        PluginCallbacks.send(() => Unity360GameCenterPluginMsgManager.inviteFriendAnswer(NOT_SIGNED_IN));
    }

    public static void acceptAddFriend(string token)
    {
        PluginCallbacks.send(() => Unity360GameCenterPluginMsgManager.acceptAddFriendAnswer(NOT_SIGNED_IN));
    }
}

public static class Unity360GameCenterPluginMsgManager
{
    public delegate void OnCallBackDelegate(string param);

    public static event OnCallBackDelegate onAuthorizationCodeEvent;
    public static event OnCallBackDelegate onGetGameFriendListEvent;
    public static event OnCallBackDelegate onGetFriendListEvent;
    public static event OnCallBackDelegate onGetContactListEvent;
    public static event OnCallBackDelegate onInviteFriendEvent;
    public static event OnCallBackDelegate onAcceptAddFriendEvent;

    // The stand-in calls this with an empty code; a test may call it with a code, at once.
    public static void authorizationCode(string authorCode)
    {
        raise(onAuthorizationCodeEvent, authorCode);
    }

    internal static void getFriendListAnswer(string json)
    {
        raise(onGetFriendListEvent, json);
    }

    internal static void getGameFriendListAnswer(string json)
    {
        raise(onGetGameFriendListEvent, json);
    }

    internal static void getContactListAnswer(string json)
    {
        raise(onGetContactListEvent, json);
    }

    internal static void inviteFriendAnswer(string json)
    {
        raise(onInviteFriendEvent, json);
    }

    internal static void acceptAddFriendAnswer(string json)
    {
        raise(onAcceptAddFriendEvent, json);
    }

    private static void raise(OnCallBackDelegate callback, string param)
    {
        if (callback != null)
        {
            callback(param);
        }
    }
}
