/*
 * Parses a JSON array reply into flat totals for one player's versus record, with eight integers
 * split into attacks made and attacks received. isValidJson rejects only null or non-array input.
 * readJson writes straight into fields instead of a list and returns this.
 */
using System;
using UnityEngine;

public class GamePlayerVersusDetailData : GameConnectionData
{
	#region properties
	public int _totalVersusCount;
	public int _totalVersusWinCount;
	public int _totalVersusWinCash;
	public int _totalVersusWinFame;
	
	public int _totalVersusByCount;
	public int _totalVersusByWinCount;
	public int _totalVersusByLoseCash;
	public int _totalVersusByLoseFame;
	#endregion
	
	//--------------------------
	// Methods
	//--------------------------
	public GamePlayerVersusDetailData()
	{
	}
	
	static public GameConnectionData CreateNew()
	{
		return new GamePlayerVersusDetailData ();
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
		
		// Every row writes the same fields, so with several rows after the first element the last
		// one wins; with none, the fields keep whatever values they already had.
		for(int i = 1 ; i < json.list.Count ; ++i)
		{
			JSONObject list = json[i];
			
			int index = 0;
			// Eight columns per row, all number text for int.Parse: four for versus counts and
			// winnings, then four for by-versus counts and losses.
			_totalVersusCount = int.Parse(list[index++].str);
			_totalVersusWinCount = int.Parse(list[index++].str);
			_totalVersusWinCash = int.Parse(list[index++].str);
			_totalVersusWinFame = int.Parse(list[index++].str);
			
			_totalVersusByCount = int.Parse(list[index++].str);
			_totalVersusByWinCount = int.Parse(list[index++].str);
			_totalVersusByLoseCash = int.Parse(list[index++].str);
			_totalVersusByLoseFame = int.Parse(list[index++].str);
		}
		
		return this;
	}
}
