using UnityEngine;

/// <summary>
/// Keeps one shared instance across scene loads, holding four message data objects that any code
/// can read or replace through Instance.
/// </summary>
public class GameConnectionDataPool : MonoBehaviour {
	private static GameConnectionDataPool _instance;
	public static GameConnectionDataPool Instance
	{
		get { return _instance; }
	}
	
	public GameSystemMessageData _systemMessageData;
	public GameVersusMessageData _versusMessageData;
	public GameVersusLogRecData _versusLogRecData;
	public GameBackingMessageData _backingMessageData;
	
	void Awake()
	{
		// A second copy destroys its whole GameObject, leaving the first instance in place.
		if(_instance)
		{
			Destroy(gameObject);
		}
		else
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
	
	void OnDestroy()
	{
		// Only the registered instance clears the static field, so destroying a duplicate does not
		// remove the live one.
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
