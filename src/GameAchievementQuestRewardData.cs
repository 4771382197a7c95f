/*
 * Reads a JSON object reply naming the achievement whose reward was granted and what it produced.
 * isValidJson requires an object, and readJson looks up five named fields into a fresh _data and
 * returns this.
 */
using System;
using UnityEngine;

public class GameAchievementQuestRewardData : GameConnectionData
{
	
	public Data _data;
	
	public class Data
	{
		public int _achievementId;
		public string _newItemUID;
		public string _newCharUID;
		public string _newSupporterUID;
		public int _addedInvSize;
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameAchievementQuestRewardData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameAchievementQuestRewardData ();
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
		
		// The keys are read in array order through index, so each key must stay in the same
		// position as the field it fills below.
		string[] keys = {"achievementId", "newItemUID", "newCharUID", "newSupporterUID", "addedInvSize"};

		int index = 0;
		// achievementId and addedInvSize are number text for int.Parse, which throws when the
		// value is missing or not numeric; the three UID fields are kept as strings.
		_data._achievementId = int.Parse(json.GetField(keys[ index++ ]).str);
		_data._newItemUID = json.GetField(keys[ index++ ]).str;
		_data._newCharUID = json.GetField(keys[ index++ ]).str;
		_data._newSupporterUID = json.GetField(keys[ index++ ]).str;
		_data._addedInvSize = int.Parse(json.GetField(keys[ index++ ]).str);
		
		return this;
	}
}
