using System.Collections.Generic;

/// <summary>
/// Support characters at login. Each row holds four scalar columns followed by two equipment UIDs,
/// six entries in all.
/// </summary>
public class GameLoginPlayerCharSupportData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> P.id = String
		public string _id;
		// 1 -> P.character_inf_id = Integer
		public int _charInfoId;
		// 2 -> P.kingdom_name_id = Integer
		public int _kingdomNameId;
		// 3 -> P.quality = Integer
		public int _quality;
		
		// 4-5 -> UIDs
		public int[]  _equipItemUIDs = new int[2];
	}
	
	public GameLoginPlayerCharSupportData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerCharSupportData();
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
			
			data._id = dataJson[v++].str; // id
			data._charInfoId = int.Parse(dataJson[v++].str); // character_inf_id
			data._kingdomNameId = int.Parse(dataJson[v++].str); // kingdom_name_id
			data._quality = int.Parse(dataJson[v++].str); // quality
			
			// The bound 2 must equal the length of _equipItemUIDs. The UIDs sit at indices 4 and
			// 5.
			for(int i = 0; i < 2; i++)
			{
				data._equipItemUIDs[i] = int.Parse(dataJson[v++].str); // A/B
			}
		}

		return this;
	}
}
