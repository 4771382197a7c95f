//how hard a hit strikes: a target whose pain defence is below painLevel is stunned and pushed back
[System.Serializable]
public class AttackHitInfo
{
	public int painLevel;
	public float hitStunTime;
	public float knockBackSpeed;

	public AttackHitData getHitData( int targetPainDef )
	{
		if( painLevel <= targetPainDef )
			return null;
		return new AttackHitData(hitStunTime, knockBackSpeed);
	}
}
