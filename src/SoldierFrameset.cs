using System;
using UnityEngine;

/// <summary>
/// 兵士のコマ送り画像 (the frames of a soldier's animations, for one facing)
/// </summary>
[Serializable]
public class SoldierFrameset
{
	public Texture2D[] idleFrames = new Texture2D[0];
	public Texture2D[] walkFrames = new Texture2D[0];
	public Texture2D[] attackFrames = new Texture2D[0];
	public Texture2D[] hittedFrames = new Texture2D[0];
	public Texture2D[] dieFrames = new Texture2D[0];
	public float framePerSecond = 10f;

	public Texture2D[] getFrames(Soldier.AnimEnum anim)
	{
		switch (anim)
		{
		case Soldier.AnimEnum.WALK:
		case Soldier.AnimEnum.GROUP_REFILL:
			return walkFrames;
		case Soldier.AnimEnum.ATTACK:
			return attackFrames;
		case Soldier.AnimEnum.HITTED:
			return hittedFrames;
		case Soldier.AnimEnum.DIE:
			return dieFrames;
		default:
			return idleFrames;
		}
	}

	//frame shown animTime seconds after the animation started: idle and walk loop, the others stop on their last frame
	public Texture2D getFrame(Soldier.AnimEnum anim, float animTime)
	{
		Texture2D[] frames = getFrames(anim);
		if (frames == null || frames.Length == 0)
		{
			return null;
		}
		int frame = Mathf.FloorToInt(Mathf.Max(animTime, 0f) * framePerSecond);
		if (anim == Soldier.AnimEnum.IDLE || anim == Soldier.AnimEnum.WALK || anim == Soldier.AnimEnum.GROUP_REFILL)
		{
			frame %= frames.Length;
		}
		else
		{
			frame = Mathf.Min(frame, frames.Length - 1);
		}
		return frames[frame];
	}
}
