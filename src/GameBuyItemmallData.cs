/// <summary>
/// Turns a purchase reply, a flat JSON object, into one Data record. isValidJson only checks for a
/// non-null object. readJson lets the base class read the JSON first, then builds a new _data by
/// stepping through fieldArr with p, so key order must match assignment order.
/// </summary>
public class GameBuyItemmallData : GameConnectionData
{
	public Data _data;
	
	public class Data
	{
		// itemmallId
		public string _id;
		// newItemUID
		public string _newItemUID;
		// newCharUID
		public string _newCharUID;
		// newSupporterUID
		public string _newSupporterUID;
		// newQty
		public int _newQty;
	}

	public GameBuyItemmallData() : base()
	{
	
	}
	
	public new static GameConnectionData CreateNew()
	{
		return new GameBuyItemmallData();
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
	
	public override GameConnectionData readJson(JSONObject json)
	{
		base.readJson(json);
		
		_data = new Data();
		
		string[] fieldArr = new string[]{"itemmallId", "newItemUID", "newCharUID", "newSupporterUID", "newQty"};

		int p = 0;
		_data._id = json.GetField(fieldArr[p++]).str;
		_data._newItemUID = json.GetField(fieldArr[p++]).str;
		_data._newCharUID = json.GetField(fieldArr[p++]).str;
		_data._newSupporterUID = json.GetField(fieldArr[p++]).str;
		// Only newQty is numeric: int.Parse turns "3" into 3 and throws FormatException on
		// non-integer text.
		_data._newQty = int.Parse(json.GetField(fieldArr[p++]).str);

		return this;
	}
}
