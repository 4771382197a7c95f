using UnityEngine;

public class AnimationViewer : MonoBehaviour {


	// animation name
	public string animName;
	
	// is pause
	private bool pauseMode = false;
	// is loop
	private bool loopMode = false;
	
	// time oh hte animation
	private float animTime = 0f;
	
	// animation speed
	public float playSpeed = 1f;
	
	// rects
	private Rect playButtonRect = new Rect(10,110,60,30);
	private Rect pauseButtonRect = new Rect(90,110,60,30);
	private Rect loopButtonRect = new Rect(170,110,60,30);
	private Rect timeSliderStdRect = new Rect(10,180,500,16);
	private float timeSliderMinWidth = 16f;
	private float timeSliderStdTime = 2f;
	private Rect timeLabelRect = new Rect(10,200,200,30);
	
	void OnGUI(){
		
		/*
		 * play button
		 */
		if (GUI.Button(playButtonRect, "Play")){
			if (animation[animName] != null){
				pauseMode = false;
				
				// setting speed
				animation[animName].speed = playSpeed;
				
				// setting up loop mode
				animation[animName].wrapMode = (loopMode?WrapMode.Loop:WrapMode.Once);
				
				// playing
				animation.Play(animName, PlayMode.StopAll);
				// zeroing time
				animTime = 0;
			}
		}
		
		/*
		 * pause button
		 */
		if (GUI.Button(pauseButtonRect, "Pause")){
			if (animation[animName] != null){
				// Pausing through speed keeps the state's time, so it can be scrubbed.
				pauseMode = true;
				
				// pause - no speed
				animation[animName].speed = 0f;
			}
		}
		
		/*
		 * loop toggle
		 */
		bool newLoopMode = GUI.Toggle(loopButtonRect, loopMode, "Loop");
		if (newLoopMode != loopMode){
			if (animation[animName] != null){
				// loop mode has changed
				animation[animName].wrapMode = (newLoopMode?WrapMode.Loop:WrapMode.Once);
				
				// if not paused
				if (!pauseMode){
					// if not playing - play it from beginning
					if (!animation.IsPlaying(animName)){
						// A stopped clip restarts from the beginning whichever way the toggle
						// moves.
						animation.Play(animName, PlayMode.StopAll);
					}
				}
			}
		}
		// Stored even when the clip is missing, so the choice still applies on the next Play.
		loopMode = newLoopMode;
		
		
		
		/*
		 * Current time label and slider
		 */
		// if animation is not null
		if (!string.IsNullOrEmpty(animName) && animation[animName] != null){
			// current animation state
			AnimationState animState = animation[animName];
			
			// not default rect
			Rect timeSliderRect = timeSliderStdRect;
			
			// if animation length is less than standard time used - set the line width proportional
			if (animState.length < timeSliderStdTime){
				// Clips shorter than timeSliderStdTime get a proportionally shorter slider, never
				// narrower than timeSliderMinWidth. A 1s clip gives t = 0.5 and width 16 + (500 -
				// 16) * 0.5 = 258.
				timeSliderRect.width = Mathf.Lerp(timeSliderMinWidth, timeSliderStdRect.width, animState.length / timeSliderStdTime);
			}
			
			// slider for animation time
			float newAnimTime = GUI.HorizontalSlider(timeSliderRect, animTime, 0, animState.length);
			
			// if pause
			if (pauseMode){
				// if time changed - sample it
				if (newAnimTime != animTime){
					animTime = newAnimTime;
					// With speed at zero the state does not advance, so the pose is sampled
					// directly to show the scrubbed frame.
					animState.time = animTime;
					gameObject.SampleAnimation(animState.clip, animTime);
				}
			}else{
				// update time in accordance with animation
				animTime = animState.time;
			}
			
			// draw label
			GUI.Label(timeLabelRect, string.Format("{0:F3}/{1:F3}", animTime, animation[animName].length));
		}
	}
}
