/*
 * Parses a JSON array reply into a list of config rows, each holding a key and the same setting as
 * a string, an int and a float. isValidJson rejects only null or non-array input, and readJson
 * skips the first element, builds one Data per later element and returns this.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameConfigData : GameConnectionData
{
	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public string _key;
		public string _strValue;
		public int _intValue;
		public float _floatValue;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public GameConfigData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameConfigData ();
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
		
		// Every row must have all four columns, since the int and float columns are parsed and not
		// just copied.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._key = list[index++].str;
			obj._strValue = list[index++].str;
			obj._intValue = int.Parse(list[index++].str);
			// InvariantCulture makes "0.5" parse the same on every device, even where the current
			// locale uses a comma as its decimal separator.
			obj._floatValue = float.Parse(list[index++].str, System.Globalization.CultureInfo.InvariantCulture);
		}
		
		return this;
	}
}
