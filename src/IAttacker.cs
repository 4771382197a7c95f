/// <summary>
/// 攻擊者
/// </summary>
public interface IAttacker
{
	int SideId { get; }
	UnitAttribCPN UnitAttribComponent { get; }
	bool IsGuestTarget { get; }
	int GetInstanceID();

	/// <summary>
	/// Calls this attacker receives about a target: damage dealt to it, and its kill.
	/// </summary>
	void onMakeDamage(IAttacked target, int damage);
	void onKill(IAttacked target);
}
