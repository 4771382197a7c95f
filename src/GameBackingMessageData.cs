/*
 * Parses a JSON array reply into a list of backing messages, each naming a player and a backing
 * player with their nicknames, an ally point value and a time delta. isValidJson rejects only null
 * or non-array input, and readJson skips the first element, builds one Data per later element and
 * returns this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameBackingMessageData : GameConnectionData
{
	
	public List<Data> _dataList;
	
	public class Data
	{
		#region properties
		public string _playerId;
		public string _playerNickName;
		public string _backingPlayerId;
		public string _backingNickName;
		
		public int _lastBackingWinAllyPoint;
		
		/// <summary>
		/// Held as a long and stored exactly as sent, with no conversion to a DateTime.
		/// </summary>
		public long _backingTimeDelta;
		#endregion
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameBackingMessageData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameBackingMessageData ();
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
		
		// Starts at 1, so the first element is never read as a message row.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._playerId = list[index++].str;
			// Both nicknames are passed through Util.DecodeEncodedNonAsciiCharacters; the two
			// player ids are kept as sent.
			obj._playerNickName = Util.DecodeEncodedNonAsciiCharacters( list[index++].str );
			obj._backingPlayerId = list[index++].str;
			obj._backingNickName = Util.DecodeEncodedNonAsciiCharacters( list[index++].str );		
			// The last two of the six columns are number text, parsed with int.Parse and
			// long.Parse, which throw on non-numeric input.
			obj._lastBackingWinAllyPoint = int.Parse(list[index++].str);
			obj._backingTimeDelta = long.Parse(list[index++].str);
		}
		
		return this;
	}
}
