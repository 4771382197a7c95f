using System.Collections.Generic;

/// <summary>
/// One id/level/exp row per array element after element 0. Element 0 is never read as a record.
/// </summary>
public class GameCharLevelExpData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> id = String
		public string _id;
		// 1 -> level = Integer
		public int _level;
		// 2 -> exp = Integer
		public int _exp;
	}
	
	public GameCharLevelExpData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameCharLevelExpData();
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
		// Starting at 1 skips element 0, so an array with only one element gives an empty list.
		for(int j = 1; j < json.list.Count; j++)
		{
			Data data = new Data();
			_dataList.Add(data);
			JSONObject dataJson = json[j];
			int v = 0;
			
			// Each row is positional: id, level and exp are at indices 0, 1 and 2.
			data._id = dataJson[v++].str; // id
			data._level = int.Parse(dataJson[v++].str); // level
			data._exp = int.Parse(dataJson[v++].str); // exp
		}

		return this;
	}
}
