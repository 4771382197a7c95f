/*
 * Runs a modal filter-and-sort popup over a list of ItemCharSupporterInfo entries. A caller opens
 * it with display, which freezes the rest of the GUI, copies the input list and records which
 * checkbox group applies through the FilterMethod. Display resets every checkbox only when the
 * hash code differs from the previous call. While it is open, onDummyDrawComponent draws the
 * controls, does its own hit tests and forwards clicks through GUIMain to onButtonPressed, which
 * toggles a flag array entry or the sort-method dropdown. On btnOk, sort builds _sortedList from
 * the copied input and hands it to the stored delegate before the GUI is unfrozen; btnCancel only
 * unfreezes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Checkbox arrays and the chosen sort index live on the single instance, so they carry over from
/// one opening to the next until display sees a new hash code or resetHashCode is called.
/// </summary>
public class GUIPopupSortStateHandler : GUIStateHandler
{
    /// <summary>
    /// Member order matches the dropdown position: sort casts _sortIndex straight to this enum, and
    /// both label arrays in onDummyDrawComponent list eight text entries in the same order, so
    /// adding or reordering members means changing those arrays too.
    /// </summary>
    public enum SortMethod
    {
        SORT_TYPE,
        SORT_EQUIPED,
        SORT_RARE_H_L,
        SORT_RARE_L_H,
        SORT_QUALITY_H_L,
        SORT_QUALITY_L_H,
        SORT_LEVEL_H_L,
        SORT_LEVEL_L_H,
    }

    /// <summary>
    /// Selects which checkbox group is drawn and which item-kind test sort applies; DEFAULT draws
    /// only the rarity and star groups and skips every kind test in sort, so only rarity and
    /// quality can drop entries.
    /// </summary>
    public enum FilterMethod
    {
        DEFAULT,
        CANG_KU_JIANG_FU,
        CANG_KU_WEAPON,
        CANG_KU_ARMOR,
        CANG_KU_BAO_ZANG,
        CANG_KU_JUN_XU,
    }

    /// <summary>
    /// Receives _sortedList itself, not a copy; the next sort clears and refills that same list, so
    /// a receiver that keeps the reference sees its contents change.
    /// </summary>
    public delegate void SortDelegate(List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList);

    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject instead of replacing
    /// this.
    /// </summary>
    private static GUIPopupSortStateHandler _instance;

    /// <summary>
    /// Copy of the caller's list made in display; sort only reads it, so the caller's list object
    /// is left as it was.
    /// </summary>
    private List<ItemCharSupporterInfo> _inputList;

    private List<ItemCharSupporterInfo> _sortedList;

    /// <summary>
    /// Index i follows chkWeapon{i} and, in sort, weaponType minus one; true means that kind stays
    /// in the result.
    /// </summary>
    private bool[] _checkWeapon = new bool[6];

    /// <summary>
    /// Order is helmet, body armor, leg armor, matching both the checkbox names and the subclass
    /// array used in sort.
    /// </summary>
    private bool[] _checkArmor = new bool[3];

    /// <summary>
    /// Order is accessory, supporter accessory, slot item, matching the subclass array in sort.
    /// </summary>
    private bool[] _checkBaoZang = new bool[3];

    /// <summary>
    /// Order is HP food, MP food, revive, matching the subclass array in sort.
    /// </summary>
    private bool[] _checkJunXu = new bool[3];

    /// <summary>
    /// Indexed by the value from getRare, except that rarity 5 uses slot 4; the checkbox labels
    /// show rarity values 0, 1, 2, 3 and 5.
    /// </summary>
    private bool[] _checkRare = new bool[5];

    /// <summary>
    /// Indexed directly by getQuality; checkbox slot i is drawn with i + 1 star icons.
    /// </summary>
    private bool[] _checkStar = new bool[5];

    /// <summary>
    /// This flag and _checkSupporter are read only under CANG_KU_JIANG_FU, both in drawing and in
    /// sort.
    /// </summary>
    private bool _checkChar;

    private bool _checkSupporter;

    private SortDelegate _sortDelegate;

    /// <summary>
    /// Hash code of the last display call; a different value triggers reset. It starts at 0, so a
    /// first display with hash code 0 skips reset and leaves every flag at its false default.
    /// </summary>
    private int _preInputHashCode;

    /// <summary>
    /// True while the sort-method dropdown is open; while it is set, checkboxes get no hit test and
    /// OK and Cancel are drawn as a flat texture.
    /// </summary>
    private bool _openedPopup;

    /// <summary>
    /// Dropdown position, 0 to 7, shown as the txtSort label and cast to SortMethod in sort.
    /// </summary>
    private int _sortIndex;

    private FilterMethod _filterMethod;

    /// <summary>
    /// A duplicate returns before its lists are created, so only the registered instance ever holds
    /// _inputList and _sortedList.
    /// </summary>
    void Awake()
    {
        if (GUIPopupSortStateHandler._instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        GUIPopupSortStateHandler._instance = this;
        _inputList = new List<ItemCharSupporterInfo>();
        _sortedList = new List<ItemCharSupporterInfo>();
    }

    /// <summary>
    /// Clears the static reference only if this object is the registered one, so destroying a
    /// rejected duplicate leaves the live instance in place.
    /// </summary>
    void OnDestroy()
    {
        if (GUIPopupSortStateHandler._instance == this)
        {
            GUIPopupSortStateHandler._instance = null;
        }
    }

    public static GUIPopupSortStateHandler Instance
    {
        get
        {
            return GUIPopupSortStateHandler._instance;
        }
    }

    /// <summary>
    /// Nothing to set up here; the lists come from Awake and the flags from reset via display.
    /// </summary>
    public override void init()
    {
    }

    /// <summary>
    /// Passed to GUIMain.setNonFreezableComponentGroup in display, so this group stays interactive
    /// while the rest of the GUI is frozen.
    /// </summary>
    public override string getName()
    {
        return "PopupSort";
    }

    /// <summary>
    /// Handles clicks in the sortContent group only and returns false for any other group. Each
    /// checkbox click flips one flag; nothing is filtered until btnOk runs sort. The draw code
    /// forwards its own hit tests here through GUIMain.Instance.onButtonPressed.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        if (componentGroupName == "sortContent")
        {
            if (componentName == "btnSelectSort" || componentName == "txtSort")
            {
                // Either the dropdown button or the current-method label toggles the dropdown.
                this._openedPopup = !this._openedPopup;
                return true;
            }
            if (componentName == "chkChar")
            {
                this._checkChar = !this._checkChar;
                return true;
            }
            if (componentName == "chkSupporter")
            {
                this._checkSupporter = !this._checkSupporter;
                return true;
            }
            // The position of the clicked name in the list gives the flag index, e.g. chkWeapon3
            // flips _checkWeapon[3]; each group below uses the same lookup.
            if (componentName == "chkWeapon0" || componentName == "chkWeapon1" || componentName == "chkWeapon2" || componentName == "chkWeapon3" || componentName == "chkWeapon4" || componentName == "chkWeapon5")
            {
                string[] checkboxNameList = new string[] { "chkWeapon0", "chkWeapon1", "chkWeapon2", "chkWeapon3", "chkWeapon4", "chkWeapon5" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                this._checkWeapon[checkboxIndex] = !this._checkWeapon[checkboxIndex];
                return true;
            }
            if (componentName == "chkHelmet" || componentName == "chkBodyArmor" || componentName == "chkLegArmor")
            {
                string[] checkboxNameList = new string[] { "chkHelmet", "chkBodyArmor", "chkLegArmor" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                this._checkArmor[checkboxIndex] = !this._checkArmor[checkboxIndex];
                return true;
            }
            if (componentName == "chkAccessory" || componentName == "chkSupporterAccessory" || componentName == "chkSlotItem")
            {
                string[] checkboxNameList = new string[] { "chkAccessory", "chkSupporterAccessory", "chkSlotItem" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                this._checkBaoZang[checkboxIndex] = !this._checkBaoZang[checkboxIndex];
                return true;
            }
            if (componentName == "chkFoodHp" || componentName == "chkFoodMp" || componentName == "chkRevive")
            {
                string[] checkboxNameList = new string[] { "chkFoodHp", "chkFoodMp", "chkRevive" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                this._checkJunXu[checkboxIndex] = !this._checkJunXu[checkboxIndex];
                return true;
            }
            if (componentName == "chkRare0" || componentName == "chkRare1" || componentName == "chkRare2" || componentName == "chkRare3" || componentName == "chkRare4")
            {
                string[] checkboxNameList = new string[] { "chkRare0", "chkRare1", "chkRare2", "chkRare3", "chkRare4" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                this._checkRare[checkboxIndex] = !this._checkRare[checkboxIndex];
                return true;
            }
            if (componentName == "chkStar0" || componentName == "chkStar1" || componentName == "chkStar2" || componentName == "chkStar3" || componentName == "chkStar4")
            {
                string[] checkboxNameList = new string[] { "chkStar0", "chkStar1", "chkStar2", "chkStar3", "chkStar4" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                this._checkStar[checkboxIndex] = !this._checkStar[checkboxIndex];
                return true;
            }
            // Filters and sorts, passes the result to the caller's delegate if one was given, then
            // unfreezes the GUI. No flags or sort choice are cleared, so they persist to the next
            // opening with the same hash code.
            if (componentName == "btnOk")
            {
                this.sort();
                if (_sortDelegate != null)
                {
                    _sortDelegate(this._sortedList);
                }
                GUIMain.Instance.setFreezeGUI(false);
                return true;
            }
            // Closes without running sort or calling the delegate; flag changes made while the
            // popup was open are kept for the next opening.
            if (componentName == "btnCancel")
            {
                GUIMain.Instance.setFreezeGUI(false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Custom drawing for sortContent: draws each control, hit-tests it with drawDummyButton and
    /// forwards hits to onButtonPressed. It returns true for every sortContent component, including
    /// those it draws nothing for, and false for other groups.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;
        if (componentGroupName == "sortContent")
        {
            if (componentName == "btnCancel" || componentName == "btnOk")
            {
                // While the dropdown is open these get no hit test, so OK and Cancel can't be
                // pressed until the dropdown closes.
                if (this._openedPopup)
                {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                }
                else
                {
                    GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
                }
                return true;
            }
            if (componentName == "txtSort")
            {
                GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                rect.x += 10;
                // Text resource indices for the eight sort methods, in SortMethod order; the
                // current _sortIndex picks which label is shown.
                int[] sortMethodTextResIndexArray = new int[] { 77, 78, 79, 80, 81, 82, 83, 84 };
                if (this._sortIndex <= sortMethodTextResIndexArray.Length) {
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, sortMethodTextResIndexArray[this._sortIndex]), GUIMain._middleLeftLabel);
                }
                // The label area doubles as a button that toggles the dropdown through the txtSort
                // branch of onButtonPressed.
                if (GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            }
            // Draws one 36-pixel-high row per sort method, 46 pixels apart, starting 10 pixels in;
            // a click on a row stores its position and closes the dropdown. For example, the row
            // at rect.y + 10 + 46 * 2 selects index 2, SORT_RARE_H_L.
            if (componentName == "sortListPopup")
            {
                if (this._openedPopup)
                {
                    GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                    rect.x += 10;
                    rect.y += 10;
                    rect.height = 36;
                    int[] sortMethodTextResIndexArray2 = new int[] { 77, 78, 79, 80, 81, 82, 83, 84 };
                    for (int i = 0; i < sortMethodTextResIndexArray2.Length; ++i)
                    {
                        GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, sortMethodTextResIndexArray2[i]), GUIMain._upperLeftLabel);
                        if (GUIMain.Instance.drawDummyButton(rect))
                        {
                            this._sortIndex = i;
                            this._openedPopup = false;
                        }
                        rect.y += 46;
                    }
                }
                return true;
            }
            if (componentName == "chkRare0" || componentName == "chkRare1" || componentName == "chkRare2" || componentName == "chkRare3" || componentName == "chkRare4")
            {
                string[] checkboxNameList = new string[] { "chkRare0", "chkRare1", "chkRare2", "chkRare3", "chkRare4" };
                // Rarity value shown per checkbox: checkbox 4 shows rarity 5, matching sort, which
                // folds rarity 5 into _checkRare[4].
                int[] rareList = new int[] { 0, 1, 2, 3, 5 };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                GUI.DrawTexture(rect, component._texture2DList[0]);
                if (this._checkRare[checkboxIndex])
                {
                    GUI.DrawTexture(rect, component._texture2DList[1]);
                }
                // The label sits 50 pixels right of the box and the hit area is widened by 60, so
                // a click on the label also toggles the box; no hit test runs while the dropdown
                // is open.
                rect.x += 50;
                GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rare, rareList[checkboxIndex]));
                rect.x -= 50;
                rect.width += 60;
                if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            }
            if (componentName == "chkStar0" || componentName == "chkStar1" || componentName == "chkStar2" || componentName == "chkStar3" || componentName == "chkStar4")
            {
                string[] checkboxNameList = new string[] { "chkStar0", "chkStar1", "chkStar2", "chkStar3", "chkStar4" };
                int checkboxIndex = 0;
                for (int i = 0; i < checkboxNameList.Length; ++i)
                {
                    if (checkboxNameList[i] == componentName)
                    {
                        checkboxIndex = i;
                        break;
                    }
                }
                GUI.DrawTexture(rect, component._texture2DList[0]);
                if (this._checkStar[checkboxIndex])
                {
                    GUI.DrawTexture(rect, component._texture2DList[1]);
                }
                // Draws checkboxIndex + 1 star icons 32 pixels apart after a 50-pixel gap. For
                // chkStar2 that is three stars at x + 50, x + 82 and x + 114, and the hit area
                // widens by 50 + 32 * 2 = 114.
                float tempRectX = rect.x;
                rect.x += 50;
                for (int i = 0; i <= checkboxIndex; ++i)
                {
                    GUI.DrawTexture(rect, component._texture2DList[2]);
                    rect.x += 32;
                }
                rect.x = tempRectX;
                rect.width += 50 + 32 * checkboxIndex;
                if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            }
            // Only the checkbox group matching _filterMethod is drawn; components of the other
            // groups fall through to the final return true with nothing drawn.
            if (this._filterMethod == FilterMethod.CANG_KU_JIANG_FU)
            {
                if (componentName == "chkChar")
                {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (this._checkChar)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    rect.x += 50;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20));
                    rect.x -= 50;
                    rect.width += 60;
                    if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
                if (componentName == "chkSupporter")
                {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (this._checkSupporter)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    rect.x += 50;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70));
                    rect.x -= 50;
                    rect.width += 60;
                    if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
            }
            else if (this._filterMethod == FilterMethod.CANG_KU_WEAPON)
            {
                if (componentName == "chkWeapon0" || componentName == "chkWeapon1" || componentName == "chkWeapon2" || componentName == "chkWeapon3" || componentName == "chkWeapon4" || componentName == "chkWeapon5")
                {
                    string[] checkboxNameList = new string[] { "chkWeapon0", "chkWeapon1", "chkWeapon2", "chkWeapon3", "chkWeapon4", "chkWeapon5" };
                    // WeaponType text indices run one above the checkbox index, the same offset
                    // sort removes with weaponType - 1.
                    int[] weaponTypes = new int[] { 1, 2, 3, 4, 5, 6 };
                    int checkboxIndex = 0;
                    for (int i = 0; i < checkboxNameList.Length; ++i)
                    {
                        if (checkboxNameList[i] == componentName)
                        {
                            checkboxIndex = i;
                            break;
                        }
                    }
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (this._checkWeapon[checkboxIndex])
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    rect.x += 50;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.WeaponType, weaponTypes[checkboxIndex]));
                    rect.x -= 50;
                    rect.width += 60;
                    if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
            }
            else if (this._filterMethod == FilterMethod.CANG_KU_ARMOR)
            {
                if (componentName == "chkHelmet" || componentName == "chkBodyArmor" || componentName == "chkLegArmor")
                {
                    string[] checkboxNameList = new string[] { "chkHelmet", "chkBodyArmor", "chkLegArmor" };
                    // ItemType text indices for the three labels, in checkbox order.
                    int[] itemTypes = new int[] { 2, 3, 4 };
                    int checkboxIndex = 0;
                    for (int i = 0; i < checkboxNameList.Length; ++i)
                    {
                        if (checkboxNameList[i] == componentName)
                        {
                            checkboxIndex = i;
                            break;
                        }
                    }
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (this._checkArmor[checkboxIndex])
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    rect.x += 50;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.ItemType, itemTypes[checkboxIndex]));
                    rect.x -= 50;
                    rect.width += 60;
                    if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
            }
            else if (this._filterMethod == FilterMethod.CANG_KU_BAO_ZANG)
            {
                if (componentName == "chkAccessory" || componentName == "chkSupporterAccessory" || componentName == "chkSlotItem")
                {
                    string[] checkboxNameList = new string[] { "chkAccessory", "chkSupporterAccessory", "chkSlotItem" };
                    // ItemType text indices for the three labels, in checkbox order.
                    int[] itemTypes = new int[] { 5, 8, 19 };
                    int checkboxIndex = 0;
                    for (int i = 0; i < checkboxNameList.Length; ++i)
                    {
                        if (checkboxNameList[i] == componentName)
                        {
                            checkboxIndex = i;
                            break;
                        }
                    }
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (this._checkBaoZang[checkboxIndex])
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    rect.x += 50;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.ItemType, itemTypes[checkboxIndex]));
                    rect.x -= 50;
                    rect.width += 60;
                    if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
            }
            else if (this._filterMethod == FilterMethod.CANG_KU_JUN_XU)
            {
                if (componentName == "chkFoodHp" || componentName == "chkFoodMp" || componentName == "chkRevive")
                {
                    string[] checkboxNameList = new string[] { "chkFoodHp", "chkFoodMp", "chkRevive" };
                    // ItemType text indices for the three labels, in checkbox order.
                    int[] itemTypes = new int[] { 10, 11, 12 };
                    int checkboxIndex = 0;
                    for (int i = 0; i < checkboxNameList.Length; ++i)
                    {
                        if (checkboxNameList[i] == componentName)
                        {
                            checkboxIndex = i;
                            break;
                        }
                    }
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (this._checkJunXu[checkboxIndex])
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    rect.x += 50;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.ItemType, itemTypes[checkboxIndex]));
                    rect.x -= 50;
                    rect.width += 60;
                    if (!this._openedPopup && GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens the popup: marks this group non-freezable, freezes the GUI and records the filter
    /// kind. Flags and sort choice reset only when hashCode differs from the last call, so
    /// reopening for the same source keeps the previous choices. The input list is copied entry by
    /// entry, so later changes to the caller's list don't reach this popup, and the new delegate
    /// replaces any earlier one.
    /// </summary>
    public void display(FilterMethod filterMethod, int hashCode, List<ItemCharSupporterInfo> inputItemCharSupporterInfoList, SortDelegate sortDelegate)
    {
        GUIMain.Instance.setNonFreezableComponentGroup(getName());
        GUIMain.Instance.setFreezeGUI(true);
        this._filterMethod = filterMethod;
        this._openedPopup = false;
        if (this._preInputHashCode != hashCode)
        {
            this._preInputHashCode = hashCode;
            this.reset();
        }
        this._inputList.Clear();
        foreach (ItemCharSupporterInfo itemInfo in inputItemCharSupporterInfoList)
        {
            this._inputList.Add(itemInfo);
        }
        this._sortDelegate = sortDelegate;
    }

    /// <summary>
    /// Forces the next display to reset unless that call also passes 0, since 0 is the value stored
    /// here.
    /// </summary>
    public void resetHashCode()
    {
        this._preInputHashCode = 0;
    }

    /// <summary>
    /// Sets every flag to true, so nothing is filtered out, and selects the first sort method,
    /// SORT_TYPE.
    /// </summary>
    private void reset()
    {
        this._openedPopup = false;
        this._sortIndex = 0;
        this._checkChar = true;
        this._checkSupporter = true;
        for (int i = 0; i < 6; ++i)
        {
            this._checkWeapon[i] = true;
        }
        for (int i = 0; i < 3; ++i)
        {
            this._checkArmor[i] = true;
        }
        for (int i = 0; i < 3; ++i)
        {
            this._checkBaoZang[i] = true;
        }
        for (int i = 0; i < 3; ++i)
        {
            this._checkJunXu[i] = true;
        }
        for (int i = 0; i < 5; ++i)
        {
            this._checkRare[i] = true;
        }
        for (int i = 0; i < 5; ++i)
        {
            this._checkStar[i] = true;
        }
    }

    /// <summary>
    /// Rebuilds _sortedList from _inputList. Each entry is dropped by the first test it fails, in
    /// this order: the kind test for the current FilterMethod, then rarity, then quality. Survivors
    /// are ordered with the comparer chosen by _sortIndex. An empty input gives an empty result,
    /// which btnOk still passes to the delegate.
    /// </summary>
    private void sort()
    {

        this._sortedList.Clear();
        foreach (ItemCharSupporterInfo item in this._inputList)
        {
            // Only entries flagged as char or supporter can be dropped here; an entry with neither
            // flag passes.
            if (this._filterMethod == FilterMethod.CANG_KU_JIANG_FU)
            {
                if (!this._checkChar && item._isChar)
                {
                    continue;
                }
                if (!this._checkSupporter && item._isSupporter)
                {
                    continue;
                }
            }
            if (this._filterMethod == FilterMethod.CANG_KU_WEAPON)
            {
                // In each item-kind mode, entries that are not items are dropped outright,
                // whatever the checkboxes say.
                if (!item._isItem)
                {
                    continue;
                }
                if (item.ItemData.itemInfo.itemSubClass != InvItemSubClass.WEAPON)
                {
                    continue;
                }
                // weaponType 1 maps to slot 0; a weaponType outside 1 to 6 fails the range check,
                // and the weapon is then kept regardless of the checkboxes.
                int index = (int)item.ItemData.itemInfo.weaponType - 1;
                if (index >= 0 && index < this._checkWeapon.Length && !this._checkWeapon[index])
                {
                    continue;
                }
            }
            if (this._filterMethod == FilterMethod.CANG_KU_ARMOR)
            {
                if (!item._isItem)
                {
                    continue;
                }
                // Armor mode keeps only EQUIP items; among them only the helmet, body and leg
                // subclasses are matched to a flag, and any other EQUIP subclass passes.
                if (item.ItemData.itemInfo.itemClass != InvItemClass.EQUIP)
                {
                    continue;
                }
                InvItemSubClass[] itemSubClassList = new InvItemSubClass[] { InvItemSubClass.HELMET, InvItemSubClass.BODY_ARMOR, InvItemSubClass.LEG_ARMOR };
                int index = -1;
                for (int i = 0; i < itemSubClassList.Length; ++i)
                {
                    if (item.ItemData.itemInfo.itemSubClass == itemSubClassList[i])
                    {
                        index = i;
                        break;
                    }
                }
                if (index != -1 && !this._checkArmor[index])
                {
                    continue;
                }
            }
            if (this._filterMethod == FilterMethod.CANG_KU_BAO_ZANG)
            {
                if (!item._isItem)
                {
                    continue;
                }
                // No class test here: an item whose subclass is not in this list passes, while
                // listed subclasses follow _checkBaoZang.
                InvItemSubClass[] itemSubClassList = new InvItemSubClass[] { InvItemSubClass.ACCESSORY, InvItemSubClass.SUPPORTER_ACCESSORY, InvItemSubClass.SLOT_ITEM };
                int index = -1;
                for (int i = 0; i < itemSubClassList.Length; ++i)
                {
                    if (item.ItemData.itemInfo.itemSubClass == itemSubClassList[i])
                    {
                        index = i;
                        break;
                    }
                }
                if (index != -1 && !this._checkBaoZang[index])
                {
                    continue;
                }
            }
            if (this._filterMethod == FilterMethod.CANG_KU_JUN_XU)
            {
                if (!item._isItem)
                {
                    continue;
                }
                // Items whose subclass is not one of these three pass unfiltered; listed ones
                // follow _checkJunXu.
                InvItemSubClass[] itemSubClassList = new InvItemSubClass[] { InvItemSubClass.FOOD_HP, InvItemSubClass.FOOD_MP, InvItemSubClass.FOOD_REVIVE };
                int index = -1;
                for (int i = 0; i < itemSubClassList.Length; ++i)
                {
                    if (item.ItemData.itemInfo.itemSubClass == itemSubClassList[i])
                    {
                        index = i;
                        break;
                    }
                }
                if (index != -1 && !this._checkJunXu[index])
                {
                    continue;
                }
            }
            // Rarity and quality filters apply in every mode, but only to entries that report they
            // can display that value.
            if (item.canDisplayRare())
            {
                int rareIndex = item.getRare();
                // The array has five slots and the labels skip rarity 4, so rarity 4 and rarity 5
                // both test _checkRare[4].
                if (rareIndex == 5)
                {
                    rareIndex = 4;
                }
                if (!this._checkRare[rareIndex])
                {
                    continue;
                }
            }
            if (item.canDisplayQuality())
            {
                // Quality indexes _checkStar directly, so it has to be between 0 and 4.
                int qualityIndex = item.getQuality();
                if (!this._checkStar[qualityIndex])
                {
                    continue;
                }
            }
            this._sortedList.Add(item);
        }
        // A value outside 0 to 7 matches no case and leaves the result in input order, since
        // entries were added in the order they were read.
        SortMethod sortMethod = (SortMethod)this._sortIndex;
        switch (sortMethod)
        {
            case SortMethod.SORT_TYPE:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.TypeComparer());
                break;
            case SortMethod.SORT_EQUIPED:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.EquipedComparer());
                break;
            case SortMethod.SORT_RARE_H_L:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.RareDecendingComparer());
                break;
            case SortMethod.SORT_RARE_L_H:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.RareAscendingComparer());
                break;
            case SortMethod.SORT_QUALITY_H_L:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.QualityDecendingComparer());
                break;
            case SortMethod.SORT_QUALITY_L_H:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.QualityAscendingComparer());
                break;
            case SortMethod.SORT_LEVEL_H_L:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.LevelDecendingComparer());
                break;
            case SortMethod.SORT_LEVEL_L_H:
                ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.LevelAscendingComparer());
                break;
        }
    }
}
