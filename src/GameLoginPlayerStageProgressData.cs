using System.Collections.Generic;

/// <summary>
/// Per-stage progress at login. Each array element after element 0 is one nine-entry positional
/// row.
/// </summary>
public class GameLoginPlayerStageProgressData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> C.id = String
		public string _id;
		// 1 -> C.stage_inf_id = Integer
		public int _stageInfoId;
		// 2 -> C.play_count = Integer
		public int _playCount;
		// 3 -> C.quick_play_count = Integer
		public int _quickPlayCount;
		// 4 -> C.win_count = Integer
		public int _winCount;
		// 5 -> C.best_clear_time = Integer
		public int _bestClearTime;
		// 6 -> C.best_ko_count = Integer
		public int _bestKoCount;
		// 7 -> C.best_chain_count = Integer
		public int _bestChainCount;
		// 8 -> C.reset_stage_available_time = Long
		public long _resetStageAvailableTime;
	}
	
	public GameLoginPlayerStageProgressData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerStageProgressData();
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
			data._stageInfoId = int.Parse(dataJson[v++].str); // stage_inf_id
			data._playCount = int.Parse(dataJson[v++].str); // play_count
			data._quickPlayCount = int.Parse(dataJson[v++].str); // quick_play_count
			data._winCount = int.Parse(dataJson[v++].str); // win_count
			data._bestClearTime = int.Parse(dataJson[v++].str); // best_clear_time
			data._bestKoCount = int.Parse(dataJson[v++].str); // best_ko_count
			data._bestChainCount = int.Parse(dataJson[v++].str); // best_chain_count
			// The reset time may be JSON null, which is stored as 0. Every other column must be
			// numeric text. The value is kept as the raw long, with no conversion to a DateTime.
			data._resetStageAvailableTime = dataJson[v].type == JSONObject.Type.NULL ? 0 : long.Parse(dataJson[v].str);	v++; // reset_stage_available_time
		}

		return this;
	}
}
