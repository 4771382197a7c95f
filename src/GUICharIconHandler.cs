/*
 * Keeps a snapshot of the player's battle team and battle items, taken from Inventory.mainInstance
 * when the state is entered, and draws icons, names and cards from that snapshot. enterState
 * rebuilds both caches through refreshCharCardInfo and refreshBattleItemInfo. The draw and get
 * methods only read the caches, so after the inventory's team or items change, the matching
 * refresh must run again before the screen shows it. Every card drawer goes through beginCard,
 * which scales GUI.matrix so that a card laid out at CardMenu.cardSize fills the given rect, and
 * then puts the saved matrix back. The back of a general's card lists teammates only when that
 * general is in the current battle team.
 */
using System.Collections.Generic;
using UnityEngine;

// The player's battle team (3 generals + 1 strategist) and the 3 battle items, as the camp screens draw them.
public class GUICharIconHandler : GUIStateHandler
{
    public const int TEAM_CHAR_COUNT = 3;
    /// <summary>
    /// The strategist's slot comes right after the three generals; _charCardInfoList is
    /// TEAM_CHAR_COUNT + 1 long, so this is its last slot.
    /// </summary>
    public const int SUPPORTER_INDEX = 3;
    public const int BATTLE_ITEM_COUNT = 3;

    /// <summary>
    /// Does the actual card drawing; init takes it from the same GameObject only when none was
    /// assigned beforehand.
    /// </summary>
    public CardMenu _cardMenu;

    /// <summary>
    /// Slots 0..2 hold the generals in the inventory's battle order and slot 3 holds the
    /// strategist; a slot stays null when it is empty or when the inventory lookup returns null.
    /// </summary>
    private ItemCharSupporterInfo[] _charCardInfoList = new ItemCharSupporterInfo[TEAM_CHAR_COUNT + 1];
    private InvItemInfo[] _battleItemInfoList = new InvItemInfo[BATTLE_ITEM_COUNT];
    /// <summary>
    /// Quantities run parallel to _battleItemInfoList, with 0 for an empty slot.
    /// </summary>
    private int[] _battleItemQtyList = new int[BATTLE_ITEM_COUNT];

    public override void init()
    {
        if (_cardMenu == null)
        {
            _cardMenu = GetComponent<CardMenu>();
        }
    }

    public override string getName()
    {
        return "CharIcon";
    }

    public override void enterState(EnterStateParam param)
    {
        refreshCharCardInfo();
        refreshBattleItemInfo();
    }

    public void refreshCharCardInfo()
    {
        Inventory inventory = Inventory.mainInstance;

        // Every slot is cleared first, so a member taken out of the team does not linger from the
        // previous refresh.
        for (int i = 0; i < _charCardInfoList.Length; ++i)
        {
            _charCardInfoList[i] = null;
        }

        // At most three ids are read, even if the inventory list is longer; with only 2 ids, slot
        // 2 stays null. Positions stay aligned with battleCharUniqueIds, so an id with no
        // CharAttrib leaves a gap instead of shifting later members down.
        for (int i = 0; i < TEAM_CHAR_COUNT && i < inventory.battleCharUniqueIds.Count; ++i)
        {
            CharAttrib charAttrib = inventory.getCharAttrib(inventory.battleCharUniqueIds[i]);
            if (charAttrib != null)
            {
                ItemCharSupporterInfo info = new ItemCharSupporterInfo();
                info.CharAttrib = charAttrib;
                _charCardInfoList[i] = info;
            }
        }

        // A null or empty id means there is no strategist: the lookup is skipped and slot 3 keeps
        // the null set above.
        SupporterAttrib supporterAttrib = string.IsNullOrEmpty(inventory.battleSupporterUniqueId) ? null : inventory.getSupporterAttrib(inventory.battleSupporterUniqueId);
        if (supporterAttrib != null)
        {
            ItemCharSupporterInfo info = new ItemCharSupporterInfo();
            info.SupporterAttrib = supporterAttrib;
            _charCardInfoList[SUPPORTER_INDEX] = info;
        }
    }

    public void refreshBattleItemInfo()
    {
        Inventory inventory = Inventory.mainInstance;

        for (int i = 0; i < BATTLE_ITEM_COUNT; ++i)
        {
            _battleItemInfoList[i] = null;
            _battleItemQtyList[i] = 0;

            // An item id of 0 marks an empty slot, as does a position past the end of the
            // inventory's list; both leave null and quantity 0.
            if (i < inventory.battleItemIds.Count && inventory.battleItemIds[i] != 0)
            {
                _battleItemInfoList[i] = inventory.invItemInfoRes.getItemInfo(inventory.battleItemIds[i]);
                _battleItemQtyList[i] = inventory.getItemQtyX(inventory.battleItemIds[i]);
            }
        }
    }

    // 0..2: the generals of the battle team, 3: the strategist; null for an empty place
    public ItemCharSupporterInfo getCharCardInfoList(int index)
    {
        // An out-of-range index reads as an empty slot rather than throwing, so the drawers below
        // can pass any index.
        if (index < 0 || index >= _charCardInfoList.Length)
        {
            return null;
        }

        return _charCardInfoList[index];
    }

    public bool drawHeadIcon(GUIMain.GUIComponent component, int index)
    {
        // Returns false only for an empty slot; a filled slot returns true even when it has no
        // icon texture to draw.
        ItemCharSupporterInfo info = getCharCardInfoList(index);
        if (info == null)
        {
            return false;
        }

        Texture2D icon = info.getDisplayIcon();
        if (icon != null)
        {
            GUI.DrawTexture(component._rect, icon);
        }

        return true;
    }

