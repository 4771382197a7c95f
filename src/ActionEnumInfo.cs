/*
 * Holds a fixed lookup table that pairs each listed action with an animation clip name and two
 * behaviour flags. The constructor is private, so the static table is the only place entries are
 * built. ACTION_COUNT equals the table's nine entries and has to change together with it.
 */
using UnityEngine;

public struct ActionEnumInfo
{
	public ActionEnum actionId;
	public string animationName;
	public bool isRetriggering;
	public bool isAcceptingAction;
	
	private ActionEnumInfo (ActionEnum actId , 
		string animName , 
		bool isRetrig , 
		bool isAcceptAction)
	{
		this.actionId = actId;
		this.animationName = animName;
		this.isRetriggering = isRetrig;
		this.isAcceptingAction = isAcceptAction;
	}
	
	public const int ACTION_COUNT = 9;
	
	/// <summary>
	/// MELEE_ATTACK and SKILL_ATTACK use the same animation name, so both play one clip.
	/// </summary>
	public static ActionEnumInfo [] table = new ActionEnumInfo[]
	{
		new ActionEnumInfo (ActionEnum.NONE , "Take 001" , false , true) , 
		new ActionEnumInfo (ActionEnum.IDLE , "idle1h" , false , true) , 
		new ActionEnumInfo (ActionEnum.DIE , "die" , false , false) , 
		new ActionEnumInfo (ActionEnum.BEING_HIT , "hitted" , true , false) , 
		new ActionEnumInfo (ActionEnum.WALK , "run" , false , true) , 
		new ActionEnumInfo (ActionEnum.MELEE_ATTACK , "attach1h_a" , true , false) , 
		new ActionEnumInfo (ActionEnum.SKILL_ATTACK , "attach1h_a" , true , false) , 
		new ActionEnumInfo (ActionEnum.DASH_STEP , "step" , false , false) , 
		new ActionEnumInfo (ActionEnum.SKILL_ATTACK_AI , "getready" , false , false)
	};
}
