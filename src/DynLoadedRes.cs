/*
 * Loads a resource into a component on demand and reference-counts it. Load state is kept per
 * instance in a static dictionary, which the subclasses fill with their own LoadVars type. loadRes
 * is a coroutine: a resource already assigned in the inspector counts as a static success.
 * Otherwise it first loads or references each dependent parent, then builds an AssetBundle from a
 * Resources TextAsset and hands the bundle's main asset to setResLoaded. freeRes undoes one
 * successful loadRes, and a failure releases whatever the load had taken.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public abstract class DynLoadedRes : MonoBehaviour, IStoreAssetPath {
	/// <summary>
	/// loadResStep values are 0 untouched, 1 loading parents, 2 loading the bundle, -1 failed, -2
	/// static success and -3 dynamic success; isLoadResFinish and isLoadResInProgress test only the
	/// sign.
	/// </summary>
	protected const int INIT_STEP = 0;
	protected const int FAIL_STEP = -1;
	protected const int SUCCESS_STATIC = -2;
	protected const int SUCCESS_DYNAMIC = -3;

	private const string wwwUrlFormatStr = "http://assets.example/ThreeKingdomP1/{0}/{1}/{2}/{3}.unity3d";
	private const string gameVersion = "1";
	protected const string runtimePlatformDirParam = "Android";
	protected const string resourcesLoadPathFormatStr = "{0}/{1}/{2}";
	
	// Editter
	public string assetPath;
	public string assetName;
	public int bundleVersion;

	protected int loadResStepDebug;
	public DynLoadedRes[] dependentParents;
	/// <summary>
	/// Static, and set by any instance whose load fails or is requested after it has failed.
	/// </summary>
	public static bool loadResErrorFlag;

	protected abstract UnityEngine.Object resObjectRef { get; set; }

	protected abstract System.Type resType { get; }

	/// <summary>
	/// Keyed by component instance and shared by every subclass, so the load state lives outside
	/// the component.
	/// </summary>
	protected static Dictionary<DynLoadedRes, LoadVars> loadVarsDict = new Dictionary<DynLoadedRes, LoadVars> ();

	//判断是否依赖某个
	public bool isDependOn (DynLoadedRes testParent) {
		// Checks the direct parents first, then searches each parent's own parents recursively.
		foreach (DynLoadedRes p in dependentParents) {
			if (p == testParent) {
				return true;
			}
		}
		foreach (DynLoadedRes p in dependentParents) {
			if (p.isDependOn (testParent)) {
				return true;
			}
		}
		return false;
	}

	protected abstract class LoadVars {
		public int loadRefCount;
		public int loadResStep;
		/// <summary>
		/// Index of the parent being handled; on failure it tells how many parents already hold a
		/// reference.
		/// </summary>
		public int loadingParent;
		public AssetBundle loadedAssetBundle;
	}

	protected abstract LoadVars getLoadVars ();

	// -1 failed ; >0 - loading step ; -2 static bundle success ; -3 dynamic bundle success
	public virtual IEnumerator loadRes () {
		LoadVars loadVars = getLoadVars ();
		// Only an untouched resource starts loading; a call while another load is in progress
		// returns at once, without waiting and without adding a reference.
		if (loadVars.loadResStep == INIT_STEP) {
			if (resObjectRef != null) {
				loadVars.loadRefCount = 1;
				loadVars.loadResStep = loadResStepDebug = SUCCESS_STATIC;
				onLoadResSuccess ();
			} else {
				bool errorFlag = false;

				loadVars.loadResStep = loadResStepDebug = 1;
				loadVars.loadingParent = 0;

				while (loadVars.loadingParent < dependentParents.Length) {
					if (dependentParents [loadVars.loadingParent].isLoadResSuccess ()) {
						dependentParents [loadVars.loadingParent].addLoadResRefCount ();
					} else if (dependentParents [loadVars.loadingParent].getLoadVars ().loadResStep == INIT_STEP) {
						IEnumerator enumtor = dependentParents [loadVars.loadingParent].loadRes ();
						while (enumtor.MoveNext ()) {
							yield return enumtor.Current;
						}
					}
					// A parent that has failed, or is still loading from another coroutine, aborts
					// this load.
					if (!dependentParents [loadVars.loadingParent].isLoadResSuccess ()) {
						if (dependentParents [loadVars.loadingParent].isLoadResInProgress ()) {
							Debug.LogError ("dependentParent not finish " + dependentParents [loadVars.loadingParent].name);
						}
						errorFlag = true;
						break;
					}
					++loadVars.loadingParent;
				}

				if (!errorFlag) {
					loadVars.loadResStep = loadResStepDebug = 2;
					loadVars.loadingParent = dependentParents.Length;
					
					// The bundle is stored as a TextAsset under Resources and is built from its
					// bytes in memory.
					string resPath = resourcesLoadPath ();
					TextAsset resBinary = Resources.Load (resPath, typeof(TextAsset)) as TextAsset;
					if (resBinary == null) {
						Debug.LogError (string.Format ("Resoures.Load {0} failed", resPath));
						errorFlag = true;
					} else {
						byte[] resBinaryBytes = resBinary.bytes;
						AssetBundleCreateRequest fRequest = AssetBundle.CreateFromMemory(resBinaryBytes);
						while (!fRequest.isDone)
						{
							yield return fRequest;
						}
						loadVars.loadedAssetBundle = fRequest.assetBundle;

						if (loadVars.loadedAssetBundle == null) {
							Debug.LogError (string.Format ("Convert to Asset bundle {0} failed", resPath));
							errorFlag = true;
						} else {
							UnityEngine.Object bundleMainAsset = loadVars.loadedAssetBundle.mainAsset;
							if (bundleMainAsset == null) {
								Debug.LogError (string.Format ("mainAsset in {0} not found", resPath));
								errorFlag = true;
							} else {
								setResLoaded (bundleMainAsset);
							}
						}
					}
				}

				if (!errorFlag) {
					loadVars.loadRefCount = 1;
					loadVars.loadResStep = loadResStepDebug = SUCCESS_DYNAMIC;
					onLoadResSuccess ();
				} else {
					if (loadVars.loadedAssetBundle != null) {
						// Unload(false) drops the bundle but keeps any object already taken from
						// it.
						loadVars.loadedAssetBundle.Unload (false);
						loadVars.loadedAssetBundle = null;
					}

					if (loadVars.loadResStep == 1 || loadVars.loadResStep == 2) {
						// Decrementing first skips the parent that failed, which holds no
						// reference; at step 2 the index equals the count, so every parent is
						// released.
						for (--loadVars.loadingParent; loadVars.loadingParent >= 0; --loadVars.loadingParent) {
							dependentParents [loadVars.loadingParent].freeRes ();
						}
					}

					loadVars.loadResStep = loadResStepDebug = FAIL_STEP;
					loadResErrorFlag = true;
				}

			}
		} else if (loadVars.loadResStep == FAIL_STEP) {
			loadResErrorFlag = true;
		} else if (isLoadResSuccess ()) {
			addLoadResRefCount ();
			onLoadResSuccess ();
		}
	}

	public virtual void freeRes () {
		LoadVars loadVars = getLoadVars ();
		if (isLoadResSuccess ()) {
			// Only the last release unloads, and only for a dynamic load; a static resource stays
			// in its success state. Unload(true) also destroys the objects loaded from the bundle.
			if (--loadVars.loadRefCount <= 0) {
				if (loadVars.loadResStep == SUCCESS_DYNAMIC) {
					setResLoaded (null);
					
					if (loadVars.loadedAssetBundle != null) {
						loadVars.loadedAssetBundle.Unload (true);
						loadVars.loadedAssetBundle = null;
					}

					// Reset to INIT_STEP so that a later loadRes loads the bundle again.
					loadVars.loadResStep = loadResStepDebug = INIT_STEP;
					foreach (DynLoadedRes p in dependentParents) {
						p.freeRes ();
					}
				}
			}
		}
	}

	public virtual void addLoadResRefCount () {
		if (!isLoadResSuccess ())
			return;
		LoadVars loadVars = getLoadVars ();
		++loadVars.loadRefCount;
	}

	protected abstract void setResLoaded (UnityEngine.Object resDynLoaded);

	public bool isLoadResSuccess () {
		int loadResStep = getLoadVars ().loadResStep;
		return loadResStep == SUCCESS_STATIC || loadResStep == SUCCESS_DYNAMIC;
	}

	public bool isLoadResFinish () {
		return getLoadVars ().loadResStep < 0;
	}

	public bool isLoadResInProgress () {
		return getLoadVars ().loadResStep > 0;
	}

	protected virtual void onLoadResSuccess () {
	}

	protected virtual string wwwUrl () {
		return Uri.EscapeUriString (string.Format (wwwUrlFormatStr, gameVersion, runtimePlatformDirParam, Application.unityVersion, assetPath));
	}

	protected virtual string resourcesLoadPath () {
		// Example: Assets/Models/Hero.prefab loses the 7-character prefix and its extension,
		// giving Android/<Unity version>/Models/Hero; a path without a dot keeps its whole tail.
		int beginIndex = assetPath.StartsWith ("Assets/", StringComparison.InvariantCultureIgnoreCase) ? 7 : 0;
		int endIndex = assetPath.LastIndexOf ('.');
		if (endIndex < 0) {
			endIndex = assetPath.Length;
		}
		return string.Format (resourcesLoadPathFormatStr, runtimePlatformDirParam, Application.unityVersion, assetPath.Substring (beginIndex,
			endIndex - beginIndex));
	}
}
