using System;

//the player's progress on one achievement quest; the list of them is kept sorted by _id
[System.Serializable]
public class AchievementQuest : IComparable<AchievementQuest>, ISaveSerializable
{
	public int _id;
	public int _counter;
	public int _gotReward;

	public int CompareTo( AchievementQuest other )
	{
		return _id.CompareTo(other._id);
	}

	void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt( _id );
		serializer.writeInt( _counter );
		serializer.writeInt( _gotReward );
	}

	public static AchievementQuest LoadSaveStringA( SaveDeserializer deserializer )
	{
		AchievementQuest achievementQuest = new AchievementQuest();
		achievementQuest._id = deserializer.readInt();
		achievementQuest._counter = deserializer.readInt();
		achievementQuest._gotReward = deserializer.readInt();
		return achievementQuest;
	}
}
