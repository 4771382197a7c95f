/*
 * Turns a touch, the left mouse button or two mapped input axes into a two-dimensional stick value
 * each frame, and moves a foreground texture to show it. Update lets one source own the stick per
 * frame, and the source that owned it last frame (kept in lastFingerId) wins. It clamps the raw
 * value into a circle or square and applies the dead zone only to touch and mouse. GetXAxis and
 * GetYAxis read the dead-zoned value, and SetEnable and SetInputEnable switch the whole component
 * or just its input reading.
 */
using UnityEngine;

[AddComponentMenu("gui control/Joystick")]
public class Joystick : MonoBehaviour {
	/// <summary>
	/// Owner ids stored in lastFingerId for no owner, the mouse and the mapped axes; a touch stores
	/// its own fingerId.
	/// </summary>
	private const int FINGERID_NONE = -1;
	private const int FINGERID_MOUSE = -2;
	private const int FINGERID_INPUTAXIS = -3;
	
	public Color enableColor = Color.white;
	public Color disableColor = Color.grey;
	public Texture2D bgTexture;
	public Rect bgRect;
	public Vector2 bgCenterOffset;
	/// <summary>
	/// Distance in unscaled GUI units that maps to an axis value of 1; Update raises it to at least
	/// 1 so the divisions below never divide by zero.
	/// </summary>
	public float bgRadius;
	public bool circleArea = true;
	public float deadZoneTouch = 0.2f;
	/// <summary>
	/// Half side of the square, centered on bgRect's position plus bgCenterOffset, inside which a
	/// new touch or click must start.
	/// </summary>
	public float bgDetectRadius;
	public Texture2D fgTexture;
	public Rect fgRect;
	public float fgDisplayRadius;
	public TextAnchor rectAnchor = TextAnchor.UpperLeft;
	public GUITexture bgGUITexture;
	public GUITexture fgGUITexture;
	protected int lastFingerId = FINGERID_NONE;
	private Vector3 fgStartPosition;
	public string inputAxisNameX = null;
	public string inputAxisNameY = null;
	/// <summary>
	/// When set, input outside the dead zone is pushed to full deflection.
	/// </summary>
	public bool fullOutsideDeadZone = false;

	protected Vector2 axisValue;
	protected Vector2 axisValueAfterDeadZone;
	protected bool ignoreInput = false;

	public Color EnableColor {
		get { return this.enableColor; }
		set { 
			enableColor = value; 
			// Colors are applied at half strength, the same as in SetEnable.
			if(enabled) {
				if(bgGUITexture != null) {
					bgGUITexture.color = enableColor * 0.5f;
				}
				if(fgGUITexture != null) {
					fgGUITexture.color = enableColor * 0.5f;
				}
			}
		}
	}
	
	public Color DisableColor {
		get { return this.disableColor; }
		set { 
			disableColor = value;
			if(!enabled) {
				if(bgGUITexture != null) {
					bgGUITexture.color = disableColor * 0.5f;
				}
				if(fgGUITexture != null) {
					fgGUITexture.color = disableColor * 0.5f;
				}
			}
		}
	}
	
	void Start() {
		useGUILayout = false;
		// Requires fgGUITexture to be assigned; the foreground is later offset from this resting
		// position.
		fgStartPosition = fgGUITexture.transform.localPosition;
	}
	
