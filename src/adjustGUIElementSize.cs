/*
 * Awake records the inset, offset and font size the element was authored with, and Start rescales
 * from them. recalcScreenSize can also be run later from the context menu, and because it always
 * multiplies those saved values and not the current ones, calling it again never compounds the
 * scale.
 */
using UnityEngine;

// Fits a GUITexture or GUIText laid out for the 960x640 screen to the real screen size.
public class adjustGUIElementSize : MonoBehaviour
{
    private Rect _baseInset;
    private Vector2 _basePixelOffset;
    private int _baseFontSize;

    /// <summary>
    /// Awake runs before Start, so the base values are saved before the first rescale overwrites
    /// them.
    /// </summary>
    void Awake()
    {
        GUITexture guiTexture = GetComponent<GUITexture>();
        if (guiTexture != null)
        {
            _baseInset = guiTexture.pixelInset;
        }
        GUIText guiText = GetComponent<GUIText>();
        if (guiText != null)
        {
            _basePixelOffset = guiText.pixelOffset;
            _baseFontSize = guiText.fontSize;
        }
    }

    void Start()
    {
        recalcScreenSize();
    }

    [ContextMenu("recalcScreenSize")]
    public void recalcScreenSize()
    {
        Vector2 scale = GuiButton.getGUIScale();
        GUITexture guiTexture = GetComponent<GUITexture>();
        if (guiTexture != null)
        {
            guiTexture.pixelInset = new Rect(_baseInset.x * scale.x, _baseInset.y * scale.y, _baseInset.width * scale.x, _baseInset.height * scale.y);
        }
        GUIText guiText = GetComponent<GUIText>();
        if (guiText != null)
        {
            guiText.pixelOffset = new Vector2(_basePixelOffset.x * scale.x, _basePixelOffset.y * scale.y);
            // The font uses the smaller axis factor so the text fits both ways: a base size of 20
            // with a scale of (2, 1.5) gives 30.
            guiText.fontSize = Mathf.RoundToInt(_baseFontSize * Mathf.Min(scale.x, scale.y));
        }
    }
}
