//the four primary attributes of a character (names: text group 0, ids 40-43)
[System.Serializable]
public class CharPrimaryAttrib
{
	public int str;
	public int vit;
	public int dex;
	public int lead;

	public int getAttrib( int attribIndex )
	{
		switch( attribIndex )
		{
			case 0: return str;
			case 1: return vit;
			case 2: return dex;
			case 3: return lead;
			default: return 0;
		}
	}

	public void add( CharPrimaryAttrib src )
	{
		if( src == null )
			return;
		str += src.str;
		vit += src.vit;
		dex += src.dex;
		lead += src.lead;
	}
}
