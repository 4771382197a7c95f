using System.Collections.Generic;

/// <summary>
/// System messages, one positional row per array element after element 0.
/// </summary>
public class GameSystemMessageData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> id = Integer
		public int _id;
		// 1 -> type = String
		public string _msgType;
		// 2 -> msg = String
		public string _msg;
		// 3 -> createon = String
		public string _createon;
	}
	
	public GameSystemMessageData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameSystemMessageData();
	}
	
	public static bool isValidJson(JSONObject json)
	{
		if(json == null || json.type != JSONObject.Type.ARRAY)
		{
			UnityEngine.Debug.Log("json array require");
			return false;
		}
		
		// in "if" statement, we still think it's valid, just means that the player doesn't have anything to get
		if(json.list.Count == 1 && json[0].list.Count == 1 && json[0].str == null)
			return true;
			
		return true;
	}
	
	public override GameConnectionData readJson(JSONObject json) {
		
		base.readJson(json);
		
		_dataList = new List<Data>();
		for(int j = 1; j < json.list.Count; j++)
		{
			Data data = new Data();
			_dataList.Add(data);
			JSONObject dataJson = json[j];
			int v = 0;
			
			data._id = int.Parse(dataJson[v++].str); // id
			data._msgType = dataJson[v++].str; // type
			// The message text is decoded and then translated. Type and createon are kept exactly
			// as sent, with createon left as an unparsed string.
			data._msg = Util.DecodeEncodedNonAsciiCharacters(dataJson[v++].str); // msg
			data._msg = GameLangTranslator.translate(data._msg);
			data._createon = dataJson[v++].str; // createon
		}

		return this;
	}
}
