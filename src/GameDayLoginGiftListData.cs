/*
 * Parses a JSON array reply into a list of daily login gifts, one Data per element after the
 * first. An array of exactly two elements whose second element is a lone JSON null counts as
 * empty: readJson then returns this with an empty _dataList instead of parsing that null.
 * isValidJson rejects only null or non-array input.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameDayLoginGiftListData : GameConnectionData
{
	#region properties
	public List<Data> _dataList;
	
	public class Data
	{
		public int _day;
		public string _resourceType;
		public int _itemOrCharInfoId;
		public int _qty;
		public int _quality;
	}
	#endregion
	//--------------------------
	// Methods
	//--------------------------
	public GameDayLoginGiftListData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameDayLoginGiftListData ();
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
		
		if(json.list.Count == 2 &&
		   json[1].list.Count == 1 && json[1][0].type == JSONObject.Type.NULL)
		{
			return true;
		}
		
		return true;
	}
	
	public override GameConnectionData readJson( JSONObject json )
	{
		base.readJson( json );
		
		_dataList = new List<Data>();
		
		// Must come before the loop, because the row [null] has no day column to parse.
		if(json.list.Count == 2 &&
		   json[1].list.Count == 1 && json[1][0].type == JSONObject.Type.NULL)
		{
			return this;
		}
		
		// Element 0 is skipped; each later element is one gift row of five columns.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._day = int.Parse(list[index++].str);
			// The resource type is kept as text, and the id next to it is read as an integer
			// whatever that type is.
			obj._resourceType = list[index++].str;
			obj._itemOrCharInfoId = int.Parse(list[index++].str);
			obj._qty = int.Parse(list[index++].str);
			obj._quality = int.Parse(list[index++].str);
		}
		
		return this;
	}
}
