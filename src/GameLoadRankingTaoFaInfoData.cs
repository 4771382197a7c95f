/*
 * Parses a JSON array reply into a list of ranking rows, one Data per element after the first,
 * with a decoded nickname and five integer counters. isValidJson rejects only null or non-array
 * input, and readJson rebuilds _dataList and returns this, keeping the rows in the order the
 * server sent them.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameLoadRankingTaoFaInfoData : GameConnectionData
{
	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public int _id; 
		public string _nickname;
		public int _totalVersusWinCount;
		public int _totalVersusByWinCount;
		public int _sumVersusCount;
		public int _totalZhanLi;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public GameLoadRankingTaoFaInfoData()
	{
	}

	static public GameConnectionData CreateNew()
	{
		return new GameLoadRankingTaoFaInfoData();
	}

	static public bool isValidJson( JSONObject json )
	{
		//ex:
		//[[1],[null]]
		
		if(json == null || json.type != JSONObject.Type.ARRAY)
		{
			Debug.Log("json array require");
			
			return false;
		}
		
		if(json.list.Count == 1 &&
		   json[0].list.Count == 1 && json[0].str == null)
		{
			return true;
		}

		return true;
	}

	public override GameConnectionData readJson( JSONObject json )
	{
		base.readJson( json );
		
		_dataList = new List<Data>();
		
		// Starts at 1, so the first element is never treated as a ranking row.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._id = int.Parse(list[index++].str);
			// Only the nickname is passed through Util.DecodeEncodedNonAsciiCharacters; the id is
			// parsed as an integer.
			obj._nickname = Util.DecodeEncodedNonAsciiCharacters(list[index++].str);
			obj._totalVersusWinCount = int.Parse(list[index++].str);
			obj._totalVersusByWinCount = int.Parse(list[index++].str);
			obj._sumVersusCount = int.Parse(list[index++].str);
			// Six columns per row in this order; the four counters after the nickname are all
			// int.Parse calls.
			obj._totalZhanLi = int.Parse(list[index++].str);
		}
		
		return this;
	}
}
