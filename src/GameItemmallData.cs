using System;
using System.Collections.Generic;

/// <summary>
/// Item-mall catalogue. Each array element after element 0 is one 28-column row, read by position
/// in the order of the Data comments.
/// </summary>
public class GameItemmallData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> I.id = String
		public string _id;
		// 1 -> I.type = String
		public string _type;
		// 2 -> I.cost_cash = Integer
		public int _costCash;
		// 3 -> I.cost_goldcoin = Integer
		public int _costGoldcoin;
		// 4 -> I.cost_display = String
		public string _costDisplay;

		// 5 -> I.egg_pool_group_id = Integer
		public int _eggPoolGroupId;
		// 6 -> I.item_or_char_info_id = Integer
		public int _itemOrCharInfoId;
		// 7 -> I.quality = Integer
		public int _quality;
		// 8 -> I.qty = Integer
		public int _qty;
		
		// 9 -> I.add_cash = Integer
		public int _addCash;
		// 10 -> I.add_goldcoin = Integer
		public int _addGoldcoin;
		// 11 -> I.add_battle_energy = Integer
		public int _addBattleEnergy;
		// 12 -> I.add_versus_energy = Integer
		public int _addVersusEnergy;

		// 13 -> I.sell_only_promote = Integer
		public int _sellOnlyPromote;
		// 14 -> I.promote_date_begin = Long
		public DateTime _promoteDateBegin;
		// 15 -> I.promote_date_end = Long
		public DateTime _promoteDateEnd;
		// 16 -> I.promote_cost_cash = Integer
		public int _promoteCostCash;
		// 17 -> I.promote_cost_goldcoin = Integer
		public int _promoteCostGoldcoin;
		
		// 18 -> I.name = String
		public string _name;
		// 19 -> I.icon_name = String
		public string _iconName;
		// 20 -> I.desc = String
		public string _desc;
		
		// 21 -> I.product_identifier = String
		public string _productIdentifier;
		// 22 -> I.consumable = Integer
		public int _consumable;
		// 23 -> I.paycode = String
		public string _paycode;
		// 24 -> I.enable_double_gain = Integer
		public int _enableDoubleGain;
		// 25 -> I.box_group_id = Integer
		public int _boxGroupId;
		// 26 -> I.add_inv_size = Integer
		public int _addInvSize;

		// 27 -> I.cost_ally_point =Integer
		public int _costAllyPoint;
	}
	
	public GameItemmallData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameItemmallData();
	}
	
	public static bool isValidJson(JSONObject json)
	{
		if(json == null || json.type != JSONObject.Type.ARRAY)
		{
			UnityEngine.Debug.Log("json array require");
			return false;
		}
		
		// in "if" statement, we still think it's valid, just means that the player doesn't have anything to get
		if(json.list.Count == 1 && json[0].list.Count == 1 && json[0].str == null)
			return true;
			
		return true;
	}
	
	public override GameConnectionData readJson(JSONObject json) {
		
		base.readJson(json);
		
		_dataList = new List<Data>();
		// Element 0 is skipped. Each later element must hold all 28 columns, or indexing runs past
		// its end.
		for(int j = 1; j < json.list.Count; j++)
		{
			Data data = new Data();
			_dataList.Add(data);
			JSONObject dataJson = json[j];
			int v = 0;
			
			data._id = dataJson[v++].str; // id
			data._type = dataJson[v++].str; // type
			data._costCash = int.Parse(dataJson[v++].str); // cost_cash
			data._costGoldcoin = int.Parse(dataJson[v++].str); // cost_goldcoin
			// A JSON null gives null. Otherwise the text is decoded and then passed to the
			// translator, so translation sees the decoded string.
			data._costDisplay = dataJson[v].type == JSONObject.Type.NULL ? null : Util.DecodeEncodedNonAsciiCharacters(dataJson[v].str); v++; // cost_display
			data._costDisplay = GameLangTranslator.translate(data._costDisplay);
			data._eggPoolGroupId = int.Parse(dataJson[v++].str); // egg_pool_group_id
			data._itemOrCharInfoId = int.Parse(dataJson[v++].str); // item_or_char_info_id
			data._quality = int.Parse(dataJson[v++].str); // quality
			data._qty = int.Parse(dataJson[v++].str); // qty

			data._addCash = int.Parse(dataJson[v++].str); // add_cash
			data._addGoldcoin = int.Parse(dataJson[v++].str); // add_goldcoin
			data._addBattleEnergy = int.Parse(dataJson[v++].str); // add_battle_energy
			data._addVersusEnergy = int.Parse(dataJson[v++].str); // add_versus_energy
			
			data._sellOnlyPromote = int.Parse(dataJson[v++].str); // sell_only_promote
			// The server sends an offset in seconds, not a timestamp, and it is anchored to the
			// local clock at parse time. For example, "3600" gives one hour after this row is
			// read.
			data._promoteDateBegin = DateTime.Now.AddSeconds(long.Parse(dataJson[v++].str)); // promote_date_begin
			data._promoteDateEnd = DateTime.Now.AddSeconds(long.Parse(dataJson[v++].str)); // promote_date_end
			data._promoteCostCash = int.Parse(dataJson[v++].str); // promote_cost_cash
			data._promoteCostGoldcoin = int.Parse(dataJson[v++].str); // promote_cost_goldcoin
			
			data._name = dataJson[v].type == JSONObject.Type.NULL ? null : Util.DecodeEncodedNonAsciiCharacters(dataJson[v].str); v++; // name
			data._name = GameLangTranslator.translate(data._name);
			// Icon name and product identifier are taken as sent, with no decoding or translation.
			data._iconName = dataJson[v].type == JSONObject.Type.NULL ? null : dataJson[v].str; v++; // icon_name
			data._desc = dataJson[v].type == JSONObject.Type.NULL ? null : Util.DecodeEncodedNonAsciiCharacters(dataJson[v].str); v++; // desc
			data._desc = GameLangTranslator.translate(data._desc);
			
			data._productIdentifier = dataJson[v].type == JSONObject.Type.NULL ? null : dataJson[v].str; v++; // product_identifier
			data._consumable = int.Parse(dataJson[v++].str); // consumable
			// A null paycode becomes an empty string, unlike the other nullable strings, which
			// stay null.
			data._paycode = dataJson[v].type == JSONObject.Type.NULL ? string.Empty : dataJson[v].str; v++; // paycode
			data._enableDoubleGain= int.Parse(dataJson[v++].str); // enable_double_gain
			data._boxGroupId = int.Parse(dataJson[v++].str); // box_group_id
			data._addInvSize= int.Parse(dataJson[v++].str); // add_inv_size	
			
			// This is the last column, index 27, so v ends at 28 after this read.
			data._costAllyPoint = int.Parse(dataJson[v++].str); // cost_ally_point			
		}

		return this;
	}
}