    public void drawName(Rect rect, int index)
    {
        ItemCharSupporterInfo info = getCharCardInfoList(index);
        if (info != null)
        {
            GUI.Label(rect, info.getDisplayName(TextResLang.textResInstance), GUIMain._middleCenterLabel);
        }
    }

    public bool drawBattleItemIcon(Rect rect, int index)
    {
        // An index out of range, or an empty slot, draws nothing and returns false.
        if (index < 0 || index >= BATTLE_ITEM_COUNT || _battleItemInfoList[index] == null)
        {
            return false;
        }

        GUI.DrawTexture(rect, _battleItemInfoList[index].iconTexture);
        return true;
    }

    public int getBattleItemQty(int index)
    {
        if (index < 0 || index >= BATTLE_ITEM_COUNT)
        {
            return 0;
        }

        return _battleItemQtyList[index];
    }

    // the card of the team member at selectedIndex, front or back, fitted into the component
    public void drawCard(GUIMain.GUIComponentGroup componentGroup, GUIMain.GUIComponent component, int selectedIndex, bool front, bool drawProtraitFlag)
    {
        ItemCharSupporterInfo info = getCharCardInfoList(selectedIndex);
        if (info == null)
        {
            return;
        }

        // The info's own flags pick the drawer; an info with neither flag set draws nothing.
        if (info._isChar)
        {
            drawCharCard(component._rect, info.CharAttrib, front, drawProtraitFlag);
        }
        else if (info._isSupporter)
        {
            drawSupporterCharCard(component._rect, info.SupporterAttrib, front);
        }
    }

    public void drawCharCard(Rect rect, CharAttrib charAttrib, bool front, bool drawProtraitFlag)
    {
        if (charAttrib == null)
        {
            return;
        }

        // beginCard changes GUI.matrix for the whole GUI, so the old matrix must be put back after
        // drawing; otherwise every later GUI call in the frame would stay scaled.
        Matrix4x4 oldMatrix = beginCard(rect);
        if (front)
        {
            // The card is placed at the rect's corner, which is also the scale pivot, so a card
            // drawn at its own size ends up covering the rect.
            _cardMenu.drawCharCard(new Vector2(rect.x, rect.y), charAttrib, drawProtraitFlag);
        }
        else
        {
            // teamMembers and teamSupporters are lazy iterators, so they read _charCardInfoList
            // only when CardMenu enumerates them.
            _cardMenu.drawCharCardBack(new Vector2(rect.x, rect.y), charAttrib, TextResLang.textResInstance, teamMembers(charAttrib), teamSupporters(charAttrib));
        }
        GUI.matrix = oldMatrix;
    }

    public void drawSupporterCharCard(Rect rect, SupporterAttrib supporterAttrib, bool front)
    {
        if (supporterAttrib == null)
        {
            return;
        }

        Matrix4x4 oldMatrix = beginCard(rect);
        if (front)
        {
            _cardMenu.drawSupporterCard(new Vector2(rect.x, rect.y), supporterAttrib, TextResLang.textResInstance);
        }
        else
        {
            _cardMenu.drawSupporterCardBack(new Vector2(rect.x, rect.y), supporterAttrib, TextResLang.textResInstance);
        }
        GUI.matrix = oldMatrix;
    }

    public void drawItemCard(Rect rect, InvItemData invItemData, bool front)
    {
        if (invItemData == null)
        {
            return;
        }

        Matrix4x4 oldMatrix = beginCard(rect);
        if (front)
        {
            _cardMenu.drawItemCard(new Vector2(rect.x, rect.y), invItemData, TextResLang.textResInstance);
        }
        else
        {
            _cardMenu.drawItemBackCard(new Vector2(rect.x, rect.y), invItemData, TextResLang.textResInstance);
        }
        GUI.matrix = oldMatrix;
    }

    // a card is drawn at its own size (CardMenu.cardSize), scaled to the rect
    Matrix4x4 beginCard(Rect rect)
    {
        Matrix4x4 oldMatrix = GUI.matrix;
        // Example: with cardSize 200x300 and a rect of 100x150 at (40,60), the scale is (0.5, 0.5)
        // around (40,60), so a full-size card drawn at (40,60) covers exactly the rect.
        GUIUtility.ScaleAroundPivot(new Vector2(rect.width / _cardMenu.cardSize.x, rect.height / _cardMenu.cardSize.y), new Vector2(rect.x, rect.y));
        return oldMatrix;
    }

    // the teammates whose modifiers the back of a general's card shows: the battle team when he is in it
    IEnumerable<CharAttrib> teamMembers(CharAttrib charAttrib)
    {
        // A general outside the current battle team gets empty sequences, so his card back shows
        // no team modifiers.
        if (!Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId))
        {
            yield break;
        }

        for (int i = 0; i < TEAM_CHAR_COUNT; ++i)
        {
            if (_charCardInfoList[i] != null)
            {
                // Yields the generals in slot order and skips empty slots; the general whose card
                // is drawn is included.
                yield return _charCardInfoList[i].CharAttrib;
            }
        }
    }

    IEnumerable<SupporterAttrib> teamSupporters(CharAttrib charAttrib)
    {
        // At most one strategist is yielded, and only when the general is in the team and slot 3
        // is filled.
        if (Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId) && _charCardInfoList[SUPPORTER_INDEX] != null)
        {
            yield return _charCardInfoList[SUPPORTER_INDEX].SupporterAttrib;
        }
    }
}
