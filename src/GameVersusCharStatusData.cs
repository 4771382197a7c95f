using System.Collections.Generic;

/// <summary>
/// Versus stats per character. Each array element after element 0 is one seven-entry positional
/// row.
/// </summary>
public class GameVersusCharStatusData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> C.id = String
		public string _id;
		// 1 -> C.sp_max = Integer
		public int _spMax;
		// 2 -> C.phy_atk_low = Integer
		public int _phyAtkLow;
		// 3 -> C.phy_atk_high = Integer
		public int _phyAtkHigh;
		// 4 -> C.phy_def = Integer
		public int _phyDef;
		// 5 -> C.critical = Integer
		public int _critical;
		// 6 -> C.order_speed = Integer
		public int _orderSpeed;
	}
	
	public GameVersusCharStatusData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameVersusCharStatusData();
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
			
			// Only the id is a string. The six following columns must all parse as integers, and
			// low and high attack are kept as separate bounds.
			data._id = dataJson[v++].str; // id
			data._spMax = int.Parse(dataJson[v++].str); // sp_max
			data._phyAtkLow = int.Parse(dataJson[v++].str); // phy_atk_low
			data._phyAtkHigh = int.Parse(dataJson[v++].str); // phy_atk_high
			data._phyDef = int.Parse(dataJson[v++].str); // phy_def
			data._critical = int.Parse(dataJson[v++].str); // critical
			data._orderSpeed = int.Parse(dataJson[v++].str); // order_speed		
		}

		return this;
	}
}
