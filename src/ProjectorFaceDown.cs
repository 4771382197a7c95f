/*
 * Each physics step repositions this child using only the parent's position, yaw and scale,
 * dropping the parent's pitch and roll. The child thus keeps its initial local offset and rotation
 * as if the parent were level.
 */
using UnityEngine;

[AddComponentMenu("unit/ProjectorFaceDown")]
public class ProjectorFaceDown : MonoBehaviour {

	Vector3 relativeWorldPos;
	Quaternion fixedRotation;
	void Awake()
	{
		if(transform.parent != null){
			relativeWorldPos = transform.localPosition;
		}
		fixedRotation = transform.localRotation;
	}

	void FixedUpdate()
	{
		if(transform.parent != null){
			Quaternion parentRotationY = Vector3B.EulerYQuaternion(transform.parent.eulerAngles.y);
			Matrix4x4 parentMatrix = Matrix4x4.TRS(transform.parent.position, parentRotationY, transform.parent.localScale);
			
			transform.rotation = parentRotationY * fixedRotation;
			transform.position = parentMatrix.MultiplyPoint3x4(relativeWorldPos);
		}
	}
}
