using System.Collections.Generic;

/// <summary>
/// 兵団の陣営 (one side's soldier groups in a versus battle, with that side's supporter)
/// </summary>
public class SoldierGroupTeam : List<SoldierGroup>
{
	public SupporterAttrib teamSupporter;

	public IEnumerable<CharAttrib> enumCharAttrib()
	{
		foreach (SoldierGroup soldierGroup in this)
		{
			if (soldierGroup.charAttrib != null)
			{
				yield return soldierGroup.charAttrib;
			}
		}
	}
}
