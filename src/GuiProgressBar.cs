using UnityEngine;

// A bar on a GUITexture: the front pane's width follows BarValue (0..1) of its full width.
public class GuiProgressBar : MonoBehaviour
{
    public GUITexture fgPane;
    public Color fgColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

    private float _barValue = 1f;
    private float _fullWidth = -1f;

    public float BarValue
    {
        get { return _barValue; }
        set
        {
            _barValue = Mathf.Clamp01(value);
            if (fgPane != null)
            {
                if (_fullWidth < 0)
                {
                    _fullWidth = fgPane.pixelInset.width;
                }
                Rect inset = fgPane.pixelInset;
                inset.width = _fullWidth * _barValue;
                fgPane.pixelInset = inset;
            }
        }
    }

    // a / b, and 0 where b is 0.
    public static float safeDiv(float a, float b)
    {
        return b != 0 ? a / b : 0f;
    }
}
