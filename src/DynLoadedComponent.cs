using UnityEngine;

//a dynamically loaded resource that is a component (Transform, Renderer, SkinnedMeshRenderer) of the bundle's main object
public abstract class DynLoadedComponent : DynLoadedRes {
}
