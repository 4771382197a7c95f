/*
 * Holds every SupporterInfo in an array addressed by id minus firstInfoId (3001 by default),
 * returning null for ids outside it. Each resource call is passed on to every non-null entry. For
 * load status, success and finish need all entries, while in progress needs any one.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("staticRes/SupporterInfoRes")]
public class SupporterInfoRes : MonoBehaviour, IIndexedInfoRes, IStoreAssetPath
{
	const int FIRST_INFO_ID = 3001;
	public SupporterInfo[] supporterInfoArray;
	
	public int firstInfoId = FIRST_INFO_ID;

	int IIndexedInfoRes.FirstInfoId
	{
		get{	return firstInfoId;	}
		set{	firstInfoId = value;	}
	}							
	IIndexedInfo[] IIndexedInfoRes.InfoArray
	{
		get
		{
			return supporterInfoArray;
		}
		set
		{
			supporterInfoArray = new SupporterInfo[value.Length];
			Array.Copy(value, supporterInfoArray, value.Length);
		}
	}
	
	IIndexedInfo IIndexedInfoRes.getInfo(int infoId)
	{
		return getSupporterInfo(infoId);
	}
	
	public SupporterInfo getSupporterInfo(int supporterInfoId)
	{
		// With 3001 and five entries, ids 3001 to 3005 map to indices 0 to 4, and 3000 or 3006
		// give null; a slot inside the range can still hold null.
		if( supporterInfoId < firstInfoId || supporterInfoId-firstInfoId >= supporterInfoArray.Length )
			return null;
		return supporterInfoArray[supporterInfoId-firstInfoId];
	}
	
	[ContextMenu("Sort supporterInfoArray")]
	public void sortSupporterInfoArray()
	{
		CharBaseInfo.sortInfoArray(this);
	}


	public IEnumerator loadRes()
	{
		foreach( SupporterInfo supporterInfo in supporterInfoArray )
		{
			if( supporterInfo != null )
			{
				IEnumerator enumtor = supporterInfo.loadRes();
				// Each entry's loader runs to completion and its yielded values are passed through
				// before the next entry starts, so supporters load one after another.
				while( enumtor.MoveNext() )
					yield return enumtor.Current;
			}
		}
	}

	public void freeRes()
	{
		foreach( SupporterInfo supporterInfo in supporterInfoArray )
		{
			if( supporterInfo != null )
			{
				supporterInfo.freeRes();
			}
		}
	}

	public void addLoadResRefCount()
	{
		foreach( SupporterInfo supporterInfo in supporterInfoArray )
		{
			if( supporterInfo != null )
			{
				supporterInfo.addLoadResRefCount();
			}
		}
	}
	
	public bool isLoadResSuccess()
	{
		// An empty or all-null array counts as successful and finished, and not in progress.
		foreach( SupporterInfo supporterInfo in supporterInfoArray )
		{
			if( supporterInfo != null && !supporterInfo.isLoadResSuccess() )
				return false;
		}
		return true;
	}
	
	public bool isLoadResFinish()
	{
		foreach( SupporterInfo supporterInfo in supporterInfoArray )
		{
			if( supporterInfo != null && !supporterInfo.isLoadResFinish() )
				return false;
		}
		return true;
	}

	public bool isLoadResInProgress()
	{	
		foreach( SupporterInfo supporterInfo in supporterInfoArray )
		{
			if( supporterInfo != null && supporterInfo.isLoadResInProgress() )
				return true;
		}
		return false;
	}

}
