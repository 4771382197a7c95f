/*
 * Draws card faces with Unity's immediate-mode GUI for characters, supporters and inventory items,
 * front and back, so each method must run inside an OnGUI pass. Every method follows the same
 * order: it paints the background at the given screen position, opens a GUI group the size of
 * cardSize so all layout rects below are card-local pixels, draws the content, and closes the
 * group. Content comes from the passed attribute or item objects, and text comes from
 * langStr.defLang[group][id]. Kingdom textures are picked from kingdomCard by kingdomNameId. The
 * methods share only the inspector-assigned textures, styles and fixed layout rects, and keep no
 * state between calls.
 */
using UnityEngine;

public class CardMenu : MonoBehaviour {
	private const int KINGDOM_ICON = 0;
	private const int ATK_ICON = 1;
	private const int DEF_ICON = 2;
	private const int PROTRAIT_UPPER_RIGHT = 3;
	private const int PROTRAIT_LOWER_LEFT = 4;
	private const int PROTRAIT_LOWER_RIGHT = 5;
	private const int QUALITY_MAX = 5;
	/// <summary>
	/// Group index into langStr.defLang used for the applicability line on the slot item back card.
	/// </summary>
	private const int EXTRA_NAME_GROUP_ID = 15;
	/// <summary>
	/// Indexed directly by kingdomNameId of the character or supporter being drawn, so every
	/// kingdom id that reaches these methods needs an entry here.
	/// </summary>
	public KingdomCard[] kingdomCard;
	public Texture2D cardQualityOffTex;
	public Texture2D cardQualityOnTex;
	public Texture2D cardLevelLabelTex;
	public GuiTextureFont fontLevel;
	public Texture2D cardExpBarBg;
	public Texture2D cardExpBarFg;
	public GuiTextureFont fontAttrib;
	/// <summary>
	/// Indexed by (int)WeaponType on character fronts and weapon item fronts; entry 0 is also the
	/// attack label for accessories.
	/// </summary>
	public Texture2D[] cardPhyAtkLabelTex;
	public Texture2D cardPhyDefLabelTex;
	public GUIStyle backNameStyle;
	public GUIStyle backNumberStyle;
	public Texture2D backAttribTex;
	public GUIStyle backEffectStyle;
	public GUIStyle negBackEffectStyle;
	/// <summary>
	/// Indexed on the supporter front by MP cost divided by 100, clamped to at least 1; entry 0 is
	/// used when there is no cost, and a null entry is simply not drawn.
	/// </summary>
	public Texture2D[] diceTex;
	public GUIStyle skillNameStyle;
	public GUIStyle supporterEffectStyle;
	public Texture2D invItemBgTex;
	public Texture2D slotItemBgTex;
	public GUIStyle itemNameStyle;
	/// <summary>
	/// Parallel to itemFgRects: entry i is drawn in rect i, so this array needs at least as many
	/// entries as itemFgRects.
	/// </summary>
	public Texture[] itemFgTex;
	public Texture[] slotItemFgTex;
	/// <summary>
	/// Indexed directly by the item's rare value on both item faces.
	/// </summary>
	public Texture2D[] itemRareTex;
	public Texture2D itemLevelLabelTex;
	public GuiTextureFont fontItemLevel;
	public Texture2D itemExpBarBg;
	public Texture2D itemExpBarFg;
	/// <summary>
	/// Indexed by (int)InvItemSubClass; the item front skips the corner icon when the sub-class is
	/// past the end of this array or its entry is null.
	/// </summary>
	public Texture2D[] itemSubClassIcon;
	public GUIStyle itemWeaponTypeFrameStyle;
	public Texture2D itemHpIcon;
	public Texture2D itemMpIcon;
	public Texture2D itemSpIcon;
	public Texture2D otherEquipLabelTex;
	public Texture2D itemSlotLampOff;
	public Texture2D itemSlotLampOn;
	public Texture2D invItemBackBgTex;
	public Texture2D itemBackLine;
	/// <summary>
	/// NonSerialized keeps Unity from saving or restoring this from the inspector, so it always
	/// starts at 288x407; every rect below is relative to the card's top-left because each draw
	/// method opens a group of this size.
	/// </summary>
	[System.NonSerialized]
	public Vector2 cardSize = new Vector2(288f, 407f);
	private Rect cardProtraitRect = new Rect(45f, 47f, 232f, 315f);
	/// <summary>
	/// Four overlay positions, each drawn with the same index of KingdomCard.cardKingdomFgTex, so
	/// every kingdom needs at least four foreground textures.
	/// </summary>
	public Rect[] kingdomFgRects = new Rect[] {new Rect(0f, 14f, 72f, 74f), new Rect(270f, 46f, 8f, 8f), new Rect(44f, 355f, 8f, 8f), new Rect(270f, 355f, 8f, 8f)};
	private Rect cardRareRect = new Rect(232f, 17f, 48f, 28f);
	private Rect cardQualityRect = new Rect(15f, 90f, 27f, 24f);
	/// <summary>
	/// Vertical step between quality pips on front cards; pips run downward from cardQualityRect,
	/// at y = 90, 115, 140 and so on.
	/// </summary>
	private int cardQualityPitchY = 25;
	private Rect cardNameVRect = new Rect(10f, 245f, 46f, 91f);
	private Rect cardLevelLabelRect = new Rect(8f, 340f, 36f, 22f);
	private Rect cardLevelValueRect = new Rect(216f, 371f, 62f, 32f);
	private Rect cardExpBarBgRect = new Rect(16f, 362f, 258f, 11f);
	private Rect cardExpBarFgRect = new Rect(18f, 367f, 253f, 2f);
	private Rect cardPhyAtkLabelRect = new Rect(10f, 373f, 26f, 32f);
	private Rect cardPhyAtkValueRect = new Rect(40f, 373f, 72f, 28f);
	private Rect cardPhyDefLabelRect = new Rect(114f, 373f, 26f, 32f);
	private Rect cardPhyDefValueRect = new Rect(143f, 373f, 72f, 28f);
	private Rect backNameRect = new Rect(30f, 50f, 96f, 30f);
	private Rect backNameHRect = new Rect(30f, 47f, 95f, 35f);
	private Rect backNickNameRect = new Rect(126f, 50f, 78f, 30f);
	private Rect backKingdomFgRect = new Rect(207f, 42f, 54f, 56f);
	private Rect backQualityRect = new Rect(191f, 8f, 27f, 24f);
	/// <summary>
	/// Negative, so back-card pips run leftward from x = 191: 191, 164, 137; with a 27 px pip width
	/// they sit edge to edge.
	/// </summary>
	private int backQualityPitchX = -27;
	private Rect backRareRect = new Rect(223f, 5f, 48f, 28f);
	private Rect backAttribLabelRect = new Rect(50f, 97f, 145f, 116f);
	private Rect hpMaxRect = new Rect(84f, 103f, 60f, 28f);
	private Rect spMaxRect = new Rect(198f, 103f, 60f, 28f);
	private Rect strRect = new Rect(84f, 140f, 60f, 28f);
	private Rect vitRect = new Rect(188f, 140f, 60f, 28f);
	private Rect dexRect = new Rect(84f, 178f, 60f, 28f);
	private Rect leadRect = new Rect(188f, 178f, 60f, 28f);
	private Rect teammateEffectRect = new Rect(4f, 217f, 280f, 28f);
	/// <summary>
	/// Row budget for the teammate list on the character back; rows are 28 px tall from y = 217, so
	/// six rows end at y = 385.
	/// </summary>
	private int teammateMaxLine = 6;
	private Rect diceRect = new Rect(9f, 364f, 36f, 36f);
	private Rect supportSkillNameRect = new Rect(57f, 369f, 215f, 30f);
	private Rect supporterSkillLabelRect = new Rect(30f, 105f, 60f, 30f);
	private Rect supporterSkillColonRect = new Rect(100f, 105f, 15f, 30f);
	private Rect supporterSkillNameRect = new Rect(115f, 105f, 148f, 30f);
	private Rect supporterCostLabelRect = new Rect(30f, 135f, 60f, 30f);
	private Rect supporterCostColonRect = new Rect(100f, 135f, 15f, 30f);
	private Rect supporterCostValueRect = new Rect(115f, 135f, 138f, 30f);
	private Rect supporterEffectLabelRect = new Rect(30f, 165f, 220f, 30f);
	private Rect supporterEffectDescRect = new Rect(40f, 165f, 210f, 30f);
	private Rect itemNameRect = new Rect(85f, 18f, 140f, 30f);
	private Rect itemProtraitRect = new Rect(64f, 51f, 206f, 206f);
	/// <summary>
	/// One strip along the bottom of the item portrait; paired by index with itemFgTex.
	/// </summary>
	public Rect[] itemFgRects = new Rect[] {new Rect(64f, 241f, 206f, 16f)};
	public Rect[] slotItemFgRects = new Rect[] {new Rect(58f, 46f, 9f, 195f), new Rect(269f, 46f, 8f, 195f)};
	private Rect itemLevelLabelRect = new Rect(12f, 295f, 36f, 22f);
	private Rect itemLevelValueRect = new Rect(6f, 318f, 44f, 32f);
	private Rect itemExpBarBgRect = new Rect(12f, 343f, 266f, 11f);
	private Rect itemExpBarFgRect = new Rect(16f, 348f, 258f, 2f);
	private Rect itemIconRect = new Rect(12f, 24f, 40f, 40f);
	private Rect itemWeaponTypeFrameRect = new Rect(10f, 357f, 41f, 41f);
	private Rect itemValueRangeRect = new Rect(60f, 362f, 180f, 32f);
	private Rect itemWeaponType2FrameRect = new Rect(135f, 357f, 41f, 41f);
	private Rect itemValueRange2Rect = new Rect(187f, 362f, 60f, 32f);
	private Rect itemSlotGroupRect = new Rect(68f, 250f, 204f, 30f);
	/// <summary>
	/// This rect and the next two are relative to a slot row, because each slot is drawn inside its
	/// own nested group of itemSlotGroupRect's size.
	/// </summary>
	private Rect itemSlotLampRect = new Rect(0f, 2f, 24f, 24f);
	private Rect itemSlotNameRect = new Rect(28f, 1f, 76f, 28f);
	private Rect itemSlotQualityRect = new Rect(101f, 4f, 22f, 21f);
	/// <summary>
	/// Smaller than the 22 px pip width, so slot pips overlap slightly.
	/// </summary>
	private int slotItemQualityPitchX = 17;
	private Rect slotItemModifierRect = new Rect(10f, 1f, 180f, 28f);
	private Rect itemBackNameRect = new Rect(37f, 55f, 140f, 32f);
	private Rect itemBackLine1Rect = new Rect(32f, 84f, 228f, 2f);
	private Rect itemBackLine2Rect = new Rect(32f, 190f, 228f, 2f);
	private Rect itemBackModiferRect = new Rect(28f, 89f, 256f, 32f);
	/// <summary>
	/// Caps the rows in the item back modifier list; the level requirement row counts toward it.
	/// </summary>
	private int itemBackModiferCount = 3;
	/// <summary>
	/// Offsets inside a modifier row for the colon and the value; the value width is the row width
	/// minus the offset, 256 - 112 = 144.
	/// </summary>
	private int itemBackModifierColonRectX = 100;
	private int itemBackModifierValueRectX = 112;
	private Rect itemBackSlotRowRect = new Rect(48f, 195f, 204f, 60f);
	private Rect itemBackSlotEffectRect = new Rect(10f, 30f, 185f, 30f);
	
