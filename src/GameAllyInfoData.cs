/*
 * Reads a JSON object reply with two integer fields, allyPoint and allyCount, into a fresh Data;
 * isValidJson requires an object and readJson returns this.
 */
using System;
using UnityEngine;

public class GameAllyInfoData : GameConnectionData
{
	
	public Data _data;
	
	public class Data
	{
		public int _allyPoint;
		public int _allyCount;
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameAllyInfoData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameAllyInfoData ();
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
		
		// The index walks this array, so each key must keep the position of the field it fills.
		string[] keys = {"allyPoint", "allyCount"};
		
		_data = new Data();

		int index = 0;
		// Both values are number text; int.Parse throws if a field is missing or not numeric.
		_data._allyPoint = int.Parse(json.GetField(keys[ index++ ]).str);
		_data._allyCount = int.Parse(json.GetField(keys[ index++ ]).str);

		return this;
	}
}
