/*
 * Shows one character unit in a preview camera and loads it from a CharAttrib through a coroutine.
 * setPendingCharAttrib starts loadChar at once when idle; otherwise it parks the request in a
 * one-slot queue that Update starts after the current load ends. loadChar loads or reuses the
 * resources, instantiates the prefab with physics and control turned off, and hands the unit to
 * onLoadFinish, which frees the previous unit. drawGUI renders viewCamera into a GUI rectangle and
 * rotates this transform on left-button drags.
 */
using UnityEngine;
using System.Collections;

public class UnitPreviewer : MonoBehaviour
{
	public Unit playerUnitPrefab;
	public Camera viewCamera;
	
	private const float DRAG_ANGULAR_SPEED = 0.4f;
	
	public delegate void FinishLoadNotify (bool success);
	
	/// <summary>
	/// Source items for setEquipmentFromInfo; only the first five are read.
	/// </summary>
	public InvItemInfo[] equipItemInfo = new InvItemInfo[5];
	
	public CharAttrib pendingChar;
	
	public bool isLoadResInProgress ()
	{
		return loadingCharInProgress;
	}
	
	/// <summary>
	/// Together with pendingChar and pendingFinishNotify, this flag forms the queue slot. A newer
	/// request replaces an older one.
	/// </summary>
	private bool hasPendingChar;
	
	private FinishLoadNotify pendingFinishNotify;
	
	/// <summary>
	/// loadChar clears this on every exit path, so Update can start the queued request.
	/// </summary>
	private bool loadingCharInProgress;
	
	private Unit curUnit;
	
	private static Vector3 unitPosition = Vector3.zero;
	private static Quaternion unitRotation = Quaternion.identity;
	/// <summary>
	/// (0,1,0,0) is a 180-degree turn about the Y axis.
	/// </summary>
	private static Quaternion cameraInitRotation = new Quaternion (0, 1, 0, 0);
	
	void  OnEnable ()
	{
		// Clearing the button bits stops a press held from before the disable from continuing a
		// drag.
		lastMouseDownButtonFlag = 0;
		transform.rotation = cameraInitRotation;
	}
	
	void OnDisable ()
	{
		hasPendingChar = false;
		pendingChar = null;
		loadingCharInProgress = false;
		freeCurUnit ();
	}
	
	public void setPendingCharAttrib (CharAttrib charAttrib, FinishLoadNotify finishNotify)
	{
		// A request that is replaced before it starts is told false through its callback.
		if (hasPendingChar) {
			if (pendingFinishNotify != null)
				pendingFinishNotify (false);
		}
		pendingChar = charAttrib.Clone ();
		pendingFinishNotify = finishNotify;
		hasPendingChar = true;
		
		// When a load is already running, the request stays queued for Update to start.
		if (!loadingCharInProgress) {
			loadingCharInProgress = true;
			StartCoroutine (loadChar (pendingChar, this, pendingFinishNotify));
			pendingChar = null;
			pendingFinishNotify = null;
			hasPendingChar = false;
		}
	}
	
	private static IEnumerator loadChar (CharAttrib clonedCharAttrib, UnitPreviewer destPreviewer, FinishLoadNotify finishNotify)
	{
		CharAttrib loadingCharAttib = clonedCharAttrib;
		
		// Attributes that are already loading elsewhere are rejected rather than loaded twice.
		if (loadingCharAttib.isLoadResInProgress ()) {
			Debug.LogError (string.Format ("dynload charAttrib of charInfo {0} but in progress", loadingCharAttib.charInfo.name));
			if (finishNotify != null)
				finishNotify (false);
			if (destPreviewer)
				destPreviewer.loadingCharInProgress = false;
			yield break;
		}
		if (!loadingCharAttib.isLoadResFinish ()) {
			// The nested enumerator is stepped by hand so that each of its yields passes through
			// this coroutine.
			IEnumerator charAttribEnumtor = (IEnumerator)(loadingCharAttib.loadRes ());
			while (charAttribEnumtor.MoveNext ()) {
				yield return charAttribEnumtor.Current;
			}
		} else {
			// Attributes that have already loaded get an extra reference, which the later freeRes
			// call balances.
			if (loadingCharAttib.isLoadResSuccess ())
				loadingCharAttib.addLoadResRefCount ();
		}
		if (!loadingCharAttib.isLoadResSuccess ()) {
			Debug.LogError (string.Format ("dynload charAttrib of charInfo {0} but failed", loadingCharAttib.charInfo.name));
			if (finishNotify != null)
				finishNotify (false);
			if (destPreviewer)
				destPreviewer.loadingCharInProgress = false;
			yield break;
		}
		
		// If the previewer was destroyed, deactivated or disabled during loading, the resources
		// are released and the load reports failure.
		if (!destPreviewer || !destPreviewer.gameObject.active || !destPreviewer.enabled) {
			loadingCharAttib.freeRes ();
			if (finishNotify != null)
				finishNotify (false);
			if (destPreviewer)
				destPreviewer.loadingCharInProgress = false;
			yield break;
		}
		
		Unit newUnit = Instantiate (destPreviewer.playerUnitPrefab, unitPosition, unitRotation) as Unit;
		CharAttribCPN charAttribCPN = newUnit.gameObject.GetComponent<CharAttribCPN> ();
		charAttribCPN.charAttrib = loadingCharAttib;
		
		// Keeps the preview unit from falling, colliding or acting on its own.
		newUnit.collider.enabled = false;
		newUnit.rigidbody.useGravity = false;
		newUnit.unitControllerComponent.enabled = false;
		
		// Waits for the unit's start-up, plus one physics step, before turning the Unit component
		// off.
		while (!newUnit.OnStartDone) {
			yield return new WaitForEndOfFrame ();
		}
		yield return new WaitForFixedUpdate ();
		
		newUnit.enabled = false;
		
		// This is checked again because the previewer may have gone away during the waits.
		if (!destPreviewer || !destPreviewer.gameObject.active || !destPreviewer.enabled) {
			Destroy (newUnit.gameObject);
			loadingCharAttib.freeRes ();
			if (finishNotify != null)
				finishNotify (false);
			if (destPreviewer)
				destPreviewer.loadingCharInProgress = false;
			yield break;
		}
		
		destPreviewer.onLoadFinish (newUnit);
		
		if (finishNotify != null)
			finishNotify (true);
		destPreviewer.loadingCharInProgress = false;
	}
	
