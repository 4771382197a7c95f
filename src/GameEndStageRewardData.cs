/// <summary>
/// Parses an end-of-stage reward reply, a flat JSON object, into one Data record. isValidJson
/// accepts any non-null object. readJson calls the base reader on the same JSON, then creates a
/// fresh _data and reads eight keys in fieldArr order through the shared index p.
/// </summary>
public class GameEndStageRewardData : GameConnectionData
{
	public Data _data;
	
	public class Data
	{
		// 1 -> isReplay, A.is_replay = Integer
		public int _isReplay;
		// 2 -> rewardIndex, A.reward_index = Integer
		public int _rewardIndex;
		// 3 -> resourceType, A.resource_type = Integer
		public int _resourceType;
		// 4 -> itemOrCharInfoId, A.item_or_char_info_id = Integer
		public int _itemOrCharInfoId;
		// 5 -> randQty, A.rand_qty = Integer
		public int _randQty;
		// 6 -> newItemUID, A.new_item_uid = String
		public string _newItemUID;
		// 7 -> newCharUID, A.new_char_uid = String
		public string _newCharUID;
		// 8 -> newSupporterUID, A.new_supporter_uid = String
		public string _newSupporterUID;
	}
	
	public GameEndStageRewardData() : base()
	{
	
	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameEndStageRewardData();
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
		
		// Order matters: p maps the first five keys to integer fields and the last three to UID
		// strings, so inserting a key here shifts every later assignment.
		string[] fieldArr = new string[]{"isReplay", "rewardIndex", "resourceType", "itemOrCharInfoId", "randQty", "newItemUID", "newCharUID", "newSupporterUID"};
		
		_data = new Data();
		
		int p = 0;
		
		// Numeric values arrive as text: int.Parse turns "1" into 1 and throws FormatException on
		// non-integer text.
		_data._isReplay = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._rewardIndex = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._resourceType = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._itemOrCharInfoId = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._randQty = int.Parse(json.GetField(fieldArr[p++]).str);
		_data._newItemUID = json.GetField(fieldArr[p++]).str;
		_data._newCharUID = json.GetField(fieldArr[p++]).str;
		_data._newSupporterUID = json.GetField(fieldArr[p++]).str;

		return this;
	}
}
