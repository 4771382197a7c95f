/*
 * Supplies a Transform to the dynamic loading in DynLoadedRes. Each instance keeps its load state
 * as a LoadVarsTransform in the shared static dictionary, and callers get either the
 * inspector-assigned resRef or the Transform of the loaded bundle's main asset.
 */
using System;
using UnityEngine;

[AddComponentMenu("staticRes/DynLoadedTransform")]
/// <summary>
/// Transform
/// </summary>
public class DynLoadedTransform : DynLoadedComponent {
	public Transform resRef;
	private Transform resLoaded;

	protected override UnityEngine.Object resObjectRef {
		get { return resRef; }
		set { resRef = (Transform)value; }
	}

	protected override Type resType {
		get { return typeof(Transform); }
	}

	protected class LoadVarsTransform : LoadVars {
		public Transform resLoaded;
	}

	protected override LoadVars getLoadVars () {
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue (this, out loadVars)) {
			loadVars = new LoadVarsTransform ();
			loadVarsDict.Add (this, loadVars);
		}
		return loadVars;
	}

	private LoadVarsTransform getLoadVarsTransform () {
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue (this, out loadVars)) {
			LoadVarsTransform loadVarsTrans = new LoadVarsTransform ();
			loadVarsDict.Add (this, loadVarsTrans);
			return loadVarsTrans;
		}
		return (LoadVarsTransform)loadVars;
	}

	/// <summary>
	/// A loaded GameObject or component yields its own Transform; null, which freeRes passes on
	/// unload, clears the field.
	/// </summary>
	protected override void setResLoaded (UnityEngine.Object resDynLoaded) {
		LoadVarsTransform loadVarsTrans = getLoadVarsTransform ();
		if (resDynLoaded is Transform) {
			loadVarsTrans.resLoaded = (Transform)resDynLoaded;
		} else if (resDynLoaded is Component) {
			loadVarsTrans.resLoaded = ((Component)resDynLoaded).transform;
		} else if (resDynLoaded is GameObject) {
			loadVarsTrans.resLoaded = ((GameObject)resDynLoaded).transform;
		} else {
			loadVarsTrans.resLoaded = (Transform)resDynLoaded;
		}
	}

	/// <summary>
	/// resRef wins when set; otherwise the result stays null until a dynamic load has succeeded.
	/// </summary>
	public Transform getResLoaded () {
		if (resRef != null) {
			return resRef;
		}
		return getLoadVarsTransform ().resLoaded;
	}
}
