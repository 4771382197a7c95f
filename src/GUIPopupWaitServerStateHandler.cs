/*
 * Draws a wait popup's "bg" texture and "tips" label through the dummy-draw callback, but only
 * after display has been called and half a second has passed. display records the start time,
 * makes "waitServer" the non-freezable group and freezes the GUI, while hide clears the flag and
 * the group name.
 */
using UnityEngine;

public class GUIPopupWaitServerStateHandler : GUIStateHandler {

	// singleton
	private static GUIPopupWaitServerStateHandler	_instance;
	
	private float					_startTime;
	private bool					_displayFlag;

    public GUIPopupWaitServerStateHandler ()
    {

    }

	/// <summary>
	/// A second instance destroys its own GameObject and returns, so the first stays the singleton.
	/// </summary>
	void Awake ()
	{
		if( _instance != null ) 
		{
			Destroy(gameObject);
			return;
		}
		
		// singleton
		_instance = this;
	}

	void OnDestroy ()
	{
		if( _instance == this ) 
		{
			_instance = null;
		}
	}
	
	public static GUIPopupWaitServerStateHandler Instance { get { return _instance; } }
	
	void Update ()
	{

	}

    #region GUIStateHandler Interface Implementation

	public override void init()
	{

	}
	
	public override string getName()
	{
		return "waitServer";
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect rect = component._rect;

		if( groupName == "waitServer" ) 
		{
			// Returning true while hidden or inside the 0.5 s delay marks the component handled
			// without drawing it, so short waits show nothing.
			if( _displayFlag == false || Time.realtimeSinceStartup < _startTime + 0.5f ) return true;

			if( name == "bg" ) 
			{
				GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
				
				return true;
			}

			if( name == "tips" ) 
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Popup, 96), GUIMain._middleCenterLabel);
				
				return true;
			}
		}

		// Components outside this group, or with other names, get false.
		return false;
	}


	public void hide()
	{
		_displayFlag = false;

		GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
	}

	public void display()
	{
		_displayFlag = true;

		_startTime = Time.realtimeSinceStartup;
	
		GUIMain.Instance.setNonFreezableComponentGroup("waitServer");
		GUIMain.Instance.setFreezeGUI(true);
	}
	
	#endregion

}
