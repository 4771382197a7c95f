/*
 * Parses a JSON array reply into a list of timed entries, turning each row's start and end offsets
 * in seconds into local DateTime values, then sorts the list by start time. isValidJson rejects
 * only null or non-array input and logs when the array has a single element with no string value,
 * and readJson rebuilds _dataList and returns this.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameBingFuListData : GameConnectionData
{
	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public int _id;
		public System.DateTime _startTime;
		public System.DateTime _endTime;
		public int _startTimeInt;
		public int _endTimeInt;
		public string _detail;
		public int _addValue;
		public int _delete;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public GameBingFuListData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameBingFuListData();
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
		if(json.list.Count == 1 &&
		   json[0].list.Count == 1 && json[0].str == null)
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
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._id = int.Parse(list[index++].str);
			// Offsets are counted from the local clock when parsing runs: "3600" gives a start one
			// hour after now, and "-60" one minute before.
			obj._startTime = System.DateTime.Now.AddSeconds(long.Parse(list[index++].str));
			obj._endTime = System.DateTime.Now.AddSeconds(long.Parse(list[index++].str));
			obj._detail = Util.DecodeEncodedNonAsciiCharacters(list[index++].str);
			obj._addValue = int.Parse(list[index++].str);
			obj._delete = int.Parse(list[index++].str);
		}
		
		
		//sort
		_dataList.Sort( (x,y) => ((int)(x._startTime - y._startTime).TotalSeconds));
		
		return this;
	}
}
