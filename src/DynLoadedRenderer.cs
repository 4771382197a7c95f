/*
 * Supplies a Renderer to the dynamic loading in DynLoadedRes. Each instance keeps its load state
 * as a LoadVarsRenderer in the shared static dictionary. The loaded bundle's main asset is reduced
 * to a Renderer, and callers read either the inspector-assigned reference or that loaded one.
 */
using System;
using UnityEngine;

[AddComponentMenu("staticRes/DynLoadedRenderer")]
/// <summary>
/// Renderer
/// </summary>
public class DynLoadedRenderer : DynLoadedComponent {
	public Renderer resRef;

	protected override UnityEngine.Object resObjectRef {
		get { return resRef; }
		set { resRef = (Renderer)value; }
	}

	protected override Type resType {
		get { return typeof(Renderer); }
	}

	protected class LoadVarsRenderer : LoadVars {
		public Renderer resLoaded;
	}

	/// <summary>
	/// Both lookups create the same LoadVarsRenderer on first use, so the cast in
	/// getLoadVarsRenderer holds whichever one runs first.
	/// </summary>
	protected override LoadVars getLoadVars () {
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue (this, out loadVars)) {
			loadVars = new LoadVarsRenderer ();
			loadVarsDict.Add (this, loadVars);
		}
		return loadVars;
	}

	private LoadVarsRenderer getLoadVarsRenderer () {
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue (this, out loadVars)) {
			LoadVarsRenderer loadVarsTrans = new LoadVarsRenderer ();
			loadVarsDict.Add (this, loadVarsTrans);
			return loadVarsTrans;
		}
		return (LoadVarsRenderer)loadVars;
	}

	/// <summary>
	/// A null argument, as freeRes passes, falls to the last branch and clears the loaded renderer.
	/// </summary>
	protected override void setResLoaded (UnityEngine.Object resDynLoaded) {
		LoadVarsRenderer loadVarsTrans = getLoadVarsRenderer ();
		if (resDynLoaded is Renderer) {
			loadVarsTrans.resLoaded = (Renderer)resDynLoaded;
		} else if (resDynLoaded is Component) {
			loadVarsTrans.resLoaded = ((Component)resDynLoaded).renderer;
		} else if (resDynLoaded is GameObject) {
			loadVarsTrans.resLoaded = ((GameObject)resDynLoaded).renderer;
		} else {
			loadVarsTrans.resLoaded = (Renderer)resDynLoaded;
		}
	}

	public Renderer getResLoaded () {
		if (resRef != null) {
			return resRef;
		}
		return getLoadVarsRenderer ().resLoaded;
	}
}
