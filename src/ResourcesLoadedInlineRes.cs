/*
 * Refers to an asset either directly or by a path under Assets/Resources/, loaded with
 * Resources.Load. Load state lives in a static dictionary keyed by assetPath, so every instance
 * with the same path shares one attempt and its result. loadRes and getResLoaded each try at most
 * once per path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


[System.Serializable]
public abstract class ResourcesLoadedInlineRes : IStoreAssetPath
{
	public string assetPath;
	public string assetName;

	protected abstract UnityEngine.Object resObjectRef{get;set;}

	protected abstract System.Type resType{get;}


	protected class LoadVars{
		public bool loadTried;
		public bool loadSuccess;
		public string resourcesLoadPath;
	}
	protected static Dictionary<string, LoadVars> loadVarsDict = new Dictionary<string, LoadVars>();

	/// <summary>
	/// assetPath is used as a dictionary key here, so it must not be null.
	/// </summary>
	protected LoadVars getLoadVars()
	{
		LoadVars loadVars = null;
		if(!loadVarsDict.TryGetValue(assetPath, out loadVars)){
			loadVars = new LoadVars();
			loadVarsDict.Add(assetPath, loadVars);
		}
		return loadVars;
	}

	public IEnumerator loadRes()
	{
		LoadVars loadVars = getLoadVars();
		if(loadVars.loadTried){
			yield break;
		}
		loadVars.loadTried = true;
		// A direct reference counts as success without touching Resources. The loaded object is
		// never stored, only the flags.
		if(resObjectRef != null){
			loadVars.loadSuccess = true;
			yield break;
		}
		loadVars.loadSuccess = false;
		loadVars.resourcesLoadPath = resourcesLoadPath();
		if(string.IsNullOrEmpty(loadVars.resourcesLoadPath)){
			Debug.LogError(string.Format("Resoures.Load {0} failed, bad resourcesLoadPath", assetPath));
			yield break;
		}
		if(Resources.Load(loadVars.resourcesLoadPath, resType) == null){
			Debug.LogError(string.Format("Resoures.Load {0} failed, resource not found", loadVars.resourcesLoadPath));
			yield break;
		}
		loadVars.loadSuccess = true;
	}

	public void freeRes()
	{
		//Resources object cannot be unload;
	}

	public void addLoadResRefCount()
	{
		//Resources object cannot be unload;
	}

	public bool isLoadResSuccess()
	{
		LoadVars loadVars = getLoadVars();
		return loadVars.loadSuccess;
	}

	public bool isLoadResFinish()
	{
		if(resObjectRef != null){
			return true;
		}
		LoadVars loadVars = getLoadVars();
		return loadVars.loadTried;
	}

	/// <summary>
	/// Loading is synchronous, so there is never a pending state.
	/// </summary>
	public bool isLoadResInProgress()
	{
		return false;
	}

	/// <summary>
	/// Strips the prefix, matched case-insensitively, and everything from the last '.'. For
	/// example, Assets/Resources/UI/icon.png becomes UI/icon. Returns null when the prefix is
	/// missing.
	/// </summary>
	protected string resourcesLoadPath()
	{
		//only support "Assets/Resources/"" folder
		const string PREFIX = "Assets/Resources/";
		if(!assetPath.StartsWith(PREFIX, StringComparison.InvariantCultureIgnoreCase)){
			return null;
		}
		int prefixLen = PREFIX.Length;
		int exten = assetPath.LastIndexOf('.');
		if(exten < 0){
			exten = assetPath.Length;
		}
		return assetPath.Substring(prefixLen, exten - prefixLen);
	}
}


[System.Serializable]
public class ResourcesLoadedInlineTexture2D : ResourcesLoadedInlineRes
{
	public Texture2D resRef;
	protected override UnityEngine.Object resObjectRef {
		get {
			return resRef;
		}
		set {
			resRef = (Texture2D)value;
		}
	}
	
	protected override Type resType {
		get {
			return typeof(Texture2D);
		}
	}

	public Texture2D getResLoaded()
	{
		if(resRef != null){
			return resRef;
		}
		if(string.IsNullOrEmpty(assetPath)){
			return null;
		}
		LoadVars loadVars = getLoadVars();
		// After the first attempt, a path that succeeded is loaded again by Resources.Load on each
		// call, while a path that failed returns null.
		if(loadVars.loadTried){
			return loadVars.loadSuccess ? 
				Resources.Load(loadVars.resourcesLoadPath, typeof(Texture2D)) as Texture2D : null;
		}
		// The attempt is marked before loading, so a failure is not retried for this path by
		// either method.
		loadVars.loadTried = true;
		loadVars.loadSuccess = false;
		loadVars.resourcesLoadPath = resourcesLoadPath();
		if(string.IsNullOrEmpty(loadVars.resourcesLoadPath)){
			return null;
		}
		Texture2D texture = Resources.Load(loadVars.resourcesLoadPath, typeof(Texture2D)) as Texture2D;
		if(texture == null){
			return null;
		}
		loadVars.loadSuccess = true;
		return texture;
	}

}
