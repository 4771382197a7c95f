/*
 * Resolves an asset path under Assets/Resources into a Resources.Load path, and records for each
 * component instance whether a load was attempted and whether the asset was found. That load state
 * is kept in a static dictionary shared by all subclasses, not on the component, and getLoadVars
 * creates each entry on first query. loadRes runs the check once as a coroutine that finishes
 * without yielding a frame. isLoadResFinish and isLoadResSuccess then read the recorded flags.
 * Subclasses supply the resource type and a typed reference.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class ResourcesLoadedRes : MonoBehaviour, IStoreAssetPath
{
	public string assetPath;
	public string assetName;

	protected abstract UnityEngine.Object resObjectRef {get; set;}  // not serialized, play mode reference
	protected abstract Type resType {get;}

	/// <summary>
	/// Keyed by component instance, so loadRes and subclass loaders such as getResLoaded share one
	/// LoadVars per component.
	/// </summary>
	protected static Dictionary<ResourcesLoadedRes, LoadVars> loadVarsDict = new Dictionary<ResourcesLoadedRes, LoadVars>();

	protected LoadVars getLoadVars()
	{
		LoadVars loadVars = null;
		if (!loadVarsDict.TryGetValue(this, out loadVars)) 
		{
			loadVars = new LoadVars();
			loadVarsDict.Add(this, loadVars);
		}

		return loadVars;
	}

	public IEnumerator loadRes()
	{
		LoadVars loadVars = getLoadVars();
		// A second call returns at once, so a failed load is never retried.
		if (loadVars.loadTried)
			yield break;
		
		loadVars.loadTried = true;
		// loadSuccess stays false on every early exit below, so after a failure isLoadResFinish
		// reports true while isLoadResSuccess reports false.
		loadVars.loadSuccess = false;

		loadVars.resourcesLoadPath = resourcesLoadPath();
		if (string.IsNullOrEmpty(loadVars.resourcesLoadPath))
		{
			Debug.LogError(string.Format("Resoures.Load {0} failed, bad resourcesLoadPath", assetPath));
			yield break;
		}

		if (Resources.Load(loadVars.resourcesLoadPath, resType) == null)
		{
			Debug.LogError(string.Format("Resoures.Load {0} failed, resource not found", loadVars.resourcesLoadPath));
			yield break;
		}

		loadVars.loadSuccess = true;
	}
	
	public void freeRes()
	{
	}
	
	public void addLoadResRefCount()
	{
	}

	public bool isLoadResSuccess()
	{
		LoadVars loadVars = getLoadVars();
		
		return loadVars.loadSuccess;
	}
	
	public bool isLoadResFinish()
	{
		LoadVars loadVars = getLoadVars();
		
		return loadVars.loadTried;
	}

	public bool isLoadResInProgress()
	{
		return false;
	}
	
	protected string resourcesLoadPath()
	{
		const string resourcesPathPrefix = "Assets/Resources/";
		// The prefix is matched case-insensitively; any other path gives null, which loadRes logs
		// as a bad path.
		if (!assetPath.StartsWith(resourcesPathPrefix, StringComparison.OrdinalIgnoreCase))
			return null;
		
		int resLoadPathStart = resourcesPathPrefix.Length;
		// Example: "Assets/Resources/Icons/sword.png" starts at 17 (the prefix length), and its
		// last '.' is at 28, giving length 11 and "Icons/sword". A path without a dot keeps the
		// whole remainder, and a path equal to the prefix gives "", which loadRes treats as bad.
		int resLoadPathEnd = assetPath.LastIndexOf('.');
		if (resLoadPathEnd < 0)
			resLoadPathEnd = assetPath.Length;
		int resLoadPathLen = resLoadPathEnd - resLoadPathStart;
		
		return assetPath.Substring(resLoadPathStart, resLoadPathLen);
	}
	
	protected class LoadVars
	{
		public bool loadTried;
		public bool loadSuccess;
		public string resourcesLoadPath;
	}
};
