using UnityEngine;
using System.Collections.Generic;

public class DynLoadedResFreer : MonoBehaviour {
	private const int DELAY_FRAME = 3;

	private static DynLoadedResFreer anyInstance;

	/// <summary>
	/// Builds a hidden GameObject on first call and keeps it across scene loads, so later calls
	/// return the same component.
	/// </summary>
	public static DynLoadedResFreer getInstance () {
		if (anyInstance == null) {
			GameObject go = new GameObject ("DynLoadedResFreer");
			anyInstance = go.AddComponent<DynLoadedResFreer> ();
			DontDestroyOnLoad (go);
		}
		return anyInstance;
	}

	/// <summary>
	/// Never creates one; returns null until an instance exists.
	/// </summary>
	public static DynLoadedResFreer getExistingInstance () {
		return anyInstance;
	}

	private List<DynLoadedRes> freeQueue;

	private void Awake () {
		if (anyInstance == null) {
			anyInstance = this;
		}
		// Seeds six null slots, two for each delay frame.
		freeQueue = new List<DynLoadedRes> ();
		for (int i = 0; i < DELAY_FRAME; ++i) {
			freeQueue.Add (null);
			freeQueue.Add (null);
		}
	}

	private void OnDestroy () {
		// Clears the shared reference only when it points here, so destroying a second component
		// leaves the live one registered.
		if (anyInstance == this) {
			anyInstance = null;
		}
	}

	private void Update () {
		// At three or fewer entries the component disables itself, which stops further Update
		// calls.
		if (freeQueue.Count <= DELAY_FRAME) {
			enabled = false;
			return;
		}
		int removeCount;
		// Counts the leading non-null entries; with Awake's seeding, slot zero is null, so this
		// stays zero.
		for (removeCount = 0; (removeCount < freeQueue.Count) && (freeQueue [removeCount] != null); ++removeCount) {
		}

		if (removeCount == 0 && freeQueue.Count <= DELAY_FRAME) {
			freeQueue.RemoveRange (0, removeCount + 1);
			freeQueue.Add (null);
		}
	}
}
