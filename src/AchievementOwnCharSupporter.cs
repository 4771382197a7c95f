using System;

//how many of one character (_type 1) or supporter (_type 2) the player has got; _id = (_type << 16) + _charInfoId, list kept sorted by _id
[System.Serializable]
public class AchievementOwnCharSupporter : IComparable<AchievementOwnCharSupporter>, ISaveSerializable
{
	public int _id;
	public int _type;
	public int _charInfoId;
	public int _counter;

	public int CompareTo( AchievementOwnCharSupporter other )
	{
		return _id.CompareTo(other._id);
	}

	void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt( _id );
		serializer.writeInt( _type );
		serializer.writeInt( _charInfoId );
		serializer.writeInt( _counter );
	}

	public static AchievementOwnCharSupporter LoadSaveStringA( SaveDeserializer deserializer )
	{
		AchievementOwnCharSupporter achievement = new AchievementOwnCharSupporter();
		achievement._id = deserializer.readInt();
		achievement._type = deserializer.readInt();
		achievement._charInfoId = deserializer.readInt();
		achievement._counter = deserializer.readInt();
		return achievement;
	}
}
