/*
 * Table of all CharInfo objects, indexed by charInfoId minus firstInfoId, with batch loading and
 * status checks over every character's bundles.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("staticRes/CharInfoRes")]
public class CharInfoRes : MonoBehaviour, IIndexedInfoRes, IStoreAssetPath
{
	const int FIRST_INFO_ID = 1029;
	public CharInfo[] charInfoArray;
	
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
			return charInfoArray;
		}
		set
		{
			// The setter copies into a new CharInfo array, so each element given must be a
			// CharInfo or null, since Array.Copy checks the element type.
			charInfoArray = new CharInfo[value.Length];
			Array.Copy(value, charInfoArray, value.Length);
		}
	}
	
	IIndexedInfo IIndexedInfoRes.getInfo(int infoId)
	{
		return getCharInfo(infoId);
	}
	
	public CharInfo getCharInfo(int charInfoId)
	{
		// An id below firstInfoId or past the end of the array returns null, and so does a gap in
		// the table.
		if( charInfoId < firstInfoId || charInfoId-firstInfoId >= charInfoArray.Length )
			return null;
		return charInfoArray[charInfoId-firstInfoId];
	}


	public IEnumerator loadRes()
	{
		foreach( CharInfo charInfo in charInfoArray )
		{
			if( charInfo != null )
			{
				// Characters load in array order, one at a time, through the same nested
				// enumerator pattern as CharInfo.loadRes.
				IEnumerator enumtor = charInfo.loadRes();
				while( enumtor.MoveNext() )
					yield return enumtor.Current;
			}
		}
	}

	public void freeRes()
	{
		foreach( CharInfo charInfo in charInfoArray )
		{
			if( charInfo != null )
			{
				charInfo.freeRes();
			}
		}
	}

	public void addLoadResRefCount()
	{
		foreach( CharInfo charInfo in charInfoArray )
		{
			if( charInfo != null )
			{
				charInfo.addLoadResRefCount();
			}
		}
	}
	
	public bool isLoadResSuccess()
	{
		foreach( CharInfo charInfo in charInfoArray )
		{
			if( charInfo != null && !charInfo.isLoadResSuccess() )
				return false;
		}
		return true;
	}
	
	public bool isLoadResFinish()
	{
		foreach( CharInfo charInfo in charInfoArray )
		{
			if( charInfo != null && !charInfo.isLoadResFinish() )
				return false;
		}
		return true;
	}

	public bool isLoadResInProgress()
	{	
		foreach( CharInfo charInfo in charInfoArray )
		{
			if( charInfo != null && charInfo.isLoadResInProgress() )
				return true;
		}
		return false;
	}

}
