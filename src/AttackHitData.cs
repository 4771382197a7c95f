//what a hit does to the target it stuns
public class AttackHitData
{
	public float stunTime;
	public float knockBackSpeed;

	public AttackHitData( float stunTime, float knockBackSpeed )
	{
		this.stunTime = stunTime;
		this.knockBackSpeed = knockBackSpeed;
	}
}
