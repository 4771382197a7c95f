/*
 * Lets the player choose on a sound page whether background music and sound effects are on, saves
 * that choice and then moves the UI to the start page. Entering the state turns both flags off
 * until a button decides. Either button writes both flags to PlayerPrefs, attaches or reuses the
 * start page handler on the same GameObject, and hands it to GUIStartPageEventHandler.Instance,
 * which makes it the current state.
 */
using UnityEngine;

public class GUISoundPageStateHandler : GUIStateHandler
{
    private GUIMain.GUIComponentGroup _soundPageGroup;
    private GUIMain.GUIComponent _cmLogo;

    public GUISoundPageStateHandler()
    {
    }

    public override string getName()
    {
        return "SoundPage";
    }

    public override void init()
    {
        _soundPageGroup = GUIMain.Instance.getGUIComponentGroup("soundPage");
        _cmLogo = GUIMain.Instance.getGUIComponent(_soundPageGroup, "cmLogo");

        // The logo is only made visible here, for SERVER_CM; for any other server its visibility
        // is left as the layout set it.
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
        {
            _cmLogo._visible = true;
        }
    }

    public override void enterState(EnterStateParam param)
    {
        GameConfig.EnableSoundEffect = false;   //初始化时设置为false
        GameConfig.EnableBackgroundMusic = false;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;

        if (groupName == "soundPage")
        {
            if (componentName == "btnOpen")
            {
                GameConfig.EnableBackgroundMusic = true;
                GameConfig.EnableSoundEffect = true;

                // The start page's enterState reads both keys back, with a default of 1, when
                // DisplaySoundPage is false. Only values above 0 count as on.
                PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic == true ? 1 : 0);
                PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect == true ? 1 : 0);

                PlayerPrefs.Save();

                GUIStateHandler startPageStateHandler = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject) as GUIStateHandler;

                // Music is started before the state switch, so the start page is entered with
                // music already playing. The close branch below skips this call.
                GUIStartPageEventHandler.Instance.playMusic(true);

                GUIStartPageEventHandler.Instance.updateState(startPageStateHandler);

                return true;
            }
            else if (componentName == "btnClose")
            {
                GameConfig.EnableBackgroundMusic = false;
                GameConfig.EnableSoundEffect = false;

                PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic == true ? 1 : 0);
                PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect == true ? 1 : 0);

                PlayerPrefs.Save();

                GUIStateHandler startPageStateHandler = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject) as GUIStateHandler;

                GUIStartPageEventHandler.Instance.updateState(startPageStateHandler);

                return true;
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;

        if (groupName == "soundPage")
        {
            if (componentName == "textOpenSound")
            {
                // _middleCenterLabel is a shared static style. Its colour is saved, set to white
                // for this one label, then restored so other labels keep their colour.
                Color oldColor = GUIMain._middleCenterLabel.normal.textColor;
                GUIMain._middleCenterLabel.normal.textColor = Color.white;
                GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 69), GUIMain._middleCenterLabel);
                GUIMain._middleCenterLabel.normal.textColor = oldColor;
            }

            // Every component of the soundPage group is reported as handled, whether or not this
            // method drew anything for it.
            return true;
        }

        return false;
    }
}
