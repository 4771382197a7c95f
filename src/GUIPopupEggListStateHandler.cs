/*
 * Runs the egg-draw popup, a roulette that cycles through a list of possible rewards and settles
 * on one. display stores the shop slot and purchase callback, then starts DRAWING mode; Update
 * picks a pseudo-random candidate each frame and, after ROULETTE_TIME, calls rouleteTimeIsUp. In
 * online mode the roulette keeps spinning until buyItemmallResult supplies the server's reward,
 * then switches to NORMAL, where the name, stars, rarity and buttons work. changeMode handles all
 * mode switches, playing the slot-machine sounds and showing the embedded card in DISPLAY_CARD
 * mode. While the pool popup is open, Update keeps the rest of the GUI frozen.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIPopupEggListStateHandler : GUIStateHandler
{
    //parameter setting for Roulette 
    protected const float ROULETTE_TIME = 3f;
    /// <summary>
    /// Roulette steps per second; the candidate shown changes once per step.
    /// </summary>
    protected const float ROULETTE_FLASH_FREQ = 10f;

    private static GUIPopupEggListStateHandler _instance;

    private GUICharIconHandler _charIconHandler;
    private List<ItemCharSupporterInfo> _itemCharSupporterInfoList;
    private ItemCharSupporterInfo _selectedItemCharSupporterInfo;
    /// <summary>
    /// Reward reported by buyItemmallResult; cleared each time DRAWING starts so an earlier reward
    /// is not shown.
    /// </summary>
    private ItemCharSupporterInfo _serverItemCharSupporterInfo;
    /// <summary>
    /// Quantity from buyItemmallResult; the tips label adds " X qty" only when it is above 1.
    /// </summary>
    private int _serverItemCharSupporterQty;
    private Vector2 _scrollPos = Vector2.zero;
    private bool _resetScrollPos;

    private bool _drawCardMenu;
    private Mode _selectedMode;
    private GUIMain.GUIComponentGroup _popupCardGroup;

    //Roulette part
    private float _rouletteStartTime;
    /// <summary>
    /// Random.seed captured when drawing starts; mixed with the step count to choose candidates.
    /// </summary>
    private int _rouletteRandomSeed;
    AudioSource _audio;

    //confirm with the server result
    private bool _waitServerResult;

    //confirm Pop up component enable and disable 
    private bool _drawingEggPool = false;

    //record the current information after pop button action
    private GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
    /// <summary>
    /// Purchase callback stored by display and invoked by the draw button with ignorePopupStep set
    /// to true.
    /// </summary>
    private BuyItemmallDelegate _buyItemmallDelegate;

    /// <summary>
    /// DRAWING spins the roulette and ignores buttons, NORMAL shows the result with active buttons,
    /// and DISPLAY_CARD overlays the card until the background is clicked.
    /// </summary>
    public enum Mode
    {
        DRAWING,
        NORMAL,
        DISPLAY_CARD,
    };

    private void Awake()
    {
        if (_instance != null) { Destroy(gameObject); return; }
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    public static GUIPopupEggListStateHandler Instance
    {
        get { return _instance; }
    }

    void Update()
    {
        // If the GUI is unfrozen while the pool popup is open, the next frame freezes it again
        // with this popup exempt; display itself only sets the flag.
        if (!GUIMain.Instance._freezeGUI && _drawingEggPool) {
            GUIMain.Instance.setNonFreezableComponentGroup("PopupEggList");
            GUIMain.Instance.setFreezeGUI(true);
        }
        //Roulette animaiton 
        if (_selectedMode == Mode.DRAWING && _itemCharSupporterInfoList != null)
        {
            // Step count since the start; for example, 0.35 s elapsed gives step 3, and with seed
            // 5 and 4 candidates the index is (9 + 15) % 4 = 0.
            int flashFreq = Mathf.FloorToInt((Time.realtimeSinceStartup - _rouletteStartTime) * ROULETTE_FLASH_FREQ);
            Random.seed = _rouletteRandomSeed + flashFreq;
            int rand1 = Random.Range(0, 10);
            int rand2 = Random.Range(0, 10);
            uint randSeed = (uint)(flashFreq * flashFreq + flashFreq * _rouletteRandomSeed);
            _selectedItemCharSupporterInfo = _itemCharSupporterInfoList[(int)(randSeed % (long)_itemCharSupporterInfoList.Count)];

            // Called every frame after the time limit until a mode change ends DRAWING, so the
            // roulette keeps spinning while a server result is still awaited.
            if (Time.realtimeSinceStartup - _rouletteStartTime >= ROULETTE_TIME)
            {
                rouleteTimeIsUp();
            }
        }
    }

    public override void init()
    {
        _charIconHandler = (GUICharIconHandler)attachComponentTo<GUICharIconHandler>(base.gameObject);
        // The popup starts in NORMAL mode; display later moves it to DRAWING.
        _selectedMode = Mode.NORMAL;
    }

    public override string getName()
    {
        return "PopupEggList";
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;

        if (groupName == "eggListContent")
        {
            if (compName == "btnDraw")
            {
                if (_selectedMode == Mode.NORMAL)
                {
                    if (_buyItemmallDelegate != null)
                    {
                        // Called only in NORMAL mode, so a draw cannot be bought again while the
                        // roulette is spinning.
                        _buyItemmallDelegate(_itemmallSlot, true);
                        //1st push button after pop up windows show up
                        //the confirm buy item (screen enable)
                    }
                    // Clearing the flag stops Update from forcing the freeze back on.
                    _drawingEggPool = false; 
                }
                return true;
            }
            else if (compName == "btnBack")
            {
                if (_selectedMode == Mode.NORMAL)
                {
                    // Back only works in NORMAL mode; during the roulette or the card view it is
                    // ignored.
                    hidePopup();
                }
                return true;
            }
            else if (compName == "icon")
            {
                if (_selectedMode == Mode.NORMAL)
                {
                    // Clicking the icon in NORMAL mode opens the card view for the selected entry.
                    changeMode(Mode.DISPLAY_CARD);
                }
                return true;
            }
        }
        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;
        Rect rect = component._rect;

        if (groupName == "eggListContent")
        {
            if (compName == "tips")
            {
                if (_selectedMode == Mode.NORMAL)
                {
                    // Formats text resource 52 of the Extra group with the reward's display name
                    // and adds the quantity suffix for multiples; shown only in NORMAL mode.
                    GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 52),
                        _selectedItemCharSupporterInfo.getDisplayName(TextResLang.textResInstance)) + (_serverItemCharSupporterQty > 1 ? " X " + _serverItemCharSupporterQty : string.Empty), GUIMain._middleCenterLabel);
                }
                return true;
            }
            else if (compName == "icon")
            {
                GUI.DrawTexture(rect, component._texture2DList[0]);
                // Draws the frame texture first, then the entry's icon in a smaller rectangle
                // inside it.
                rect.x += 3;
                rect.y += 3;
                rect.width = 62;
                rect.height = 62;
                GUI.DrawTexture(rect, _selectedItemCharSupporterInfo.getDisplayIcon());
                return true;
            }
            else if (compName == "name")
            {
                GUI.Label(rect, _selectedItemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
                return true;
            }
            else if (compName == "star")
            {
                if (_selectedItemCharSupporterInfo.canDisplayQuality())
                {
                    int currStar = _selectedItemCharSupporterInfo.getQuality();
                    int maxStar = _selectedItemCharSupporterInfo.getMaxQuality();
                    // Quality counts from zero: with quality 2 and maximum 4, stars 0 to 2 are
                    // gold and stars 3 and 4 use the first texture, five in all.
                    for (int i = 0; i <= currStar; i++)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);//glod star
                        rect.x += component._texture2DList[1].width;
                    }
                    for (int i = currStar + 1; i <= maxStar; i++)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[0]);
                        rect.x += component._texture2DList[0].width;
                    }
                }
                return true;
            }
            else if (compName == "rare")
            {
                if (_selectedItemCharSupporterInfo.canDisplayRare())
                {
                    // The rarity value is used directly as the texture index, so each rarity needs
                    // a texture at that position.
                    GUI.DrawTexture(rect, component._texture2DList[_selectedItemCharSupporterInfo.getRare()]);
                }
                return true;
            }
        }
        else if (groupName == "eggListBg")
        {
            if (compName == "bg")
            {
                // The background is hidden in card view so the card overlay is not covered.
                if (_selectedMode != Mode.DISPLAY_CARD)
                    GUI.DrawTexture(rect, component._texture2DList[1]);
                return true;
            }
            else if (compName == "dummyBtn")
            {
                if (_selectedMode == Mode.DISPLAY_CARD)
                {
                    // In card view the click area covers the whole group rectangle, and a click
                    // anywhere returns to NORMAL, which hides the card.
                    Rect dummyBtnRect = componentGroup._groupRect;
                    if (GUIMain.Instance.drawDummyButton(dummyBtnRect))
                    {
                        changeMode(Mode.NORMAL);
                    }
                }
                return true;
            }
        }

        return false;
    }

    public void display(GUIShangChengStateHandler.ItemmallSlot itemmallSlot,
                        List<ItemCharSupporterInfo> itemCharSupporterInfoList,
                        BuyItemmallDelegate buyItemmallDelegate)
    {
        // A null list returns at once; the list must hold at least one entry, because element 0
        // becomes the first selection.
        if (itemCharSupporterInfoList == null) return;
        _buyItemmallDelegate = buyItemmallDelegate;
        _itemmallSlot = itemmallSlot;
        _drawingEggPool = true;

        // The AudioSource is created on first use and destroyed by hidePopup, so changeMode can
        // use it while the popup is open.
        if (_audio == null) _audio = gameObject.AddComponent<AudioSource>();

        _resetScrollPos = true;
        _itemCharSupporterInfoList = itemCharSupporterInfoList;
        _selectedItemCharSupporterInfo = _itemCharSupporterInfoList[0];
        changeMode(Mode.DRAWING);
    }

    private void setDisplayCard(bool flag)
    {
        // The popupCard group is looked up once among this popup's non-freezable groups and
        // cached; if it is not found, card view shows nothing.
        if (_popupCardGroup == null)
        {
            GUIMain.NonFreezableGUIComponentGroup nfcg = GUIMain.Instance.getNonFreezableGUIComponentGroup("PopupEggList");
            GUIComponentGroupData gcgd = nfcg._guiComponentGroupData;
            GUIMain.GUIComponentGroup[] gcgList = gcgd._componentGroupdList;

            for (int i = 0; i < gcgList.Length; i++)
            {
                if (gcgList[i]._groupName == "popupCard")
                {
                    _popupCardGroup = gcgList[i];
                    break;
                }
            }
        }

        if (_popupCardGroup != null)
        {
            // The card content is handed to the popup card singleton only when showing, and the
            // group's visibility follows the flag.
            if (flag) GUIPopupCardStateHandler.Instance.setItemCharSupporterInfo(_selectedItemCharSupporterInfo);
            _popupCardGroup._visible = flag;
        }
    }

    /// <summary>
    /// Roulette component 
    /// </summary>
    private void changeMode(Mode mode)
    {
        // Leaving DRAWING, including re-entering it, plays the stop sound and clears the wait
        // flag.
        switch (_selectedMode)
        {
            case Mode.DRAWING:
                if (GameConfig.EnableSoundEffect)
                {
                    _audio.clip = GUIMainEventHandler.Instance._audioStopSlotMachine;
                    _audio.Play();
                }
                _waitServerResult = false;
                break;
        }

        _selectedMode = mode;
        switch (_selectedMode)
        {
            case Mode.DRAWING:
                _rouletteStartTime = Time.realtimeSinceStartup;
                // The captured seed and the start time drive the candidate choice in Update.
                _rouletteRandomSeed = Random.seed;
                if (GameConfig.EnableSoundEffect)
                {
                    _audio.clip = GUIMainEventHandler.Instance._audioStartSlotMachine;
                    _audio.Play();
                }
                // Offline, no server result is awaited, so the roulette settles as soon as its
                // time runs out, on the random candidate it is showing.
                _waitServerResult = GameConfig.OnlineMode;
                //clear the last info before display the status
                _serverItemCharSupporterInfo = null;
                break;
        }

        // Every mode change updates the card overlay, so it is visible only in DISPLAY_CARD.
        bool isDisplayCardMode = (_selectedMode == Mode.DISPLAY_CARD);
        setDisplayCard(isDisplayCardMode);
    }

    public void buyItemmallResult(ItemCharSupporterInfo itemCharSupporterInfo, int qty = 1)
    {
        //result from server side
        _serverItemCharSupporterInfo = itemCharSupporterInfo;
        // Clearing the wait flag lets the next rouleteTimeIsUp settle once the time limit has
        // passed.
        _serverItemCharSupporterQty = qty;
        _waitServerResult = false;
        //if fail to get the result
        if (_serverItemCharSupporterInfo == null)
        {
            // A null reward closes the popup at once, whether or not the roulette has finished.
            hidePopup();
        }
    }

    private void rouleteTimeIsUp()
    {
        // Both branches settle only when no result is awaited: the server reward replaces the
        // roulette's pick when one exists, and then the mode becomes NORMAL.
        if (GameConfig.OnlineMode)
        {
            if (!_waitServerResult)
            {
                if (_serverItemCharSupporterInfo != null)
                {
                    _selectedItemCharSupporterInfo = _serverItemCharSupporterInfo;
                }
                changeMode(Mode.NORMAL);
            }
        }
        else
        {
            if (!_waitServerResult)
            {
                if (_serverItemCharSupporterInfo != null)
                {
                    _selectedItemCharSupporterInfo = _serverItemCharSupporterInfo;
                }
                changeMode(Mode.NORMAL);
            }
        }
    }

    private void hidePopup()
    {
        // Sets the mode to NORMAL directly, without changeMode, so no stop sound plays and the
        // card overlay's visibility is not updated.
        _selectedMode = Mode.NORMAL;
        if (_audio != null)
        {
            Destroy(_audio);
            _audio = null;
        }
        GUIMain.Instance.setFreezeGUI(false);
        _drawingEggPool = false;
    }

    /// <summary>
    /// Callback used by the draw button; ignorePopupStep is passed as true.
    /// </summary>
    public delegate void BuyItemmallDelegate(GUIShangChengStateHandler.ItemmallSlot itemmallSlot, bool ignorePopupStep);
}
