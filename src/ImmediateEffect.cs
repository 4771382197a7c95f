//what a used item does at once: hp/mp change (absolute and per hundred of the max), revive, clean buffs up to a level
[System.Serializable]
public class ImmediateEffect
{
	public bool raiseDead;
	public int hpChange;
	public int hpChangePerMax;
	public int mpChange;
	public int mpChangePerMax;
	public int cleanBuffLevel;
}
