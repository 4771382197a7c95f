/// <summary>
/// 攻擊時的攻擊者屬性快照 (a bullet keeps it after its source is gone)
/// </summary>
public class UnitBattleAttrib
{
	public int phyAtk;
	public int critical;	// percent chance of a double hit

	public UnitBattleAttrib() {
	}

	public UnitBattleAttrib(UnitAttribCPN attrib) {
		this.phyAtk = attrib.CurAttrib.phyAtk;
		this.critical = attrib.CurAttrib.critical;
	}

	// attack power of one hit: percent (0 = 100%) of the attack plus a fixed amount
	public int calcAttack(int percent, int addValue) {
		return phyAtk * (percent != 0 ? percent : 100) / 100 + addValue;
	}
}
