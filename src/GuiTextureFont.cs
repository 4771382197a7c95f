using UnityEngine;

// A bitmap font: the glyphs of "characters" side by side in rows of fontTexture, each charSize big.
public class GuiTextureFont : MonoBehaviour
{
    public Texture2D fontTexture;
    public string characters = "0123456789";
    public Vector2 charSize = new Vector2(16, 16);
    public float spacing;
    // a texture for each of "characters", for strings shown on GUITextures (setString)
    public Texture2D[] charTextures = new Texture2D[0];

    public void drawString(Rect rect, string text, float scaleX, float scaleY, TextAnchor anchor = TextAnchor.UpperLeft)
    {
        if (fontTexture == null || string.IsNullOrEmpty(text))
        {
            return;
        }

        float glyphWidth = charSize.x * scaleX;
        float glyphHeight = charSize.y * scaleY;
        float totalWidth = text.Length * glyphWidth + (text.Length - 1) * spacing * scaleX;

        float x = rect.x;
        float y = rect.y;
        switch (anchor)
        {
            case TextAnchor.UpperCenter: case TextAnchor.MiddleCenter: case TextAnchor.LowerCenter:
                x = rect.x + (rect.width - totalWidth) * 0.5f;
                break;
            case TextAnchor.UpperRight: case TextAnchor.MiddleRight: case TextAnchor.LowerRight:
                x = rect.xMax - totalWidth;
                break;
        }
        switch (anchor)
        {
            case TextAnchor.MiddleLeft: case TextAnchor.MiddleCenter: case TextAnchor.MiddleRight:
                y = rect.y + (rect.height - glyphHeight) * 0.5f;
                break;
            case TextAnchor.LowerLeft: case TextAnchor.LowerCenter: case TextAnchor.LowerRight:
                y = rect.yMax - glyphHeight;
                break;
        }

        int columns = Mathf.Max(1, (int)(fontTexture.width / charSize.x));
        float u = charSize.x / fontTexture.width;
        float v = charSize.y / fontTexture.height;
        foreach (char c in text)
        {
            int index = characters.IndexOf(c);
            if (index >= 0)
            {
                Rect texCoords = new Rect((index % columns) * u, 1f - (index / columns + 1) * v, u, v);
                GUI.DrawTextureWithTexCoords(new Rect(x, y, glyphWidth, glyphHeight), fontTexture, texCoords);
            }
            x += glyphWidth + spacing * scaleX;
        }
    }

    // Shows text on the GUITextures, a character each (toInverseOrder: the last character on the first GUITexture, as
    // right-aligned digits are laid out); the GUITextures left over are hidden. The glyphs are all charSize wide, so
    // mono-spaced or not they keep the GUITextures' places.
    public void setString(GUITexture[] digits, bool toMonoSpaced, string text, bool toInverseOrder)
    {
        for (int i = 0; i < digits.Length; i++)
        {
            int charIndex = toInverseOrder ? text.Length - 1 - i : i;
            int glyph = (charIndex >= 0 && charIndex < text.Length) ? characters.IndexOf(text[charIndex]) : -1;
            bool shown = glyph >= 0 && glyph < charTextures.Length;
            digits[i].enabled = shown;
            if (shown)
            {
                digits[i].texture = charTextures[glyph];
            }
        }
    }
}
