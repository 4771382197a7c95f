/*
 * Update runs once per frame: it clears last frame's flags, maps the rect to the screen, gathers
 * held, inside and began from the pointer, and moves the press state. It then redraws and fires
 * onButtonEvent. The one-frame flags are read through GetButtonDown, GetButtonUp and
 * GetButtonPress. SetEnable, SetInputEnable and OnDisable cut a press short.
 */
using UnityEngine;

// A touch button on a GUITexture: its rect is given on the 960x640 screen from its anchor corner and scaled to the real screen.
// Each frame it looks at the pointer (touches, else the mouse) and tells its listeners when it goes down, up, or is pressed.
[RequireComponent(typeof(GUITexture))]
public class GuiButton : MonoBehaviour
{
    public delegate void OnButtonEventDelegate(GuiButton button);

    /// <summary>
    /// Raised at most once per frame, and only in a frame where the button went down or up.
    /// </summary>
    public event OnButtonEventDelegate onButtonEvent;

    public int buttonCustomId;
    public Rect buttonRect;
    public TextAnchor rectAnchor = TextAnchor.UpperLeft;
    public Texture2D upTexture;
    public Texture2D downTexture;
    public Texture2D disableTexture;
    public Color enableColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    public Color disableColor = new Color(0.25f, 0.25f, 0.25f, 0.5f);
    public bool isToggleButton;

    private bool _enable = true;
    private bool _inputEnable = true;
    /// <summary>
    /// Stays set across frames from a press that began inside the rect until its release. The down,
    /// up and press flags last one frame only.
    /// </summary>
    private bool _pressing;
    private bool _buttonDown;
    private bool _buttonUp;
    private bool _buttonPress;
    /// <summary>
    /// Flipped on each new press while isToggleButton is set, and read by refreshTexture.
    /// </summary>
    private bool _toggleButtonDown;
    private bool _swapUpDownTexture;

    public GUITexture guiTextureComponent
    {
        get { return GetComponent<GUITexture>(); }
    }

    public Texture2D UpTexture { get { return upTexture; } set { upTexture = value; refreshTexture(); } }
    public Texture2D DownTexture { get { return downTexture; } set { downTexture = value; refreshTexture(); } }
    public Texture2D DisableTexture { get { return disableTexture; } set { disableTexture = value; refreshTexture(); } }
    public Color EnableColor { get { return enableColor; } set { enableColor = value; refreshTexture(); } }
    public Color DisableColor { get { return disableColor; } set { disableColor = value; refreshTexture(); } }

    public bool ToggleButtonDown
    {
        get { return _toggleButtonDown; }
        set { _toggleButtonDown = value; refreshTexture(); }
    }

    public bool SwapUpDownTexture
    {
        get { return _swapUpDownTexture; }
        set { _swapUpDownTexture = value; refreshTexture(); }
    }

    public static Vector2 getGUIScale()
    {
        return new Vector2(Screen.width / GUIMain.BASE_GUI_WIDTH, Screen.height / GUIMain.BASE_GUI_HEIGHT);
    }

    // A rect of the 960x640 screen, measured from the anchor's corner, on the real screen (top-left origin).
    public static Rect transformRect(Rect rect, Vector2 scale, TextAnchor anchor)
    {
        // Upper and left anchors keep the plain scaled offset from the top-left corner.
        float x = rect.x * scale.x;
        float y = rect.y * scale.y;
        switch (anchor)
        {
            case TextAnchor.UpperCenter: case TextAnchor.MiddleCenter: case TextAnchor.LowerCenter:
                // Keeps the offset from the centre: with a base width of 960, scale 2 and a
                // 1920-wide screen, rect.x 480 gives 960 + 0 = 960.
                x = Screen.width * 0.5f + (rect.x - GUIMain.BASE_GUI_WIDTH * 0.5f) * scale.x;
                break;
            case TextAnchor.UpperRight: case TextAnchor.MiddleRight: case TextAnchor.LowerRight:
                // Keeps the distance from the right edge: rect.x 900 with base width 960, scale 2
                // and screen width 1920 gives 1920 - 60*2 = 1800.
                x = Screen.width - (GUIMain.BASE_GUI_WIDTH - rect.x) * scale.x;
                break;
        }
        switch (anchor)
        {
            case TextAnchor.MiddleLeft: case TextAnchor.MiddleCenter: case TextAnchor.MiddleRight:
                y = Screen.height * 0.5f + (rect.y - GUIMain.BASE_GUI_HEIGHT * 0.5f) * scale.y;
                break;
            case TextAnchor.LowerLeft: case TextAnchor.LowerCenter: case TextAnchor.LowerRight:
                y = Screen.height - (GUIMain.BASE_GUI_HEIGHT - rect.y) * scale.y;
                break;
        }
        // Only the position depends on the anchor. The size is always scaled straight.
        return new Rect(x, y, rect.width * scale.x, rect.height * scale.y);
    }

