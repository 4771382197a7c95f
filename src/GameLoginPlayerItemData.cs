using System.Collections.Generic;

/// <summary>
/// Items owned at login. Each array element after element 0 is one twelve-entry positional row, and
/// every entry except the id is parsed as an integer.
/// </summary>
public class GameLoginPlayerItemData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> P.id = String
		public string _id;
		// 1 -> P.item_inf_id = Integer
		public int _itemInfoId;
		// 2 -> P.qty = Integer
		public int _itemQty;
		// 3 -> P.quality = Integer
		public int _quality;
		// 4 -> P.min_level = Integer
		public int _minLevel;
		// 5 -> P.rare = Integer
		public int _rare;
		// 6 -> P.mod_exp = Integer
		public int _modExp;
		// 7 -> P.mod_level = Integer
		public int _modLevel;
		// 8 -> P.slot_count = Integer
		public int _slotCount;
				
		// 9-11 -> P.embeded_item_id1~3 = Integer
		public int _embedItemId1;
		public int _embedItemId2;
		public int _embedItemId3;
	}
	
	public GameLoginPlayerItemData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerItemData();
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
		for(int j = 1; j < json.list.Count; j++)
		{
			Data data = new Data();
			_dataList.Add(data);
			JSONObject dataJson = json[j];
			int v = 0;
			
			// id stays a string, while item_inf_id and every later column must parse as a whole
			// number. A non-numeric value throws and stops the whole read.
			data._id = dataJson[v++].str; // id
			data._itemInfoId = int.Parse(dataJson[v++].str); // item_inf_id
			data._itemQty = int.Parse(dataJson[v++].str); // qty
			data._quality = int.Parse(dataJson[v++].str); // quality
			
			data._minLevel = int.Parse(dataJson[v++].str); // min_level
			data._rare = int.Parse(dataJson[v++].str); // rare
			data._modExp = int.Parse(dataJson[v++].str); // mod_exp
			data._modLevel = int.Parse(dataJson[v++].str); // mod_level
			
			data._slotCount = int.Parse(dataJson[v++].str); // slot_count
			
			// The three embed slots are always read, so a row must carry all three even when
			// slot_count is smaller.
			data._embedItemId1 = int.Parse(dataJson[v++].str); // embeded_item_id1
			data._embedItemId2 = int.Parse(dataJson[v++].str); // embeded_item_id2
			data._embedItemId3 = int.Parse(dataJson[v++].str); // embeded_item_id3
		}

		return this;
	}
}
