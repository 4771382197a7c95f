using System.Collections.Generic;

/// <summary>
/// Candidate versus opponents. Each array element after element 0 is one twelve-entry positional
/// row.
/// </summary>
public class GameVersusTargetData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> P.id = String
		public string _id;
		// 1 -> P.nickname = String
		public string _nickName;
		// 2 -> A.king_level = Integer
		public int _kingLevel;
		// 3 -> A.rank = Integer
		public int _rank;
		// 4 -> A.total_zhanli = Integer
		public int _totalZhanLi;
		// 5 -> C.cur_day_vs_count = Integer
		public int _curDayVsCount;
		// 6 -> C.cur_day_max_vs_count = Integer
		public int _curDayMaxVsCount;
		// 7 -> C.cur_day_vs_by_count = Integer
		public int _curDayVsByCount;
		// 8 -> C.cur_day_max_vs_by_count = Integer
		public int _curDayMaxVsByCount;
		
		// 9 -> CC.cash = Integer
		public int _winCash;
		// 10 -> CC.fame = Integer
		public int _winFame;
		// 11 -> CC.exp = Integer
		public int _winExp;
	}
	
	public GameVersusTargetData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameVersusTargetData();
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
			// The nickname is decoded from its encoded non-ASCII form. All later columns must
			// parse as integers.
			data._nickName = Util.DecodeEncodedNonAsciiCharacters(dataJson[v++].str); // nickname
			data._kingLevel = int.Parse(dataJson[v++].str); // king_level
			data._rank = int.Parse(dataJson[v++].str); // rank
			data._totalZhanLi = int.Parse(dataJson[v++].str); // total_zhanli
			data._curDayVsCount = int.Parse(dataJson[v++].str); // cur_day_vs_count
			data._curDayMaxVsCount = int.Parse(dataJson[v++].str); // cur_day_max_vs_count
			data._curDayVsByCount = int.Parse(dataJson[v++].str); // cur_day_vs_by_count
			data._curDayMaxVsByCount = int.Parse(dataJson[v++].str); // cur_day_max_vs_by_count
			// The last three columns are the cash, fame and exp for a win, stored as _winCash,
			// _winFame and _winExp.
			data._winCash = int.Parse(dataJson[v++].str); // cash
			data._winFame = int.Parse(dataJson[v++].str); // fame
			data._winExp = int.Parse(dataJson[v++].str); // exp
		}

		return this;
	}
}
