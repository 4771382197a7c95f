//a row of an info table, found by its id
public interface IIndexedInfo
{
	int InfoId { get; }
}
