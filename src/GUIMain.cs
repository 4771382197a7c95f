/*
 * Draws the scene's fixed-rect GUI and routes presses to one GUIStateHandler. The layouts are
 * found once, on first use, and setVisibleComponentGroup picks the one drawn. Each OnGUI scales to
 * the 960x640 design size, draws that layout (disabled while frozen) and then, only when frozen,
 * the chosen overlay with input enabled. Every visible component is offered to the handler's
 * onDummyDrawComponent before it is drawn by its type, and a press plays the button sound and goes
 * to onButtonPressed or onListItemPressed. The host's press command reaches Instance,
 * getGUIComponentGroup, getGUIComponent, _groupRect and _rect by name through reflection, so
 * renaming them breaks that command.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The GUI of a scene: the component groups of its layouts (GUIComponentGroupData under this object), drawn each OnGUI.
// A layout belongs to the state named like its object; the overlays (non-freezable groups) stay live while the GUI is frozen.
public class GUIMain : MonoBehaviour
{
    /// <summary>
    /// The design resolution: OnGUI scales GUI.matrix by Screen.width / 960 and Screen.height /
    /// 640, so every rect in a layout is in 960x640 units; on a 1920x1280 screen both scales are 2.
    /// </summary>
    public const float BASE_GUI_WIDTH = 960f;
    public const float BASE_GUI_HEIGHT = 640f;

    /// <summary>
    /// One element of a group; its textures are read by index: 0 for normal, 1 for selected or
    /// pressed, 2 for disabled.
    /// </summary>
    [Serializable]
    public class GUIComponent
    {
        /// <summary>
        /// TEXTURE and STRETCH_TEXTURE draw alike; DUMMY has no case in drawGUIComponent, so it
        /// shows only what a handler draws for it.
        /// </summary>
        public enum ComponentType
        {
            TEXTURE = 0,
            BUTTON,
            RADIO,
            CHECKBOX,
            LIST_ITEM,
            DUMMY,
            SCALABLE_TEXTURE,
            STRETCH_TEXTURE,
        }

        public string _name;
        public ComponentType _type;
        /// <summary>
        /// Relative to the group's origin and, in a list group, to row 0; itemRect shifts a copy
        /// for later rows.
        /// </summary>
        public Rect _rect;
        public Texture2D[] _texture2DList = new Texture2D[0];
        public bool _visible = true;
        /// <summary>
        /// Read only for CHECKBOX components; every other type compares against the group's
        /// _selectedComponentIndex instead.
        /// </summary>
        public bool _selected;
        /// <summary>
        /// A disabled component shows texture 2 (or its normal one) and drawButton never reports a
        /// press for it.
        /// </summary>
        public bool _disabled;
    }

    /// <summary>
    /// Row data of a list group: deltas move each row from the one before, and the scrolled values
    /// are offsets that onScroll keeps at or below 0.
    /// </summary>
    [Serializable]
    public class ListItemDetail
    {
        /// <summary>
        /// The number of rows drawGUIComponentGroup draws and listContentRect measures; 0 draws no
        /// row at all.
        /// </summary>
        public int _curItemCount;
        public int _maxDisplayItemCount;
        public float _nextItemDeltaX;
        public float _nextItemDeltaY;
        public float _scrolledX;
        public float _scrolledY;
    }

    [Serializable]
    public class GUIComponentGroup
    {
        public string _groupName;
        public Rect _groupRect;
        public bool _visible = true;
        public bool _listItemGroup;
        /// <summary>
        /// Packs (row &lt;&lt; 16) + component index, with -1 for none; row 2, component 3 gives
        /// 131072 + 3 = 131075, while a non-list group's row is always 0.
        /// </summary>
        public int _selectedComponentIndex = -1;
        public ListItemDetail _listItemDetail = new ListItemDetail();
        public GUIComponent[] _guiComponentList = new GUIComponent[0];
    }

    /// <summary>
    /// An overlay layout chosen by _name; its data is kept out of layouts(), so it is drawn only as
    /// the overlay.
    /// </summary>
    [Serializable]
    public class NonFreezableGUIComponentGroup
    {
        public string _name;
        public GUIComponentGroupData _guiComponentGroupData;
    }

    /// <summary>
    /// Set by the latest Awake; OnDestroy clears it only if it still points at the object being
    /// destroyed.
    /// </summary>
    private static GUIMain _instance;

    /// <summary>
    /// Built anew in each Awake from that object's _fontSize; shared statics, so the latest
    /// GUIMain's size wins.
    /// </summary>
    public static GUIStyle _middleLeftLabel;
    public static GUIStyle _middleCenterLabel;
    public static GUIStyle _upperLeftLabel;
    public static GUIStyle _defaultStyle;

    /// <summary>
    /// Taken from this object at Awake when unset; with none, presses do nothing and no component
    /// is drawn by a handler.
    /// </summary>
    public GUIStateHandler _eventHandler;
    public NonFreezableGUIComponentGroup[] _nonFreezableGUIComponentGroupList = new NonFreezableGUIComponentGroup[0];
    public AudioClip _buttonSound;
    public int _fontSize = 20;

    /// <summary>
    /// setNonFreezableComponentGroup clears this whenever no overlay of the given name exists.
    /// </summary>
    public bool _freezeGUI;

    /// <summary>
    /// Filled on the first layouts() call and not rebuilt afterwards.
    /// </summary>
    private GUIComponentGroupData[] _layoutList;
    /// <summary>
    /// Stays null, and no layout is drawn, until setVisibleComponentGroup finds a layout of the
    /// given name.
    /// </summary>
    private GUIComponentGroupData _visibleLayout;
    private NonFreezableGUIComponentGroup _nonFreezableGroup;
    private GUIStyle _guiStyle;
    /// <summary>
    /// Kept across OnGUI events, so a drag that began on a MouseDown keeps scrolling the same group
    /// on later MouseDrag events.
    /// </summary>
    private GUIComponentGroup _dragGroup;
    private Vector2 _dragPos;

    public static GUIMain Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Awake sets this false, so OnGUI gets no Layout event and GUILayout calls cannot be used
    /// until it is turned on.
    /// </summary>
    public bool EnableGUILayout
    {
        get { return useGUILayout; }
        set { useGUILayout = value; }
    }

    void Awake()
    {
        _instance = this;
        useGUILayout = false;

        _middleLeftLabel = new GUIStyle() { alignment = TextAnchor.MiddleLeft, fontSize = _fontSize };
        _middleCenterLabel = new GUIStyle() { alignment = TextAnchor.MiddleCenter, fontSize = _fontSize };
        _upperLeftLabel = new GUIStyle() { alignment = TextAnchor.UpperLeft, fontSize = _fontSize, wordWrap = true };
        _defaultStyle = new GUIStyle();
        // The chained assignment makes the three label styles white; _defaultStyle keeps the
        // GUIStyle default.
        _middleLeftLabel.normal.textColor = _middleCenterLabel.normal.textColor = _upperLeftLabel.normal.textColor = Color.white;

        if (_eventHandler == null)
        {
            _eventHandler = GetComponent<GUIStateHandler>();
        }
    }

    /// <summary>
    /// The check keeps a newer GUIMain's registration from being cleared when an older one goes
    /// away.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    #region layout look-up

    // The layouts of the scene (all its GUIComponentGroupData but the overlays), gathered on first use.
    private GUIComponentGroupData[] layouts()
    {
        if (_layoutList == null)
        {
            List<GUIComponentGroupData> layoutList = new List<GUIComponentGroupData>();
            // FindObjectsOfType returns only active objects, so a layout inactive at the first
            // call is never in the cache.
            foreach (GUIComponentGroupData data in FindObjectsOfType(typeof(GUIComponentGroupData)))
            {
                // An overlay is recognised by reference to its data object, not by name.
                if (Array.Find(_nonFreezableGUIComponentGroupList, n => n._guiComponentGroupData == data) == null)
                {
                    layoutList.Add(data);
                }
            }
            _layoutList = layoutList.ToArray();
        }
        return _layoutList;
    }

    /// <summary>
    /// Layouts are searched before overlays and the first group whose name matches wins, so a name
    /// used twice resolves to whichever layout comes first.
    /// </summary>
    public GUIComponentGroup getGUIComponentGroup(string groupName)
    {
        foreach (GUIComponentGroupData data in layouts())
        {
            GUIComponentGroup group = findGroup(data, groupName);
            if (group != null)
            {
                return group;
            }
        }

        foreach (NonFreezableGUIComponentGroup nonFreezable in _nonFreezableGUIComponentGroupList)
        {
            GUIComponentGroup group = findGroup(nonFreezable._guiComponentGroupData, groupName);
            if (group != null)
            {
                return group;
            }
        }

        return null;
    }

    /// <summary>
    /// Exact, case-sensitive match on _groupName; a null data object or group list gives null.
    /// </summary>
    private static GUIComponentGroup findGroup(GUIComponentGroupData data, string groupName)
    {
        if (data == null || data._componentGroupdList == null)
        {
            return null;
        }

        foreach (GUIComponentGroup group in data._componentGroupdList)
        {
            if (group._groupName == groupName)
            {
                return group;
            }
        }

        return null;
    }

    /// <summary>
    /// A null group gives null; otherwise the first component whose _name matches.
    /// </summary>
    public GUIComponent getGUIComponent(GUIComponentGroup componentGroup, string componentName)
    {
        if (componentGroup == null)
        {
            return null;
        }

        foreach (GUIComponent component in componentGroup._guiComponentList)
        {
            if (component._name == componentName)
            {
                return component;
            }
        }

        return null;
    }

    /// <summary>
    /// Matched on the overlay's _name, not on its data object's name.
    /// </summary>
    public NonFreezableGUIComponentGroup getNonFreezableGUIComponentGroup(string name)
    {
        foreach (NonFreezableGUIComponentGroup nonFreezable in _nonFreezableGUIComponentGroupList)
        {
            if (nonFreezable._name == name)
            {
                return nonFreezable;
            }
        }

        return null;
    }

    // The layout named as the state becomes the visible one; a state with no layout of its own (the tutorials) keeps the current one.
    public void setVisibleComponentGroup(string stateName)
    {
        foreach (GUIComponentGroupData data in layouts())
        {
            if (data.name == stateName)
            {
                _visibleLayout = data;
                return;
            }
        }
    }

    #endregion

    #region freeze

    public void setFreezeGUI(bool flag)
    {
        _freezeGUI = flag;
    }

    // The overlay that stays live while frozen; no name means no overlay, and then nothing stays frozen.
    public void setNonFreezableComponentGroup(string name)
    {
        // Replaced even when the lookup fails, which also leaves the overlay null for OnGUI.
        _nonFreezableGroup = getNonFreezableGUIComponentGroup(name);
        if (_nonFreezableGroup == null)
        {
            _freezeGUI = false;
        }
    }

    #endregion

    #region scroll

    /// <summary>
    /// Zero is always inside onScroll's range, since the content is never smaller than the group.
    /// </summary>
    public void resetScrollPos(GUIComponentGroup componentGroup)
    {
        componentGroup._listItemDetail._scrolledX = 0;
        componentGroup._listItemDetail._scrolledY = 0;
    }

    /// <summary>
    /// Scrolling by zero re-clamps the offsets to the current row count, pulling a list back into
    /// range after rows were removed.
    /// </summary>
    public void fixScrollPos(GUIComponentGroup componentGroup, bool reset)
    {
        if (reset)
        {
            resetScrollPos(componentGroup);
        }
        onScroll(componentGroup, 0, 0);
    }

    // Moves the rows by (x, y), kept between the first row at the top and the last at the bottom of the group.
    public void onScroll(GUIComponentGroup componentGroup, float x, float y)
    {
        ListItemDetail detail = componentGroup._listItemDetail;
        Rect content = listContentRect(componentGroup);
        // For a group 300 high with 10 rows 60 apart the content is 600, so scrolledY stays within
        // [-300, 0]; a scroll of -500 from 0 stops at -300, and rows that fit leave the range [0,
        // 0].
        detail._scrolledX = Mathf.Clamp(detail._scrolledX + x, componentGroup._groupRect.width - content.width, 0);
        detail._scrolledY = Mathf.Clamp(detail._scrolledY + y, componentGroup._groupRect.height - content.height, 0);
    }

    // The rows' whole extent: the group's own size, or more where the rows reach further.
    private static Rect listContentRect(GUIComponentGroup componentGroup)
    {
        ListItemDetail detail = componentGroup._listItemDetail;
        // Each size is the group's own or the row count times the absolute row step, whichever is
        // larger: 10 rows 60 apart in a 300-high group give 600.
        return new Rect(0, 0, Mathf.Max(componentGroup._groupRect.width, detail._curItemCount * Mathf.Abs(detail._nextItemDeltaX)),
            Mathf.Max(componentGroup._groupRect.height, detail._curItemCount * Mathf.Abs(detail._nextItemDeltaY)));
    }

    #endregion

    #region dispatch

    public bool onButtonPressed(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
    {
        // The result is ignored by drawGUIComponent, which dispatches the press either way.
        return _eventHandler != null && _eventHandler.onButtonPressed(componentGroup, listItemIndex, component);
    }

    public bool onListItemPressed(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
    {
        return _eventHandler != null && _eventHandler.onListItemPressed(componentGroup, listItemIndex, component);
    }

    /// <summary>
    /// Sound plays only with GameConfig.EnableSoundEffect on, a clip set and an AudioSource on this
    /// object; otherwise it stays silent.
    /// </summary>
    public void playButtonSound()
    {
        if (GameConfig.EnableSoundEffect && _buttonSound != null)
        {
            AudioSource source = GetComponent<AudioSource>();
            if (source != null)
            {
                source.PlayOneShot(_buttonSound);
            }
        }
    }

    /// <summary>
    /// Stores the plain index, which equals the packed value only for row 0; an unknown name leaves
    /// the selection as it was.
    /// </summary>
    public void selectGUIComponent(GUIComponentGroup componentGroup, string componentName)
    {
        for (int i = 0; i < componentGroup._guiComponentList.Length; ++i)
        {
            if (componentGroup._guiComponentList[i]._name == componentName)
            {
                componentGroup._selectedComponentIndex = i;
                return;
            }
        }
    }

    #endregion

    #region drawing

    /// <summary>
    /// Unity calls this for each GUI event, several times a frame, so drawing and press checks run
    /// once per event.
    /// </summary>
    void OnGUI()
    {
        // A 1136x640 screen gives an x scale of about 1.183 and a y scale of 1.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / BASE_GUI_WIDTH, Screen.height / BASE_GUI_HEIGHT, 1));

        // Computed before GUI.enabled changes; when not frozen the overlay is not drawn even if
        // one is set.
        bool overlay = _freezeGUI && _nonFreezableGroup != null && _nonFreezableGroup._guiComponentGroupData != null;

        // While frozen every GUI.Button returns false, so the layout is shown but ignores presses
        // and drag scrolling.
        GUI.enabled = !_freezeGUI;
        if (_visibleLayout != null)
        {
            drawLayout(_visibleLayout);
        }

        // Enabled again so the overlay drawn next can take presses.
        GUI.enabled = true;
        if (overlay)
        {
            drawLayout(_nonFreezableGroup._guiComponentGroupData);
        }
    }

    private void drawLayout(GUIComponentGroupData data)
    {
        foreach (GUIComponentGroup group in data._componentGroupdList)
        {
            if (!group._visible)
            {
                continue;
            }

            // Offsets and clips everything in the group to _groupRect.
            GUI.BeginGroup(group._groupRect);
            if (group._listItemGroup)
            {
                // Called inside the group but before the scroll view, so the mouse position and
                // the area it tests are in the group's unscrolled coordinates.
                scrollByDrag(group);
                // The view position is the negated offset, so scrolledY -120 shows the content
                // from 120 down; GUIStyle.none hides the bars and background.
                GUI.BeginScrollView(new Rect(0, 0, group._groupRect.width, group._groupRect.height), new Vector2(-group._listItemDetail._scrolledX, -group._listItemDetail._scrolledY), listContentRect(group), GUIStyle.none, GUIStyle.none);
            }
            drawGUIComponentGroup(group);
            if (group._listItemGroup)
            {
                GUI.EndScrollView();
            }
            GUI.EndGroup();
        }
    }

    // A drag that starts in a list group scrolls it.
    private void scrollByDrag(GUIComponentGroup group)
    {
        // A MouseDown inside the group while GUI is enabled makes it the drag target, each
        // MouseDrag scrolls by the move since the previous event and MouseUp ends the drag.
        Event e = Event.current;
        Rect area = new Rect(0, 0, group._groupRect.width, group._groupRect.height);
        if (e.type == EventType.MouseDown && GUI.enabled && area.Contains(e.mousePosition))
        {
            _dragGroup = group;
            _dragPos = e.mousePosition;
        }
        else if (e.type == EventType.MouseDrag && _dragGroup == group)
        {
            // A pointer moving from y 200 to 170 passes -30, moving the rows up.
            onScroll(group, e.mousePosition.x - _dragPos.x, e.mousePosition.y - _dragPos.y);
            _dragPos = e.mousePosition;
        }
        else if (e.type == EventType.MouseUp && _dragGroup == group)
        {
            _dragGroup = null;
        }
    }

    // Draws every component of the group (each row of a list group); the caller has begun the group.
    public void drawGUIComponentGroup(GUIComponentGroup componentGroup)
    {
        // Rows are the outer loop, so each row's components draw together and later components
        // draw over earlier ones.
        int rowCount = componentGroup._listItemGroup ? componentGroup._listItemDetail._curItemCount : 1;
        for (int row = 0; row < rowCount; ++row)
        {
            for (int i = 0; i < componentGroup._guiComponentList.Length; ++i)
            {
                drawGUIComponent(componentGroup, row, componentGroup._guiComponentList[i], i);
            }
        }
    }

    // The handlers draw a component first (onDummyDrawComponent); what they leave is drawn by its type. Buttons, radios,
    // check boxes and list rows answer a press either way: the drawing is the handler's, the behaviour stays GUIMain's.
    public void drawGUIComponent(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component, int componentIndex)
    {
        // An invisible component is skipped before any handler sees it.
        if (!component._visible)
        {
            return;
        }

        // True means the handler drew it, so no texture is drawn and any button over it is an
        // invisible hit area.
        bool drawn = _eventHandler != null && _eventHandler.onDummyDrawComponent(componentGroup, listItemIndex, component);

        Rect rect = itemRect(componentGroup, listItemIndex, component);
        int selectedIndex = (listItemIndex << 16) + componentIndex;
        // Row 1, component 2 is selected when _selectedComponentIndex is 65536 + 2 = 65538.
        bool selected = (component._type == GUIComponent.ComponentType.CHECKBOX) ? component._selected : componentGroup._selectedComponentIndex == selectedIndex;
        Texture2D normal = drawn ? null : texture(component, selected ? 1 : 0);
        Texture2D active = drawn ? null : texture(component, 1);

        switch (component._type)
        {
            case GUIComponent.ComponentType.TEXTURE:
            case GUIComponent.ComponentType.STRETCH_TEXTURE:
                if (normal != null)
                {
                    GUI.DrawTexture(rect, normal, ScaleMode.StretchToFill);
                }
                break;
            case GUIComponent.ComponentType.SCALABLE_TEXTURE:
                drawScaleTexture(rect, normal);
                break;
            case GUIComponent.ComponentType.BUTTON:
                // A BUTTON always uses texture 0 as its normal look, so it never shows a selected
                // state.
                if (drawButton(rect, component, drawn ? null : texture(component, 0), active, drawn))
                {
                    playButtonSound();
                    onButtonPressed(componentGroup, listItemIndex, component);
                }
                break;
            case GUIComponent.ComponentType.RADIO:
                if (drawButton(rect, component, normal, active, drawn))
                {
                    // The selection changes before the handler is called, so the handler sees the
                    // new one.
                    componentGroup._selectedComponentIndex = selectedIndex;
                    playButtonSound();
                    onButtonPressed(componentGroup, listItemIndex, component);
                }
                break;
            case GUIComponent.ComponentType.CHECKBOX:
                if (drawButton(rect, component, normal, active, drawn))
                {
                    // Toggled before the handler is called, so the handler reads the new state.
                    component._selected = !component._selected;
                    playButtonSound();
                    onButtonPressed(componentGroup, listItemIndex, component);
                }
                break;
            case GUIComponent.ComponentType.LIST_ITEM:
                if (drawButton(rect, component, normal, active, drawn))
                {
                    componentGroup._selectedComponentIndex = selectedIndex;
                    playButtonSound();
                    // Only LIST_ITEM presses go to onListItemPressed; the other pressable types go
                    // to onButtonPressed.
                    onListItemPressed(componentGroup, listItemIndex, component);
                }
                break;
        }
    }

    /// <summary>
    /// For handlers that draw a button themselves: textures 0 and 1 regardless of selection, with
    /// the same sound and dispatch as a BUTTON.
    /// </summary>
    public void drawNormalButton(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
    {
        Rect rect = itemRect(componentGroup, listItemIndex, component);
        if (drawButton(rect, component, texture(component, 0), texture(component, 1), false))
        {
            playButtonSound();
            onButtonPressed(componentGroup, listItemIndex, component);
        }
    }

    // A button of the component's textures (none: an invisible hit area over what the handler drew); a disabled one shows
    // its third texture and takes no press.
    private bool drawButton(Rect rect, GUIComponent component, Texture2D normal, Texture2D active, bool drawn)
    {
        GUIStyle style = getGUIStyle();
        if (component._disabled)
        {
            // Texture 2 is used when present, else the normal one; nothing is drawn when the
            // handler already drew the component.
            if (!drawn && (texture(component, 2) ?? normal) != null)
            {
                GUI.DrawTexture(rect, texture(component, 2) ?? normal);
            }
            return false;
        }
        style.normal.background = normal;
        // Without an active texture the pressed look falls back to the normal one; with both null
        // the button is an invisible hit area.
        style.active.background = active ?? normal;
        return GUI.Button(rect, "", style);
    }

    /// <summary>
    /// An invisible clickable area; the caller does any sound and dispatch itself.
    /// </summary>
    public bool drawDummyButton(Rect rect)
    {
        GUIStyle style = getGUIStyle();
        return GUI.Button(rect, "", style);
    }

    // A texture stretched with its borders (half its size each side) kept, for dialog and row backgrounds.
    public void drawScaleTexture(Rect rect, Texture2D texture)
    {
        if (texture == null)
        {
            return;
        }

        GUIStyle style = getGUIStyle();
        style.normal.background = texture;
        // A 64x32 texture gets borders of 32 left and right and 16 top and bottom, so its corners
        // keep their size at any rect.
        style.border.left = style.border.right = texture.width / 2;
        style.border.top = style.border.bottom = texture.height / 2;
        GUI.Box(rect, GUIContent.none, style);
    }

    // A scratch style, reset on each call, for the caller to fill.
    public GUIStyle getGUIStyle()
    {
        // A new style each call, so one caller's settings never carry into the next; the field
        // holds only the latest.
        _guiStyle = new GUIStyle();
        return _guiStyle;
    }

    private static Rect itemRect(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
    {
        // Rect is a struct, so the offsets change a copy and the component's _rect stays as laid
        // out; row 3 with deltaY 60 moves y down by 180.
        Rect rect = component._rect;
        if (componentGroup._listItemGroup)
        {
            rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
        }
        return rect;
    }

    private static Texture2D texture(GUIComponent component, int index)
    {
        // A null list or an index past its end gives null; a two-texture component asked for index
        // 2 gets null, so a disabled button falls back to its normal texture.
        return (component._texture2DList != null && index < component._texture2DList.Length) ? component._texture2DList[index] : null;
    }

    #endregion
}
