using UnityEngine;

public class GUIMainEventHandler : GUIStateHandler
{
    private static GUIMainEventHandler _instance;

    // the screen opened when Rfo_chi_camp is next loaded (null: the camp home)
    private static string _defaultState = null;

    public GUIFontInfo[] _guiFontInfoList;
    public UnitPreviewer _unitPreviewer;
    public AudioClip _backgroundMusic;
    public AudioClip _audioStartSlotMachine;
    public AudioClip _audioStopSlotMachine;

    private GUIStateHandler _tutorHandler;
    private GUIStateHandler[] _auxHandlerList;

    public static GUIMainEventHandler Instance
    {
        get { return _instance; }
    }

    public static void DefaultState(string stateName)
    {
        _defaultState = stateName;
    }

    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    void OnDestroy()
    {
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
        initGUIStateHandler();

        // the overlays: never the current state, each reached by its own group names
        _auxHandlerList = new GUIStateHandler[]
        {
            (GUIStateHandler)attachComponentTo<GUIPopupStateHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUIPopupWaitServerStateHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUIPopupCardStateHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUIPopupSortStateHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUIPopupSettingStateHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUIPopupEggListStateHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUICharEnergyInfoHandler>(gameObject),
            (GUIStateHandler)attachComponentTo<GUIGameConnectionEventHandler>(gameObject),
        };
        _tutorHandler = (GUIStateHandler)attachComponentTo<GUITutorStateHandler>(gameObject);

        playMusic(GameConfig.EnableBackgroundMusic);

        EnterStateParam param = null;
        GUIStateHandler nextState = getDefaultState(out param);
        updateState(nextState, param);
    }

    GUIStateHandler getDefaultState(out EnterStateParam param)
    {
        param = null;
        string defaultState = _defaultState;
        _defaultState = null;

        switch (defaultState)
        {
            case "BuZheng":
                return (GUIStateHandler)attachComponentTo<GUIBuZhengStateHandler>(gameObject);
            case "QiangFa":
                return (GUIStateHandler)attachComponentTo<GUIQiangFaStateHandler>(gameObject);
            case "ZhengTao":
            {
                EnterStateStringParam stringParam = new EnterStateStringParam();
                stringParam._stringParam = "PreStage";
                param = stringParam;
                return (GUIStateHandler)attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
            }
            case "AllyBacking":
                return (GUIStateHandler)attachComponentTo<GUIAddAllyStateHandler>(gameObject);
            case "TaoFa":
                return (GUIStateHandler)attachComponentTo<GUITaoFaStateHandler>(gameObject);
        }

        return (GUIStateHandler)attachComponentTo<GUIMainStateHandler>(gameObject);
    }

    public void playMusic(bool flag)
    {
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            return;
        }

        if (flag && GameConfig.EnableBackgroundMusic)
        {
            audioSource.clip = _backgroundMusic;
            audioSource.loop = true;
            audioSource.Play();
        }
        else
        {
            audioSource.Stop();
        }
    }

    public GuiTextureFont getGUITextureFont(string fontName)
    {
        if (_guiFontInfoList != null)
        {
            for (int i = 0; i < _guiFontInfoList.Length; ++i)
            {
                if (_guiFontInfoList[i]._fontName == fontName)
                {
                    return _guiFontInfoList[i]._font;
                }
            }
        }

        return null;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // a running tutorial lets through only the press it waits for
        if (_tutorHandler != null && _tutorHandler.onButtonPressed(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (base.onButtonPressed(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (_auxHandlerList != null)
        {
            for (int i = 0; i < _auxHandlerList.Length; ++i)
            {
                if (_auxHandlerList[i] != null && _auxHandlerList[i].onButtonPressed(componentGroup, listItemIndex, component))
                {
                    return true;
                }
            }
        }

        if (componentGroup._groupName == "menu")
        {
            return onMenuPressed(component._name);
        }

        return false;
    }

    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (_tutorHandler != null && _tutorHandler.onListItemPressed(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (base.onListItemPressed(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (_auxHandlerList != null)
        {
            for (int i = 0; i < _auxHandlerList.Length; ++i)
            {
                if (_auxHandlerList[i] != null && _auxHandlerList[i].onListItemPressed(componentGroup, listItemIndex, component))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (base.onDummyDrawComponent(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (_tutorHandler != null && _tutorHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (_auxHandlerList != null)
        {
            for (int i = 0; i < _auxHandlerList.Length; ++i)
            {
                if (_auxHandlerList[i] != null && _auxHandlerList[i].onDummyDrawComponent(componentGroup, listItemIndex, component))
                {
                    return true;
                }
            }
        }

        return false;
    }

    // the camp menu, shown over the screens
    bool onMenuPressed(string componentName)
    {
        GUIStateHandler nextState = null;

        if (componentName == "btnMain")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIMainStateHandler>(gameObject);
        }
        else if (componentName == "btnBuZheng")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIBuZhengStateHandler>(gameObject);
        }
        else if (componentName == "btnCangKu")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUICangKuStateHandler>(gameObject);
        }
        else if (componentName == "btnQiangFa")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIQiangFaStateHandler>(gameObject);
        }
        else if (componentName == "btnShangCheng")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIShangChengStateHandler>(gameObject);
        }
        else if (componentName == "btnSetting")
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.IOS);
            }
            else
            {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.NORMAL);
            }
            return true;
        }

        if (nextState == null)
        {
            return false;
        }

        updateState(nextState, null);
        return true;
    }
}
