/*
 * Item info table kept as an array where id minus firstInfoId is the index; the InfoArray setter
 * copies the given rows into a new InvItemInfo array.
 */
using UnityEngine;

[AddComponentMenu("staticRes/InvItemInfoRes")]
public class InvItemInfoRes : MonoBehaviour, IIndexedInfoRes {
	private const int FIRST_INFO_ID = 4001;
	public InvItemInfo[] invItemInfoArray;
	public int firstInfoId = FIRST_INFO_ID;
	
	int IIndexedInfoRes.FirstInfoId {
		get { return this.firstInfoId; }
		set { firstInfoId = value; }
	}
	IIndexedInfo[] IIndexedInfoRes.InfoArray {
		get { return invItemInfoArray; }
		set {
			invItemInfoArray = new InvItemInfo[value.Length];
			System.Array.Copy(value, invItemInfoArray, value.Length);
		}
	}

	IIndexedInfo IIndexedInfoRes.getInfo(int infoId) {
		return getItemInfo(infoId);
	}
	
	public InvItemInfo getItemInfo(int itemInfoId) {
		// E.g. with firstInfoId 4001 and 10 rows, ids 4001 to 4010 map to indexes 0 to 9; any
		// other id gives null.
		if(itemInfoId < firstInfoId || itemInfoId - firstInfoId >= invItemInfoArray.Length) {
			return null;
		}
		return invItemInfoArray[itemInfoId - firstInfoId];
	}
}
