/*
 * Serializable pair of a font name and its GuiTextureFont.
 */
using System;
using UnityEngine;

[Serializable]
public class GUIFontInfo
{
    public string _fontName;
    public GuiTextureFont _font;
}
