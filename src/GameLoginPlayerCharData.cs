/*
 * Parses a JSON array of character rows into _dataList, one Data per row. isValidJson only
 * requires a non-null array. readJson skips the first element and reads each later row by position
 * with the cursor v: identity and level values, four primary attributes, nine unit attributes,
 * then five equipment UIDs. That is 24 values in all, and every number is parsed with int.Parse.
 */
using System.Collections.Generic;

public class GameLoginPlayerCharData : GameConnectionData
{
	public List<Data> _dataList;
	
	public class Data
	{
		// 0 -> P.id = String
		public string _id;
		// 1 -> P.character_inf_id = Integer
		public int _charInfoId;
		// 2 -> P.kingdom_name_id = Integer
		public int _kingdomNameId;
		// 3 -> P.quality = Integer
		public int _quality;
		
		// 4 -> A.level = Integer
		public int _level;
		// 5 -> A.exp = Integer
		public int _exp;

		// 6-10 -> C.attrib = String
		public CharPrimaryAttrib _charPrimaryAttrib;
		// 11-19 -> C.unit_attrib = String
		public UnitAttrib _unitAttrib;
		
		// 20-24 -> UIDs
		public int[]  _equipItemUIDs = new int[5];
	}
	
	public GameLoginPlayerCharData() : base()
	{

	}
	
	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerCharData();
	}
	
	public static bool isValidJson(JSONObject json)
	{
		if(json == null || json.type != JSONObject.Type.ARRAY)
		{
			UnityEngine.Debug.Log("json array require");
			return false;
		}
		return true;
	}
	
	public override GameConnectionData readJson(JSONObject json) {
		
		base.readJson(json);
		
		_dataList = new List<Data>();
		// Rows start at index 1, so json[0] is never read, and an array of length 1 yields an
		// empty list.
		for(int j = 1; j < json.list.Count; j++)
		{
			Data data = new Data();
			_dataList.Add(data);
			JSONObject dataJson = json[j];
			// v is the column cursor; each v++ moves one position, so statement order is the row's
			// value order.
			int v = 0;
			
			data._id = dataJson[v++].str; // id
			data._charInfoId = int.Parse(dataJson[v++].str); // character_inf_id
			data._kingdomNameId = int.Parse(dataJson[v++].str); // kingdom_name_id
			data._quality = int.Parse(dataJson[v++].str); // quality
			
			data._level = int.Parse(dataJson[v++].str); 	// level
			data._exp = int.Parse(dataJson[v++].str); 		// exp
			
			// Primary attributes sit at positions 6 to 9.
			data._charPrimaryAttrib = new CharPrimaryAttrib();
			data._charPrimaryAttrib.str = int.Parse(dataJson[v++].str); // str
			data._charPrimaryAttrib.vit = int.Parse(dataJson[v++].str); // vit
			data._charPrimaryAttrib.dex = int.Parse(dataJson[v++].str); // dex
			data._charPrimaryAttrib.lead = int.Parse(dataJson[v++].str); // lead
			
			// Unit attributes follow at positions 10 to 18.
			data._unitAttrib = new UnitAttrib();
			data._unitAttrib.hpMax = int.Parse(dataJson[v++].str); // hpMax
			data._unitAttrib.mpMax = int.Parse(dataJson[v++].str); // mpMax
			data._unitAttrib.spMax = int.Parse(dataJson[v++].str); // spMax
			data._unitAttrib.phyAtk = int.Parse(dataJson[v++].str); // phyAtk
			data._unitAttrib.phyDef = int.Parse(dataJson[v++].str); // phyDef
			data._unitAttrib.critical = int.Parse(dataJson[v++].str); // critical
			data._unitAttrib.atkSpeed = int.Parse(dataJson[v++].str); // atkSpeed
			data._unitAttrib.moveSpeed = int.Parse(dataJson[v++].str); // moveSpeed
			data._unitAttrib.orderSpeed = int.Parse(dataJson[v++].str); // orderSpeed
			
			// The five UIDs fill positions 19 to 23; the bound 5 must match the array length set
			// in Data.
			for(int i = 0; i < 5; i++)
			{
				data._equipItemUIDs[i] = int.Parse(dataJson[v++].str); // A/B/C/D/E
			}
		}

		return this;
	}
}
