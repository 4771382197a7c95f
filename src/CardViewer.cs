/*
 * Shows up to three cards side by side (character, supporter and item) in a GUI scaled from a
 * fixed 960x640 layout. Awake resolves the shared text resource and builds the item data. OnGUI
 * then draws each card whose data is present, front or back as drawBack selects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardViewer : MonoBehaviour {
	protected const int BASE_GUI_WIDTH = 960;
	protected const int BASE_GUI_HEIGHT = 640;
	
	public CardMenu cardMenu;
	public LanguageString textRes;
	public CharAttrib charAttrib;
	public SupporterAttrib supporterAttrib;
	
	public CharAttrib[] teamMembers;
	
	public InvItemInfo itemInfo;
	public InvItemData itemData;
	
	/// <summary>
	/// Static, so only the first viewer to wake looks it up and later viewers reuse it.
	/// </summary>
	public static LanguageString textResInstance;
	
	public bool drawBack = false;
	
	public Vector2 charCardPos	{get{return Vector2.zero;}}
	/// <summary>
	/// Cards sit one card width apart: with a width of 300, the supporter is at x 300 and the item
	/// at x 600.
	/// </summary>
	public Vector2 supporterCardPos	{get{return new Vector2(cardMenu.cardSize.x, 0);}}
	public Vector2 itemCardPos	{get{return new Vector2(cardMenu.cardSize.x * 2, 0);}}
	
	void Awake()
	{
		if (textResInstance == null)
		{
			textResInstance = TextResLang.findTextResInstance(textRes);
		}
		
		createItem();
	}
	
	void OnGUI()
	{
		Matrix4x4 oldMatrix = GUI.matrix;
		Vector3 matrixScale = Vector3.one;
		Vector3 matrixPos = Vector3.zero;
		// Compares aspect ratios without dividing. At 1024x768, 737280 >= 655360, so the scale is
		// 1024/960 and the layout is centred vertically by about 42.7.
		if (Screen.height * BASE_GUI_WIDTH >= Screen.width * BASE_GUI_HEIGHT)
		{
			matrixScale.x = matrixScale.y = 1.0f * Screen.width / BASE_GUI_WIDTH;
			matrixPos.y = (Screen.height - BASE_GUI_HEIGHT * matrixScale.y) / 2;
		}
		else
		{
			matrixScale.x = matrixScale.y = 1.0f * Screen.height / BASE_GUI_HEIGHT;
			matrixPos.x = (Screen.width - BASE_GUI_WIDTH * matrixScale.x) / 2;
		}
		GUI.matrix = Matrix4x4.TRS(matrixPos, Quaternion.identity, matrixScale);
		
		if (charAttrib != null && charAttrib.charInfo != null)
		{
			if (!drawBack)
			{
				cardMenu.drawCharCard(charCardPos, charAttrib, true);
			}
			else
			{
				cardMenu.drawCharCardBack(charCardPos, charAttrib, textResInstance, teamMembers, enumerateSupporter());
			}
		}
		
		if (supporterAttrib != null && supporterAttrib.supporterInfo != null)
		{
			if (!drawBack)
			{
				cardMenu.drawSupporterCard(supporterCardPos, supporterAttrib, textResInstance);
			}
			else
			{
				cardMenu.drawSupporterCardBack(supporterCardPos, supporterAttrib, textResInstance);
			}
		}
		
		if (itemData != null)
		{
			if (!drawBack)
			{
				cardMenu.drawItemCard(itemCardPos, itemData, textResInstance);
			}
			else
			{
				cardMenu.drawItemBackCard(itemCardPos, itemData, textResInstance);
			}
		}
		
		// Restores the matrix so later GUI drawing is not scaled.
		GUI.matrix = oldMatrix;
	}
	
	/// <summary>
	/// Yields the one supporter, or nothing when none is set.
	/// </summary>
	IEnumerable<SupporterAttrib> enumerateSupporter()
	{
		if (supporterAttrib != null)
			yield return supporterAttrib;
	}
	
	[ContextMenu("create Item Data")]
	public void createItem()
	{
		if (itemData != null)
		{
			// Destroys the previous item so rebuilding does not leave it behind.
			GameObject.Destroy(itemData);
			itemData = null;
		}
		
		if (itemInfo != null)
		{
			itemData = InvItemData.createItemData(itemInfo, 1, itemInfo.maxQuality);
		}
	}
}
