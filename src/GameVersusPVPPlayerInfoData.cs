/// <summary>
/// Parses a flat JSON object into a single Data record holding a record id, both sides' player ids
/// and character UIDs, win/lose amounts, energy state and a win status. isValidJson accepts any
/// non-null object. readJson calls the base reader, then creates a new _data and reads sixteen keys
/// in fieldArr order through p, parsing numbers as int or long.
/// </summary>
public class GameVersusPVPPlayerInfoData : GameConnectionData
{
	public Data _data;
	public class Data
	{
		// 0 -> P.versus_pvp_record_id = Long
		public long _versusPVPRecordId;
		// 1 -> P.player_id = String
		public string _playerId;
		// 2 -> P.char_uid1 = String
		public string _charUID1;
		// 3 -> P.char_uid2 = String
		public string _charUID2;
		// 4 -> P.char_uid3 = String
		public string _charUID3;
		
		// 5 -> P.target_player_id = String
		public string _targetPlayerId;
		// 6 -> P.target_nickname = String
		public string _targetNickName;
		// 7 -> P.target_char_uid1 = String
		public string _targetCharUID1;
		// 8 -> P.target_char_uid2 = String
		public string _targetCharUID2;
		// 9 -> P.target_char_uid3 = String
		public string _targetCharUID3;
		
		// 10 -> P.win_lose_cash = Integer
		public int _winLoseCash;
		// 11 -> P.win_lose_fame = Integer
		public int _winLoseFame;
		// 12 -> P.win_lose_exp = Integer
		public int _winLoseExp;
		
		// 13 -> P.versus_energy = Integer
		public int _versusEnergy;
		// 14 -> P.last_gen_versus_energy_time = Long
		public long _lastGenVersusEnergyTime;
		
		// 15 -> P.win_status = Integer
		public int _winStatus;
	}
	
	public GameVersusPVPPlayerInfoData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameVersusPVPPlayerInfoData();
	}
	
	public static bool isValidJson(JSONObject json)
	{
		if(json == null || json.type != JSONObject.Type.OBJECT)
		{
			UnityEngine.Debug.Log("json object require");
			return false;
		}
		
		return true;
	}
	
	public override GameConnectionData readJson(JSONObject json) {
		
		base.readJson(json);
		
		// Key order is the assignment order below. The wire keys cashWinLose, fameWinLose and
		// expWinLose land in _winLoseCash, _winLoseFame and _winLoseExp.
		string[] fieldArr = new string[]{"versusPVPRecordId", "playerId", "charUID1", "charUID2", "charUID3",
										 "targetPlayerId", "targetNickName", "targetCharUID1", "targetCharUID2", "targetCharUID3",
										 "cashWinLose", "fameWinLose", "expWinLose",
										 "versusEnergy", "lastGenVersusEnergyTime",
										 "winStatus"};
		
		_data = new Data();
		
		int p = 0;
		
		// long.Parse keeps record ids beyond the int range.
		_data._versusPVPRecordId = long.Parse(json.GetField(fieldArr[p++]).str);
		_data._playerId = json.GetField(fieldArr[p++]).str;
		_data._charUID1 = json.GetField(fieldArr[p++]).str;
		_data._charUID2 = json.GetField(fieldArr[p++]).str;
		_data._charUID3 = json.GetField(fieldArr[p++]).str;
		
		_data._targetPlayerId = json.GetField(fieldArr[p++]).str;
		// In this method only the target nickname is passed through
		// Util.DecodeEncodedNonAsciiCharacters; the other strings are stored as received.
		_data._targetNickName = Util.DecodeEncodedNonAsciiCharacters(json.GetField(fieldArr[p++]).str);
		_data._targetCharUID1 = json.GetField(fieldArr[p++]).str;
		_data._targetCharUID2 = json.GetField(fieldArr[p++]).str;
		_data._targetCharUID3 = json.GetField(fieldArr[p++]).str;
		
		// int.Parse accepts signed text, so "-20" yields -20.
		_data._winLoseCash = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._winLoseFame = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._winLoseExp = int.Parse(json.GetField(fieldArr[p++]).str);
		
		_data._versusEnergy = int.Parse(json.GetField(fieldArr[p++]).str);
		// Read as long, like the record id.
		_data._lastGenVersusEnergyTime = long.Parse(json.GetField(fieldArr[p++]).str);
		
		// winStatus is key index 15, so p ends at 16, the length of fieldArr.
		_data._winStatus = int.Parse(json.GetField(fieldArr[p++]).str);

		return this;
	}
}
