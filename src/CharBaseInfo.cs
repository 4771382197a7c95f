/*
 * Holds data shared by characters and supporters, plus a helper that rebuilds an info table so
 * that an id maps straight to an array index.
 */
using UnityEngine;
using System;
using System.Collections;

//what characters and supporters have in common: ids, names, kingdom, pictures
public abstract class CharBaseInfo : MonoBehaviour, IIndexedInfo
{
	public int charInfoId;
	public int kingdomNameId;
	public int charUniqueNameId;
	public int charNickNameId;
	public GameConfig.HideAssetRule hideAssetRuleId;

	public Texture2D headIcon;
	public Texture2D cardGraphic;
	public Texture2D nameHGraph;
	public Texture2D nameVGraph;

	int IIndexedInfo.InfoId
	{
		get{	return charInfoId;	}
	}

	public virtual int DefaultQuality
	{
		get
		{
			return 0;
		}
	}

	public virtual int MaxQuality
	{
		get
		{
			return DefaultQuality;
		}
	}

	//put each info of the table at index (infoId - firstInfoId), first id = the smallest id found
	public static void sortInfoArray( IIndexedInfoRes infoRes )
	{
		IIndexedInfo[] infoArray = infoRes.InfoArray;
		int minId = int.MaxValue;
		int maxId = int.MinValue;
		foreach( IIndexedInfo info in infoArray )
		{
			if( info == null )
				continue;
			minId = Mathf.Min(minId, info.InfoId);
			maxId = Mathf.Max(maxId, info.InfoId);
		}
		// A table with no non-null entries becomes empty, and FirstInfoId keeps its old value.
		if( minId > maxId )
		{
			infoRes.InfoArray = new IIndexedInfo[0];
			return;
		}

		// Gaps in the ids stay null: ids 1029 and 1031 give a three-slot array with index 1 empty.
		// A repeated id is logged, and the later entry wins.
		IIndexedInfo[] sortedArray = new IIndexedInfo[maxId - minId + 1];
		foreach( IIndexedInfo info in infoArray )
		{
			if( info == null )
				continue;
			if( sortedArray[info.InfoId - minId] != null )
				Debug.LogError(string.Format("info id {0} found twice", info.InfoId));
			sortedArray[info.InfoId - minId] = info;
		}
		infoRes.FirstInfoId = minId;
		infoRes.InfoArray = sortedArray;
	}
}
