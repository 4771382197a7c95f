using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 兵士 (one figure of a soldier group in a versus battle: the general, or a soldier shown by its frames)
/// </summary>
[AddComponentMenu("versus/Soldier")]
public class Soldier : MonoBehaviour
{
	public enum AnimEnum
	{
		IDLE,
		WALK,
		ATTACK,
		HITTED,
		DIE,
		GROUP_REFILL
	}

	//the body: the frames are put on its material
	public Renderer bodyRenderer;

	//the general's animations (clip names by AnimEnum), or null
	public Animation bodyAnimation;

	public string[] animClipNames = new string[] { "idle", "walk", "attack", "hitted", "die", "walk" };

	[System.NonSerialized]
	public CharAttrib charAttrib;

	private SoldierGroup soldierGroup;

	private SoldierFrameset leftFrameset;

	private SoldierFrameset rightFrameset;

	private bool onRight;

	private int soldierIndex;

	private int row;

	private int soldierInRow;

	private bool faceReverse;

	private AnimEnum curAnim;

	private float animStartTime;

	private bool resLoaded;

	public bool active
	{
		get
		{
			return gameObject.active;
		}
		set
		{
			gameObject.active = value;
		}
	}

	public Vector3 localPosition
	{
		get
		{
			return transform.localPosition;
		}
		set
		{
			transform.localPosition = value;
		}
	}

	public int Row
	{
		get
		{
			return row;
		}
		set
		{
			row = value;
		}
	}

	public int SoldierInRow
	{
		get
		{
			return soldierInRow;
		}
		set
		{
			soldierInRow = value;
		}
	}

	//true: turned to its own side (the frames and the body of the other side)
	public bool FaceReverse
	{
		get
		{
			return faceReverse;
		}
		set
		{
			faceReverse = value;
			updateFacing();
		}
	}

	public AnimEnum CurAnim
	{
		get
		{
			return curAnim;
		}
	}

	private float CurTime
	{
		get
		{
			return (soldierGroup != null && soldierGroup.versusMain != null) ? soldierGroup.versusMain.time : Time.time;
		}
	}

	public static Soldier CreateInstance(Soldier soldierPrefab)
	{
		return Object.Instantiate(soldierPrefab) as Soldier;
	}

	public void init(SoldierGroup group, SoldierFrameset leftSoldierFrameset, SoldierFrameset rightSoldierFrameset, bool soldierOnRight, int idx)
	{
		soldierGroup = group;
		leftFrameset = leftSoldierFrameset;
		rightFrameset = rightSoldierFrameset;
		onRight = soldierOnRight;
		soldierIndex = idx;
		transform.parent = group.transform;
		faceReverse = false;
		updateFacing();
	}

	public void restart()
	{
		active = true;
		transform.localRotation = Quaternion.identity;
		updateFacing();
		startAnim(AnimEnum.IDLE);
	}

	public void startAnim(AnimEnum anim)
	{
		curAnim = anim;
		animStartTime = CurTime;
		if (bodyAnimation != null && (int)anim < animClipNames.Length && bodyAnimation[animClipNames[(int)anim]] != null)
		{
			bodyAnimation.CrossFade(animClipNames[(int)anim]);
		}
		update();
	}

	public void update()
	{
		SoldierFrameset frameset = CurFrameset;
		if (frameset != null && bodyRenderer != null)
		{
			Texture2D frame = frameset.getFrame(curAnim, CurTime - animStartTime);
			if (frame != null)
			{
				bodyRenderer.material.mainTexture = frame;
			}
		}
	}

	//soldiers of the left side face right: the left frames, turned by FaceReverse; the general is mirrored instead
	private SoldierFrameset CurFrameset
	{
		get
		{
			return (onRight != faceReverse) ? rightFrameset : leftFrameset;
		}
	}

	private void updateFacing()
	{
		if (bodyRenderer != null && leftFrameset == null && rightFrameset == null)
		{
			bodyRenderer.transform.localScale = (onRight != faceReverse) ? SoldierGroup.NEGX : Vector3.one;
		}
	}

	//the general loads its character's model
	public IEnumerator loadRes()
	{
		if (soldierIndex == 0 && charAttrib != null && charAttrib.charInfo != null && !resLoaded)
		{
			resLoaded = true;
			IEnumerator enumerator = charAttrib.loadRes();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}
	}

	public void onLoadResStateFinish()
	{
		update();
	}

	public IEnumerable<IStoreAssetPath> gatherFreeRes()
	{
		if (resLoaded)
		{
			resLoaded = false;
			yield return charAttrib;
		}
	}
}
