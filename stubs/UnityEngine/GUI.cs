// Stand-in for Unity's immediate-mode GUI: OnGUI runs once per input event and once to paint.
// Buttons and toggles answer a click that falls in their rect (after groups, scroll views and GUI.matrix);
// text fields take typed text while they hold the focus (the last clicked field). Every paint is recorded:
// together with the visible GUIText and GUITexture elements it is "the screen" that the host prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12, Ignore = 11 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum TextClipping { Overflow, Clip }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        internal Vector2 screenPosition;
        public Vector2 mousePosition { get { return GUI.FromScreen(screenPosition); } set { screenPosition = GUI.ToScreen(value); } }
        public Vector2 delta;
        public int button;
        public KeyCode keyCode;
        public char character;
        public int clickCount = 1;
        public bool shift, control, alt;
        public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag || type == EventType.MouseMove; } }
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public void Use() { type = EventType.Used; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        public static GUIContent none { get { return new GUIContent(); } }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset(), overflow = new RectOffset();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public TextClipping clipping;
        public ImagePosition imagePosition;
        public Vector2 contentOffset;
        public float fixedWidth, fixedHeight;

        public GUIStyle() { }
        /// <summary>
        /// overflow, stretchWidth and stretchHeight are not copied and keep their defaults, whereas
        /// Unity's copy constructor takes every setting from the source style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive); onFocused = Copy(other.onFocused);
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; imagePosition = other.imagePosition;
        }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }
        public static GUIStyle none { get { return new GUIStyle(); } }
        public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }

        // A plain monospaced measure: characters of half the font size wide (CJK a full size), lines of the font size high.
        public float lineHeight { get { return FontPx + 2; } }
        /// <summary>
        /// With fontSize 0 the measure falls back to 16 px, so "Hi" is 16 wide and a line is 18
        /// high, whatever the font; Unity measures with the font's glyphs.
        /// </summary>
        float FontPx { get { return fontSize > 0 ? fontSize : 16; } }
        float Width(string line)
        {
            float w = 0;
            foreach (char c in line) w += c > 0x2E80 ? FontPx : FontPx * 0.5f;
            return w;
        }
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            float w = lines.Max(l => Width(l)) + padding.horizontal;
            float h = lines.Length * lineHeight + padding.vertical;
            if (content?.image != null) { w = Math.Max(w, content.image.width); h = Math.Max(h, content.image.height); }
            return new Vector2(w, h);
        }
        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            int lines = 0;
            foreach (string l in (content?.text ?? "").Split('\n')) lines += Math.Max(1, (int)Math.Ceiling(Width(l) / Math.Max(1f, width - padding.horizontal)));
            return lines * lineHeight + padding.vertical;
        }
        /// <summary>
        /// Both widths are the unwrapped CalcSize width, so a word-wrapped style gets no narrower
        /// minimum, unlike Unity, where the minimum is the width the content can wrap to.
        /// </summary>
        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth) { minWidth = maxWidth = CalcSize(content).x; }

        /// <summary>
        /// Nothing is rendered: the call is recorded as a "box" entry, and isHover and
        /// hasKeyboardFocus are ignored, so only the active and on flags pick the background.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record("box", position, null, StateFor(isActive, on).background, this);
        }
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record("box", position, text, StateFor(isActive, on).background, this);
        }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record("box", position, content?.text, (Texture)content?.image ?? StateFor(isActive, on).background, this);
        }
        internal GUIStyleState StateFor(bool isActive, bool on)
        {
            if (on) return isActive && onActive.background != null ? onActive : onNormal.background != null ? onNormal : normal;
            return isActive && active.background != null ? active : normal;
        }
    }

    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle label = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle textArea = new GUIStyle { name = "textarea" };
        public GUIStyle window = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalSlider = new GUIStyle { name = "verticalslider" };
        public GUIStyle verticalSliderThumb = new GUIStyle { name = "verticalsliderthumb" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUIStyle GetStyle(string styleName)
        {
            // Only box, label, button, toggle, textField, textArea, window and customStyles are
            // searched, so the slider styles are not found by name here, unlike Unity's skin
            // lookup.
            foreach (GUIStyle s in new[] { box, label, button, toggle, textField, textArea, window }.Concat(customStyles))
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return GUI.ToScreen(guiPoint); }
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return GUI.FromScreen(screenPoint); }
        /// <summary>
        /// The hint and focus type are ignored; the id is just the next number within the current
        /// OnGUI call, so controls drawn in a different order get different ids.
        /// </summary>
        public static int GetControlID(FocusType focus) { return GUI.NextControlId(); }
        public static int GetControlID(int hint, FocusType focus) { return GUI.NextControlId(); }
        // Scales what is drawn next around a point given in the current group's coordinates, as Unity does.
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Vector2 p = GUI.ToScreen(pivotPoint);
            GUI.matrix = Matrix4x4.TRS(new Vector3(p.x, p.y, 0), Quaternion.identity, new Vector3(scale.x, scale.y, 1))
                         * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0), Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
    public enum FocusType { Native, Keyboard, Passive }

    public static class GUI
    {
        // One thing drawn in the last paint: its kind, where it is on the screen, its text or texture.
        public class Drawn
        {
            public string kind;
            public Rect rect;
            public string text;
            public string texture;
            public override string ToString()
            {
                string s = kind + " " + string.Format(CultureInfo.InvariantCulture, "[{0:0.#},{1:0.#},{2:0.#},{3:0.#}]", rect.x, rect.y, rect.width, rect.height);
                if (!string.IsNullOrEmpty(texture)) s += " <" + texture + ">";
                if (!string.IsNullOrEmpty(text)) s += " \"" + text.Replace("\n", "\\n") + "\"";
                return s;
            }
        }

        static GUISkin s_skin;
        public static GUISkin skin
        {
            get { if (s_skin == null) s_skin = ScriptableObject.CreateInstance<GUISkin>(); return s_skin; }
            // Assigning null keeps the current skin here, whereas Unity falls back to its default
            // skin.
            set { s_skin = value ?? s_skin; }
        }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static string tooltip { get; set; }

        static readonly Stack<Rect> s_clips = new Stack<Rect>();      // screen-space clip rects
        static readonly Stack<Vector2> s_offsets = new Stack<Vector2>(); // GUI-space origin of each group
        static Vector2 s_offset;
        static int s_controlId, s_ownerId;
        static string s_nextControlName;
        static readonly Dictionary<int, string> s_controlNames = new Dictionary<int, string>();
        static List<Drawn> s_painting = new List<Drawn>();
        static List<Drawn> s_lastPaint = new List<Drawn>();

        public static IReadOnlyList<Drawn> LastPaint { get { return s_lastPaint; } }
        public static IEnumerable<string> ScreenLines() { return s_lastPaint.Select(d => d.ToString()); }

        internal static void Reset()
        {
            s_lastPaint = new List<Drawn>();
            s_painting = new List<Drawn>();
            GUIUtility.hotControl = GUIUtility.keyboardControl = 0;
            s_controlNames.Clear();
            s_skin = null;
        }

        // OnGUI for every behaviour: once per input event of this frame (topmost depth first), then once to paint.
        internal static void RunFrame(List<MonoBehaviour> behaviours)
        {
            var events = new List<Event>();
            foreach (Input.Action a in Input.s_frameActions)
            {
                var e = new Event { screenPosition = Input.GuiPoint };
                switch (a.kind)
                {
                    case Input.ActionKind.PointerDown: e.type = EventType.MouseDown; e.screenPosition = a.point; break;
                    case Input.ActionKind.PointerMove: e.type = Input.GetMouseButton(0) ? EventType.MouseDrag : EventType.MouseMove; e.screenPosition = a.point; break;
                    case Input.ActionKind.PointerUp: e.type = EventType.MouseUp; e.screenPosition = a.point; break;
                    case Input.ActionKind.KeyDown: e.type = EventType.KeyDown; e.keyCode = a.key; e.character = a.key == KeyCode.Return ? '\n' : '\0'; break;
                    case Input.ActionKind.KeyUp: e.type = EventType.KeyUp; e.keyCode = a.key; break;
                    case Input.ActionKind.Text:
                        foreach (char c in a.text) events.Add(new Event { type = EventType.KeyDown, character = c, screenPosition = Input.GuiPoint });
                        continue;
                }
                events.Add(e);
            }
            // OnGUI gets no Layout event here, only the input events and one Repaint; Unity sends
            // a Layout event before each of them, so a branch that runs only on Layout never runs.
            foreach (Event e in events)
            {
                foreach (MonoBehaviour mb in behaviours.OrderBy(b => b.m_guiDepth))
                    if (!mb.m_destroyed && mb.isActiveAndEnabled) CallOnGUI(mb, e);
            }
            s_painting = new List<Drawn>();
            foreach (MonoBehaviour mb in behaviours.OrderByDescending(b => b.m_guiDepth))
                if (!mb.m_destroyed && mb.isActiveAndEnabled)
                    CallOnGUI(mb, new Event { type = EventType.Repaint, screenPosition = Input.GuiPoint });
            foreach (GUIElement el in Engine.AllGameObjects().Where(g => g.activeInHierarchy)
                         .SelectMany(g => g.GetComponents<GUIElement>()).Where(el => el.enabled).OrderBy(el => el.transform.position.z))
                el.RecordPaint();
            s_lastPaint = s_painting;
        }

        static void CallOnGUI(MonoBehaviour mb, Event e)
        {
            Event.current = e;
            matrix = Matrix4x4.identity;
            color = backgroundColor = contentColor = Color.white;
            enabled = true;
            depth = 0;
            s_clips.Clear();
            s_offsets.Clear();
            s_offset = Vector2.zero;
            s_controlId = 0;
            s_ownerId = mb.GetInstanceID();
            Messages.Invoke(mb, "OnGUI", null);
            mb.m_guiDepth = depth;
        }

        internal static int NextControlId()
        {
            int id = s_ownerId * 4096 + (++s_controlId);
            if (s_nextControlName != null) { s_controlNames[id] = s_nextControlName; s_nextControlName = null; }
            return id;
        }

        internal static Vector2 ToScreen(Vector2 p)
        {
            Vector3 s = matrix.MultiplyPoint3x4(new Vector3(p.x + s_offset.x, p.y + s_offset.y, 0));
            return new Vector2(s.x, s.y);
        }
        internal static Vector2 FromScreen(Vector2 p)
        {
            Vector3 g = matrix.inverse.MultiplyPoint3x4(new Vector3(p.x, p.y, 0));
            return new Vector2(g.x - s_offset.x, g.y - s_offset.y);
        }
        static Rect ToScreen(Rect r)
        {
            Vector2 a = ToScreen(new Vector2(r.xMin, r.yMin)), b = ToScreen(new Vector2(r.xMax, r.yMax));
            return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }
        static Rect Clip(Rect screenRect)
        {
            if (s_clips.Count == 0) return screenRect;
            Rect c = s_clips.Peek();
            return Rect.MinMaxRect(Math.Max(c.xMin, screenRect.xMin), Math.Max(c.yMin, screenRect.yMin),
                                   Math.Min(c.xMax, screenRect.xMax), Math.Min(c.yMax, screenRect.yMax));
        }

        // Whether the current event's point falls in the rect and inside every enclosing group.
        static bool Hit(Rect r)
        {
            Event e = Event.current;
            if (e == null || !r.Contains(e.mousePosition)) return false;
            return s_clips.Count == 0 || s_clips.Peek().Contains(e.screenPosition);
        }

        internal static void Record(string kind, Rect rect, string text, Texture texture, GUIStyle style)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            Rect sr = Clip(ToScreen(rect));
            if (sr.width <= 0 || sr.height <= 0) return;
            if (string.IsNullOrEmpty(text) && texture == null && kind != "button" && kind != "textfield") return;
            s_painting.Add(new Drawn { kind = kind, rect = sr, text = text, texture = texture != null ? texture.name : null });
        }
        public static void RecordScreenElement(string kind, Rect screenRect, string text, Texture texture)
        {
            s_painting.Add(new Drawn { kind = kind, rect = screenRect, text = text, texture = texture != null ? texture.name : null });
        }

        // ---- drawing ----
        public static void Label(Rect position, string text) { Label(position, text, skin.label); }
        public static void Label(Rect position, Texture image) { Record("label", position, null, image, skin.label); }
        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, text, null, style); }
        public static void Label(Rect position, Texture image, GUIStyle style) { Record("label", position, null, image, style); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("label", position, content?.text, content?.image, style); }

        public static void Box(Rect position, string text) { Box(position, text, skin.box); }
        public static void Box(Rect position, Texture image) { Box(position, image, skin.box); }
        public static void Box(Rect position, GUIContent content) { Box(position, content, skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Record("box", position, text, style?.normal.background, style); }
        public static void Box(Rect position, Texture image, GUIStyle style) { Record("box", position, null, image, style); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { Record("box", position, content?.text, content?.image ?? style?.normal.background, style); }

        public static void DrawTexture(Rect position, Texture image) { Record("texture", position, null, image, null); }
        /// <summary>
        /// scaleMode, alphaBlend and imageAspect are ignored, so each of these overloads records
        /// the whole rect, as StretchToFill would.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { DrawTexture(position, image); }
        /// <summary>
        /// texCoords is ignored, so the whole texture is recorded over the rect rather than the
        /// chosen part.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { DrawTexture(position, image); }

        // ---- controls ----
        static bool Clickable(int id, Rect position)
        {
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && Hit(position)) { GUIUtility.hotControl = id; e.Use(); }
                    return false;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl != id) return false;
                    GUIUtility.hotControl = 0;
                    e.Use();
                    return enabled && Hit(position);
                case EventType.KeyDown:
                    return false;
                default:
                    return false;
            }
        }

        public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
        public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image), skin.button); }
        public static bool Button(Rect position, GUIContent content) { return Button(position, content, skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = NextControlId();
            Record("button", position, content?.text, content?.image ?? style?.StateFor(GUIUtility.hotControl == id, false).background, style);
            bool clicked = Clickable(id, position);
            if (clicked) changed = true;
            return clicked;
        }
        /// <summary>
        /// Behaves like Button, returning true once on release, whereas Unity's RepeatButton
        /// returns true on every frame while it is held down.
        /// </summary>
        public static bool RepeatButton(Rect position, string text) { return Button(position, text); }

        public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, new GUIContent(text), skin.toggle); }
        public static bool Toggle(Rect position, bool value, Texture image) { return Toggle(position, value, new GUIContent(image), skin.toggle); }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggle(position, value, new GUIContent(text), style); }
        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return Toggle(position, value, new GUIContent(image), style); }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            int id = NextControlId();
            Record(value ? "toggle-on" : "toggle", position, content?.text, content?.image ?? style?.StateFor(false, value).background, style);
            if (Clickable(id, position)) { changed = true; return !value; }
            return value;
        }

        public static string TextField(Rect position, string text) { return TextField(position, text, -1, skin.textField); }
        public static string TextField(Rect position, string text, int maxLength) { return TextField(position, text, maxLength, skin.textField); }
        public static string TextField(Rect position, string text, GUIStyle style) { return TextField(position, text, -1, style); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Field(position, text, maxLength, style, null); }
        public static string PasswordField(Rect position, string password, char maskChar) { return PasswordField(position, password, maskChar, -1, skin.textField); }
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength) { return PasswordField(position, password, maskChar, maxLength, skin.textField); }
        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) { return PasswordField(position, password, maskChar, -1, style); }
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style)
        {
            return Field(position, password, maxLength, style, maskChar);
        }
        /// <summary>
        /// TextArea goes through the same Field code, which drops '\n', so Return adds no line
        /// break here, unlike Unity's TextArea.
        /// </summary>
        public static string TextArea(Rect position, string text) { return Field(position, text, -1, skin.textArea, null); }
        public static string TextArea(Rect position, string text, GUIStyle style) { return Field(position, text, -1, style, null); }

        static string Field(Rect position, string text, int maxLength, GUIStyle style, char? mask)
        {
            int id = NextControlId();
            text = text ?? "";
            Event e = Event.current;
            string shown = mask.HasValue ? new string(mask.Value, text.Length) : text;
            Record("textfield", position, GUIUtility.keyboardControl == id ? shown + "|" : shown, style?.normal.background, style);
            if (e.type == EventType.MouseDown && enabled && Hit(position)) { GUIUtility.keyboardControl = id; e.Use(); }
            else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id && enabled)
            {
                // Editing happens only at the end of the text: Backspace drops the last character
                // and typed characters are appended, with no caret movement or selection as
                // Unity's fields have.
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); changed = true; }
                else if (e.character != '\0' && e.character != '\n') { text += e.character; e.Use(); changed = true; }
                if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
            }
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return Slider(position, value, leftValue, rightValue, true);
        }
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
        {
            return Slider(position, value, topValue, bottomValue, false);
        }
        /// <summary>
        /// The slider and thumb styles are ignored; the slider is recorded as one "slider" entry
        /// showing the value.
        /// </summary>
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb)
        {
            return Slider(position, value, topValue, bottomValue, false);
        }
        static float Slider(Rect position, float value, float start, float end, bool horizontal)
        {
            int id = NextControlId();
            Record("slider", position, value.ToString("0.##", CultureInfo.InvariantCulture), null, null);
            Event e = Event.current;
            if ((e.type == EventType.MouseDown && enabled && Hit(position)) || (e.type == EventType.MouseDrag && GUIUtility.hotControl == id))
            {
                GUIUtility.hotControl = id;
                float t = horizontal ? (e.mousePosition.x - position.x) / position.width : (e.mousePosition.y - position.y) / position.height;
                value = Mathf.Lerp(start, end, Mathf.Clamp01(t));
                changed = true;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
            return value;
        }

        public static void SetNextControlName(string name) { s_nextControlName = name; }
        public static string GetNameOfFocusedControl()
        {
            return s_controlNames.TryGetValue(GUIUtility.keyboardControl, out string n) ? n : "";
        }
        public static void FocusControl(string name)
        {
            foreach (var p in s_controlNames) if (p.Value == name) { GUIUtility.keyboardControl = p.Key; return; }
        }

        // ---- groups and scroll views ----
        public static void BeginGroup(Rect position) { BeginGroup(position, null, null); }
        public static void BeginGroup(Rect position, string text) { BeginGroup(position, text, null); }
        public static void BeginGroup(Rect position, Texture image) { Record("texture", position, null, image, null); BeginGroup(position, null, null); }
        public static void BeginGroup(Rect position, string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text)) Record("box", position, text, null, style);
            PushGroup(position, Vector2.zero);
        }
        static void PushGroup(Rect position, Vector2 scroll)
        {
            Rect sr = Clip(ToScreen(position));
            s_clips.Push(sr);
            s_offsets.Push(s_offset);
            s_offset = new Vector2(s_offset.x + position.x - scroll.x, s_offset.y + position.y - scroll.y);
        }
        public static void EndGroup()
        {
            if (s_offsets.Count == 0) { Debug.LogError("GUI Error: You are popping more GUIClips than you pushed."); return; }
            s_clips.Pop();
            s_offset = s_offsets.Pop();
        }
        /// <summary>
        /// viewRect is ignored and no scrollbars are drawn; the scroll position comes back
        /// unchanged, so only the caller moves it, whereas Unity returns the position changed by
        /// scrollbars and the wheel.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            PushGroup(position, scrollPosition);
            return scrollPosition;
        }
        /// <summary>
        /// alwaysShowHorizontal and alwaysShowVertical are ignored.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            return BeginScrollView(position, scrollPosition, viewRect);
        }
        /// <summary>
        /// Both scrollbar styles are ignored.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return BeginScrollView(position, scrollPosition, viewRect);
        }
        public static void EndScrollView() { EndGroup(); }
        /// <summary>
        /// handleScrollWheel is ignored, since no scroll view here reacts to the wheel.
        /// </summary>
        public static void EndScrollView(bool handleScrollWheel) { EndGroup(); }
    }
}
