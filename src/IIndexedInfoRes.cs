//an info table: its rows are kept in an array at index (infoId - FirstInfoId)
public interface IIndexedInfoRes
{
	int FirstInfoId { get; set; }
	IIndexedInfo[] InfoArray { get; set; }
	IIndexedInfo getInfo(int infoId);
}
