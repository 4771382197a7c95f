/*
 * A stage's play record that sorts by stageId and saves itself as a fixed sequence of fields.
 * LoadSaveStringA reads the fields in exactly the order AppendSaveString writes them, so a new
 * field must be added to both at the same place.
 */
using System;

//the player's record of one stage; the list of them is kept sorted by stageId
[System.Serializable]
public class StageProgress : IComparable<StageProgress>, ISaveSerializable
{
	public int stageId;
	public int playCount;
	public int winCount;
	public int bestClearTime;
	public int bestKoCount;
	public int bestChainCount;
	public int quickPlayCount;
	public bool forceShow;
	public DateTime resetStageAvailableTime;

	public int CompareTo( StageProgress other )
	{
		// A null other throws, since its stageId is read.
		return stageId.CompareTo(other.stageId);
	}

	//the quick play count can be reset after these seconds from now
	public void syncResetStageAvailableTime( long seconds )
	{
		// Local clock time; e.g. seconds 3600 called at 10:00 gives 11:00.
		resetStageAvailableTime = DateTime.Now.AddSeconds(seconds);
	}

	void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt( stageId );
		serializer.writeInt( playCount );
		serializer.writeInt( winCount );
		serializer.writeInt( bestClearTime );
		serializer.writeInt( bestKoCount );
		serializer.writeInt( bestChainCount );
		serializer.writeInt( quickPlayCount );
		serializer.writeBool( forceShow );
		serializer.writeDateTimeSec( resetStageAvailableTime );
	}

	public static StageProgress LoadSaveStringA( SaveDeserializer deserializer )
	{
		StageProgress stageProgress = new StageProgress();
		stageProgress.stageId = deserializer.readInt();
		stageProgress.playCount = deserializer.readInt();
		stageProgress.winCount = deserializer.readInt();
		stageProgress.bestClearTime = deserializer.readInt();
		stageProgress.bestKoCount = deserializer.readInt();
		stageProgress.bestChainCount = deserializer.readInt();
		stageProgress.quickPlayCount = deserializer.readInt();
		stageProgress.forceShow = deserializer.readBool();
		// Read last, matching the last field written.
		stageProgress.resetStageAvailableTime = deserializer.readDateTimeSec();
		return stageProgress;
	}
}
