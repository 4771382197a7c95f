/*
 * Wraps one displayable entry behind a single set of getters: an inventory item, a character or a
 * supporter. Setting ItemData, CharAttrib or SupporterAttrib raises the matching flag. Most
 * getters check the flags in item, character, supporter order and fall back to zero, null or an
 * empty string when none is set. getAttr pages through up to four attribute rows per entry, built
 * from the modifier vector or the primary-attribute scratch object that the setters prepare.
 * Static checks decide which upgrade actions apply, and the nested comparers give the sort orders
 * passed to Sort, each ending in an ascending id tie-break.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class ItemCharSupporterInfo
{
    /// <summary>
    /// The flags are raised only by the property setters and cleared only by reset. Setting one
    /// flag never clears another, so if several are set the item branch wins, then the character
    /// branch.
    /// </summary>
    public bool _isItem = false;
    public bool _isChar = false;
    public bool _isSupporter = false;
    public InvItemData _invItemData;
    public CharAttrib _charAttrib;
    public SupporterAttrib _supporterAttrib;

    /// <summary>
    /// Scratch object created by the CharAttrib setter and refilled by getAttr for each character
    /// row. getAttr needs it to be non-null, so a character must be assigned through the property
    /// rather than the field.
    /// </summary>
    private CharPrimaryAttrib _tmpCharPrimaryAttrib = null;
    /// <summary>
    /// Per-item modifier totals indexed by (int)UnitAttribModifierEnum, built when ItemData is set.
    /// The equipment rows in getAttr read from it.
    /// </summary>
    private int[] _tmpModifierVector = null;

    /// <summary>
    /// True only when no kind flag is set, which is the state after construction or after reset.
    /// </summary>
    public bool isEmpty()
    {
        return _isItem || _isChar || _isSupporter ? false : true;
    }

    /// <summary>
    /// Clears the flags and the referenced data so the wrapper can be reused. The cached modifier
    /// vector is left as it is until the next ItemData assignment replaces it.
    /// </summary>
    public void reset()
    {
        _isItem = false;
        _isChar = false;
        _isSupporter = false;
        _invItemData = null;
        _charAttrib = null;
        _supporterAttrib = null;
        _tmpCharPrimaryAttrib = null;
    }

    public InvItemData ItemData
    {
        get
        {
            return _invItemData;
        }
        // Assigning null throws, because the item class is read right away. A fresh 44-entry
        // vector is filled by postToModifierVector, with the equipment flag set for the EQUIP
        // class, so getAttr always reads totals for the current item.
        set
        {
            _invItemData = value;
            _isItem = true;
            _tmpModifierVector = new int[44];
            bool isEquip = _invItemData.itemInfo.itemClass == InvItemClass.EQUIP;
            _invItemData.postToModifierVector(_tmpModifierVector, isEquip);
        }
    }

    public CharAttrib CharAttrib
    {
        get
        {
            return _charAttrib;
        }
        // Allocates the scratch primary-attribute object that getAttr fills for character rows.
        set
        {
            _charAttrib = value;
            _isChar = true;
            _tmpCharPrimaryAttrib = new CharPrimaryAttrib();
        }
    }

    public SupporterAttrib SupporterAttrib
    {
        get
        {
            return _supporterAttrib;
        }
        set
        {
            _supporterAttrib = value;
            _isSupporter = true;
        }
    }

    /// <summary>
    /// Returns the item id, or the info id of a character or supporter. An empty wrapper returns 0,
    /// which is the id it sorts by.
    /// </summary>
    public int getId()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.itemId;
        }
        else if (_isChar)
        {
            return this._charAttrib.charInfo.charInfoId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.charInfoId;
        }

        return 0;
    }

    public int getNameId()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.itemNameId;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.charUniqueNameId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.charUniqueNameId;
        }

        return 0;
    }

    /// <summary>
    /// Type codes are 0 for an item, 1 for a character and 2 for a supporter. An empty wrapper also
    /// reports 0, so TypeComparer sorts it with the items.
    /// </summary>
    public int getType()
    {
        if (_isItem)
        {
            return 0;
        }
        else if (_isChar)
        {
            return 1;
        }
        else if (_isSupporter)
        {
            return 2;
        }

        return 0;
    }

    /// <summary>
    /// Item names come from string table 11, indexed by item name id. Characters and supporters
    /// share table 7, indexed by unique name id.
    /// </summary>
    public string getDisplayName(LanguageString languageString)
    {
        if (_isItem)
        {
            return languageString.defLang[11][_invItemData.itemInfo.itemNameId];
        }
        else if (_isChar)
        {
            return languageString.defLang[7][_charAttrib.charInfo.charUniqueNameId];
        }
        else if (_isSupporter)
        {
            return languageString.defLang[7][_supporterAttrib.supporterInfo.charUniqueNameId];
        }
        return string.Empty;
    }

    public Texture2D getDisplayIcon()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.iconTexture;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.headIcon;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.headIcon;
        }

        return null;
    }

    /// <summary>
    /// Returns the slot item infos only for items with at least one slot; otherwise returns null.
    /// </summary>
    public InvItemInfo[] getEmbedItemInfo()
    {
        if (_isItem && _invItemData.MaxSlot > 0)
        {
            return _invItemData.slotItemInfos;
        }

        return null;
    }

    public int getRare()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.rare;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.rare;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.rare;
        }

        return 0;
    }

    /// <summary>
    /// Items and empty wrappers have no kingdom here and return 0.
    /// </summary>
    public int getKingdomNameId()
    {
        if (_isChar)
        {
            return _charAttrib.charInfo.kingdomNameId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.kingdomNameId;
        }

        return 0;
    }

    /// <summary>
    /// Items and empty wrappers fall back to HideAssetRule.DEFAULT.
    /// </summary>
    public GameConfig.HideAssetRule getHideAssetRule()
    {
        if (_isChar)
        {
            return _charAttrib.charInfo.hideAssetRuleId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.hideAssetRuleId;
        }

        return GameConfig.HideAssetRule.DEFAULT;
    }

    /// <summary>
    /// Equipment shows modLevel plus one, so modLevel 0 displays as level 1. Other items,
    /// supporters and empty wrappers report 0.
    /// </summary>
    public int getLevel()
    {
        if (_isItem)
        {
            if (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP)
            {
                return _invItemData.modLevel + 1;
            }
            return 0;
        }
        else if (_isChar)
        {
            return this._charAttrib.level;
        }

        return 0;
    }

    public bool isQtyItem()
    {
        if (this._isItem)
        {
            return InvItemInfo.isQtyItem(this._invItemData.itemInfo.itemClass);
        }

        return false;
    }

    /// <summary>
    /// Supporters return false with empty outputs. Otherwise the label is table 15 entry 9 for FOOD
    /// and SLOT_ITEM items, or table 0 entry 18 for the rest, followed by ": ". The value is the
    /// quantity for quantity items, modLevel plus one for other items, or the character level. An
    /// empty wrapper still returns true, with the label and a value of 0.
    /// </summary>
    public bool getLevelOrQuantity(LanguageString languageString, out string levelString, out int levelValue)
    {
        levelString = string.Empty;
        levelValue = 0;

        if (_isSupporter)
        {
            return false;
        }

        string sliverBuf = string.Empty;

        if (_isItem && (this._invItemData.itemInfo.itemClass == InvItemClass.FOOD || this._invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM))
        {
            sliverBuf = languageString.defLang[15][9];
        }
        else
        {
            sliverBuf = languageString.defLang[0][18];
        }
        sliverBuf += ": ";

        if (_isItem)
        {
            if (InvItemInfo.isQtyItem(this._invItemData.itemInfo.itemClass))
            {
                levelValue = this._invItemData.qty;
            }
            else
            {
                levelValue = this._invItemData.modLevel + 1;
            }
        }
        else if (_isChar)
        {
            levelValue = this._charAttrib.level;
        }
        levelString = sliverBuf;

        return true;
    }

    /// <summary>
    /// EQUIP and SLOT_ITEM items, characters and supporters show quality; other items and empty
    /// wrappers do not. The comparers compare quality only when both sides pass this test.
    /// </summary>
    public bool canDisplayQuality()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.itemClass == InvItemClass.EQUIP ||
                    _invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM;
        }
        else if (_isChar)
        {
            return true;
        }
        else if (_isSupporter)
        {
            return true;
        }
        return false;
    }

    public int getQuality()
    {
        if (_isItem)
        {
            return _invItemData.quality;
        }
        else if (_isChar)
        {
            return _charAttrib.quality;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.quality;
        }

        return 0;
    }

    public int getMaxQuality()
    {
        if (_isItem)
        {
            // With EnableSlotItemUpQuality on, every slot item reports a maximum of 4 instead of
            // its info's maxQuality.
            if (GameConfig.EnableSlotItemUpQuality && _invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                return 4;
            }
            return _invItemData.itemInfo.maxQuality;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.MaxQuality;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.MaxQuality;
        }

        return 0;
    }

    /// <summary>
    /// Uses the same rule as canDisplayQuality, applied to rarity.
    /// </summary>
    public bool canDisplayRare()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.itemClass == InvItemClass.EQUIP ||
                    _invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM;
        }
        else if (_isChar)
        {
            return true;
        }
        else if (_isSupporter)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fetches display row attrIndex for the entry; an index outside 0 to 3 returns false.
    /// attrTitle and attrString start out equal, and splitTitle empties or separates the string for
    /// some rows. extraFlag marks the kind of row: 0 is a plain value, 1 means
    /// UnitAttrib.ModifierShowPercent marks the modifier, 2 means the text is carried in
    /// attrString, and 4 is a primary attribute.
    /// </summary>
    public bool getAttr(LanguageString languageString, int attrIndex, out string attrTitle, out string attrString, out int attrValue, out int extraFlag, bool splitTitle = false)
    {
        attrTitle = string.Empty;
        attrString = string.Empty; 
        attrValue = 0;
        extraFlag = 0;
        
        if (attrIndex < 0 || attrIndex > 3)
        {
            return false;
        }

        if (_isItem)
        {
            // attrPtr counts the rows produced so far. Each section returns once attrPtr reaches
            // attrIndex and otherwise advances it.
            int attrPtr = 0;

            // Equipment with a minimum level uses row 0 for it, which shifts its modifier rows
            // down by one.
            if (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP && _invItemData.itemInfo.minLevel > 0)
            {
                if (attrIndex == attrPtr)
                {
                    attrTitle = attrString = languageString.defLang[0][104];
                    attrValue = _invItemData.itemInfo.minLevel;
                    extraFlag = 0;
                    return true;
                }
                attrPtr++;
            }

            if (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP)
            {
                bool isAtkAdd;
                int phyAtkAddAscend = 0;
                // Only modifiers whose total in the vector is positive get a row. The three
                // PHY_ATK_ADD variants share one row: phyAtkAddAscend counts them, only the first
                // advances attrPtr, and later ones neither return nor advance it.
                foreach (UnitAttribModifierInfo modifier in _invItemData.itemInfo.unitAttribModifiers)
                {
                    if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0)
                    {
                        // this value should display with skill effect...so don't display here !!!
                        continue;
                    }
                    int modifierEnumInt = (int)modifier.modifierType;
                    if (_tmpModifierVector[modifierEnumInt] > 0)
                    {
                        isAtkAdd = (modifier.modifierType == UnitAttribModifierEnum.PHY_ATK_ADD || modifier.modifierType == UnitAttribModifierEnum.PHY_ATK_ADD_LOW || modifier.modifierType == UnitAttribModifierEnum.PHY_ATK_ADD_HIGH);
                        phyAtkAddAscend += (isAtkAdd ? 1 : 0);
                        if (attrIndex == attrPtr)
                        {
                            if (isAtkAdd && phyAtkAddAscend == 1)
                            {
                                attrTitle = attrString = languageString.defLang[0][53];
                                if (splitTitle)
                                {
                                    attrString = string.Empty;
                                }
                                // The shared attack row is the integer mean of two sums that both
                                // include vector entry 6. With entries 6, 42 and 43 at 10, 2 and
                                // 6, it gives (12 + 16) / 2 = 14.
                                attrValue = (this._tmpModifierVector[6] + this._tmpModifierVector[42] +
                                            (this._tmpModifierVector[6] + this._tmpModifierVector[43]))
                                            / 2;
                                extraFlag = 0;
                                return true;
                            }
                            if (!isAtkAdd)
                            {
                                // Other equipment modifiers show the summed total from the vector
                                // rather than the single modifier's own value.
                                attrTitle = attrString = languageString.defLang[14][modifierEnumInt];
                                attrValue = this._tmpModifierVector[modifierEnumInt];
                                extraFlag = UnitAttrib.ModifierShowPercent[modifierEnumInt] ? 1 : 0;
                                return true;
                            }
                        }
                        if (!isAtkAdd || phyAtkAddAscend == 1)
                        {
                            attrPtr++;
                        }
                    }
                }
            }

            if (_invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                // Slot items list each modifier's own value in declaration order, skipping
                // negative MP_MAX_ADD.
                foreach (UnitAttribModifierInfo modifier in _invItemData.itemInfo.unitAttribModifiers)
                {
                    if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0)
                    {
                        // this value should display with skill effect...so don't display here !!!
                        continue;
                    }

                    if (attrIndex == attrPtr)
                    {
                        attrTitle = attrString = languageString.defLang[14][(int)modifier.modifierType];
                        attrValue = modifier.modifierValue;
                        extraFlag = UnitAttrib.ModifierShowPercent[(int)modifier.modifierType] ? 1 : 0;
                        return true;
                    }
                    attrPtr++;
                }
            }

            // The applicability row comes after the modifier rows and names the item sub class the
            // item fits; when min and max differ, both are named. It is returned only when
            // attrIndex is 2, whatever value attrPtr has reached. For any other index the code
            // falls through and returns false with these outputs already set.
            if (_invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                // splitTitle keeps a fixed title and puts the sub class name alone in attrString.
                if (splitTitle)
                {
                    attrTitle = languageString.defLang[15][51];
                    attrString = languageString.defLang[4][(int)(this._invItemData.itemInfo.applyItemSubClassMin)];
                    attrValue = 0;
                    extraFlag = 2;
                }
                else
                {
                    attrTitle = attrString = string.Format(
                        languageString.defLang[15][47],
                        languageString.defLang[4][(int)(this._invItemData.itemInfo.applyItemSubClassMin)]);
                    if (this._invItemData.itemInfo.applyItemSubClassMin != this._invItemData.itemInfo.applyItemSubClassMax)
                    {
                        attrTitle += (" " + languageString.defLang[4][(int)(this._invItemData.itemInfo.applyItemSubClassMax)]);
                        attrString = attrTitle;
                    }

                    attrValue = 0;
                    extraFlag = 2;
                }
                if (attrIndex == 2)
                {
                    return true;
                }
                attrPtr++;
            }

            // Only FOOD items go on to immediate effects; every other class ends here with false.
            if (_invItemData.itemInfo.itemClass != InvItemClass.FOOD)
            {
                return false;
            }

            attrPtr = 0;
            attrValue = 0;
            // Effect rows are numbered after the item's modifier count: with 2 modifiers,
            // attrIndex 3 becomes effect row 1. attrTitle stays empty for these rows.
            int immediateAttrAscend = attrIndex - (_invItemData.itemInfo.unitAttribModifiers.Length);

            // Each effect yields up to three rows in a fixed order. The health row picks raiseDead
            // first, then a per-max change, then a flat change. The mana row picks a per-max
            // change before a flat one. The buff-cleaning row depends on the sign of
            // cleanBuffLevel.
            foreach (ImmediateEffect immediateIns in _invItemData.itemInfo.immediateEffects)
            {
                if (immediateIns.raiseDead)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{string.Format(languageString.defLang[0][97], immediateIns.hpChange, immediateIns.hpChangePerMax)}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }
                else if (immediateIns.hpChangePerMax != 0)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{string.Format(languageString.defLang[0][96], immediateIns.hpChange, immediateIns.hpChangePerMax)}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }
                else if (immediateIns.hpChange != 0)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{string.Format(languageString.defLang[0][95], immediateIns.hpChange, immediateIns.hpChangePerMax)}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }

                if (immediateIns.mpChangePerMax != 0)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{string.Format(languageString.defLang[0][103], immediateIns.mpChange, immediateIns.mpChangePerMax)}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }
                else if (immediateIns.mpChange != 0)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{string.Format(languageString.defLang[0][102], immediateIns.mpChange, immediateIns.mpChangePerMax)}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }

                if (immediateIns.cleanBuffLevel > 0)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{languageString.defLang[0][98]}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }
                else if (immediateIns.cleanBuffLevel < 0)
                {
                    if (immediateAttrAscend == attrPtr)
                    {
                        attrString = $"{languageString.defLang[0][99]}";
                        extraFlag = 2;
                        return true;
                    }
                    attrPtr++;
                }
            }

            return false;
        }
        else if (_isChar)
        {
            // The row text comes from table 0 at 40 plus attrIndex, so character rows 0 to 3 map
            // to the four primary attributes.
            attrTitle = attrString = languageString.defLang[0][40 + attrIndex];

            // Primary attributes are recomputed into the scratch object on every call, so the
            // value follows the character's current state.
            this._charAttrib.calcPrimaryAttrib(this._tmpCharPrimaryAttrib);
            attrValue = this._tmpCharPrimaryAttrib.getAttrib(attrIndex);

            extraFlag = 4;

            return true;
        }
        else if (_isSupporter)
        {
            // Supporter rows come in this order: the non-zero primary gains among the four
            // attributes, then the modifiers except negative MP_MAX_ADD, then the heal, buff and
            // cleaning events of the supporter's first skill.
            int attrPtr = 0;

            SupporterInfo supporterInfo = _supporterAttrib.supporterInfo;
            for (int i = 0; i < 4; i++)
            {
                int gainValue = _supporterAttrib.unitCharPrimaryAttribGain.getAttrib(i);

                if (gainValue != 0)
                {
                    if (attrIndex == attrPtr)
                    {
                        attrTitle = attrString = languageString.defLang[0][40 + i];
                        attrValue = gainValue;
                        extraFlag = 4;
                        return true;
                    }
                    attrPtr++;
                }
            }

            foreach (UnitAttribModifierInfo modifier in _supporterAttrib.unitAttribModifiers)
            {
                if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0)
                {
                    // this value should display with skill effect...so don't display here !!!
                    continue;
                }

                if (attrIndex == attrPtr)
                {
                    attrValue = modifier.modifierValue;
                    attrTitle = attrString = languageString.defLang[14][(int)modifier.modifierType];
                    extraFlag = UnitAttrib.ModifierShowPercent[(int)modifier.modifierType] ? 1 : 0;
                    return true;
                }
                attrPtr++;
            }

            // Only the first skill is read. displayTitle turns false once the first skill row is
            // passed, so only that row carries the skill title from table 15 entry 20.
            if (_supporterAttrib.supporterSkills.Length > 0)
            {
                SkillInfo skillInfo = _supporterAttrib.supporterSkills[0];

                bool displayTitle = true;

                foreach (SkillEvent skill in skillInfo.events)
                {
                    if (skill.skillEventType == SkillEventEnum.HEAL_SINGLE ||
                        skill.skillEventType == SkillEventEnum.HEAL_MULTIPLE)
                    {
                        if (attrIndex == attrPtr)
                        {
                            attrTitle = displayTitle ? languageString.defLang[15][20] : string.Empty;
                            string skillFormat = string.Empty;
                            // Uses the same format entries that the food rows use for raiseDead,
                            // per-max and flat health changes, chosen by para3, then para2. para1
                            // and para2 fill the format.
                            if (skill.para3 != 0)
                            {
                                skillFormat = languageString.defLang[0][97];
                            }
                            else if (skill.para2 != 0)
                            {
                                skillFormat = languageString.defLang[0][96];
                            }
                            else
                            {
                                skillFormat = languageString.defLang[0][95];
                            }
                            attrString = string.Format(skillFormat, skill.para1, skill.para2);
                            extraFlag = 2;
                            return true;
                        }
                        displayTitle = false;
                        attrPtr++;
                    }
                    else if (skill.skillEventType == SkillEventEnum.BUFF_SINGLE ||
                            skill.skillEventType == SkillEventEnum.BUFF_MULTIPLE)
                    {
                        if (attrIndex == attrPtr)
                        {
                            attrTitle = displayTitle ? languageString.defLang[15][20] : string.Empty;
                            // The first skill row also lists the buff duration, truncated to an
                            // int, and the cooldown when it is positive, one item per line. Later
                            // buff rows show only the value, formatted with the numeric format
                            // string in table 2 for the modifier type.
                            if (displayTitle)
                            {
                                StringBuilder addStrBuf = new StringBuilder();
                                addStrBuf.Append(skill.paraBuffInfo.modifierValue.ToString(languageString.defLang[2][(int)(skill.paraBuffInfo.modifierType)]));
                                addStrBuf.Append('\n');
                                addStrBuf.Append(string.Format(languageString.defLang[0][101], (int)(skill.paraBuffInfo.duration)));

                                if (skillInfo.skillCoolDown > 0.0f)
                                {
                                    addStrBuf.Append('\n');
                                    addStrBuf.Append(string.Format(languageString.defLang[15][25], skillInfo.skillCoolDown));
                                }
                                attrString = addStrBuf.ToString();
                            }
                            else
                            {
                                attrString = skill.paraBuffInfo.modifierValue.ToString(languageString.defLang[2][(int)(skill.paraBuffInfo.modifierType)]);
                            }
                            extraFlag = 2;
                            return true;
                        }
                        displayTitle = false;
                        attrPtr++;
                    }
                    else if (skill.skillEventType == SkillEventEnum.CLEAN_BUFF_SINGLE ||
                            skill.skillEventType == SkillEventEnum.CLEAN_BUFF_MULTIPLE)
                    {
                        if (attrIndex == attrPtr)
                        {
                            attrTitle = displayTitle ? languageString.defLang[15][20] : string.Empty;
                            // para1 below zero with para2 above zero picks entry 100. Otherwise a
                            // positive para1 picks 98 and anything else picks 99, the two cleaning
                            // texts the food rows choose by the sign of cleanBuffLevel.
                            if (skill.para1 < 0 && skill.para2 > 0)
                            {
                                attrString = languageString.defLang[0][100];
                            }
                            else if (skill.para1 > 0)
                            {
                                attrString = languageString.defLang[0][98];
                            }
                            else
                            {
                                attrString = languageString.defLang[0][99];
                            }
                            extraFlag = 2;
                            return true;
                        }
                        displayTitle = false;
                        attrPtr++;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Null gives false; isSlotItem is computed with its own null guard before the null test below.
    /// Slot items need EnableSlotItemUpQuality and approval for their id from the inventory's
    /// slotItemCompoundInfoRes, and they skip the quality-versus-maximum check. Other items must be
    /// EQUIP. Equipment, characters and supporters qualify only while below getMaxQuality.
    /// </summary>
    public static bool canUpQuality(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        bool upQuality = true;
        bool isSlotItem = itemCharSupporterInfo != null && itemCharSupporterInfo._isItem && itemCharSupporterInfo.ItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM;
        if (isSlotItem && !GameConfig.EnableSlotItemUpQuality)
        {
            return false;
        }
        if (itemCharSupporterInfo == null || 
            (itemCharSupporterInfo._isItem &&
             ((itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP && !isSlotItem) ||
              (isSlotItem && !Inventory.mainInstance.slotItemCompoundInfoRes.canUpQuality(itemCharSupporterInfo.ItemData.itemInfo.itemId)))
            ) ||
            (!isSlotItem && itemCharSupporterInfo.getQuality() >= itemCharSupporterInfo.getMaxQuality())
           )
        {
            upQuality = false;
        }

        return upQuality;
    }

    /// <summary>
    /// Null and supporters give false, and non-equipment items never qualify. Equipment qualifies
    /// while modLevel + 1 is below the modExpTable length, and characters while level + 1 is below
    /// the expTable length. With 50 entries, level 49 gives 50 and blocks.
    /// </summary>
    public static bool canUpLevel(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        bool canUpLv = true;
        if (itemCharSupporterInfo == null || 
           (itemCharSupporterInfo._isItem && (itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP || itemCharSupporterInfo.ItemData.modLevel + 1 >= InvItemInfo.modExpTable.Length)) ||
           (itemCharSupporterInfo._isChar && itemCharSupporterInfo.CharAttrib.level + 1 >= CharAttrib.expTable.Length) ||
           itemCharSupporterInfo._isSupporter)
        {
            canUpLv = false;
        }

        return canUpLv;
    }

    /// <summary>
    /// True only for equipment items.
    /// </summary>
    public static bool canXiangQian(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        bool canXq = true;
        if (itemCharSupporterInfo == null || !itemCharSupporterInfo._isItem || itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP)
        {
            canXq = false;
        }

        return canXq;
    }

    /// <summary>
    /// True only for slot items whose applyItemSubClassMin equals the given sub class;
    /// applyItemSubClassMax is not checked.
    /// </summary>
    public static bool canEmbed(ItemCharSupporterInfo itemCharSupporterInfo, InvItemSubClass applyItemSubClass)
    {
        bool canEm = true;
        if (itemCharSupporterInfo == null || !itemCharSupporterInfo._isItem || itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.SLOT_ITEM || itemCharSupporterInfo.ItemData.itemInfo.applyItemSubClassMin != applyItemSubClass)
        {
            canEm = false;
        }

        return canEm;
    }

    /// <summary>
    /// Uses the same classes as canDisplayQuality, with a null guard added.
    /// </summary>
    public static bool canDisplayPopupCard(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        if (itemCharSupporterInfo == null)
        {
            return false;
        }

        if (itemCharSupporterInfo._isItem)
        {
            return itemCharSupporterInfo._invItemData.itemInfo.itemClass == InvItemClass.EQUIP ||
                   itemCharSupporterInfo._invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM;
        }
        else if (itemCharSupporterInfo._isChar)
        {
            return true;
        }
        else if (itemCharSupporterInfo._isSupporter)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// List.Sort is not stable, so the comparers end on getId. Entries with equal ids may still
    /// come out in any order.
    /// </summary>
    public static void Sort(List<ItemCharSupporterInfo> infoList, IComparer<ItemCharSupporterInfo> comparer)
    {
        infoList.Sort(comparer);
    }

    /// <summary>
    /// Orders by quality, then rarity, then id, all ascending. Each of the first two keys is
    /// compared only when both entries can display it; otherwise that key is skipped. Differences
    /// are returned by subtraction.
    /// </summary>
    public class QualityAscendingComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = 0, e2 = 0;
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                e1 = v1.getQuality();
                e2 = v2.getQuality();
                if (e1 != e2)
                {
                    return e1 - e2;
                }
            }
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                e1 = v1.getRare();
                e2 = v2.getRare();
                if (e1 != e2)
                {
                    return e1 - e2;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Mirrors the ascending comparer with quality and rarity reversed, keeping the id tie-break
    /// ascending.
    /// </summary>
    public class QualityDecendingComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = 0, e2 = 0;
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                e1 = v1.getQuality();
                e2 = v2.getQuality();
                if (e1 != e2)
                {
                    return e2 - e1;
                }
            }
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                e1 = v1.getRare();
                e2 = v2.getRare();
                if (e1 != e2)
                {
                    return e2 - e1;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Compares rarity first, then quality, then id, all ascending, with the same both-sides
    /// display rule.
    /// </summary>
    public class RareAscendingComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = 0, e2 = 0;
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                e1 = v1.getRare();
                e2 = v2.getRare();
                if (e1 != e2)
                {
                    return e1 - e2;
                }
            }
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                e1 = v1.getQuality();
                e2 = v2.getQuality();
                if (e1 != e2)
                {
                    return e1 - e2;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Compares rarity, then quality, both descending, with id still ascending.
    /// </summary>
    public class RareDecendingComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = 0, e2 = 0;
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                e1 = v1.getRare();
                e2 = v2.getRare();
                if (e1 != e2)
                {
                    return e2 - e1;
                }
            }
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                e1 = v1.getQuality();
                e2 = v2.getQuality();
                if (e1 != e2)
                {
                    return e2 - e1;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Groups by getType (items, then characters, then supporters), then by item sub class, then by
    /// weaponType for HAND_W and SHIELD items, and finally by id.
    /// </summary>
    public class TypeComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = v1.getType(), e2 = v2.getType();
            if (e1 != e2)
            {
                return e1 - e2;
            }
            if (v1._isItem && v2._isItem)
            {
                e1 = (int)v1.ItemData.itemInfo.itemSubClass;
                e2 = (int)v2.ItemData.itemInfo.itemSubClass;
                if (e1 != e2)
                {
                    return e1 - e2;
                }
                if (e1 == (int)InvItemSubClass.HAND_W || e1 == (int)InvItemSubClass.SHIELD)
                {
                    e1 = (int)v1.ItemData.itemInfo.weaponType;
                    e2 = (int)v2.ItemData.itemInfo.weaponType;
                    if (e1 != e2)
                    {
                        return e1 - e2;
                    }
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Compares getLevel first, so non-equipment items and supporters, which report level 0, come
    /// before levelled entries. Then quality when both show it, then id.
    /// </summary>
    public class LevelAscendingComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = v1.getLevel(), e2 = v2.getLevel();
            if (e1 != e2)
            {
                return e1 - e2;
            }
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                e1 = v1.getQuality();
                e2 = v2.getQuality();
                if (e1 != e2)
                {
                    return e1 - e2;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Compares level and quality descending, with id ascending.
    /// </summary>
    public class LevelDecendingComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = v1.getLevel(), e2 = v2.getLevel();
            if (e1 != e2)
            {
                return e2 - e1;
            }
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                e1 = v1.getQuality();
                e2 = v2.getQuality();
                if (e1 != e2)
                {
                    return e2 - e1;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }

    /// <summary>
    /// Puts EquipedItemCharSupporterInfo instances before other wrappers, and among them those with
    /// _equiped set first, then orders by ascending id.
    /// </summary>
    public class EquipedComparer : IComparer<ItemCharSupporterInfo>
    {
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int e1 = v1 is EquipedItemCharSupporterInfo ? 1 : 0, e2 = v2 is EquipedItemCharSupporterInfo ? 1 : 0;
            if (e1 != e2)
            {
                return e2 - e1;
            }
            if (e1 > 0 && e2 > 0)
            {
                e1 = ((EquipedItemCharSupporterInfo)v1)._equiped ? 1 : 0;
                e2 = ((EquipedItemCharSupporterInfo)v2)._equiped ? 1 : 0;
                if (e1 != e2)
                {
                    return e2 - e1;
                }
            }
            e1 = v1.getId();
            e2 = v2.getId();
            return e1 - e2;
        }
    }
}

/// <summary>
/// Wrapper variant whose _equiped flag EquipedComparer sorts on.
/// </summary>
public class EquipedItemCharSupporterInfo : ItemCharSupporterInfo
{
    public bool _equiped = false;
}

public class QtyItemCharSupporterInfo : ItemCharSupporterInfo
{
    public int _qty = 0;
}
