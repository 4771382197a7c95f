/*
 * Parses a JSON array reply into an ordered list of versus log entries, one Data per element after
 * the first, each recording an action, its source and target characters, damage results and SP
 * changes. isValidJson rejects only null or non-array input, and readJson rebuilds _dataList in
 * server order and returns this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameVersusLogRecData : GameConnectionData
{
	
	public List<Data> _dataList;
	
	public class Data
	{
		public int _action;
		public int _actionParam;
		public string _sourceCharUID;
		public string _targetCharUID;
		/// <summary>
		/// Damage results are unsigned, unlike the SP values below them.
		/// </summary>
		public uint _sourceDmgResult;
		public uint _targetDmgResult;
		public int _sourceSpChange;
		public int _targetSpChange;
		public int _sourceSpResult;
		public int _targetSpResult;
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameVersusLogRecData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameVersusLogRecData ();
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
		
		// Element 0 is skipped; each later element is one log entry of ten columns.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._action = int.Parse(list[index++].str);
			obj._actionParam = int.Parse(list[index++].str);
			// The two character UIDs stay as strings; every other column is parsed as a number.
			obj._sourceCharUID = list[index++].str;
			obj._targetCharUID = list[index++].str;		
			// uint.Parse throws OverflowException on negative text such as "-5", while the SP
			// columns accept negatives through int.Parse.
			obj._sourceDmgResult = uint.Parse(list[index++].str);
			obj._targetDmgResult = uint.Parse(list[index++].str);
			obj._sourceSpChange = int.Parse(list[index++].str);
			obj._targetSpChange = int.Parse(list[index++].str);
			obj._sourceSpResult = int.Parse(list[index++].str);
			obj._targetSpResult = int.Parse(list[index++].str);

		}
		
		return this;
	}
}