	/// <summary>
	/// The kingdom background is drawn before the group opens, so it uses screen coordinates. A
	/// false drawProtraitFlag leaves the portrait area showing only the background.
	/// </summary>
	public void drawCharCard (Vector2 cardPos, CharAttrib charAttrib, bool drawProtraitFlag = true) {
		Rect cardRect = new Rect(cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.DrawTexture (cardRect, kingdomCard[charAttrib.kingdomNameId].cardKingdomBgTex);
		GUI.BeginGroup (cardRect);
		if (drawProtraitFlag) {
			GUI.DrawTexture (cardProtraitRect, charAttrib.charInfo.cardGraphic);
		}
		// Overlays kingdom foreground i in kingdomFgRects[i], on top of the portrait because it is
		// drawn later.
		for (int i = 0; i < kingdomFgRects.Length; i++) {
			GUI.DrawTexture (kingdomFgRects[i], kingdomCard[charAttrib.kingdomNameId].cardKingdomFgTex[i]);
		}
		GUI.DrawTexture (cardRareRect, kingdomCard[charAttrib.kingdomNameId].cardRareTex[charAttrib.charInfo.rare]);
		{
			// Quality q lights pips 0..q, so q + 1 lit pips, then dims the rest up to MaxQuality,
			// giving MaxQuality + 1 pips in all; e.g. MaxQuality 4 and quality 1 light y = 90 and
			// 115 and dim 140, 165 and 190.
			Rect qualityRect = cardQualityRect;
			int maxQuality = charAttrib.charInfo.MaxQuality;
			for (int i = 0; i <= charAttrib.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.y += cardQualityPitchY;
			}
			for (int i = charAttrib.quality + 1; i <= maxQuality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOffTex);
				qualityRect.y += cardQualityPitchY;
			}
		}
		GUI.DrawTexture (cardNameVRect, charAttrib.charInfo.nameVGraph, ScaleMode.ScaleToFit);
		GUI.DrawTexture (cardLevelLabelRect, cardLevelLabelTex);
		fontLevel.drawString (cardLevelValueRect, charAttrib.level.ToString (), 1f, 1f, TextAnchor.MiddleRight);
		GUI.DrawTexture (cardExpBarBgRect, cardExpBarBg);
		// Fill ratio from GuiProgressBar.safeDiv of exp over the expTable entry for the current
		// level; at or past the table length the divisor is 999999. E.g. exp 50 against an entry
		// of 200 gives 0.25.
		float levelUpPercent = GuiProgressBar.safeDiv (charAttrib.exp, (charAttrib.level >= CharAttrib.expTable.Length) ? 999999 : CharAttrib.expTable[charAttrib.level]);
		// The group is narrowed to ratio times the bar width while the texture is drawn at full
		// width, so the group clips it to a partial fill; 0.25 gives 253 * 0.25 = 63.25 px.
		GUI.BeginGroup (new Rect (cardExpBarFgRect.x, cardExpBarFgRect.y, cardExpBarFgRect.width * levelUpPercent, cardExpBarFgRect.height));
		GUI.DrawTexture (new Rect (0f, 0f, cardExpBarFgRect.width, cardExpBarFgRect.height), cardExpBarFg);
		GUI.EndGroup ();
		// Needs at least one weapon category; the first one selects the attack label texture drawn
		// below.
		WeaponType weaponType = charAttrib.charInfo.weaponCategories[0].weaponType;
		UnitAttrib unitAttrib = new UnitAttrib ();
		// calcCurAttrib writes into this fresh UnitAttrib, and the card reads only phyAtk and
		// phyDef from it afterwards.
		charAttrib.calcCurAttrib (unitAttrib, null, null, null);
		GUI.DrawTexture (cardPhyAtkLabelRect, cardPhyAtkLabelTex[(int)weaponType]);
		fontAttrib.drawString (cardPhyAtkValueRect, unitAttrib.phyAtk.ToString (), 0.8f, 0.8f);
		GUI.DrawTexture (cardPhyDefLabelRect, cardPhyDefLabelTex);
		fontAttrib.drawString (cardPhyDefValueRect, unitAttrib.phyDef.ToString (), 0.8f, 0.8f);
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// teamMembers and teamSupporters are used only to decide which teammate effect rows get the
	/// active style and which get the negative style.
	/// </summary>
	public void drawCharCardBack (Vector2 cardPos, CharAttrib charAttrib, LanguageString langStr, System.Collections.Generic.IEnumerable<CharAttrib> teamMembers, System.Collections.Generic.IEnumerable<SupporterAttrib> teamSupporters) {
		CharInfo charInfo = charAttrib.charInfo;
		Rect cardRect = new Rect(cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.DrawTexture (cardRect, kingdomCard[charAttrib.kingdomNameId].cardBackKingdomBgTex);
		GUI.BeginGroup (cardRect);
		GUIStyle nameStyle = backNameStyle;
		// A horizontal name picture takes priority; without one, the name is drawn as text from
		// group 7 in a slightly different rect.
		if (charInfo.nameHGraph != null) {
			GUI.Label (backNameHRect, charInfo.nameHGraph, nameStyle);
		} else {
			GUI.Label (backNameRect, langStr.defLang[7][charInfo.charUniqueNameId], nameStyle);
		}
		// A nickname id of 0 means no nickname row.
		if (charInfo.charNickNameId != 0) {
			GUI.Label (backNickNameRect, langStr.defLang[7][charInfo.charNickNameId], nameStyle);
		}
		GUI.DrawTexture (backKingdomFgRect, kingdomCard[charAttrib.kingdomNameId].cardKingdomFgTex[0]);
		GUIStyle numberStyle = backNumberStyle;
		GUI.DrawTexture (backRareRect, kingdomCard[charAttrib.kingdomNameId].cardRareTex[charInfo.rare]); // rare
		{ // quality
			// Same pip rule as the front, q + 1 lit then dim up to MaxQuality, but laid out
			// leftward along the top edge.
			Rect qualityRect = backQualityRect;
			int maxQuality = charAttrib.charInfo.MaxQuality;
			for (int i = 0; i <= charAttrib.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.x += backQualityPitchX;
			}
			for (int i = charAttrib.quality + 1; i <= maxQuality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOffTex);
				qualityRect.x += backQualityPitchX;
			}
		}
		GUI.DrawTexture (backAttribLabelRect, backAttribTex);
		
		// The four primary stats come from calcPrimaryAttrib, while HP and SP maxima come from the
		// derived values of calcCurAttrib.
		CharPrimaryAttrib charPrimaryAttrib = new CharPrimaryAttrib ();
		charAttrib.calcPrimaryAttrib (charPrimaryAttrib);
		UnitAttrib unitAttrib = new UnitAttrib ();
		charAttrib.calcCurAttrib (unitAttrib, null, null, null);
		GUI.Label (hpMaxRect, unitAttrib.hpMax.ToString (), numberStyle);
		GUI.Label (spMaxRect, unitAttrib.spMax.ToString (), numberStyle);
		GUI.Label (strRect, charPrimaryAttrib.str.ToString (), numberStyle);
		GUI.Label (vitRect, charPrimaryAttrib.vit.ToString (), numberStyle);
		GUI.Label (dexRect, charPrimaryAttrib.dex.ToString (), numberStyle);
		GUI.Label (leadRect, charPrimaryAttrib.lead.ToString (), numberStyle);
		// teammate modifier
		{
			// Each teammate modifier takes a header row plus one row per attribute modifier,
			// stacked downward from teammateEffectRect.
			Rect effectRect = teammateEffectRect;
			int lineCount = 0;
			foreach (TeammateAttribModifier teammateAttribModifier in charInfo.teammateAttribModifiers) {
				// Stops at the first modifier that would overflow the budget, with its header
				// counted even if none is drawn; e.g. after one entry with 2 modifiers (3 rows),
				// an entry with 3 modifiers gives 3 + 1 + 3 = 7 > 6 and ends the list.
				if (lineCount + 1 + teammateAttribModifier.attributeModifiers.Length > teammateMaxLine) {
					break;
				}
				// The whole block, header and modifier rows alike, uses one style, depending on
				// whether the condition holds for the given team.
				GUIStyle style = (charAttrib.isTeammateAttribModifierActive (teammateAttribModifier, teamMembers, teamSupporters)) ? backEffectStyle : negBackEffectStyle;
				// Header choice: both character ids use the two-name format, one id uses the
				// single-name format, an item id uses the item format from group 11, and with none
				// the header row is omitted.
				if (teammateAttribModifier.charUniqueNameId != 0 && teammateAttribModifier.charUniqueNameId2 != 0) {
					GUI.Box (effectRect, string.Format (langStr.defLang[0][34], langStr.defLang[7][teammateAttribModifier.charUniqueNameId], langStr.defLang[7][teammateAttribModifier.charUniqueNameId2]), style);
					lineCount += 1;
					effectRect.y += effectRect.height;
				} else if (teammateAttribModifier.charUniqueNameId != 0) {
					GUI.Box (effectRect, string.Format (langStr.defLang[0][33], langStr.defLang[7][teammateAttribModifier.charUniqueNameId]), style);
					lineCount += 1;
					effectRect.y += effectRect.height;
				} else if (teammateAttribModifier.charUniqueNameId2 != 0) {
					GUI.Box (effectRect, string.Format (langStr.defLang[0][33], langStr.defLang[7][teammateAttribModifier.charUniqueNameId2]), style);
					lineCount += 1;
					effectRect.y += effectRect.height;
				} else if (teammateAttribModifier.itemNameId != 0) {
					GUI.Box (effectRect, string.Format (langStr.defLang[0][35], langStr.defLang[11][teammateAttribModifier.itemNameId]), style);
					lineCount += 1;
					effectRect.y += effectRect.height;
				}
				// Each modifier value is formatted with a group 2 format string selected by its
				// modifier type, one row each.
				foreach (UnitAttribModifierInfo modifierInfo in teammateAttribModifier.attributeModifiers) {
					GUI.Box (effectRect, modifierInfo.modifierValue.ToString (langStr.defLang[2][(int)modifierInfo.modifierType]), style);
					lineCount += 1;
					effectRect.y += effectRect.height;
				}
			}
		}
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Front of a supporter card: the same frame, portrait, rarity and quality layout as the
	/// character front, with a skill name and cost die in the bottom strip instead of stats.
	/// </summary>
	public void drawSupporterCard (Vector2 cardPos, SupporterAttrib supporterAttrib, LanguageString langStr) {
		SupporterInfo supporterInfo = supporterAttrib.supporterInfo;
		Rect cardRect = new Rect(cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.DrawTexture (cardRect, kingdomCard[supporterAttrib.kingdomNameId].cardKingdomBgTex);
		GUI.BeginGroup (cardRect);
		GUI.DrawTexture (cardProtraitRect, supporterInfo.cardGraphic);
		for (int i = 0; i < kingdomFgRects.Length; i++) {
			GUI.DrawTexture (kingdomFgRects[i], kingdomCard[supporterAttrib.kingdomNameId].cardKingdomFgTex[i]);
		}
		GUI.DrawTexture (cardRareRect, kingdomCard[supporterAttrib.kingdomNameId].cardRareTex[supporterInfo.rare]);
		{
			Rect qualityRect = cardQualityRect;
			int maxQuality = supporterAttrib.supporterInfo.MaxQuality;
			for (int i = 0; i <= supporterAttrib.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.y += cardQualityPitchY;
			}
			for (int i = supporterAttrib.quality + 1; i <= maxQuality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOffTex);
				qualityRect.y += cardQualityPitchY;
			}
		}
		GUI.DrawTexture (cardNameVRect, supporterInfo.nameVGraph, ScaleMode.ScaleToFit);

		GUIStyle nameStyle = skillNameStyle;
		int skillNameId = 0;
		int mpCost = 0;
		// An active skill supplies both name and MP cost; without one, the passive name is used
		// and the cost is the negated value of the first negative MP_MAX_ADD modifier, e.g. -300
		// gives 300.
		if (supporterAttrib.supporterSkills.Length > 0) {
			skillNameId = supporterAttrib.supporterSkills[0].skillNameId;	
			mpCost = supporterAttrib.supporterSkills[0].mpCost;
		} else {
			skillNameId = supporterInfo.passiveSkillNameId;
			// extract mpCost from modifiers
			foreach (UnitAttribModifierInfo modifierInfo in supporterAttrib.unitAttribModifiers) {
				if (modifierInfo.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifierInfo.modifierValue < 0) {
					mpCost = -modifierInfo.modifierValue;
					break;
				}
			}
		
		}
		// The die index stays 0 with no cost; otherwise it is cost / 100 clamped to
		// 1..diceTex.Length - 1, e.g. 250 gives 2, and 50 gives 0 which is raised to 1.
		int diceIndex = 0;
		if (mpCost > 0) {
			diceIndex = Mathf.Clamp (mpCost / 100, 1, diceTex.Length - 1);
		}
		if (diceTex[diceIndex] != null) {
			GUI.DrawTexture (diceRect, diceTex[diceIndex]);
		}
		// Skill id 0 leaves the name strip empty.
		if (skillNameId != 0) {
			GUI.Label (supportSkillNameRect, langStr.defLang[12][skillNameId], nameStyle);
		}
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Back of a supporter card: it gathers an effect list and a mixed list of soldier and opponent
	/// modifiers, then lays both out as stacked label rows under the skill and cost lines.
	/// </summary>
	public void drawSupporterCardBack (Vector2 cardPos, SupporterAttrib supporterAttrib, LanguageString langStr) {
		SupporterInfo supporterInfo = supporterAttrib.supporterInfo;
		Rect cardRect = new Rect(cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.DrawTexture (cardRect, kingdomCard[supporterAttrib.kingdomNameId].cardBackKingdomBgTex);
		GUI.BeginGroup (cardRect);
		GUIStyle nameStyle = backNameStyle;
		if (supporterInfo.nameHGraph != null) {
			GUI.Label (backNameHRect, supporterInfo.nameHGraph, nameStyle);
		} else {
			GUI.Label (backNameRect, langStr.defLang[7][supporterInfo.charUniqueNameId], nameStyle);
		}
		if (supporterInfo.charNickNameId != 0) {
			GUI.Label (backNickNameRect, langStr.defLang[7][supporterInfo.charNickNameId], nameStyle);
		}
		GUI.DrawTexture (backKingdomFgRect, kingdomCard[supporterAttrib.kingdomNameId].cardKingdomFgTex[0]);

		GUI.DrawTexture (backRareRect, kingdomCard[supporterAttrib.kingdomNameId].cardRareTex[supporterInfo.rare]); // rare
		{ // quality
			Rect qualityRect = backQualityRect;
			int maxQuality = supporterAttrib.supporterInfo.MaxQuality;
			for (int i = 0; i <= supporterAttrib.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.x += backQualityPitchX;
			}
			for (int i = supporterAttrib.quality + 1; i <= maxQuality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOffTex);
				qualityRect.x += backQualityPitchX;
			}
		}

		// gather data
		int type = 0;
		int skillNameId = 0;
		int mpCost = 0;
		float skillCoolDown = 0;
		System.Collections.Generic.List<string> buffEffectStr = new System.Collections.Generic.List<string> ();
		System.Collections.Generic.List<string> buffMixedStr = new System.Collections.Generic.List<string> ();
		// type records the source: 1 for an active skill, 2 for a passive with at least one listed
		// effect, and it stays 0 when there is nothing to list, which hides the whole output
		// block.
		if (supporterAttrib.supporterSkills.Length > 0) {
			SkillInfo skillInfo = supporterAttrib.supporterSkills[0];
			skillNameId = skillInfo.skillNameId;
			mpCost = skillInfo.mpCost;
			skillCoolDown = skillInfo.skillCoolDown;
			type = 1;
			int buffDuration = 0;
			// Only heal, buff and clean-buff events add lines; other event types are ignored.
			foreach (SkillEvent skillEvent in skillInfo.events) {
				if (skillEvent.skillEventType == SkillEventEnum.HEAL_SINGLE || skillEvent.skillEventType == SkillEventEnum.HEAL_MULTIPLE) {
					int strId = 0;
					// The heal format is picked by the first non-zero of para3 then para2, and
					// each variant is filled with para1 and para2.
					if (skillEvent.para3 != 0) {
						strId = 97;
					} else if (skillEvent.para2 != 0) {
						strId = 96;
					} else {
						strId = 95;
					}
					buffEffectStr.Add (string.Format (langStr.defLang[0][strId], skillEvent.para1, skillEvent.para2));
				} else if (skillEvent.skillEventType == SkillEventEnum.BUFF_SINGLE || skillEvent.skillEventType == SkillEventEnum.BUFF_MULTIPLE) {
					buffEffectStr.Add (skillEvent.paraBuffInfo.modifierValue.ToString (langStr.defLang[2][(int)skillEvent.paraBuffInfo.modifierType]));
					// Keeps the longest buff duration among all buff events, truncated to int, for
					// a single duration line after the loop.
					buffDuration = Mathf.Max ((int)skillEvent.paraBuffInfo.duration, buffDuration);
				} else if (skillEvent.skillEventType == SkillEventEnum.CLEAN_BUFF_SINGLE || skillEvent.skillEventType == SkillEventEnum.CLEAN_BUFF_MULTIPLE) {
					// Clean-buff text depends on the signs: negative para1 with positive para2
					// picks one string, positive para1 another, and anything else the third.
					if (skillEvent.para1 < 0 && skillEvent.para2 > 0) {
						buffEffectStr.Add (langStr.defLang[0][100]);
					} else if (skillEvent.para1 > 0) {
						buffEffectStr.Add (langStr.defLang[0][98]);
					} else {
						buffEffectStr.Add (langStr.defLang[0][99]);
					}
				}
			}
			if (buffDuration > 0) {
				buffEffectStr.Add (string.Format (langStr.defLang[0][101], buffDuration));
			}
		} else { // passive skill
			// A passive with no primary gains and no non-MP modifiers leaves type at 0, so only
			// the name, kingdom, rarity and quality appear.
			skillNameId = supporterInfo.passiveSkillNameId;
			for (int i = 0; i < 4; i++) {
				// Primary gains 0..3 pair with labels 40 + i in group 0; the "+#0;-#0" format
				// prints 5 as "+5" and -3 as "-3", and zero gains are skipped.
				int gain = supporterAttrib.unitCharPrimaryAttribGain.getAttrib (i);
				if (gain != 0) {
					buffEffectStr.Add (langStr.defLang[0][40 + i] + gain.ToString ("+#0;-#0"));
					type = 2;
				}
			}
			foreach (UnitAttribModifierInfo modifierInfo in supporterAttrib.unitAttribModifiers) {
				// A negative MP_MAX_ADD becomes the cost and is not listed as an effect; with no
				// break, a later qualifying modifier overwrites an earlier one.
				if (modifierInfo.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifierInfo.modifierValue < 0) { // MP is deducted
					mpCost = -modifierInfo.modifierValue;
				} else {
					buffEffectStr.Add (modifierInfo.modifierValue.ToString (langStr.defLang[2][(int)modifierInfo.modifierType]));
					type = 2;
				}
			}
		}
		// soldier modifier
		for (int i = 0; i < 4; i++) {
			// Soldier and opponent modifiers fill the second list whatever type is, but they are
			// shown only when type is non-zero.
			int gain = supporterAttrib.soldierCharPrimaryAttribGain.getAttrib (i);
			if (gain != 0) {
				buffMixedStr.Add (langStr.defLang[0][40 + i] + gain.ToString ("+#0;-#0"));
			}
		}
		foreach (UnitAttribModifierInfo modifierInfo in supporterAttrib.soldierAttribModifiers) {
			buffMixedStr.Add (modifierInfo.modifierValue.ToString (langStr.defLang[2][(int)modifierInfo.modifierType]));
		}
		// opponent modifier
		foreach (UnitAttribModifierInfo modifierInfo in supporterAttrib.opponentAttribModifiers) {
			buffMixedStr.Add (modifierInfo.modifierValue.ToString (langStr.defLang[2][(int)modifierInfo.modifierType]));
		}
		// output
		GUIStyle effectStyle = supporterEffectStyle;
		// The heading text depends on type 1 versus type 2; the skill name line needs a non-zero
		// id.
		if (type != 0) {
			if (type == 1) {
				GUI.Label (supporterSkillLabelRect, langStr.defLang[0][73], effectStyle);
			} else {
				GUI.Label (supporterSkillLabelRect, langStr.defLang[0][74], effectStyle);
			}
			if (skillNameId != 0) {
				GUI.Label (supporterSkillColonRect, ":", effectStyle);
				GUI.Label (supporterSkillNameRect, langStr.defLang[12][skillNameId], effectStyle);
			}
			int diceIndex = 0;
			if (mpCost > 0) {
				// The cost is shown as a die count, cost / 100 with a minimum of 1 and no upper
				// clamp: 250 gives 2, and 80 gives 1.
				diceIndex = Mathf.Max (mpCost / 100, 1);
				GUI.Label (supporterCostLabelRect, langStr.defLang[0][75], effectStyle);
				GUI.Label (supporterCostColonRect, ":", effectStyle);
				GUI.Label (supporterCostValueRect, string.Format (langStr.defLang[0][80], diceIndex), effectStyle);
			}
			
			// deltaY is a running cursor. A section header sits at deltaY and each value row at
			// the previous row's yMax; with 30 px rows from 165, the header is at 165 and values
			// at 195, 225 and so on.
			Rect labelRect = supporterEffectLabelRect;
			Rect valueRect = supporterEffectDescRect;
			float deltaY = labelRect.y;
			if (buffEffectStr.Count > 0) {
				labelRect.y = deltaY;
				GUI.Label (labelRect, langStr.defLang[0][78], effectStyle);
				deltaY = labelRect.yMax;
				for (int i = 0; i < buffEffectStr.Count; i++) {
					valueRect.y = deltaY;
					GUI.Label (valueRect, buffEffectStr[i], effectStyle);
					deltaY = valueRect.yMax;
				}
				// A trailing line follows the effects: the cooldown for an active skill with a
				// positive cooldown, or a fixed passive line for type 2.
				if (type == 1 && skillCoolDown > 0) {
					valueRect.y = deltaY;
					GUI.Label (valueRect, string.Format (langStr.defLang[0][81], skillCoolDown), effectStyle);
					deltaY = valueRect.yMax;
				} else if (type == 2) {
					valueRect.y = deltaY;
					GUI.Label (valueRect, langStr.defLang[0][83], effectStyle);
					deltaY = valueRect.yMax;
				} 
			}
			// The mixed section continues at the cursor, or starts at 165 when the effect list was
			// empty.
			if (buffMixedStr.Count > 0) {
				labelRect.y = deltaY;
				GUI.Label (labelRect, langStr.defLang[0][79], effectStyle);
				deltaY = labelRect.yMax;
				for (int i = 0; i < buffMixedStr.Count; i++) {
					valueRect.y = deltaY;
					GUI.Label (valueRect, buffMixedStr[i], effectStyle);
					deltaY = valueRect.yMax;
				}
			}
		}
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Front of an inventory item card: name, sub-class icon, portrait, rarity, then content that
	/// depends on the item class, either equipment stats with slot rows or slot item modifiers.
	/// </summary>
	public void drawItemCard (Vector2 cardPos, InvItemData itemData, LanguageString langStr) {
		InvItemInfo invItemInfo = itemData.itemInfo;
		Rect cardRect = new Rect(cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.DrawTexture (cardRect, invItemBgTex);
		GUI.BeginGroup (cardRect);
		GUIStyle nameStyle = itemNameStyle;
		GUI.Label (itemNameRect, langStr.defLang[11][invItemInfo.itemNameId], nameStyle);
		if ((int)invItemInfo.itemSubClass < itemSubClassIcon.Length && itemSubClassIcon[(int)invItemInfo.itemSubClass] != null) {
			GUI.DrawTexture (itemIconRect, itemSubClassIcon[(int)invItemInfo.itemSubClass]);
		}
		if (invItemInfo.cardGraphic != null) {
			GUI.DrawTexture (itemProtraitRect, invItemInfo.cardGraphic);
		}
		for (int i = 0; i < itemFgRects.Length; i++) {
			GUI.DrawTexture (itemFgRects[i], itemFgTex[i]);
		}
		// Uses the same rect as character rarity, but takes its texture from itemRareTex by the
		// item's rare value.
		GUI.DrawTexture (cardRareRect, itemRareTex[invItemInfo.rare]);
		
		Rect qualityRect;
		// Only equipment and slot items show quality pips. With GameConfig.EnableSlotItemUpQuality
		// set, slot items always show five pips (0..4), whatever their own maxQuality.
		if (invItemInfo.itemClass == InvItemClass.EQUIP || invItemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			qualityRect = cardQualityRect;
			int maxQuality = itemData.itemInfo.maxQuality;
			if (GameConfig.EnableSlotItemUpQuality && invItemInfo.itemClass == InvItemClass.SLOT_ITEM) {
				maxQuality = 4;
			}
			
			for (int i = 0; i <= itemData.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.y += cardQualityPitchY;
			}
			for (int i = itemData.quality + 1; i <= maxQuality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOffTex);
				qualityRect.y += cardQualityPitchY;
			}
		}
		if (invItemInfo.itemClass == InvItemClass.EQUIP) {
			GUI.DrawTexture (itemLevelLabelRect, itemLevelLabelTex);
			// modLevel is zero-based and shown one-based, so 0 displays as "1".
			fontItemLevel.drawString (itemLevelValueRect, (itemData.modLevel + 1).ToString (), 1f, 1f, TextAnchor.UpperRight);
			// The bar is drawn only while the table has an entry for the current level; past that
			// it is omitted entirely.
			if (itemData.modLevel < InvItemInfo.modExpTable.Length) {
				GUI.DrawTexture (itemExpBarBgRect, itemExpBarBg);
				float levelUpPercent = GuiProgressBar.safeDiv (itemData.modExp, InvItemInfo.modExpTable[itemData.modLevel]);
				GUI.BeginGroup (new Rect (itemExpBarFgRect.x, itemExpBarFgRect.y, itemExpBarFgRect.width * levelUpPercent, itemExpBarFgRect.height));
				GUI.DrawTexture (new Rect (0f, 0f, itemExpBarFgRect.width, itemExpBarFgRect.height), itemExpBarFg);
				GUI.EndGroup ();
			}
			// postToModifierVector fills a vector indexed by UnitAttribModifierEnum, so each stat
			// is read by casting its enum value.
			int[] modifierVector = new int[(int)UnitAttribModifierEnum.ULTIMATE_COUNT];
			itemData.postToModifierVector (modifierVector, true);
			switch (invItemInfo.itemSubClass) {
			case InvItemSubClass.WEAPON:
				GUI.Box (itemWeaponTypeFrameRect, cardPhyAtkLabelTex[(int)invItemInfo.weaponType], itemWeaponTypeFrameStyle);
				// A weapon shows a damage range with ADD added to both ends; e.g. ADD 10, MIN 2,
				// MAX 8 prints "12 - 18".
				fontAttrib.drawString (itemValueRangeRect, (modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MIN]).ToString () + " - " + (modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MAX]).ToString (), 1f, 1f);
				break;
			case InvItemSubClass.HELMET:
			case InvItemSubClass.BODY_ARMOR:
			case InvItemSubClass.LEG_ARMOR:
				GUI.Box (itemWeaponTypeFrameRect, cardPhyDefLabelTex, itemWeaponTypeFrameStyle);
				fontAttrib.drawString (itemValueRangeRect, (modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD]).ToString (), 1f, 1f);
				break;
			// Accessories show two boxes, attack using label texture 0 and defence in the second
			// rect.
			case InvItemSubClass.ACCESSORY:
				GUI.Box (itemWeaponTypeFrameRect, cardPhyAtkLabelTex[0], itemWeaponTypeFrameStyle);
				fontAttrib.drawString (itemValueRangeRect, (modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]).ToString (), 1f, 1f);
				GUI.Box (itemWeaponType2FrameRect, cardPhyDefLabelTex, itemWeaponTypeFrameStyle);
				fontAttrib.drawString (itemValueRange2Rect, (modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD]).ToString (), 1f, 1f);
				break;
			case InvItemSubClass.SUPPORTER_WEAPON:
				GUI.Box (itemWeaponTypeFrameRect, itemMpIcon, itemWeaponTypeFrameStyle);
				fontAttrib.drawString (itemValueRangeRect, (modifierVector[(int)UnitAttribModifierEnum.MP_MAX_ADD]).ToString (), 1f, 1f);
				break;
			case InvItemSubClass.SUPPORTER_ACCESSORY:
				GUI.Box (itemWeaponTypeFrameRect, itemHpIcon, itemWeaponTypeFrameStyle);
				fontAttrib.drawString (itemValueRangeRect, (modifierVector[(int)UnitAttribModifierEnum.HP_MAX_ADD]).ToString (), 1f, 1f);
				GUI.Box (itemWeaponType2FrameRect, itemSpIcon, itemWeaponTypeFrameStyle);
				fontAttrib.drawString (itemValueRange2Rect, (modifierVector[(int)UnitAttribModifierEnum.ENERGY_GAIN_ADD]).ToString (), 1f, 1f);
				break;
			default:
				GUI.Box (itemWeaponTypeFrameRect, otherEquipLabelTex, itemWeaponTypeFrameStyle);
				break;
			}
			// slot item slots
			int i2;
			// One row per MaxSlot, stacked 30 px apart from y = 250, so slotItemInfos needs at
			// least MaxSlot entries. An empty slot shows only the off lamp, and a filled one draws
			// the on lamp over it.
			Rect itemSlotGroupRect2 = itemSlotGroupRect;
			for (i2 = 0; i2 < itemData.MaxSlot; i2++) {
				GUI.BeginGroup (itemSlotGroupRect2);
				GUI.DrawTexture (itemSlotLampRect, itemSlotLampOff);
				if (itemData.slotItemInfos[i2] != null) {
					InvItemInfo curSlotItemInfo = itemData.slotItemInfos[i2];
					GUI.DrawTexture (itemSlotLampRect, itemSlotLampOn);
					GUI.Label (itemSlotNameRect, langStr.defLang[11][curSlotItemInfo.itemNameId], nameStyle);
					qualityRect = itemSlotQualityRect;
					// Lights pips 0..maxQuality of the slotted item, maxQuality + 1 in all, at 17
					// px steps.
					for (int j = 0; j <= curSlotItemInfo.maxQuality; j++) {
						GUI.DrawTexture (qualityRect, cardQualityOnTex);
						qualityRect.x += slotItemQualityPitchX;
					}
				}
				GUI.EndGroup ();
				itemSlotGroupRect2.y += itemSlotGroupRect2.height;
			}
		} else if (invItemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			// A slot item shows the icon of the lowest sub-class it applies to, indexed directly,
			// then one row per modifier with no row cap.
			GUI.Box (itemWeaponTypeFrameRect, itemSubClassIcon[(int)invItemInfo.applyItemSubClassMin], itemWeaponTypeFrameStyle);
			
			Rect slotGroupRect2 = itemSlotGroupRect;
			foreach (UnitAttribModifierInfo modifierInfo in invItemInfo.unitAttribModifiers) {
				GUI.BeginGroup (slotGroupRect2);
				GUI.Label (slotItemModifierRect, modifierInfo.modifierValue.ToString (langStr.defLang[2][(int)modifierInfo.modifierType]), nameStyle);
				GUI.EndGroup ();
				slotGroupRect2.y += slotGroupRect2.height;
			}
		}
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Back of an inventory item card: rarity and quality along the top, then a capped modifier
	/// list and class-specific rows below the first divider.
	/// </summary>
	public void drawItemBackCard (Vector2 cardPos, InvItemData itemData, LanguageString langStr) {
		InvItemInfo invItemInfo = itemData.itemInfo;
		Rect cardRect = new Rect(cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.DrawTexture (cardRect, invItemBackBgTex);
		GUI.BeginGroup (cardRect);
		GUIStyle nameStyle = itemNameStyle;
		GUI.Label (itemBackNameRect, langStr.defLang[11][invItemInfo.itemNameId], nameStyle);
		GUI.DrawTexture (backRareRect, itemRareTex[invItemInfo.rare]);
		Rect qualityRect;
		if (invItemInfo.itemClass == InvItemClass.EQUIP || invItemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			qualityRect = backQualityRect;
			int maxQuality = itemData.itemInfo.maxQuality;
			if (GameConfig.EnableSlotItemUpQuality && invItemInfo.itemClass == InvItemClass.SLOT_ITEM) {
				maxQuality = 4;
			}
			for (int i = 0; i <= itemData.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.x += backQualityPitchX;
			}
			for (int i = itemData.quality + 1; i <= maxQuality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOffTex);
				qualityRect.x += backQualityPitchX;
			}
		}
		GUI.DrawTexture (itemBackLine1Rect, itemBackLine);
		
		// modLabelRect is the row cursor and modifierCount the row count; both carry from the
		// level requirement row into the class-specific section.
		Rect modLabelRect = itemBackModiferRect;
		int modifierCount = 0;
		// A minimum level of 0 means no requirement row.
		if (invItemInfo.minLevel > 0) {
			GUI.Label (modLabelRect, langStr.defLang[0][104], nameStyle); // Req_Lv
			GUI.Label (new Rect (modLabelRect.x + itemBackModifierColonRectX, modLabelRect.y, modLabelRect.width - itemBackModifierColonRectX, modLabelRect.height), ":", nameStyle);
			GUI.Label (new Rect (modLabelRect.x + itemBackModifierValueRectX, modLabelRect.y, modLabelRect.width - itemBackModifierValueRectX, modLabelRect.height), invItemInfo.minLevel.ToString (), nameStyle);
			modLabelRect.y += modLabelRect.height;
			modifierCount += 1;
		}
		if (invItemInfo.itemClass == InvItemClass.EQUIP) {
			int[] modifierVector = new int[(int)UnitAttribModifierEnum.ULTIMATE_COUNT];
			itemData.postToModifierVector (modifierVector, false);
			// Starts true when all three attack values are zero, which skips them; otherwise the
			// first attack index met prints one combined range row and sets the flag so the other
			// two are skipped.
			bool minMaxDisplayed = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] == 0 && modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MIN] == 0 && 
				modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MAX] == 0;
			// Rows follow enum order, so which stats appear under the row cap depends on their
			// position in UnitAttribModifierEnum.
			for (int i = 0; i < (int)UnitAttribModifierEnum.ULTIMATE_COUNT; i++) {
				if (i == (int)UnitAttribModifierEnum.PHY_ATK_ADD || i == (int)UnitAttribModifierEnum.PHY_ATK_MIN || i == (int)UnitAttribModifierEnum.PHY_ATK_MAX) {
					if (minMaxDisplayed) { // min max as one line
						continue;
					}
					minMaxDisplayed = true;
					GUI.Label (modLabelRect, langStr.defLang[0][53], nameStyle);
					GUI.Label (new Rect (modLabelRect.x + itemBackModifierColonRectX, modLabelRect.y, modLabelRect.width - itemBackModifierColonRectX, modLabelRect.height), ":", nameStyle);
					// Same range rule as the front: ADD is added to both MIN and MAX.
					int atkMin = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MIN];
					int atkMax = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MAX];
					GUI.Label (new Rect (modLabelRect.x + itemBackModifierValueRectX, modLabelRect.y, modLabelRect.width - itemBackModifierValueRectX, modLabelRect.height), atkMin.ToString () + " - " + atkMax.ToString (), nameStyle);
				} else {
					// Zero stats get no row. Defence uses the label, colon and value layout; every
					// other stat is one string from its group 2 format.
					if (modifierVector[i] == 0) {
						continue;
					} else if (i == (int)UnitAttribModifierEnum.PHY_DEF_ADD) {
						GUI.Label (modLabelRect, langStr.defLang[0][54], nameStyle);
						GUI.Label (new Rect (modLabelRect.x + itemBackModifierColonRectX, modLabelRect.y, modLabelRect.width - itemBackModifierColonRectX, modLabelRect.height), ":", nameStyle);
						GUI.Label (new Rect (modLabelRect.x + itemBackModifierValueRectX, modLabelRect.y, modLabelRect.width - itemBackModifierValueRectX, modLabelRect.height), modifierVector[i].ToString (), nameStyle);
					} else {
						GUI.Label (modLabelRect, modifierVector[i].ToString (langStr.defLang[2][i]), nameStyle);
					}
				}
				modLabelRect.y += modLabelRect.height;
				// With a level requirement row present, only two more stat rows fit under the cap
				// of 3 before the loop stops.
				if (++modifierCount >= itemBackModiferCount) {
					break;
				}
			}
			GUI.DrawTexture (itemBackLine2Rect, itemBackLine);
			GUIStyle effectStyle = backEffectStyle;
			int i2;
			// Slot rows on the back start at y = 195 under the second divider and are 60 px tall,
			// leaving room for an effect line under each name.
			Rect itemSlotGroupRect2 = itemBackSlotRowRect;
			for (i2 = 0; i2 < itemData.MaxSlot; i2++) {
				GUI.BeginGroup (itemSlotGroupRect2);
				GUI.DrawTexture (itemSlotLampRect, itemSlotLampOff);
				if (itemData.slotItemInfos[i2] != null) {
					InvItemInfo curSlotItemInfo = itemData.slotItemInfos[i2];
					GUI.DrawTexture (itemSlotLampRect, itemSlotLampOn);
					GUI.Label (itemSlotNameRect, langStr.defLang[11][itemData.slotItemInfos[i2].itemNameId], nameStyle);
					qualityRect = itemSlotQualityRect;
					for (int j = 0; j <= curSlotItemInfo.maxQuality; j++) {
						GUI.DrawTexture (qualityRect, cardQualityOnTex);
						qualityRect.x += slotItemQualityPitchX;
					}
					// Only the first modifier of a slotted item is shown.
					if (curSlotItemInfo.unitAttribModifiers.Length > 0) {
						GUI.Box (itemBackSlotEffectRect, curSlotItemInfo.unitAttribModifiers[0].modifierValue.ToString (langStr.defLang[2][(int)curSlotItemInfo.unitAttribModifiers[0].modifierType]), effectStyle);
					}
				}
				GUI.EndGroup ();
				itemSlotGroupRect2.y += itemSlotGroupRect2.height;
			}
		} else if (invItemInfo.itemClass == InvItemClass.FOOD) {
			// Each food effect can add an HP row, an MP row and a clean-buff row, with no cap. The
			// HP text is picked by raiseDead, then per-max change, then flat change.
			foreach (ImmediateEffect immEffect in invItemInfo.immediateEffects) {
				if (immEffect.raiseDead) {
					GUI.Label (modLabelRect, string.Format (langStr.defLang[0][97], immEffect.hpChange, immEffect.hpChangePerMax), nameStyle);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				} else if (immEffect.hpChangePerMax != 0) {
					GUI.Label (modLabelRect, string.Format (langStr.defLang[0][96], immEffect.hpChange, immEffect.hpChangePerMax), nameStyle);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				} else if (immEffect.hpChange != 0) {
					GUI.Label (modLabelRect, string.Format (langStr.defLang[0][95], immEffect.hpChange, immEffect.hpChangePerMax), nameStyle);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				}
				if (immEffect.mpChangePerMax != 0) {
					GUI.Label (modLabelRect, string.Format (langStr.defLang[0][103], immEffect.mpChange, immEffect.mpChangePerMax), nameStyle);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				} else if (immEffect.mpChange != 0) {
					GUI.Label (modLabelRect, string.Format (langStr.defLang[0][102], immEffect.mpChange, immEffect.mpChangePerMax), nameStyle);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				}
				// The sign of cleanBuffLevel selects between two strings; zero adds no row.
				if (immEffect.cleanBuffLevel > 0) {
					GUI.Label (modLabelRect, langStr.defLang[0][98]);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				} else if (immEffect.cleanBuffLevel < 0) {
					GUI.Label (modLabelRect, langStr.defLang[0][99]);
					modLabelRect.y += modLabelRect.height;
					modifierCount += 1;
				}
			}
		} else if (invItemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			// Slot item modifiers share the same row cap as the equipment stats.
			foreach (UnitAttribModifierInfo modifierInfo in invItemInfo.unitAttribModifiers) {
				GUI.Label (modLabelRect, modifierInfo.modifierValue.ToString (langStr.defLang[2][(int)modifierInfo.modifierType]), nameStyle);
				modLabelRect.y += modLabelRect.height;
				if (++modifierCount >= itemBackModiferCount) {
					break;
				}
			}
			GUI.DrawTexture (itemBackLine2Rect, itemBackLine);
			// The cursor jumps to the slot row area at y = 195, however many modifier rows were
			// drawn above.
			modLabelRect.y = itemBackSlotRowRect.y;
			GUI.Label (modLabelRect, string.Format (langStr.defLang[EXTRA_NAME_GROUP_ID][47], langStr.defLang[4][(int)invItemInfo.applyItemSubClassMin]), nameStyle);
			modLabelRect.y += modLabelRect.height;
		}
		GUI.EndGroup ();
	}
	
	[System.Serializable]
	public class KingdomCard {
		public Texture2D cardKingdomBgTex;
		public Texture2D cardBackKingdomBgTex;
		public Texture2D[] cardKingdomFgTex;
		public Texture2D[] cardRareTex;
	}
	
}
