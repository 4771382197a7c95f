/*
 * Texture2D variant of the Resources-backed component. It prefers an inspector-assigned texture,
 * and otherwise loads synchronously through the LoadVars record it shares with loadRes.
 */
using UnityEngine;
using System;

[AddComponentMenu("staticRes/ResourcesLoadedTexture2D")] 
public class ResourcesLoadedTexture2D : ResourcesLoadedRes
{
	public Texture2D resRef;
	
	
	protected override UnityEngine.Object resObjectRef {
		get { return resRef; }
		set { resRef = (Texture2D)value; }
	}
	protected override System.Type resType {
		get { return typeof(Texture2D); }
	}
	
	public Texture2D getResLoaded()
	{
		if (resRef != null)
			return resRef;
		
		LoadVars loadVars = getLoadVars();
		// After any earlier attempt, by this method or loadRes, a failure returns null without
		// retrying, and a success loads again from the cached path.
		if (loadVars.loadTried)
			return loadVars.loadSuccess ? Resources.Load(loadVars.resourcesLoadPath, typeof(Texture2D)) as Texture2D : null;
		
		loadVars.loadTried = true;
		loadVars.loadSuccess = false;
		
		loadVars.resourcesLoadPath = resourcesLoadPath();
		if (string.IsNullOrEmpty(loadVars.resourcesLoadPath))
			return null;
		
		Texture2D texture = Resources.Load(loadVars.resourcesLoadPath, typeof(Texture2D)) as Texture2D;
		if (texture == null)
			return null;
		
		loadVars.loadSuccess = true;
		return texture;
	}
}
