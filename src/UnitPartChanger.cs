using UnityEngine;

/// <summary>
/// 換裝：replaces the mesh and materials of a body part (BodyPartEnum indexes bodyParts)
/// </summary>
[AddComponentMenu("unit/UnitPartChanger")]
public class UnitPartChanger : MonoBehaviour {
	public SkinnedMeshRenderer[] bodyParts;
	
	public void replacePart(BodyPartEnum part, SkinnedMeshRenderer partPrefab) {
		int index = (int)part;
		if(bodyParts == null || index < 0 || index >= bodyParts.Length || bodyParts[index] == null || partPrefab == null) {
			return;
		}
		bodyParts[index].sharedMesh = partPrefab.sharedMesh;
		bodyParts[index].sharedMaterials = partPrefab.sharedMaterials;
	}
}
