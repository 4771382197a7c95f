using System.Collections.Generic;

/// <summary>
/// Character info for a PVP match. Each array element after element 0 holds eleven positional
/// entries, starting with the owning player id.
/// </summary>
public class GameVersusPVPCharInfoData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> player_id = String
		public string _playerId;
		// 1 -> id = String
		public string _id;
		// 2 -> character_inf_id = Integer
		public int _charInfoId;
		// 3 -> kingdom_name_id = Integer
		public int _kingdomNameId;
		// 4 -> sp_max = Integer
		public int _spMax;
		// 5 -> phy_atk_low = Integer
		public int _phyAtkLow;
		// 6 -> phy_atk_high = Integer
		public int _phyAtkHigh;
		// 7 -> phy_def = Integer
		public int _phyDef;
		// 8 -> critical = Integer
		public int _critical;
		// 9 -> order_speed = Integer
		public int _orderSpeed;
		
		// 10 -> level = Integer
		public int _level;
	}
	
	public GameVersusPVPCharInfoData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameVersusPVPCharInfoData();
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
			
			// player_id comes first and the character id second. This differs from
			// GameVersusCharStatusData, where id is at index 0.
			data._playerId = dataJson[v++].str; // player_id
			data._id = dataJson[v++].str; // id
			data._charInfoId = int.Parse(dataJson[v++].str); // character_inf_id
			data._kingdomNameId = int.Parse(dataJson[v++].str); // kingdom_name_id
			data._spMax = int.Parse(dataJson[v++].str); // sp_max
			data._phyAtkLow = int.Parse(dataJson[v++].str); // phy_atk_low
			data._phyAtkHigh = int.Parse(dataJson[v++].str); // phy_atk_high
			data._phyDef = int.Parse(dataJson[v++].str); // phy_def
			data._critical = int.Parse(dataJson[v++].str); // critical
			data._orderSpeed = int.Parse(dataJson[v++].str); // order_speed
			
			// level is the last column, index 10, after order_speed.
			data._level = int.Parse(dataJson[v++].str); // level
		}

		return this;
	}
}
