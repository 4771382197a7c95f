/*
 * Parses a JSON array reply into a list of player rows, one Data per element after the first, with
 * the nickname decoded and the rest read as id text or integers. isValidJson rejects only null or
 * non-array input, and readJson rebuilds _dataList and returns this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameAllyPlayerListData : GameConnectionData
{

	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public string _id;
		public int _rank;
		public int _kingLevel;
		public string _nickname;
		public int _totalZhanLi;
		public int _isAlly;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public GameAllyPlayerListData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameAllyPlayerListData ();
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
		
		// Element 0 is skipped; every later element is one player row read by position.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._id = list[index++].str;
			obj._rank = int.Parse(list[index++].str);
			obj._kingLevel = int.Parse(list[index++].str);
			// Only the nickname goes through Util.DecodeEncodedNonAsciiCharacters; the id stays as
			// sent.
			obj._nickname = Util.DecodeEncodedNonAsciiCharacters(list[index++].str);
			obj._totalZhanLi = int.Parse(list[index++].str);
			// Six columns per row; _isAlly is kept as an int rather than a bool, so callers
			// compare it against a number.
			obj._isAlly = int.Parse(list[index++].str);
		}
		
		return this;
	}
}
