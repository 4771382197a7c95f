/*
 * Shared stepping and drawing helpers for tutorial overlays. Position is a state plus a sub-step,
 * and advance requests are queued until updatePending applies them. Timed advancement is measured
 * from real-time start stamps. Also provided: an invisible full-screen click catcher, a tip box,
 * and a blinking highlight that Update keeps in step.
 */
using System;
using UnityEngine;

public class GUITutorBaseHandler : GUIStateHandler
{
	public override string getName()
	{
		return "TutorBase";
	}

	/// <summary>
	/// Removes this component from its GameObject when the state is left.
	/// </summary>
	public override void leaveState()
	{
		UnityEngine.Object.Destroy(this);
	}

	private void Update()
	{
		this.updateBlinkTime();
	}

	/// <summary>
	/// Hides the blink for _drawBlinkTextureInterval once it has shown for a second. Example:
	/// drawBlinkTexture draws from t=0; at t&gt;=1 the next time becomes 1.4, so nothing is drawn
	/// until 1.4, and the next hide is at 2.4.
	/// </summary>
	public void updateBlinkTime()
	{
		if (this._drawBlink && Time.time >= this._nextDrawBlinkTextureTime + 1f)
		{
			this._drawBlink = false;
			this._nextDrawBlinkTextureTime = Time.time + this._drawBlinkTextureInterval;
		}
	}

	/// <summary>
	/// Only records a request relative to the current state, so two calls before updatePending
	/// still ask for state+1, not state+2.
	/// </summary>
	public void nextTutorState()
	{
		this._pendingTutorState = this._tutorState + 1;
	}

	/// <summary>
	/// Also resets the sub-step to 0, which clears any pending sub-step and both dummy-button
	/// flags.
	/// </summary>
	public void setTutorState(int tutorState)
	{
		this._pendingTutorState = -1;
		this._tutorState = tutorState;
		this._tutorStateStartTime = Time.realtimeSinceStartup;
		this._enableDummyButtonNextState = false;
		this._enableDummyButtonNextSubStep = false;
		this.setTutorSubStep(0);
	}

	public void nextTutorSubStep()
	{
		this._pendingTutorSubStep = this._tutorSubStep + 1;
	}

	public void setTutorSubStep(int step)
	{
		this._pendingTutorSubStep = -1;
		this._tutorSubStep = step;
		this._tutorSubStepStartTime = Time.realtimeSinceStartup;
		this._enableDummyButtonNextState = false;
		this._enableDummyButtonNextSubStep = false;
	}

	/// <summary>
	/// The state is applied first. Because setTutorState clears the pending sub-step, a sub-step
	/// request made in the same frame as a state request is dropped.
	/// </summary>
	public void updatePending()
	{
		if (this._pendingTutorState != -1)
		{
			this.setTutorState(this._pendingTutorState);
			this._pendingTutorState = -1;
		}
		if (this._pendingTutorSubStep != -1)
		{
			this.setTutorSubStep(this._pendingTutorSubStep);
			this._pendingTutorSubStep = -1;
		}
	}

	/// <summary>
	/// Null backgrounds and empty text make the button invisible. A click advances the state if
	/// that is enabled, otherwise the sub-step.
	/// </summary>
	public void drawDummyButton(Rect drawRect, string buttonId = "")
	{
		GUIStyle guistyle = GUIMain.Instance.getGUIStyle();
		guistyle.normal.background = null;
		guistyle.active.background = null;
		if (GUI.Button(drawRect, string.Empty, guistyle))
		{
			if (this._enableDummyButtonNextState)
			{
				this.nextTutorState();
			}
			else if (this._enableDummyButtonNextSubStep)
			{
				this.nextTutorSubStep();
			}
		}
	}

	/// <summary>
	/// After _minWaitTime from the sub-step start, a click anywhere may advance. After _maxWaitTime
	/// (6 s by default) it advances on its own, re-requested on each call until applied.
	/// </summary>
	public void waitTimeNextSubStep()
	{
		if (Time.realtimeSinceStartup > this._tutorSubStepStartTime + this._minWaitTime)
		{
			this._enableDummyButtonNextSubStep = true;
		}
		if (Time.realtimeSinceStartup > this._tutorSubStepStartTime + this._maxWaitTime)
		{
			this.nextTutorSubStep();
		}
	}

	public void waitTimeNextState()
	{
		if (Time.realtimeSinceStartup > this._tutorSubStepStartTime + this._minWaitTime)
		{
			this._enableDummyButtonNextState = true;
		}
		if (Time.realtimeSinceStartup > this._tutorSubStepStartTime + this._maxWaitTime)
		{
			this.nextTutorState();
		}
	}

	/// <summary>
	/// The label style is static, so its colour is put back after the white text is drawn.
	/// </summary>
	public void drawTips(Rect drawRect, string tips, Texture2D bg)
	{
		Color textColor = GUIMain._upperLeftLabel.normal.textColor;
		GUIMain._upperLeftLabel.normal.textColor = Color.white;
		GUIMain.Instance.drawScaleTexture(drawRect, bg);
		GUI.Label(drawRect, tips, GUIMain._upperLeftLabel);
		GUIMain._upperLeftLabel.normal.textColor = textColor;
	}

	public void drawBlinkTexture(Rect drawRect, Texture2D texture)
	{
		if (Time.time >= this._nextDrawBlinkTextureTime)
		{
			GUIMain.Instance.drawScaleTexture(drawRect, texture);
			this._drawBlink = true;
		}
	}

	protected int _tutorState;
	protected float _tutorStateStartTime;
	protected int _tutorSubStep;
	protected float _tutorSubStepStartTime;
	protected float _minWaitTime;
	protected float _nextDrawBlinkTextureTime;
	protected bool _drawBlink;
	protected bool _enableDummyButtonNextState;
	protected bool _enableDummyButtonNextSubStep;
	/// <summary>
	/// -1 means no request is pending.
	/// </summary>
	protected int _pendingTutorState = -1;
	protected int _pendingTutorSubStep = -1;
	protected float _maxWaitTime = 6f;
	protected float _drawBlinkTextureInterval = 0.4f;
	protected Rect _screenRect = new Rect(0f, 0f, 960f, 640f);
}
