using System.Collections;

//an object whose assets are loaded on demand and freed by reference count
public interface IStoreAssetPath
{
	IEnumerator loadRes();
	void freeRes();
	void addLoadResRefCount();
	bool isLoadResSuccess();
	bool isLoadResFinish();
	bool isLoadResInProgress();
}
