using System.Collections.Generic;

/// <summary>
/// Egg pool entries, one positional row per array element after element 0. It is also the parser
/// for item-mall box groups.
/// </summary>
public class GameItemmallEggPoolData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> E.group_id = Integer
		public int _groupId;
		// 1 -> E.type = String
		public string _type;
		// 2 -> E.item_or_char_info_id = Integer
		public int _itemOrCharInfoId;
		// 3 -> E.quality = Integer
		public int _quality;
		// 4 -> E.qty = Integer
		public int _qty;
	}
	
	public GameItemmallEggPoolData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameItemmallEggPoolData();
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
			
			data._groupId = int.Parse(dataJson[v++].str); // group_id
			data._type = dataJson[v++].str; // type
			data._itemOrCharInfoId = int.Parse(dataJson[v++].str); // item_or_char_info_id
			data._quality = int.Parse(dataJson[v++].str); // quality
			// qty is optional: a row with only four entries gets a quantity of 1. v still advances
			// so the index stays consistent.
			data._qty = v < dataJson.list.Count ? int.Parse(dataJson[v].str) : 1; 	v++; // qty
		}

		return this;
	}
}
