using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Parses a JSON array reply into a list of versus messages, one Data per element after the first,
/// each holding both players' ids, decoded nicknames, a win status, both sides' cash, fame and
/// experience changes, and a time delta. isValidJson rejects only null or non-array input. readJson
/// rebuilds _dataList and returns this, reading each row strictly by position.
/// </summary>
public class GameVersusMessageData : GameConnectionData
{
	
	public List<Data> _dataList;
	
	public class Data
	{
		#region properties
		public string _playerId;
		public string _playerNickName;
		
		public string _targetPlayerId;
		public string _targetNickName;
		
		/// <summary>
		/// The three values after the status are this player's changes, and the _target fields hold
		/// the other side's.
		/// </summary>
		public int _winStatus;
		public int _cashWinLose;
		public int _fameWinLose;
		public int _expWinLose;
		
		public int _targetCashWinLose;
		public int _targetFameWinLose;
		public int _targetExpWinLose;
		
		/// <summary>
		/// Stored as a long exactly as sent, with no conversion to a date.
		/// </summary>
		public long _versusTimeDelta;
		#endregion
	}
	
	//--------------------------
	// Methods
	//--------------------------
	public GameVersusMessageData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GameVersusMessageData ();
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
		
		// Starts at 1, so the first element is never read as a message.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			Data obj = new Data();
			_dataList.Add(obj);
			
			JSONObject list = json[i];
			
			int index = 0;
			obj._playerId = list[index++].str;
			// Nicknames go through Util.DecodeEncodedNonAsciiCharacters, while player ids are kept
			// as sent.
			obj._playerNickName = Util.DecodeEncodedNonAsciiCharacters( list[index++].str );
			obj._targetPlayerId = list[index++].str;
			obj._targetNickName = Util.DecodeEncodedNonAsciiCharacters( list[index++].str );		
			// Seven integer columns follow the four string columns, and int.Parse throws on any
			// that are missing or non-numeric.
			obj._winStatus = int.Parse(list[index++].str);
			obj._cashWinLose = int.Parse(list[index++].str);
			obj._fameWinLose = int.Parse(list[index++].str);
			obj._expWinLose = int.Parse(list[index++].str);
			
			obj._targetCashWinLose = int.Parse(list[index++].str);
			obj._targetFameWinLose = int.Parse(list[index++].str);
			obj._targetExpWinLose = int.Parse(list[index++].str);
			
			// Twelve columns in total; the time delta is the last one and is parsed with
			// long.Parse.
			obj._versusTimeDelta = long.Parse(list[index++].str);
		}
		
		return this;
	}
}
