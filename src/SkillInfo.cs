using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Unity stores enum fields as their integer value, so inserting or reordering members changes the
/// meaning of saved SkillInfo data.
/// </summary>
public enum SkillEventEnum
{
	DAMAGE_SINGLE,		// paraEuler.z is attackSkillRange; (paraEuler.x == 0f ? collider-based, : ) <= paraEuler.y is attackAngle
	DAMAGE_MULTIPLE,	// paraEuler.z is attackSkillRange; (paraEuler.x == 0f ? collider-based, : ) <= paraEuler.y is attackAngle, attackSkillRange is calced
	AFTER_IMAGE,
	FOOTPRINT,
	STEAM_FOOTPRINT,
	WINDROAD_FOOTPRINT,
	FIRE_BULLET,		// skillPrefab; paraPosPermil.z is fireSpeed if >0, if 0: paraVelocity.z if >0, else skillPrefab.velocity.z; lifetime is skillPrefab value
	ATTACH_BULLET,		// skillPrefab; para1 is attachPointIdx, finish at end or at next DETACH_BULLET of same type
	DETACH_BULLET,		// para1 is attachPointIdx
	ATTACH_BUFF,		// paraBuffRuntime
	DETACH_BUFF,		// paraBuffRuntime
	CREATE_GAMEOBJECT,	// soundPrefab
	DESTROY_GAMEOBJECT,	// soundPrefab
	PLAY_SOUND,			// sound; para1 if first, otherwise multiple; para2 isStopOtherSounds; para3 is inherit velocity
	STOP_SOUND,			// sound; para1 is fadeTime(in milli-sec)
	FADEIN_OR_OUT_BOSS_BGSOUND,	// floatPara used as sound volume
	CAMERA_SHAKE,		// para1 = magnitude * 10; para2 = time in millisecond
	PLAY_CINEMATIC, 	// skillPrefab; para1 != 0 as even on large device; para2.x = (Z 0=top|1=bottom); para2.y = (H 0=true|1=false); para3 = WxH (e.g. 3 = 16:9)
	// only RUN mode
	STOP_CTRL,			// pause text scroll, clock, convoy move, exo suit, MODE text, defend vs ghost
	RESUME_CTRL,		// turn off paused-status of those above
	GHOSTING_START,		// para1 playerPlayerIdx, para2 ghostRange in meters
	GHOSTING_STOP,		// para1 playerPlayerIdx
	SET_VAR,     		// setVarName, setVarIntValue
	// target search in the area of paraPos (box) / paraEulerAngles (fan), or the bullet's hit
	HEAL_SINGLE,		// para1 percent of hpMax + para2; para3 != 0 also heals the dead
	HEAL_MULTIPLE,
	BUFF_SINGLE,		// paraBuffInfo
	BUFF_MULTIPLE,
	CLEAN_BUFF_SINGLE,	// para1 cleanLevel, para2 most buffs cleaned (0 all)
	CLEAN_BUFF_MULTIPLE,
}

[System.Serializable]
public class SkillEvent
{
	public float					eventTime;	// in seconds
	public SkillEventEnum			skillEventType;
	// damage-range based
	public int						para1;
	public int						para2;
	public int						para3;
	public Vector3					paraEulerAngles;	// use and convert to integer // paraEuler.z is attackSkillRange
	public Vector3					paraPos;			// use and convert to integer
	public Vector3					paraVelocity;		// use and convert to integer
	// others
	public Transform				paraPrefab;
	public DamageType				paraDamageType;
	public BuffInfo					paraBuffInfo;
	public AttackHitInfo			attackHitInfo;
	
	public AudioClip				sound;
	
	/// <summary>
	/// Only meaningful for HEAL events, per para3 above.
	/// </summary>
	public bool paraHealDead { get { return para3 != 0; } }


	/// <summary>
	/// Orders events by eventTime, for use with Array.Sort or List.Sort.
	/// </summary>
	public static int CompareTime(SkillEvent a, SkillEvent b)
	{
		return a.eventTime.CompareTo(b.eventTime);
	}
};

[AddComponentMenu("staticRes/SkillInfo")] 
public class SkillInfo : MonoBehaviour
{
	public	const int		SKILL_NAME_GROUP_ID = 12;

	public	string			displayName;
	public	int				skillNameId;
	public	Texture2D		buttonTex;
	public	string			animationName;
	public	string			endAnimationName;
	public	bool			weaponPlayAnimation;	// if true, weapon animation is played insted of player's animation
	public	int				lifeCost;
	public	int				mpCost;
	public	int				dashPtCost;
	public	float			skillCoolDown;
	public	bool			targetDead;	// played on dead target
	public	SkillTargetEnum	targetMask = SkillTargetEnum.HOSTILE;
	public	bool			initAcceptingBufferedAction;