	void Update() {
		int fingerId;
		
		fingerId = FINGERID_NONE;
		Vector2 newAxisValue;
		newAxisValue = Vector2.zero;
		bgRadius = Mathf.Max(bgRadius, 1f);
		
		if(ignoreInput == false) {
			// detect touch input
			Vector2 temp1 = GuiButton.getGUIScale();
			Rect bgDetectRect = GuiButton.transformRect(new Rect(bgRect.x + bgCenterOffset.x - bgDetectRadius, bgRect.y + bgCenterOffset.y - bgDetectRadius, bgDetectRadius + bgDetectRadius, bgDetectRadius + bgDetectRadius), temp1, rectAnchor);
			if(Input.touchCount > 0) {
				int index;
				
				for(index = 0; index < Input.touchCount; ++index) {
					Touch touch;
					Vector2 screenPos;
					
					touch = Input.GetTouch(index);
					screenPos = touch.position;
					// Touch positions count y from the bottom of the screen, while GUI rects count
					// from the top.
					screenPos.y = (float)Screen.height - screenPos.y;
					
					// A touch can take the stick only by beginning inside the detection square;
					// after that it keeps the stick while moving or stationary, even outside the
					// square.
					if((touch.phase == TouchPhase.Began && bgDetectRect.Contains(screenPos))
					  || (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) && lastFingerId == touch.fingerId) {
						// A touch that owned the stick last frame overrides a new touch found
						// earlier in this loop.
						if(fingerId == FINGERID_NONE || touch.fingerId == lastFingerId) {
							fingerId = touch.fingerId;
							// For example, with bgRadius 50 and a scale of 1, a touch 25 units
							// right of center gives x 0.5; y is measured upward, so a touch above
							// center is positive.
							newAxisValue.x = ((float)screenPos.x - (bgDetectRect.x + bgDetectRect.width * 0.5f)) / (bgRadius * temp1.x);
							newAxisValue.y = (float)(bgDetectRect.y + bgDetectRect.height * 0.5f - screenPos.y) / (bgRadius * temp1.y);
						}
					} else if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended) {
						// Lifting or cancelling the owning touch frees the stick and ends the
						// scan.
						if(lastFingerId == touch.fingerId) {
							fingerId = FINGERID_NONE;
							break;
						}
					}
				}
			}
			if(Input.touchCount == 0 && Input.GetMouseButton(0)) {
				Vector2 screenPos;
				
				screenPos.x = Input.mousePosition.x;
				screenPos.y = (float)Screen.height - Input.mousePosition.y;
				// Reads as (click started inside the square) or (mouse already owns the stick).
				if(Input.GetMouseButtonDown(0) && bgDetectRect.Contains(screenPos) || lastFingerId == FINGERID_MOUSE) {
					if(fingerId == FINGERID_NONE || lastFingerId == FINGERID_MOUSE) {
						fingerId = FINGERID_MOUSE;
						newAxisValue.x = ((float)screenPos.x - (bgDetectRect.x + bgDetectRect.width * 0.5f)) / (bgRadius * temp1.x);
						newAxisValue.y = (float)(bgDetectRect.y + bgDetectRect.height * 0.5f - screenPos.y) / (bgRadius * temp1.y);
					}
				}
			} else if(Input.GetMouseButtonUp(0)) {
				if(lastFingerId == FINGERID_MOUSE) {
					fingerId = FINGERID_NONE;
				}
			}
			
			// detect InputAxis input
			float dx;
			float dy;
			
			dx = string.IsNullOrEmpty(inputAxisNameX) ? 0f : InputMapper.GetAxis(inputAxisNameX);
			dy = string.IsNullOrEmpty(inputAxisNameY) ? 0f : InputMapper.GetAxis(inputAxisNameY);
			if(dx != 0f || dy != 0f) {
				// Axis input takes the stick when it is free or when the axes owned it last frame,
				// even over a touch found this frame.
				if(fingerId == FINGERID_NONE || lastFingerId == FINGERID_INPUTAXIS) {
					fingerId = FINGERID_INPUTAXIS;
					newAxisValue.x = dx;
					newAxisValue.y = dy;
				}
			} else if(lastFingerId == FINGERID_INPUTAXIS) {
				fingerId = FINGERID_NONE;
			}
		}
		
