/*
 * Parses a JSON array reply into a list of owned entries, each with an id, an entry id and a
 * last-used time derived from a seconds offset. isValidJson rejects only null or non-array input
 * and logs when the only row is a lone JSON null. readJson skips the first element and any [null]
 * row, and returns this.
 */
using UnityEngine;

using System.Collections.Generic;

public class PlayerBingFuListData : GameConnectionData
{
	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public int _id;
		public int _bingFuId;
		public System.DateTime _lastTime;
		public int _lastTimeInt;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public PlayerBingFuListData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new PlayerBingFuListData();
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
		
		// Reaching this branch only adds a log line; the method returns true either way.
		if(json.list.Count == 2 &&
		   json[1].list.Count == 1 && json[1][0].type == JSONObject.Type.NULL)
		{
			Debug.Log("json array dont contain data");
			
			return true;
		}
		
		return true;
	}
	
	public override GameConnectionData readJson( JSONObject json )
	{
		base.readJson( json );
		
		_dataList = new List<Data>();
		
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			// Any row that is a lone JSON null is skipped, so a reply like [[h],[null]] yields an
			// empty list.
			if(json[i].list.Count == 1 && json[i][0].type == JSONObject.Type.NULL)
				continue;
			
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._id = int.Parse(list[index++].str);
			obj._bingFuId = int.Parse(list[index++].str);
			// The offset is added to the local clock at parse time: "-120" gives a time two
			// minutes ago.
			obj._lastTime = System.DateTime.Now.AddSeconds(long.Parse(list[index++].str));
		}
		
		return this;
	}
}
