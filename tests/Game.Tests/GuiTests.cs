/*
 * Starts title-level hosts and checks the start page flow and the GUIMain rules the screens rely
 * on: what the sound page stores in PlayerPrefs and how a later start reads it, where the start
 * press leads online and offline, how popups and overlays freeze the screen, and who gets a button
 * press first. NewTitle builds each host with a data folder and any extra arguments, then runs 3
 * frames. The offline test sets GameConfig.OnlineMode back in finally. The last test puts in a
 * GUIStateHandler of its own to see whether the state or the popups answer a press.
 */
using UnityEngine;
using Xunit;

// The title scene through the host's builder, and the rules of GUIMain the screens rest on.
public class GuiTests
{
    /// <summary>
    /// A null data argument gets a new folder; passing the same folder twice, as Sound_off does,
    /// lets the second host read what the first one stored.
    /// </summary>
    static GameHost NewTitle(string data = null, params string[] more)
    {
        var args = new System.Collections.Generic.List<string> { "--data", data ?? HostTests.NewDataFolder() };
        args.AddRange(more);
        var host = new GameHost(args.ToArray());
        host.Execute("frames 3");
        return host;
    }

    static string OpenSoundText { get { return TextResLang.get(GameConfig.TextResGroupEnum.Extra, 69); } }

