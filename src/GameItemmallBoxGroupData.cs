/// <summary>
/// Reuses the egg pool parsing unchanged; CreateNew returns this subtype.
/// </summary>
public class GameItemmallBoxGroupData : GameItemmallEggPoolData
{
	public GameItemmallBoxGroupData() : base()
	{

	}
	
	public new static GameConnectionData CreateNew()
	{
		return new GameItemmallBoxGroupData();
	}
}
