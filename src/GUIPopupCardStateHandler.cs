/*
 * Shows a single pop-up card for an item, character or supporter, drawing its front and back
 * through a GUICharIconHandler. display accepts a valid entry, stores it and freezes the rest of
 * the GUI, leaving only the PopupCard group active. A click on the background unfreezes the GUI
 * again. When equipment icons are requested, the character or supporter equipment group is drawn
 * as well. One instance is kept as Instance, which lets other popups set the card content
 * directly.
 */
using UnityEngine;

public class GUIPopupCardStateHandler : GUIStateHandler
{
    /// <summary>
    /// Single live instance, set in Awake and cleared in OnDestroy.
    /// </summary>
    private static GUIPopupCardStateHandler _instance;

    private GUICharIconHandler _charIconHandler;
    private ItemCharSupporterInfo _itemCharSupporterInfo;
    private bool _displayEquipIcon;
    private GUIMain.GUIComponentGroup _equipTypeGroup;
    private GUIMain.GUIComponentGroup _equipSupporterGroup;

    private void Awake()
    {
        // A second instance destroys its own game object, so Instance keeps pointing at the first
        // one.
        if (_instance != null) { Destroy(gameObject); return; }
        _instance = this;
    }

    private void OnDestroy()
    {
        // Clears the static reference only when this object is the registered one, so destroying a
        // duplicate leaves it in place.
        if (_instance == this) _instance = null;
    }

    public static GUIPopupCardStateHandler Instance
    {
        get { return _instance; }
    }

    void Update()
    {
    }

    public override void init()
    {
        // The icon drawer and both equipment groups must be set up here before any draw call uses
        // them.
        _charIconHandler = (GUICharIconHandler)attachComponentTo<GUICharIconHandler>(base.gameObject);
        _equipTypeGroup = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquip");
        _equipSupporterGroup = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquipSupporter");
    }

    public override string getName()
    {
        return "PopupCard";
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;
        Rect rect = component._rect;
        if (groupName == "cardBg")
        {
            if (compName == "bg")
            {
                GUI.DrawTexture(rect, component._texture2DList[0]);
                // A click anywhere on the background closes the popup just by unfreezing the GUI;
                // the stored entry is kept.
                if (GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.setFreezeGUI(false);
                }
                return true;
            }
        }
        else if (groupName == "cardPane")
        {
            if (compName == "cardFront")
            {
                // Item, character and supporter are tested in that order, so one card kind is
                // drawn; cardFront passes true and cardBack passes false. _itemCharSupporterInfo
                // must already be set when this group draws.
                if (_itemCharSupporterInfo._isItem)
                {
                    _charIconHandler.drawItemCard(rect, _itemCharSupporterInfo.ItemData, true);
                }
                else if (_itemCharSupporterInfo._isChar)
                {
                    _charIconHandler.drawCharCard(rect, _itemCharSupporterInfo.CharAttrib, true, true);
                }
                else if (_itemCharSupporterInfo._isSupporter)
                {
                    _charIconHandler.drawSupporterCharCard(rect, _itemCharSupporterInfo.SupporterAttrib, true);
                }
                return true;
            }
            else if (compName == "cardBack")
            {
                if (_itemCharSupporterInfo._isItem)
                {
                    _charIconHandler.drawItemCard(rect, _itemCharSupporterInfo.ItemData, false);
                }
                else if (_itemCharSupporterInfo._isChar)
                {
                    _charIconHandler.drawCharCard(rect, _itemCharSupporterInfo.CharAttrib, false, true);
                }
                else if (_itemCharSupporterInfo._isSupporter)
                {
                    _charIconHandler.drawSupporterCharCard(rect, _itemCharSupporterInfo.SupporterAttrib, false);
                }
                return true;
            }
        }
        else if (groupName == "eq")
        {
            if (_displayEquipIcon) {
                // weapon type depends on character when not an supporter
                if (_itemCharSupporterInfo._isChar)
                {
                    // The equipment group is drawn inside its own rectangle, so its components are
                    // positioned relative to that rectangle.
                    GUI.BeginGroup(_equipTypeGroup._groupRect);
                    GUIMain.Instance.drawGUIComponentGroup(_equipTypeGroup);
                    GUI.EndGroup();
                }
                else if (_itemCharSupporterInfo._isSupporter)
                {
                    GUI.BeginGroup(_equipSupporterGroup._groupRect);
                    GUIMain.Instance.drawGUIComponentGroup(_equipSupporterGroup);
                    GUI.EndGroup();
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the card content without freezing the GUI and without the canDisplayPopupCard check
    /// that display makes.
    /// </summary>
    public void setItemCharSupporterInfo(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        _itemCharSupporterInfo = itemCharSupporterInfo;
    }

    public void display(ItemCharSupporterInfo itemCharSupporterInfo, bool displayEquipIcon = false)
    {
        // A null entry, or one that canDisplayPopupCard rejects, returns early and leaves the
        // previous state unchanged.
        if (itemCharSupporterInfo == null || !ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporterInfo)) return;
        _displayEquipIcon = displayEquipIcon;
        if (_displayEquipIcon)
        {
            // Gets the GUIBuZhengStateHandler component on this object and has it update the
            // equipment button icons for the entry before the popup appears.
            GUIBuZhengStateHandler handler = (GUIBuZhengStateHandler)attachComponentTo<GUIBuZhengStateHandler>(gameObject);
            handler.updateEquipButtonIcon(itemCharSupporterInfo);
        }
        // Exempts the PopupCard group from the freeze that the next line applies.
        GUIMain.Instance.setNonFreezableComponentGroup("PopupCard");
        GUIMain.Instance.setFreezeGUI(true);
        _itemCharSupporterInfo = itemCharSupporterInfo;
    }
}
