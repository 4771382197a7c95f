/// <summary>
/// Reads thirteen resource values from a JSON object that holds them under a nested
/// quantityResource object. isValidJson logs and rejects input that is not an object or lacks that
/// field. readJson calls the base reader, fetches the nested object again and fills a new _data
/// from the keys in fieldArr order via p.
/// </summary>
public class GameQuantityResourceData : GameConnectionData
{
	public Data _data;
	
	public class Data
	{
		// 1 -> kingLevel, A.king_level = Integer
		public int _kingLevel;
		// 2 -> exp, A.exp = Integer
		public int _exp;
		// 3 -> cash, A.cash = Integer
		public int _cash;
		// 4 -> goldcoin, A.goldcoin = Integer
		public int _goldcoin;
		// 5 -> fame, A.fame = Integer
		public int _fame;
		// 6 -> battleEnergy, A.battle_energy = Integer
		public int _battleEnergy;
		// 7 -> versusEnergy, A.versus_energy = Integer
		public int _versusEnergy;
		// 8 -> lastGenBattleEnergyTime, A.last_gen_battle_energy_time = Long
		public long _lastGenBattleEnergyTime;
		// 9 -> lastGenVersusEnergyTime, A.last_gen_versus_energy_time = Long
		public long _lastGenVersusEnergyTime;
		// 10 -> totalZhanLi, A.total_zhanli = UInt
		public int _totalZhanLi;
		// 11 -> msgFlag, A.msg_flag = UInt
		public uint _msgFlag;
		// 12 -> invSize, A.inv_size = UInt
		public int _invSize;
		// 13 -> allyPoint, A.ally_point = Integer
		public int _allyPoint;
	}

	public GameQuantityResourceData() : base()
	{
	
	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameQuantityResourceData();
	}
	
	public static bool isValidJson(JSONObject json)
	{
		if(json == null || json.type != JSONObject.Type.OBJECT)
		{
			UnityEngine.Debug.Log("json object require");
			return false;
		}
		
		// readJson does not repeat this check and dereferences the nested object directly, so
		// input should pass here first.
		JSONObject _jsonArr = json.GetField("quantityResource");
		if(_jsonArr == null)
		{
			UnityEngine.Debug.Log("json field [quantityResource] require");
			return false;
		}
		
		return true;
	}
	
	public override GameConnectionData readJson(JSONObject json) {
		
		base.readJson(json);
		
		// p steps through these keys in order, and each is looked up in the nested object, not the
		// top-level json.
		string[] fieldArr = new string[]{"kingLevel", "exp", "cash", "goldcoin", "fame", "battleEnergy", "versusEnergy", "lastGenBattleEnergyTime", "lastGenVersusEnergyTime", "totalZhanLi", "msgFlag", "invSize", "allyPoint"};
		JSONObject _jsonArr = json.GetField("quantityResource");
		
		_data = new Data();
		
		int p = 0;
		
		// Each value arrives as text, so "12" becomes 12.
		_data._kingLevel = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._exp = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._cash = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._goldcoin = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._fame = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._battleEnergy = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._versusEnergy = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		// The two timestamps use long.Parse, so values past the int range, such as 3000000000,
		// still fit.
		_data._lastGenBattleEnergyTime = long.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._lastGenVersusEnergyTime = long.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._totalZhanLi = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		// uint.Parse accepts values up to 4294967295 and throws OverflowException on negative text
		// such as "-1".
		_data._msgFlag = uint.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._invSize = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);
		_data._allyPoint = int.Parse(_jsonArr.GetField(fieldArr[p++]).str);

		return this;
	}
}
