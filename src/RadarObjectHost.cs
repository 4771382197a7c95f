/*
 * Shows a GUITexture marker at the screen edge for an object outside the main camera's view. Each
 * LateUpdate, calcRadarObjectOn projects the position onto the viewport border and grades its
 * distance against textureRange. radarObjectOn then lazily creates, places and tints the marker,
 * and radarObjectOff hides it, or destroys it when the component is disabled.
 */
using UnityEngine;

[AddComponentMenu("unit/RadarObjectHost")]
public class RadarObjectHost : MonoBehaviour {
	public GUITexture radarObjectPrefab;
	public float[] textureRange;
	public Texture2D[] textureArray;
	public Color[] colorArray;
	public float objectRadius = 1.0f;

	GUITexture radarObjectInst;

	void OnDestroy()
	{
		if(radarObjectInst != null){
			Object.Destroy(radarObjectInst);
		}
	}
	void OnDisable()
	{
		radarObjectOff(false);
	}

	void LateUpdate()
	{
		Vector3 viewportEdgePos;
		int rangeGrade;
		if(calcRadarObjectOn(out viewportEdgePos, out rangeGrade)){
			radarObjectOn(viewportEdgePos, rangeGrade);
		}
		else{
			radarObjectOff(true);
		}
	}

	bool calcRadarObjectOn(out Vector3 viewportEdgePos, out int rangeGrade)
	{
		viewportEdgePos = Vector3.zero;
		rangeGrade = 0;
		
		Camera mainCam = Camera.main;
		Vector3 viewPos = mainCam.transform.InverseTransformPoint(transform.position);
		// These are absolute camera-space coordinates; halfWidth and halfHeight are the view's
		// extents at the object's depth.
		Vector3 positive = Vector3.Max(viewPos, -viewPos);
		float halfHeight = mainCam.orthographic ? 
			mainCam.orthographicSize : positive.z * Mathf.Tan (mainCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float halfWidth = halfHeight * mainCam.aspect;
		
		const float VIEWPORT_OUTER_SCALE = 0x100000;
		// No marker is shown when the object is in front of the near plane and within the view
		// padded by objectRadius, or when it sits almost on the view axis.
		if((viewPos.z >= mainCam.nearClipPlane 
			&& positive.x <= halfWidth + objectRadius
			&& positive.y <= halfHeight + objectRadius)
		   || (positive.x * VIEWPORT_OUTER_SCALE <= halfWidth
		    && positive.y * VIEWPORT_OUTER_SCALE <= halfHeight)) //go viewport inside or farer ObjectRadius
		{
			return false;
		}

		Vector3 viewportOn;
		// Picks the border the direction exits through. Example: with halfWidth 16, halfHeight 9
		// and viewPos (4,9,z), 9*16 > 4*9, so y becomes 1 and x becomes 4*9/16/9 = 0.25, giving
		// viewport (0.625, 1).
		if(positive.y * halfWidth > positive.x * halfHeight){
			viewportOn.x = viewPos.x * halfHeight/halfWidth/positive.y;
			viewportOn.y = Mathf.Sign(viewPos.y);
		}
		else{
			viewportOn.x = Mathf.Sign(viewPos.x);
			viewportOn.y = viewPos.y * halfWidth/halfHeight/positive.x;
		}
		viewportOn.z = (viewPos.z - mainCam.nearClipPlane)/(mainCam.farClipPlane - mainCam.nearClipPlane);

		viewportEdgePos.x = (viewportOn.x + 1.0f) * 0.5f;
		viewportEdgePos.y = (viewportOn.y + 1.0f) * 0.5f;

		//compute distance for rangeGrade
		Ray viewportRay = mainCam.ViewportPointToRay(viewportEdgePos);
		float distance;
		// The distance is measured from the object to the point where the edge ray reaches the
		// object's height, or to the object's projection onto the ray when the ray is nearly
		// horizontal.
		if(Mathf.Abs(viewportRay.direction.y) > 0.01f){
			//almost visible by rule of perspect
			distance = (transform.position.y - viewportRay.origin.y)/viewportRay.direction.y;
		}
		else{
			//vertical to player
			distance = Vector3.Dot(transform.position - viewportRay.origin, viewportRay.direction);
		}
		Vector3 detectedPos = viewportRay.GetPoint(Mathf.Max(distance, 0f));
		float realDistance = Vector3.Distance(transform.position, detectedPos);
		// textureRange must be ascending for BinarySearch. A miss yields the insertion index; for
		// example, ranges {10, 30} and distance 20 give grade 1. A grade beyond both arrays hides
		// the marker.
		int result = System.Array.BinarySearch(textureRange, realDistance);
		if(result < 0){
			result = ~result;
		}
		rangeGrade = result;
		return (result < textureArray.Length || result < colorArray.Length);
	}

	protected virtual void radarObjectOn(Vector3 viewportEdgePos, int rangeGrade)
	{
		//create instance
		if(radarObjectInst == null)
		{
			if(radarObjectPrefab == null){
				return ;
			}
			radarObjectInst = Object.Instantiate(radarObjectPrefab, viewportEdgePos, Quaternion.identity) as GUITexture;
		}
		radarObjectInst.enabled = true;

		//position/size change by rangeGrade
		Vector3 localScale = radarObjectInst.transform.localScale;
		// The width is the height divided by the aspect so the marker stays square on screen, and
		// the clamping keeps it wholly inside the viewport.
		localScale.x = localScale.y / Camera.main.aspect;

		Vector3 fixedPos;
		fixedPos.x = Mathf.Clamp(viewportEdgePos.x, localScale.x * 0.5f, 1 - localScale.x * 0.5f);
		fixedPos.y = Mathf.Clamp(viewportEdgePos.y, localScale.y * 0.5f, 1 - localScale.y * 0.5f);
		fixedPos.z = 0;

		radarObjectInst.transform.position = fixedPos;
		radarObjectInst.transform.localScale = localScale;
		if(textureArray.Length > 0){
			radarObjectInst.texture = textureArray[Mathf.Min(rangeGrade, textureArray.Length - 1)];
		}
		if(colorArray.Length > 0){
			radarObjectInst.color = colorArray[Mathf.Min(rangeGrade, colorArray.Length - 1)];
		}
	}

	protected virtual void radarObjectOff(bool shortTimeHide)
	{
		if(radarObjectInst != null)
		{
			if(shortTimeHide){
				radarObjectInst.enabled = false;
			}
			else{
				Object.Destroy(radarObjectInst.gameObject);
				radarObjectInst = null;
			}
		}
	}
}
