/*
 * Holds the fields of a payment order read from a JSON object reply by field name. isValidJson
 * accepts any input, including null, so readJson relies on every named field being present.
 * CreateNew gives an empty instance for readJson to fill and return.
 */
using UnityEngine;

public class GameOrder360Data : GameConnectionData
{

	#region properties
	public string _itemmallId; //应用商城ID，从角色管理界面传过来
	public string _accessToken; //token
	public string _username; //玩家帐号
	public string _qihooUserId; //玩家账户，需要验签
	public string _orderGuid; //订单号，需要验签
	public string _productName; //产品id，将被直接兑换为游戏币
	public string _priceRMB; //人民币面额
	public string _exchangeRate; //兑换比例，1:10表示1块钱兑换10游戏币(元宝、钻石等
	public string _appName; //应用名,暂不传
	public string _notifyUri; //通知URI，需要以http://开头,并且附带随机字符串
	public string _appExt1; //app透传参数1,可以传递与游戏角色相关信息等(通知时原样返回
	public string _appExt2; //app透传参数2
	#endregion
	
	public GameOrder360Data()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameOrder360Data ();
	}
	
	static public bool isValidJson( JSONObject json )
	{
		return true;
	}
	
	/// <summary>
	/// Field names are looked up directly, so their order does not matter, but a renamed key on the
	/// server side breaks the matching assignment.
	/// </summary>
	public override GameConnectionData readJson( JSONObject json )
	{
		base.readJson( json );
		
		_itemmallId = json.GetField("itemmallId").str;
		_accessToken = json.GetField("accessToken").str;
		// The JSON key here is appUserName, not username.
		_username = json.GetField("appUserName").str;
		_qihooUserId = json.GetField("qihooUserId").str;
		_orderGuid = json.GetField("orderGuid").str;
		// Only productName, appName and notifyUri are passed through
		// Util.DecodeEncodedNonAsciiCharacters; the other fields are copied as sent.
		_productName = Util.DecodeEncodedNonAsciiCharacters(json.GetField("productName").str);
		// Price and exchange rate stay as strings and are never parsed here.
		_priceRMB = json.GetField("priceRMB").str;
		_exchangeRate = json.GetField("exchangeRate").str;
		_appName = Util.DecodeEncodedNonAsciiCharacters(json.GetField("appName").str);
		_notifyUri = Util.DecodeEncodedNonAsciiCharacters(json.GetField("notifyUri").str);
		_appExt1 = json.GetField("appExt1").str;
		_appExt2 = json.GetField("appExt2").str;
		
		return this;
	}
}
