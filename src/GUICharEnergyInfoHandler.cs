/*
 * Draws the custom components of the "charEnergyInfo" GUI group from the main inventory's battle
 * and versus energy values. Returning true tells the caller the component was handled; returning
 * false leaves it to other drawing. Versus energy parts are hidden while the GUIRenWuStateHandler
 * on the same object is the current state handler.
 */
using UnityEngine;

public class GUICharEnergyInfoHandler : GUIStateHandler
{
    

    public override string  getName()
    {
        return "CharEnergyInfo";
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (componentGroup._groupName != "charEnergyInfo")
        {
            return false;
        }
        
        Inventory inventory = Inventory.mainInstance;
        // With no main inventory, nothing is drawn and the component is reported as unhandled.
        if (inventory == null)
        {
            return false;
        }
        string compName = component._name;
        Rect rect = component._rect;
        GUIRenWuStateHandler rwhandler = GetComponent<GUIRenWuStateHandler>();
        if (compName == "versusEnergyBg")
        {
			// Skipped versus parts still return true, so nothing else draws them while that
			// handler is active.
			if (rwhandler == null || GUIMainEventHandler.Instance.CurStateHandler != rwhandler)
			{
           		GUI.DrawTexture(rect, component._texture2DList[0]);
			}
            return true;
        }
        else if (compName == "battleEnergyNum")
        {
            GUI.Label(rect,   inventory.battleEnergy.ToString() + "/" + inventory.BattleEnergyMax.ToString());
            return true;
        }
        else if (compName == "versusEnergyNum")
        {
			if (rwhandler == null || GUIMainEventHandler.Instance.CurStateHandler != rwhandler)
			{
            	GUI.Label(rect, inventory.versusEnergy.ToString() + "/" + inventory.VersusEnergyMax.ToString());
			}
            return true;
        }
        else if (compName == "battleEnergyBar")
        {
            // rect is a Unity struct copy, so shrinking its width to the energy fraction leaves
            // the component's stored rect unchanged.
            rect.width = GuiProgressBar.safeDiv(inventory.battleEnergy, inventory.BattleEnergyMax) * rect.width;
            GUI.DrawTexture(rect, component._texture2DList[0]);
            return true;            
        }
        else if (compName == "versusEnergyBar")
        {
			if (rwhandler == null || GUIMainEventHandler.Instance.CurStateHandler != rwhandler)
			{
            	rect.width = GuiProgressBar.safeDiv(inventory.versusEnergy, inventory.VersusEnergyMax) * rect.width;
            	GUI.DrawTexture(rect, component._texture2DList[0]);
			}
            return true;
        }
        // Unknown component names in this group are left unhandled.
        return false;
    }
}