		// map to current axis value
		lastFingerId = fingerId;
		if(lastFingerId != FINGERID_NONE) {
			if(circleArea) {
				// Circle mode: (1.2, 1.6) becomes (0.6, 0.8). With deadZoneTouch 0.2, any
				// magnitude up to 0.2 reads as zero.
				axisValue = Vector2.ClampMagnitude(newAxisValue, 1f);
				axisValueAfterDeadZone = axisValue;
				if(lastFingerId != FINGERID_INPUTAXIS) {
					if(axisValue.sqrMagnitude <= deadZoneTouch * deadZoneTouch) {
						// if it's inside, then zero the axis
						axisValueAfterDeadZone = Vector2.zero;
					} else if(fullOutsideDeadZone) {
						//It's outside, use its normalized form
						axisValueAfterDeadZone = axisValue.normalized;
					}
				}
			} else {
				axisValue.x = Mathf.Clamp(newAxisValue.x, -1f, 1f);
				axisValue.y = Mathf.Clamp(newAxisValue.y, -1f, 1f);
				axisValueAfterDeadZone = axisValue;
				if(lastFingerId != FINGERID_INPUTAXIS) {
					if(fullOutsideDeadZone == false) {
						if(Mathf.Abs(axisValue.x) <= deadZoneTouch && Mathf.Abs(axisValue.y) <= deadZoneTouch) {
							// if it's inside, then zero the axis
							axisValueAfterDeadZone = Vector2.zero;
						}
					} else {
						//It's outside, use its normalized form
						axisValueAfterDeadZone.x = Mathf.Abs(axisValue.x) <= deadZoneTouch ? 0f : Mathf.Sign(axisValue.x);
						axisValueAfterDeadZone.y = Mathf.Abs(axisValue.y) <= deadZoneTouch ? 0f : Mathf.Sign(axisValue.y);
					}
				}
			}
		} else {
			axisValue = Vector2.zero;
			axisValueAfterDeadZone= axisValue;
		}
		
		// update the foreground position
		if(fgGUITexture != null) {
			Vector2 fgActualRadius;
			
			// Uses the raw value, not the dead-zoned one. With bgRadius 50 and fgDisplayRadius 30,
			// an axis of (1, 0) gives an offset of 50, which is clamped to 30.
			fgActualRadius = Vector2.ClampMagnitude(new Vector2(axisValue.x * bgRadius, axisValue.y * bgRadius), fgDisplayRadius);
			
			fgGUITexture.transform.localPosition = fgStartPosition + new Vector3(fgActualRadius.x, fgActualRadius.y);
		}
	}

	public float GetXAxis() {
		return axisValueAfterDeadZone.x;
	}
	
	public float GetYAxis() {
		return axisValueAfterDeadZone.y;
	}
	
	public void SetEnable(bool enableFlag) {
		// Disabling the behaviour stops Update, so the values are reset here and the foreground is
		// moved back to its start position.
		this.enabled = enableFlag;
		if(enableFlag == false) {
			lastFingerId = FINGERID_NONE;
			axisValue = Vector2.zero;
			axisValueAfterDeadZone = Vector2.zero;
			if(fgGUITexture != null) {
				Vector2 fgActualRadius;
				 
				fgActualRadius = Vector2.ClampMagnitude(new Vector2(axisValue.x * bgRadius, axisValue.y * bgRadius), fgDisplayRadius);
				
				fgGUITexture.transform.localPosition = fgStartPosition + new Vector3(fgActualRadius.x, fgActualRadius.y);
			}
		}
		
		if(fgGUITexture != null) {
			fgGUITexture.color = this.enabled ? enableColor * 0.5f : disableColor * 0.5f;
		}
		if(bgGUITexture != null) {
			bgGUITexture.color = this.enabled ? enableColor * 0.5f : disableColor * 0.5f;
		}
	}
	
	public void SetInputEnable(bool enableInputFlag) {
			// Update still runs while input is ignored, but with no owner it outputs zero and
			// recenters the foreground.
			ignoreInput = !enableInputFlag;
	}
	
	public bool GetInputEnable() {
		return !ignoreInput;
	}
}