    public void SetEnable(bool flag)
    {
        _enable = flag;
        enabled = flag;     // callers read the button's enabled state (BattleMain, TutorBattle)
        if (!flag)
        {
            _pressing = false;
            // Clears this frame's flags as well, so a caller that reads them after disabling sees
            // no down or up.
            _buttonDown = _buttonUp = _buttonPress = false;
        }
        refreshTexture();
    }

    public void SetInputEnable(bool flag)
    {
        _inputEnable = flag;
        if (!flag)
        {
            // No up event follows for the abandoned press. This frame's flags stay until the next
            // Update clears them.
            _pressing = false;
        }
        refreshTexture();
    }

    public bool GetButtonDown() { return _buttonDown; }
    public bool GetButtonUp() { return _buttonUp; }
    public bool GetButtonPress() { return _buttonPress; }

    void Start()
    {
        refreshTexture();
    }

    // a hidden button keeps no press for the time it shows again
    void OnDisable()
    {
        _pressing = false;
        _buttonDown = _buttonUp = _buttonPress = false;
    }

    void Update()
    {
        // Cleared before the early return, so a disabled button reports nothing.
        _buttonDown = _buttonUp = _buttonPress = false;
        if (!_enable || !_inputEnable)
        {
            return;
        }

        Rect rect = transformRect(buttonRect, getGUIScale(), rectAnchor);
        bool held = false;
        bool inside = false;
        bool began = false;
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                // Touch and mouse positions count up from the bottom, so y is flipped to match the
                // rect's top-left origin.
                Vector2 pos = new Vector2(touch.position.x, Screen.height - touch.position.y);
                if (rect.Contains(pos))
                {
                    inside = true;
                    // Any touch inside the rect counts. A finger that slides off leaves held
                    // false, which ends the press.
                    held |= touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
                    began |= touch.phase == TouchPhase.Began;
                }
            }
        }
        else
        {
            Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            inside = rect.Contains(pos);
            // GetMouseButtonDown is included so the click's first frame counts as held.
            held = inside && (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0));
            began = inside && Input.GetMouseButtonDown(0);
        }

        // A press starts only when the pointer begins inside the rect and no press is already
        // running.
        if (!_pressing && began)
        {
            _pressing = true;
            _buttonDown = true;
            if (isToggleButton)
            {
                _toggleButtonDown = !_toggleButtonDown;
            }
        }
        else if (_pressing && !held)
        {
            _pressing = false;
            _buttonUp = true;
            // A press counts only if the release happens over the rect. Dragging off gives an up
            // without a press.
            _buttonPress = inside;
        }

        refreshTexture();
        // Runs after the redraw. Listeners tell down from up through GetButtonDown and
        // GetButtonUp.
        if ((_buttonDown || _buttonUp) && onButtonEvent != null)
        {
            onButtonEvent(this);
        }
    }

    private void refreshTexture()
    {
        GUITexture guiTexture = guiTextureComponent;
        if (guiTexture == null)
        {
            return;
        }

        if (!_enable)
        {
            // A disabled button falls back to upTexture when it has no disableTexture.
            guiTexture.texture = disableTexture != null ? disableTexture : upTexture;
            guiTexture.color = disableColor;
            return;
        }

        // A toggle button stays drawn down while its toggle is on, even after release.
        // SwapUpDownTexture inverts the drawn state.
        bool down = _pressing || (isToggleButton && _toggleButtonDown);
        if (_swapUpDownTexture)
        {
            down = !down;
        }
        guiTexture.texture = (down && downTexture != null) ? downTexture : upTexture;
        guiTexture.color = enableColor;
    }
}
