/*
 * Indexed store of NPCInfo records, where an id counted from firstInfoId gives the array slot. It
 * exposes the array through IIndexedInfoRes and passes resource loading, freeing, reference
 * counting and status queries on to each non-null record.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("staticRes/NPCInfoRes")]
public class NPCInfoRes : MonoBehaviour, IIndexedInfoRes, IStoreAssetPath {
	private const int FIRST_INFO_ID = 2001;
	public NPCInfo[] npcInfoArray;
	public int firstInfoId = FIRST_INFO_ID;
	
	int IIndexedInfoRes.FirstInfoId {
		get { return this.firstInfoId; }
		set { firstInfoId = value; }
	}
	IIndexedInfo[] IIndexedInfoRes.InfoArray {
		get { return npcInfoArray; }
		set {
			npcInfoArray = new NPCInfo[value.Length];
			// Copies the array into a new NPCInfo array, so every element passed in must be an
			// NPCInfo.
			System.Array.Copy(value, npcInfoArray, value.Length);
		}
	}

	IIndexedInfo IIndexedInfoRes.getInfo(int infoId) {
		return getNPCInfo(infoId);
	}
	
	public NPCInfo getNPCInfo(int npcInfoId) {
		// With firstInfoId 2001 and five records, id 2003 gives slot 2, and ids 2000 and 2006
		// return null.
		if(npcInfoId < firstInfoId || npcInfoId - firstInfoId >= npcInfoArray.Length) {
			return null;
		}
		return npcInfoArray[npcInfoId - firstInfoId];
	}
	
	[ContextMenu("Sort npcInfoArray")]
	public void sortnpcInfoArray() {
		CharBaseInfo.sortInfoArray(this);
	}

	public IEnumerator loadRes() {
		foreach(NPCInfo npcInfo in npcInfoArray) {
			if(npcInfo != null) {
				IEnumerator enumtor;
				
				enumtor = npcInfo.loadRes();
				// Runs each record's loader to the end before starting the next, passing on every
				// value it yields.
				while(enumtor.MoveNext()) {
					yield return enumtor.Current;
				}
			}
		}
	}
	
	public void freeRes() {
		foreach(NPCInfo npcInfo in npcInfoArray) {
			if(npcInfo != null) {
				npcInfo.freeRes();
			}
		}
	}
	
	public void addLoadResRefCount() {
		foreach(NPCInfo npcInfo in npcInfoArray) {
			if(npcInfo != null) {
				npcInfo.addLoadResRefCount();
			}
		}
	}
	
	public bool isLoadResSuccess() {
		// Null slots are skipped, so an empty array counts as successful and finished.
		foreach(NPCInfo npcInfo in npcInfoArray) {
			if(npcInfo != null && !npcInfo.isLoadResSuccess()) {
				return false;
			}
		}
		return true;
	}
	
	public bool isLoadResFinish() {
		foreach(NPCInfo npcInfo in npcInfoArray) {
			if(npcInfo != null && !npcInfo.isLoadResFinish()) {
				return false;
			}
		}
		return true;
	}
	
	public bool isLoadResInProgress() {
		foreach(NPCInfo npcInfo in npcInfoArray) {
			if(npcInfo != null && npcInfo.isLoadResInProgress()) {
				return true;
			}
		}
		return false;
	}
}