	/// <summary>
	/// The CharAttrib is read before the object is destroyed, and its resources are freed
	/// afterwards.
	/// </summary>
	public void freeCurUnit ()
	{
		Unit oldUnit = curUnit;
		if (oldUnit == null)
			return;
		
		CharAttrib oldCharAttrib = oldUnit.gameObject.GetComponent<CharAttribCPN> ().charAttrib;
		oldUnit.gameObject.SetActiveRecursively (false);
		Destroy (oldUnit.gameObject);
		
		curUnit = null;
		
		oldCharAttrib.freeRes ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (hasPendingChar && !loadingCharInProgress) {
			loadingCharInProgress = true;
			StartCoroutine (loadChar (pendingChar, this, pendingFinishNotify));
			pendingFinishNotify = null;
			pendingChar = null;
			hasPendingChar = false;
		}
	}
	
	private void onLoadFinish (Unit newUnit)
	{
		freeCurUnit ();
		if (newUnit != null) {
			curUnit = newUnit;
		}
	}
	
	/// <summary>
	/// Bit 0 is set while the left button is held over the preview.
	/// </summary>
	private int lastMouseDownButtonFlag = (int)0;
	private Vector2 lastMouseDownScreenPos;
	private Vector2 startMouseDownScreenPos;
	
	public void drawGUI (Rect drawRect)
	{
		// The camera renders only on Repaint events, into the screen rectangle that matches
		// drawRect.
		if (Event.current.type == EventType.Repaint
		    && viewCamera != null) {
			Vector2 tlScreenPt = GUIUtility.GUIToScreenPoint (new Vector2 (drawRect.x, drawRect.y));
			Vector2 blScreenPt = GUIUtility.GUIToScreenPoint (new Vector2 (drawRect.xMax, drawRect.yMax));
			viewCamera.pixelRect = Rect.MinMaxRect (tlScreenPt.x, tlScreenPt.y, blScreenPt.x, blScreenPt.y);
			
			viewCamera.Render ();
		}
		
		if (enabled && GUI.enabled) {
			// Drags rotate the view only when the press began inside drawRect.
			if (Event.current.type == EventType.MouseDrag
		    	&& Event.current.button == 0
			    && lastMouseDownButtonFlag != 0
			    && drawRect.Contains (GUIUtility.ScreenToGUIPoint (startMouseDownScreenPos))) {
				Vector2 deltaPos = Event.current.mousePosition - GUIUtility.ScreenToGUIPoint (lastMouseDownScreenPos);
				Vector3 rotateEuler = transform.eulerAngles;
				// Maps pitch to the range -180 to 180 before clamping, so 350 becomes -10 and
				// clamps to 0 instead of 90.
				if (rotateEuler.x > 180) {
					rotateEuler.x -= 360;
				}		
				rotateEuler.x = Mathf.Clamp (rotateEuler.x + deltaPos.y * DRAG_ANGULAR_SPEED, 0, 90);
				// At 0.4 degrees per pixel, a 10-pixel horizontal drag turns the yaw by 4 degrees,
				// wrapped into 0 to 360.
				rotateEuler.y = Mathf.Repeat (rotateEuler.y + deltaPos.x * DRAG_ANGULAR_SPEED, 360);
				rotateEuler.z = 0;
				transform.eulerAngles = rotateEuler;
			}
			
			if ((Event.current.type == EventType.MouseDown
			     || Event.current.type == EventType.MouseDrag)
				    && Event.current.button == 0) {
				lastMouseDownScreenPos = GUIUtility.GUIToScreenPoint (Event.current.mousePosition);
				// The start point is taken only on the first event of a press, not on each drag
				// event.
				if ((lastMouseDownButtonFlag & 1) == 0) {
					startMouseDownScreenPos = lastMouseDownScreenPos;
				}
				lastMouseDownButtonFlag |= 1;
			} else if (Event.current.type == EventType.MouseUp
			    	&& Event.current.button == 0) {
				lastMouseDownButtonFlag &= ~1;
			}
		}
	}
	
	[ContextMenu("testPendingChar")]
	public void testPendingChar ()
	{
		if (pendingChar.charInfo != null) {
			setPendingCharAttrib (pendingChar, null);
		}
	}
	
	[ContextMenu("setEquipmentFromInfo")]
	public void setEquipmentFromInfo ()
	{
		if (equipItemInfo != null) {
			// Stops at whichever is shorter: five, the character's equipment slots or
			// equipItemInfo.
			for (int i = 0; i < 5; ++i) {
				if (i >= pendingChar.equipment.Length || i >= equipItemInfo.Length)
					break;
				if (equipItemInfo [i] != null) {
					pendingChar.equipment [i] = InvItemData.createItemData (
						equipItemInfo [i],
						(int)1,
						(int)0);
				}
			}
		}
	}
}
