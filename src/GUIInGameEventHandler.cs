/*
 * Sends GUI button presses and dummy draws first to the base state logic, then to a
 * GUIPopupStateHandler attached in Start. Escape raises a quit popup whose OK quits the
 * application.
 */
using UnityEngine;
using static GUIMain;

public class GUIInGameEventHandler : GUIStateHandler, PopupHandler
{
	private GUIStateHandler _popupHandler;

    void Start()
	{
		initGUIStateHandler();
		// The popup handler is added to this same GameObject and stored through its base type for
		// the forwarding below.
		_popupHandler = (GUIStateHandler)GUIStateHandler.attachComponentTo<GUIPopupStateHandler>(gameObject);
    }

	public override bool onButtonPressed(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
	{
		// The base handler gets the first chance, and true from either handler ends the chain.
		if (base.onButtonPressed(componentGroup, listItemIndex, component)) return true;
		if (_popupHandler != null && _popupHandler.onButtonPressed(componentGroup, listItemIndex, component)) return true;
		return false;
	}

	public override bool onDummyDrawComponent(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
	{
		if (base.onDummyDrawComponent(componentGroup, listItemIndex, component)) return true;
		if (_popupHandler != null && _popupHandler.onDummyDrawComponent(componentGroup, listItemIndex, component)) return true;
		return false;
	}

	public bool onPopupButtonPressed(string popupId, PopupButtonType popupButton)
	{
		// Every popup answer counts as handled, but only OK on the exitGame popup does anything.
		if (popupId == "exitGame" && popupButton == PopupButtonType.OK)
		{
			Application.Quit();

            System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
			proc.Kill();
		}
		return true;
	}

	// Update is called once per frame
	void Update()
	{
		// The prompt opens only when the popup system says the current popup may be replaced. The
		// answer comes back through onPopupButtonPressed with the id exitGame.
		if (Input.GetKeyDown(KeyCode.Escape) && GUIPopupStateHandler.Instance.canReplacePopup())
		{
			PopupInfo popupInfo = PopupInfo.Create(this, "exitGame", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 50), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}
}
