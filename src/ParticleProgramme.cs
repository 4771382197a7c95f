/*
 * Runs scripted actions on a particle effect in three phases: one list when the component starts,
 * timed events measured from that start, and one list when it is destroyed. Actions destroy
 * objects, switch a legacy ParticleEmitter's emission, or reparent a transform; an unset target
 * transform falls back to this object. Start runs events already due and schedules timerHandler
 * with Invoke for the earliest later one, and timerHandler repeats this, so events fire in time
 * order.
 */
using UnityEngine;

public class ParticleProgramme : MonoBehaviour {
	public enum ActionEnum {
		NONE=0,
		DESTROY,
		DESTROY_IF_NOCHILD,
		EMIT_ON,
		EMIT_OFF,
		EMIT_OFF_IF_NOCHILD,
		ATTACH_CHILD,
		DETACH_CHILD,
	};

	[System.Serializable]
	public class ProgrammeAction {
		public ParticleProgramme.ActionEnum actionType;
		public Transform	targetTransform;
		public ParticleEmitter	targetEmitter;
		public int	para1;
		public float	paraF;

		public void execute(ParticleProgramme programme) {
			switch(actionType) {
			case ParticleProgramme.ActionEnum.DESTROY:
			{
				Transform target		= (targetTransform != null)?targetTransform:programme.transform;
				// paraF is the delay in seconds before the object is destroyed.
				Destroy(target.gameObject, paraF);
				break;
			}
			case ParticleProgramme.ActionEnum.DESTROY_IF_NOCHILD:
			{
				Transform target		= (targetTransform != null)?targetTransform:programme.transform;
				// MoveNext returns false when the transform has no children.
				if(target.GetEnumerator().MoveNext() == false) {
					Destroy(target.gameObject, paraF);
				}
				break;
			}
			case ParticleProgramme.ActionEnum.EMIT_ON:
				targetEmitter.emit		= true;
				break;
			case ParticleProgramme.ActionEnum.EMIT_OFF:
				targetEmitter.emit		= false;
				break;
			case ParticleProgramme.ActionEnum.EMIT_OFF_IF_NOCHILD:
			{
				Transform target		= (targetTransform != null)?targetTransform:programme.transform;
				if(target.GetEnumerator().MoveNext() == false) {
					targetEmitter.emit		= false;
				}
				break;
			}
			case ParticleProgramme.ActionEnum.ATTACH_CHILD:
				targetTransform.parent	= programme.transform;
				break;
			case ParticleProgramme.ActionEnum.DETACH_CHILD:
				targetTransform.parent	= null;
				break;
			}
		}
	};
	
	[System.Serializable]
	public class ProgrammeEvent {
		public float	eventTime;
		public ParticleProgramme.ProgrammeAction[]	actions;
		
		public void execute(ParticleProgramme programme) {
			foreach(ParticleProgramme.ProgrammeAction action in actions) {
				action.execute(programme);
			}
		}
	};

	public ParticleProgramme.ProgrammeAction[]	startAction		= null;
	public ParticleProgramme.ProgrammeEvent[]	timedEvents		= null;
	public ParticleProgramme.ProgrammeAction[]	destroyAction	= null;
	
	protected float	startTime;
	protected float	nextEventTime;

	/// <summary>
	/// Seconds since Start, the clock that eventTime values use.
	/// </summary>
	float CurEventTime {
		get { return Time.time - startTime; }
	}
	
	// Use this for initialization
	protected void Start () {
		startTime	= Time.time;
		// A minimum of -1 lets the first pass include events at time zero.
		nextEventTime	= -1;

		foreach(ParticleProgramme.ProgrammeAction action in startAction) {
			action.execute(this);
		}
		
		nextEventTime = processTimedEvent(nextEventTime, CurEventTime);
		if(nextEventTime < float.MaxValue) {
			Invoke("timerHandler", nextEventTime);
		}
	}
	
	private void OnDestroy() {
		Destroy();
	}
	
	protected void Destroy() {
		foreach(ParticleProgramme.ProgrammeAction action in destroyAction) {
			action.execute(this);
		}
	}
	
	/// <summary>
	/// Runs events whose time lies in [minEventTime, maxEventTime] and returns the earliest later
	/// time, or MaxValue if none remain.
	/// </summary>
	float processTimedEvent(float minEventTime, float maxEventTime) {
		float	nextEventTime	= float.MaxValue;
		foreach(ParticleProgramme.ProgrammeEvent e in timedEvents) {
			if(e.eventTime < minEventTime) {
				continue;
			}
			if(e.eventTime <= maxEventTime) {
				e.execute(this);
			} else {
				nextEventTime	= Mathf.Min(e.eventTime, nextEventTime);
			}
		}
		return nextEventTime;
	}
	
	public void timerHandler() {
		float	callCurTime 	= CurEventTime;
		nextEventTime 			= processTimedEvent(nextEventTime, CurEventTime);
		if(nextEventTime < float.MaxValue) {
			// nextEventTime is measured from Start, so the delay is relative to now: events at 1
			// and 3 seconds give an Invoke after 1, then after 3 - 1 = 2.
			Invoke("timerHandler", nextEventTime - callCurTime);
		}
	}
}