	public	SkillEvent[]	events;

	public bool				locomotionEnable;
	public AnimationCurve	locomotionX;
	public AnimationCurve	locomotionY;
	public AnimationCurve	locomotionZ;
	public SkillEvent[]		bulletEvents;

	private static Dictionary<SkillInfo, AttackRangeCacheRec>	attackRangeCache = new Dictionary<SkillInfo, AttackRangeCacheRec>();
	
	private class AttackRangeCacheRec
	{
		public float	attackSkillRange;
		public bool		attackIsBullet;
		public float	attackEventTime;
	};
	
	// returns attackSkillRange
	public float calcAttackRange(out bool isBulletRange, out float attackDelay)
	{
		AttackRangeCacheRec cacheRec;
		if (attackRangeCache.TryGetValue(this, out cacheRec))
		{
			isBulletRange = cacheRec.attackIsBullet;
			attackDelay = cacheRec.attackEventTime;
			return cacheRec.attackSkillRange;
		}
		cacheRec = new AttackRangeCacheRec();

		foreach (SkillEvent skillEvent in events)
		{
			if (skillEvent.skillEventType == SkillEventEnum.DAMAGE_SINGLE || skillEvent.skillEventType == SkillEventEnum.DAMAGE_MULTIPLE)
			{
				isBulletRange = (cacheRec.attackIsBullet = false);
				attackDelay = (cacheRec.attackEventTime = skillEvent.eventTime);
				// Takes the larger of paraEulerAngles.z and paraPos.z plus forward locomotion at
				// the event time. Example: 2 and 3 with locomotionZ(0.5) = 1 gives 4.
				return (cacheRec.attackSkillRange = Mathf.Max(skillEvent.paraEulerAngles.z, skillEvent.paraPos.z) + (locomotionEnable ? locomotionZ.Evaluate(skillEvent.eventTime) : 0f));
			}
			if (skillEvent.skillEventType == SkillEventEnum.FIRE_BULLET)
			{
				isBulletRange = (cacheRec.attackIsBullet = true);
				attackDelay = (cacheRec.attackEventTime = skillEvent.eventTime);
				Bullet bulletComp = skillEvent.paraPrefab.GetComponent<Bullet>();
				// Distance is speed × lifetime, and a nonzero paraVelocity.z overrides the prefab
				// speed. Example: 10 × 1.5 = 15. paraPrefab must carry a Bullet.
				return (cacheRec.attackSkillRange = (skillEvent.paraVelocity.z != 0f ? skillEvent.paraVelocity.z : bulletComp.initLocalVelocity.z) * bulletComp.lifeTime);
			}
			if (skillEvent.skillEventType == SkillEventEnum.ATTACH_BULLET)
			{
				isBulletRange = (cacheRec.attackIsBullet = false);
				attackDelay = (cacheRec.attackEventTime = skillEvent.eventTime);
				Bullet bulletComp = skillEvent.paraPrefab.GetComponent<Bullet>();
				// Far z edge of the bullet collider, plus locomotion up to the first DETACH_BULLET
				// with the same para1. Without such an event, locomotion is taken at the bullet
				// lifeTime.
				float bulletMaxZ = bulletComp.collider.bounds.max.z;
				float locoZ = 0f;
				if (locomotionEnable)
				{
					float detachTime = bulletComp.lifeTime;
					foreach (SkillEvent detachEvent in events)
					{
						if (detachEvent.skillEventType == SkillEventEnum.DETACH_BULLET && detachEvent.para1 == skillEvent.para1)
						{
							detachTime = detachEvent.eventTime;
							break;
						}
					}
					locoZ = locomotionZ.Evaluate(detachTime);
				}
				return (cacheRec.attackSkillRange = locoZ + bulletMaxZ);
			}
		}

		// A skill with no attack event reports range 0 and delay 0.
		isBulletRange = (cacheRec.attackIsBullet = false);
		attackDelay = (cacheRec.attackEventTime = 0f);
		return (cacheRec.attackSkillRange = 0f);
	}
	
	/// <summary>
	/// Entry 0 is null, so index 0 names no bone.
	/// </summary>
	public static string[] attachBoneNames = { null, "Bip001", "Bip001 weapon", "Bip001 R Hand", "Bip001 L Hand" };
};
