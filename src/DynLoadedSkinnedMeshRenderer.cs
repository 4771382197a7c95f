/*
 * Supplies a SkinnedMeshRenderer to the dynamic loading in DynLoadedRes. Each instance keeps its
 * load state as a LoadVarsSkinnedMeshRenderer in the shared static dictionary. setResLoaded turns
 * a bundle's main asset into the SkinnedMeshRenderer on it, and getResLoaded prefers the
 * inspector-assigned resRef over that loaded value.
 */
using System;
using UnityEngine;

[AddComponentMenu("staticRes/DynLoadedSkinnedMeshRenderer")]
/// <summary>
/// SkinnedMeshRenderer
/// </summary>
public class DynLoadedSkinnedMeshRenderer : DynLoadedComponent {
	public SkinnedMeshRenderer resRef;

	protected override UnityEngine.Object resObjectRef {
		get { return resRef; }
		set { resRef = (SkinnedMeshRenderer)value; }
	}

	protected override Type resType {
		get { return typeof(SkinnedMeshRenderer); }
	}

	protected class LoadVarsSkinnedMeshRenderer : LoadVars {
		public SkinnedMeshRenderer resLoaded;
	}

	/// <summary>
	/// Creates the entry as the subclass type, which is what lets getLoadVarsSkinnedMeshRenderer
	/// cast it.
	/// </summary>
	protected override LoadVars getLoadVars () {
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue (this, out loadVars)) {
			loadVars = new LoadVarsSkinnedMeshRenderer ();
			loadVarsDict.Add (this, loadVars);
		}
		return loadVars;
	}

	private LoadVarsSkinnedMeshRenderer getLoadVarsSkinnedMeshRenderer () {
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue (this, out loadVars)) {
			LoadVarsSkinnedMeshRenderer loadVarsTrans = new LoadVarsSkinnedMeshRenderer ();
			loadVarsDict.Add (this, loadVarsTrans);
			return loadVarsTrans;
		}
		return (LoadVarsSkinnedMeshRenderer)loadVars;
	}

	/// <summary>
	/// A GameObject or Component main asset is searched with GetComponent, which yields null when
	/// it carries no SkinnedMeshRenderer; a null argument clears the field.
	/// </summary>
	protected override void setResLoaded (UnityEngine.Object resDynLoaded) {
		LoadVarsSkinnedMeshRenderer loadVarsSkinnedMeshRenderer = getLoadVarsSkinnedMeshRenderer ();
		if (resDynLoaded is SkinnedMeshRenderer) {
			loadVarsSkinnedMeshRenderer.resLoaded = (SkinnedMeshRenderer)resDynLoaded;
		} else if (resDynLoaded is Component) {
			loadVarsSkinnedMeshRenderer.resLoaded = ((Component)resDynLoaded).GetComponent<SkinnedMeshRenderer> ();
		} else if (resDynLoaded is GameObject) {
			loadVarsSkinnedMeshRenderer.resLoaded = ((GameObject)resDynLoaded).GetComponent<SkinnedMeshRenderer> ();
		} else {
			loadVarsSkinnedMeshRenderer.resLoaded = (SkinnedMeshRenderer)resDynLoaded;
		}
	}

	/// <summary>
	/// Returns resRef whenever it is assigned, even if nothing was ever loaded.
	/// </summary>
	public SkinnedMeshRenderer getResLoaded () {
		if (resRef != null) {
			return resRef;
		}
		return getLoadVarsSkinnedMeshRenderer ().resLoaded;
	}
}
