using System.Collections.Generic;

/// <summary>
/// Ranking list rows, read by position from each array element after element 0.
/// </summary>
public class GameLoadRankingInfoData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> P.id = Integer
		public int _id;
		// 1 -> P.nickname = String
		public string _nickname;
		// 2 -> A.king_level = Integer
		public int _kingLevel;
		// 3 -> rank, see query sql, it's not UD._rank, C.total_zhanli is used
		public int _rank;
		// 4 -> P.total_achievement_point = Integer
		public int _totalAchievementPoint;
		// 5 -> C.total_zhanli = Integer
		public int _totalZhanLi;
	}
	
	public GameLoadRankingInfoData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameLoadRankingInfoData();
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
			
			data._id = int.Parse(dataJson[v++].str); // id
			// Nicknames arrive with non-ASCII characters encoded and are decoded here. They are
			// not translated.
			data._nickname = Util.DecodeEncodedNonAsciiCharacters(dataJson[v++].str); // nickname
			data._kingLevel = int.Parse(dataJson[v++].str); // king_level
			// Column 3 is taken as sent. No ranking is computed on this side.
			data._rank = int.Parse(dataJson[v++].str); // rank
			data._totalAchievementPoint = int.Parse(dataJson[v++].str); // total_achievement_point
			data._totalZhanLi = int.Parse(dataJson[v++].str); 			// total_zhanli
		}

		return this;
	}
}
