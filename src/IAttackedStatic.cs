/*
 * Finds a collider's IAttacked: the first MonoBehaviour implementing it on the collider's object
 * or its nearest ancestor, else null; the layer mask is Unit's.
 */
using UnityEngine;

/// <summary>
/// IAttacked helpers
/// </summary>
public static class IAttackedStatic
{
	public static IAttacked getIAttacked(Collider col) {
		if (col == null) {
			return null;
		}
		for (Transform t = col.transform; t != null; t = t.parent) {
			foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>()) {
				IAttacked attacked = mb as IAttacked;
				if (attacked != null) {
					return attacked;
				}
			}
		}
		return null;
	}

	public static int allAttackedLayerMask {
		get { return Unit.allUnitsLayerMask; }
	}
}
