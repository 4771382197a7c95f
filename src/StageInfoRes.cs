/*
 * Holds all StageInfo components in one array addressed by id offset: stage id firstStageId+n sits
 * at index n, and ids outside the array give null. FIRST_STAGE_ID works out to 401.
 */
using UnityEngine;
using System;

[AddComponentMenu("staticRes/StageInfo")]
public class StageInfoRes : MonoBehaviour , IIndexedInfoRes
{
	const int FIRST_STAGE_ID = (3+1)*100+1;
	public StageInfo[] stageInfoArray;
	
	public int firstStageId = FIRST_STAGE_ID;

	int IIndexedInfoRes.FirstInfoId
	{
		get{	return firstStageId;	}
		set{	firstStageId = value;	}
	}							
	IIndexedInfo[] IIndexedInfoRes.InfoArray
	{
		get
		{
			return stageInfoArray;
		}
		set
		{
			stageInfoArray = new StageInfo[value.Length];
			Array.Copy(value, stageInfoArray, value.Length);
		}
	}
	
	IIndexedInfo IIndexedInfoRes.getInfo(int infoId)
	{
		return getStage(infoId);
	}
	
	public StageInfo getStage(int stageId)
	{
		// With firstStageId 401 and 10 entries, ids 401 to 410 map to indices 0 to 9; 400 or 411
		// return null.
		if( stageId < firstStageId || stageId-firstStageId >= stageInfoArray.Length )
			return null;
		return stageInfoArray[stageId-firstStageId];
	}
	
	[ContextMenu("Sort stageInfoArray")]
	public void sortStageInfoArray()
	{
		CharBaseInfo.sortInfoArray(this);
	}
}
