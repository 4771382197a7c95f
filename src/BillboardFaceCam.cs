/*
 * Turns the object every frame after movement to face the main camera in one of four ways chosen
 * by faceCameraMode, with rotY180 adding a half turn about Y. Updates run only while the object is
 * visible, because the visibility callbacks switch the component on and off.
 */
using UnityEngine;

public class BillboardFaceCam : MonoBehaviour
{
	public bool rotY180 = false;
	
	/// <summary>
	/// Quaternion (0, 1, 0, 0) is a 180-degree turn about Y; multiplying it on the right applies
	/// that turn in the camera's own frame.
	/// </summary>
	private static Quaternion rotY180Quat = new Quaternion(0, 1, 0, 0);
		
	public ParticleRenderMode faceCameraMode = ParticleRenderMode.SortedBillboard;
	
	void LateUpdate()
	{
		adjustTransform(Camera.main.transform);
	}
		
	void OnBecameVisible()
	{
		enabled = true;
	}
	
	void OnBecameInvisible()
	{
		enabled = false;
	}
	
	void adjustTransform(Transform cameraTransfrom)
	{
		switch(faceCameraMode)
		{
			// Aims forward along the camera-to-object line so the object tilts with the camera's
			// position; rotY180 aims it back at the camera instead.
			case ParticleRenderMode.Billboard:
				if (rotY180)
					transform.rotation = Quaternion.LookRotation(((cameraTransfrom.transform.position - transform.position).normalized), cameraTransfrom.up);
				else
					transform.rotation = Quaternion.LookRotation(((transform.position - cameraTransfrom.transform.position).normalized), cameraTransfrom.up);
				break;
			// Copies the camera rotation so the object stays parallel to the view plane wherever
			// it sits on screen.
			case ParticleRenderMode.SortedBillboard:
				if (rotY180)
					transform.rotation = cameraTransfrom.rotation * rotY180Quat;
				else
					transform.rotation = cameraTransfrom.rotation;
				break;
			// Lies flat at pitch 90 and follows only the camera's yaw; camera yaw 30 with rotY180
			// gives angles (90, 210, 0).
			case ParticleRenderMode.HorizontalBillboard:
				Vector3 hEularAngles = new Vector3(0, 0, 0);				
				hEularAngles.y = ((rotY180) ? (cameraTransfrom.eulerAngles.y + 180) : cameraTransfrom.eulerAngles.y);
				hEularAngles.x = 90;
				hEularAngles.z = 0;
				transform.eulerAngles = hEularAngles;
				break;
			case ParticleRenderMode.VerticalBillboard:
				Vector3 vEularAngles = new Vector3(0, 0, 0);				
				vEularAngles.y = ((rotY180) ? (cameraTransfrom.eulerAngles.y + 180) : cameraTransfrom.eulerAngles.y);
				vEularAngles.x = 0;
				vEularAngles.z = 0;
				transform.eulerAngles = vEularAngles;
				break;
		}
	}
}
