/*
 * Runs the title scene as one live instance: the first object keeps itself, later copies destroy
 * themselves, and Start builds the two popup handlers and then picks the first page. Button,
 * list-item and dummy-draw callbacks go to the current state through the base class first. They
 * fall through to the plain popup and then to the wait-server popup only while each earlier
 * handler returns false. The same object also starts or stops the looping background music on its
 * own AudioSource.
 */
using UnityEngine;

// Root of the title scene: holds the current state (SoundPage, StartPage, Login, Register, BypassList) and hands the
// presses and draws of GUIMain to it first, then to the popups.
public class GUIStartPageEventHandler : GUIStateHandler
{
    /// <summary>
    /// Set by the first Awake and cleared only by that same object's OnDestroy.
    /// </summary>
    private static GUIStartPageEventHandler _instance;

    public AudioClip _backgroundMusic;

    /// <summary>
    /// Both popups are consulted after the current state in every callback; they stay null until
    /// Start runs, which is why the callbacks check them.
    /// </summary>
    private GUIStateHandler _popupHandler;
    private GUIStateHandler _popupWaitServerHandler;

    public static GUIStartPageEventHandler Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance != null)
        {
            // A second title-scene object removes itself so Instance keeps pointing at the first
            // one.
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    void OnDestroy()
    {
        // Only the registered instance leaves its state; a duplicate destroyed in Awake touches
        // nothing shared.
        if (_instance == this)
        {
            if (_curStateHandler != null)
            {
                _curStateHandler.leaveState();
            }
            _instance = null;
        }
    }

    void Start()
    {
        // The state handler is set up before any handler is attached or any state is entered.
        initGUIStateHandler();

        _popupHandler = GUIStateHandler.attachComponentTo<GUIPopupStateHandler>(gameObject);
        _popupWaitServerHandler = GUIStateHandler.attachComponentTo<GUIPopupWaitServerStateHandler>(gameObject);

        // The sound page asks once, on the first start; later starts go straight to the start page with the saved choice.
        if (GameConfig.DisplaySoundPage || !PlayerPrefs.HasKey("BGMusic"))
        {
            updateState(GUIStateHandler.attachComponentTo<GUISoundPageStateHandler>(gameObject));
        }
        else
        {
            updateState(GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject));
        }
    }

    public void playMusic(bool flag)
    {
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            return;
        }

        // Music plays only when the caller asks for it and GameConfig allows it; every other call
        // stops it. Calling with true while already playing keeps the track going instead of
        // restarting it.
        if (flag && GameConfig.EnableBackgroundMusic)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.clip = _backgroundMusic;
                audioSource.loop = true;
                audioSource.Play();
            }
        }
        else
        {
            audioSource.Stop();
        }
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // The first handler that returns true ends the chain, so the current state always wins
        // over the popups.
        if (base.onButtonPressed(componentGroup, listItemIndex, component)) return true;
        if (_popupHandler != null && _popupHandler.onButtonPressed(componentGroup, listItemIndex, component)) return true;
        if (_popupWaitServerHandler != null && _popupWaitServerHandler.onButtonPressed(componentGroup, listItemIndex, component)) return true;
        return false;
    }

    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // List items reach the current state and the plain popup only, never the wait-server
        // popup.
        if (base.onListItemPressed(componentGroup, listItemIndex, component)) return true;
        if (_popupHandler != null && _popupHandler.onListItemPressed(componentGroup, listItemIndex, component)) return true;
        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (base.onDummyDrawComponent(componentGroup, listItemIndex, component)) return true;
        if (_popupHandler != null && _popupHandler.onDummyDrawComponent(componentGroup, listItemIndex, component)) return true;
        if (_popupWaitServerHandler != null && _popupWaitServerHandler.onDummyDrawComponent(componentGroup, listItemIndex, component)) return true;
        return false;
    }
}
