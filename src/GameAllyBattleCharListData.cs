/*
 * Parses a JSON array reply into a list of character rows, each with two string ids and three
 * integers. isValidJson rejects only null or non-array input, and readJson skips the first
 * element, turns every later one into a Data and returns this.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameAllyBattleCharListData : GameConnectionData
{
	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public string _id;
		public string _playerId;
		public int _charInfoId;
		public int _quality;
		public int _level;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public GameAllyBattleCharListData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameAllyBattleCharListData ();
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
		
		// For [[h],[a,b,"7","2","15"]] one Data is built: ids a and b, charInfoId 7, quality 2,
		// level 15.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._id = list[index++].str;
			obj._playerId = list[index++].str;
			// The last three columns are number text; int.Parse throws on anything else.
			obj._charInfoId = int.Parse(list[index++].str);
			obj._quality = int.Parse(list[index++].str);
			obj._level = int.Parse(list[index++].str);
		}
		
		return this;
	}
}
