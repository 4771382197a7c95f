using System.Collections.Generic;

/// <summary>
/// 隊伍 (the player's team members)
/// </summary>
public class UnitTeam : List<Unit>
{
}
