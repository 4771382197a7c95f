/*
 * Reads a JSON object reply naming a login day and the UIDs of any new item, character or
 * supporter. isValidJson requires an object, and readJson fills a fresh _data from four named
 * fields and returns this.
 */
using System;
using UnityEngine;

public class GameDayLoginGiftData : GameConnectionData
{
	
	public Data _data;
	
	public class Data
	{
		public int _day;
		
		public string _newItemUID;
		public string _newCharUID;
		public string _newSupporterUID;
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameDayLoginGiftData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameDayLoginGiftData ();
	}
	
	static public bool isValidJson( JSONObject json )
	{
		if(json == null || json.type != JSONObject.Type.OBJECT)
		{
			Debug.Log("json object require");
			
			return false;
		}
		
		return true;
	}
	
	public override GameConnectionData readJson( JSONObject json )
	{
		base.readJson( json );
		
		_data = new Data();
		
		// The index walks these keys in order, so each key must keep the position of the field it
		// fills below.
		string[] keys = {"day", "newItemUID", "newCharUID", "newSupporterUID"};

		int index = 0;
		// Only day is number text parsed with int.Parse, which throws on a missing or non-numeric
		// value; the three UIDs are kept as strings.
		_data._day = int.Parse(json.GetField(keys[ index++ ]).str);
		_data._newItemUID = json.GetField(keys[ index++ ]).str;
		_data._newCharUID = json.GetField(keys[ index++ ]).str;
		_data._newSupporterUID = json.GetField(keys[ index++ ]).str;
		
		return this;
	}
}
