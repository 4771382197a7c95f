/*
 * Parses a JSON array reply into a list of achievement rows, one Data per element after the first,
 * translating each row's name as it goes. CreateNew gives an empty instance, isValidJson accepts
 * any JSON array, and readJson replaces _dataList and returns this. Each row is read positionally,
 * so the server's column order must match the sequence of assignments exactly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameAchievementQuestData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		public int _id;
		public string _type;
		public string _name;
		public int _reqValue;
		public int _reqCounter;
		public int _rewardPoint;
		public int _rewardFame;
		public int _rewardCash;
		public int _rewardGoldcoin;
		public int _rewardExp;
		public int _rewardBagSize;
		public string _rewardItemCharSupporterType;
		public int _rewardItemCharSupporterId;
		public int _quality;
		public int _qty;
		public int _sortOrder;
		public int _counter;
		public int _gotReward;
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameAchievementQuestData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameAchievementQuestData ();
	}
	
	/// <summary>
	/// Only null or a non-array makes this return false; both remaining branches return true.
	/// </summary>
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
		
		// Starts at 1, so the first array element is skipped and every later element is one quest
		// row.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._id = int.Parse(list[index++].str);
			obj._type = list[index++].str;
			// The name column may be JSON null; only a non-null value is passed through
			// Util.DecodeEncodedNonAsciiCharacters, and index is advanced on its own line because
			// this expression reads list[index] twice.
			obj._name = (list[index].type == JSONObject.Type.NULL) ? null : Util.DecodeEncodedNonAsciiCharacters( list[index].str );
			++index;
			// translate name here
			obj._name = GameLangTranslator.translate(obj._name);
			obj._reqValue = int.Parse(list[index++].str);
			obj._reqCounter = int.Parse(list[index++].str);
			obj._rewardPoint = int.Parse(list[index++].str);
			obj._rewardFame = int.Parse(list[index++].str);
			obj._rewardCash = int.Parse(list[index++].str);
			obj._rewardGoldcoin = int.Parse(list[index++].str);
			obj._rewardExp = int.Parse(list[index++].str);
			obj._rewardBagSize = int.Parse(list[index++].str);
			// Stored as raw text, like _type; every other column after the name is number text for
			// int.Parse, which throws on a missing or non-numeric value.
			obj._rewardItemCharSupporterType = list[index++].str;
			obj._rewardItemCharSupporterId = int.Parse(list[index++].str);
			obj._quality = int.Parse(list[index++].str);
			obj._qty = int.Parse(list[index++].str);
			obj._sortOrder = int.Parse(list[index++].str);
			obj._counter = int.Parse(list[index++].str);
			// Eighteen columns are consumed per row in total: id, type, name, then fifteen more in
			// exactly this order.
			obj._gotReward = int.Parse(list[index++].str);
		}
		
		return this;
	}
}
