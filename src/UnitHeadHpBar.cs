/*
 * Every frame, after the updates, sets the bar's x scale to the x scale it had at Start times
 * current hp over max hp, held within 0..1. Once the unit is dead it hides the bar's parent
 * object.
 */
using UnityEngine;

/// <summary>
/// 頭上血條: scales its bar to the hp ratio of the unit it belongs to
/// </summary>
[AddComponentMenu("unit/UnitHeadHpBar")]
public class UnitHeadHpBar : MonoBehaviour {
	private Unit unitComponent;
	private float fullScaleX;
	
	void Start() {
		Transform t = transform;
		// Walks up from this object, itself included, to the nearest object that carries a Unit.
		while(t != null && unitComponent == null) {
			unitComponent = t.GetComponent<Unit>();
			t = t.parent;
		}
		fullScaleX = transform.localScale.x;
	}
	
	void LateUpdate() {
		if(unitComponent == null || !unitComponent.OnStartDone) {
			return;
		}
		UnitAttribCPN attrib = unitComponent.unitAttribComponent;
		float ratio = attrib.CurAttrib.hpMax > 0 ? Mathf.Clamp01((float)attrib.CurHp / attrib.CurAttrib.hpMax) : 0f;
		Vector3 scale = transform.localScale;
		scale.x = fullScaleX * ratio;
		transform.localScale = scale;
		if(attrib.IsDead && transform.parent != null) {
			transform.parent.gameObject.SetActiveRecursively(false);
		}
	}
}