    [Fact]
    public void Title_opens_on_the_sound_page_and_sound_on_goes_to_the_start_page()
    {
        var host = NewTitle();
        string screen = host.Execute("screen");
        // The sound question is matched with its exact rect, and the start button stays absent
        // until the question is answered.
        Assert.Contains("label [180,220,600,60] \"" + OpenSoundText + "\"", screen);
        Assert.DoesNotContain("<pressToStartLit>", screen);

        Assert.Equal("ok", host.Execute("press soundPage btnOpen"));
        screen = host.Execute("screen");
        Assert.Contains("button [280,470,400,80] <pressToStartLit>", screen);
        Assert.DoesNotContain(OpenSoundText, screen);
        Assert.Equal("StartPage", GUIStartPageEventHandler.Instance.CurStateHandler.getName());
        Assert.True(GameConfig.EnableBackgroundMusic && GameConfig.EnableSoundEffect);
        // Sound on stores 1 for both prefs; the reads default to 0, so a missing key fails the
        // check.
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("BGMusic", 0), PlayerPrefs.GetInt("SoundEffect", 0)));
        Assert.True(GUIStartPageEventHandler.Instance.GetComponent<AudioSource>().isPlaying);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Sound_off_is_kept_and_a_later_start_opens_on_the_start_page_silent()
    {
        string data = HostTests.NewDataFolder();
        var first = NewTitle(data);
        first.Execute("press soundPage btnClose");
        Assert.Equal("StartPage", GUIStartPageEventHandler.Instance.CurStateHandler.getName());
        // Sound off stores 0 for both; here the defaults are 1, so only a stored 0 passes.
        Assert.Equal((0, 0), (PlayerPrefs.GetInt("BGMusic", 1), PlayerPrefs.GetInt("SoundEffect", 1)));

        var again = NewTitle(data);
        // The second host on the same folder skips the sound page and starts silent.
        Assert.Contains("<pressToStartLit>", again.Execute("screen"));
        Assert.False(GameConfig.EnableBackgroundMusic || GameConfig.EnableSoundEffect);
        Assert.False(GUIStartPageEventHandler.Instance.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void The_start_page_press_goes_to_login_online_and_to_the_camp_offline_with_a_saved_player()
    {
        var online = NewTitle();
        online.Execute("press soundPage btnOpen");
        online.Execute("press startPage btnPressToStart");
        Assert.Equal("Login", GUIStartPageEventHandler.Instance.CurStateHandler.getName());
        // Online, the press only moves the state to Login and the level stays Rfo_chi_begin.
        Assert.Equal("Rfo_chi_begin", online.Execute("level"));

        try
        {
            var offline = NewTitle(null, "--offline");
            offline.Execute("press soundPage btnOpen");
            // Setting a name before the press is what lets the offline start go straight to the
            // camp.
            Inventory.mainInstance.playerName = "player";
            offline.Execute("press startPage btnPressToStart");
            Assert.Equal("Rfo_chi_camp", offline.Execute("level"));
        }
        finally
        {
            GameConfig.OnlineMode = true;
        }
    }

    [Fact]
    public void A_popup_freezes_the_screen_under_it_until_its_button_closes_it()
    {
        var host = NewTitle();
        GUIPopupStateHandler.Instance.addPopup(PopupInfo.Create(null, "test", "Popup text", PopupType.MANUAL_CANCEL, PopupButtonType.OK));
        host.Execute("frames 1");
        string screen = host.Execute("screen");
        Assert.Contains("label [260,200,440,160] \"Popup text\"", screen);
        Assert.Contains("button [405,380,150,60] <btnOk>", screen);
        Assert.True(GUIMain.Instance._freezeGUI);

        // While the screen is frozen, the sound page press changes nothing and the state stays
        // SoundPage.
        host.Execute("press soundPage btnOpen");
        Assert.Equal("SoundPage", GUIStartPageEventHandler.Instance.CurStateHandler.getName());

        // Pressing popupTips btn2 closes the one popup and lifts the freeze, after which the same
        // sound press works.
        host.Execute("press popupTips btn2");
        Assert.False(GUIPopupStateHandler.Instance.hasPopup());
        Assert.False(GUIMain.Instance._freezeGUI);
        Assert.DoesNotContain("Popup text", host.Execute("screen"));
        host.Execute("press soundPage btnOpen");
        Assert.Equal("StartPage", GUIStartPageEventHandler.Instance.CurStateHandler.getName());
    }

    [Fact]
    public void The_overlay_rules_an_empty_overlay_ends_the_freeze_and_a_state_without_layout_keeps_the_screen()
    {
        var host = NewTitle();
        // display sets the freeze at once, but the text (Popup text 96) needs frames before it
        // appears.
        GUIPopupWaitServerStateHandler.Instance.display();
        Assert.True(GUIMain.Instance._freezeGUI);
        host.Execute("frames 30");
        Assert.Contains("\"" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 96) + "\"", host.Execute("screen"));
        // hide, with nothing left on the overlay, ends the freeze.
        GUIPopupWaitServerStateHandler.Instance.hide();
        Assert.False(GUIMain.Instance._freezeGUI);

        // TutorMainState has no layout here, so switching to it leaves the sound page on screen.
        GUIMain.Instance.setVisibleComponentGroup("TutorMainState");
        host.Execute("frames 1");
        Assert.Contains(OpenSoundText, host.Execute("screen"));
    }

    /// <summary>
    /// Reports the SoundPage name, records which button reached it and answers with _answer, so a
    /// test can choose whether the state keeps the press.
    /// </summary>
    class AnsweringState : GUIStateHandler
    {
        public bool _answer;
        public string _pressed;
        public override string getName() { return "SoundPage"; }
        public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
        {
            _pressed = componentGroup._groupName + "/" + component._name;
            return _answer;
        }
    }

    [Fact]
    public void A_press_goes_to_the_current_state_first_and_to_the_popups_only_when_the_state_leaves_it()
    {
        NewTitle();
        AnsweringState state = GUIStartPageEventHandler.Instance.gameObject.AddComponent<AnsweringState>();
        GUIStartPageEventHandler.Instance.updateState(state);
        GUIMain main = GUIMain.Instance;
        GUIMain.GUIComponentGroup tips = main.getGUIComponentGroup("popupTips");
        GUIPopupStateHandler.Instance.addPopup(PopupInfo.Create(null, "test", "Popup text", PopupType.MANUAL_CANCEL, PopupButtonType.OK));

        // Answering true, the state keeps the press: the popup's button reached it and the popup
        // stays open.
        state._answer = true;
        Assert.True(main.onButtonPressed(tips, 0, main.getGUIComponent(tips, "btn2")));
        Assert.Equal("popupTips/btn2", state._pressed);
        Assert.True(GUIPopupStateHandler.Instance.hasPopup());

        // Answering false passes the press on to the popups, which close the open one, and main
        // still reports it as handled.
        state._answer = false;
        Assert.True(main.onButtonPressed(tips, 0, main.getGUIComponent(tips, "btn2")));
        Assert.False(GUIPopupStateHandler.Instance.hasPopup());
    }
}
