/*
 * Runs a cut scene as numbered steps. Start hooks the connection events, loads the text resources
 * and enters the step set in the inspector without calling endStep. Subclasses react through the
 * overridden startStep, endStep and Update. The class also owns one modal confirm dialog, shared
 * by the Escape quit prompt, server status popups and the end-of-scene notice. Opening the dialog
 * can freeze Time.timeScale, closing it restores that value, and yes/no callbacks run after it
 * closes. Server popups run as one coroutine that Update steps by hand, so events that arrive
 * while one is pending are dropped.
 */
using UnityEngine;
using System.Collections;

public class CutSceneProgramme : MonoBehaviour
{
    /// <summary>
    /// Row indexes into textResInstance.defLang: popup texts sit in one row, and the cut scene
    /// dialogue lines used by subclasses sit in the other.
    /// </summary>
    protected const int POPUP_NAME_GROUP_ID = 16;
    protected const int CUTSCENE_NAME_GROUP_ID = 17;
    /// <summary>
    /// The event is static, so a handler can attach before the scene loads. OnCutSceneEnd fires it
    /// and then drops every handler, so each subscription fires at most once.
    /// </summary>
    static public event CutSceneEndDelegate cutSceneEndEvent;

    public LanguageString textRes;
    public Transform protraitRoot;
    public GUITexture protraitGuiTexture;
    public Transform dialogRoot;
    public GUIText dialogTextLine;
    public int dialogTextMaxLine;
    public GUITexture confirmBackground;
    public GuiButton confirmYesButton;
    public GuiButton confirmNoButton;
    public GUIText confirmDialogText;
    /// <summary>
    /// Start enters this step, so the inspector value picks the first step.
    /// </summary>
    public int step;
    /// <summary>
    /// Real time when the current step began. It ignores timeScale, so step timers keep running
    /// while the game is paused or fast-forwarded.
    /// </summary>
    protected float stepRealTime;
    /// <summary>
    /// Original text of dialogTextLine, captured in startInit and passed to
    /// DialogMenu.setDialogText with each new line.
    /// </summary>
    protected string dialogTestLengthStr;
    /// <summary>
    /// Shared by all instances and replaced by each startInit. Update, the popups and the
    /// subclasses read their strings through it.
    /// </summary>
    public static LanguageString textResInstance;

    public delegate void CutSceneEndDelegate();

    private string confirmDialogTestStr;
    /// <summary>
    /// Holds at most one pending server popup coroutine. Update calls MoveNext on it instead of
    /// StartCoroutine.
    /// </summary>
    private IEnumerator delayedPopupDialog;
    private bool confirmDialogVisible;
    /// <summary>
    /// When true, a server popup coroutine may replace the visible dialog instead of waiting for it
    /// to close.
    /// </summary>
    private bool confirmDialogResultFail;
    /// <summary>
    /// Time scale to restore on close. The value -1 means opening the dialog did not change the
    /// scale, so closing it leaves the scale alone.
    /// </summary>
    private float confirmDialogRestoreTimeScale;
    private DialogCallBack confirmDialogYesCallback, confirmDialogNoCallback;

    private delegate void DialogCallBack();

    /// <summary>
    /// startInit must run before startStep, because subclass steps use textResInstance and the
    /// dialog fields it sets up. isInit skips endStep, since no earlier step exists.
    /// </summary>
    protected virtual void Start()
    {
        setGameConnectionEventHandler(true);
        startInit();
        startStep(step, true);
    }
    protected virtual void OnDestroy()
    {
        // Detaches from the shared GameConnectionEvent so it stops calling this destroyed
        // component.
        setGameConnectionEventHandler(false);
    }
    protected virtual void Update()
    {
        // While the dialog is open it takes all input, and Escape counts as No. The callback is
        // taken first and called after the close, so it runs with the time scale already restored
        // and may open a new dialog.
        if (confirmDialogVisible)
        {
            DialogCallBack callback = null;
            if (confirmYesButton.GetButtonPress())
            {
                callback = confirmDialogYesCallback;
                setConfirmDialogVisibleOff();
            }
            else if (confirmNoButton.GetButtonPress() || Input.GetKeyDown(KeyCode.Escape))
            {
                callback = confirmDialogNoCallback;
                setConfirmDialogVisibleOff();
            }

            if (callback != null)
                callback();
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Outside a dialog, Escape opens a paused quit prompt with a No button. It uses text
            // 50, or text 115 under the PAY_CM pay method, and Yes calls Application.Quit.
            int exitGameMessageIndex = 50;
            if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM)
                exitGameMessageIndex = 115;

            setConfirmDialogVisibleOn(textResInstance.defLang[POPUP_NAME_GROUP_ID][exitGameMessageIndex], true, false, true, Application.Quit, null);
        }

        // Moves the pending popup on by one frame. When MoveNext returns false the slot is freed
        // for the next event.
        if (delayedPopupDialog != null && !delayedPopupDialog.MoveNext())
            delayedPopupDialog = null;
    }

    void setGameConnectionEventHandler(bool flag)
    {
        // Without a connection singleton nothing is hooked up, and unhooking does nothing.
        if (GameConnectionEvent.Instance == null)
            return;

        if (flag)
        {
            GameConnectionEvent.Instance.checkGameStatusEvent += onCheckGameStatus;
            GameConnectionEvent.Instance.resultStateEvent += onGameConnectionResultState;
        }
        else
        {
            GameConnectionEvent.Instance.checkGameStatusEvent -= onCheckGameStatus;
            GameConnectionEvent.Instance.resultStateEvent -= onGameConnectionResultState;
        }
    }


    public virtual void startInit()
    {
        // Captured before any setDialogText call overwrites the label.
        dialogTestLengthStr = dialogTextLine.text;
        dialogOff();
        confirmDialogTestStr = confirmDialogText.text;
        textResInstance = TextResLang.findTextResInstance(textRes);
    }

    /// <summary>
    /// Overrides call this first, so step and stepRealTime are current before their switch. endStep
    /// runs while step still holds the old value, because the assignment comes after it.
    /// </summary>
    public virtual void startStep(int newStep, bool isInit = false)
    {
        if (!isInit)
            endStep();
        step = newStep;
        stepRealTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Empty hook that subclasses override to tear down the step being left.
    /// </summary>
    public virtual void endStep()
    {

    }

    public void startNextStep()
    {
        startStep(step + 1);
    }

    public bool waitPressToNextStep()
    {
        // Clicks are ignored while the confirm dialog is open, so answering it does not also
        // advance. Returns true only on the frame that advanced.
        if (!confirmDialogVisible && Input.GetMouseButtonDown(0))
        {
            startNextStep();
            return true;
        }

        return false;
    }
    
    protected virtual System.Collections.Generic.IEnumerable<Animation> enumAnimation()
    {
        // By default nothing is yielded, so syncPlay does nothing unless a subclass lists its
        // actors.
        yield break;
    }

    protected void syncPlay(string animName)
    {
        foreach (Animation anim in enumAnimation())
        {
            // Null actors and actors without the clip are skipped, so a clip can exist on only
            // some actors.
            if(anim != null && anim[animName] != null)
                anim.Play(animName);
        }
    }

    public void dialogOn(Texture2D protraitTex, string dialogText)
    {
        // A null portrait hides the portrait frame, so the line shows without a face.
        if (protraitTex != null)
        {
            protraitGuiTexture.texture = protraitTex;
            protraitRoot.gameObject.SetActiveRecursively(true);
        }
        else
        {
            protraitRoot.gameObject.SetActiveRecursively(false);
        }

        DialogMenu.setDialogText(dialogTextLine, dialogTestLengthStr, dialogText);
        dialogRoot.gameObject.SetActiveRecursively(true);
    }

    public void dialogOff()
    {
        protraitRoot.gameObject.SetActiveRecursively(false);
        dialogRoot.gameObject.SetActiveRecursively(false);
    }

    protected void holdButtonFastForward()
    {
        // Only the press frame is checked, so speed stays at 5x after release until
        // endHoldFastForward sets it back to 1.
        if (!confirmDialogVisible && Input.GetMouseButtonDown(0))
            Time.timeScale = 5.0f;
    }

    protected void endHoldFastForward()
    {
        Time.timeScale = 1.0f;
    }

	
	protected void OnCutSceneEnd()
	{
		// Shows end text 11 without pausing and hides both buttons, so only Escape can close it,
		// and Escape has no callback. The event is then fired and its handlers dropped.
		setConfirmDialogVisibleOn(textResInstance.defLang[POPUP_NAME_GROUP_ID][11], false, false, false, null, null);
		confirmYesButton.gameObject.active = false;
		confirmNoButton.gameObject.active = false;
		
		if(cutSceneEndEvent != null)
			cutSceneEndEvent();
		
		cutSceneEndEvent = null;
	}
	
    /// <summary>
    /// Closing any open dialog first restores its saved scale. For example, if a paused dialog
    /// holds 0 with 1 saved, this close sets 1 again, so the new dialog saves 1 and not 0.
    /// </summary>
    void setConfirmDialogVisibleOn(string statusCodeText, bool confirmNoButtonEnable, bool isResultFail, bool paused, DialogCallBack yesCallback, DialogCallBack noCallback)
    {
        setConfirmDialogVisibleOff();

        confirmDialogVisible = true;
        DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
        confirmNoButton.SetEnable(confirmNoButtonEnable);
        confirmDialogResultFail = isResultFail;
        if (paused)
        {
            confirmDialogRestoreTimeScale = Time.timeScale;
            Time.timeScale = 0.0f;
        }
        else
        {
            confirmDialogRestoreTimeScale = -1.0f;
        }
        confirmDialogYesCallback = yesCallback;
        confirmDialogNoCallback = noCallback;

        confirmBackground.gameObject.SetActiveRecursively(true);
    }

    void setConfirmDialogVisibleOff()
    {
        // The guard keeps a second close from restoring a stale saved scale.
        if (!confirmDialogVisible)
            return;

        confirmDialogVisible = false;
        confirmBackground.gameObject.SetActiveRecursively(false);
        confirmDialogResultFail = false;
        if (confirmDialogRestoreTimeScale >= 0.0f)
            Time.timeScale = confirmDialogRestoreTimeScale;
    }

    void onCheckGameStatus(bool result, string statusCode)
    {
        // The result flag is unused. The coroutine is stepped once right away, so the popup opens
        // in the same frame when no dialog blocks it.
        if (delayedPopupDialog == null)
        {
            delayedPopupDialog = checkGameStatusDialog(result, statusCode);
            if (!delayedPopupDialog.MoveNext())
                delayedPopupDialog = null;
        }
    }

    IEnumerator checkGameStatusDialog(bool result, string statusCode)
    {
        string statusCodeText;
        // Each known status code maps to its own popup text, and any other code, including null,
        // falls back to text 3.
        if (statusCode == "-1")
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
        else if (statusCode == "-2")
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][4];
        else if (statusCode == "-3")
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][56];
        else if (statusCode == "-4")
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][57];
        else if (statusCode == "-99")
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][60];
        else
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];

        while (true)
        {
            // Waits frame by frame while another dialog is open, unless that dialog is flagged as
            // replaceable. It then opens a paused popup whose Yes goes back to the login scene.
            if (!confirmDialogVisible || confirmDialogResultFail)
            {
                setConfirmDialogVisibleOn(statusCodeText, false, false, true, goReloginScene, null);
                break;
            }
            yield return null;
        }
    }

    void onGameConnectionResultState(GameConnection.ResultState resultState)
    {
        // Busy and finished are not errors, so they create no coroutine. The matching switch cases
        // below are never reached from here.
        if (resultState == GameConnection.ResultState.STATE_BUSY
            || resultState == GameConnection.ResultState.STATE_FINISHED)
        {
            return;
        }

        if (delayedPopupDialog == null)
        {
            delayedPopupDialog = gameConnectionResultStateDialog(resultState);
            if (!delayedPopupDialog.MoveNext())
                delayedPopupDialog = null;
        }
    }

    IEnumerator gameConnectionResultStateDialog(GameConnection.ResultState resultState)
    {
        bool retryDialog = false;
        string statusCodeText;
        // Only a network error shows the No button. In every case Yes reconnects, while No, or
        // Escape even when No is hidden, goes back to the login scene.
        switch (resultState)
        {
            case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
                statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
                break;
            case GameConnection.ResultState.STATE_BUSY:
            case GameConnection.ResultState.STATE_FINISHED:
                yield break;
            case GameConnection.ResultState.STATE_NETWORK_ERROR:
                statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][6];
                retryDialog = true;
                break;
            default:
                statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];
                break;
        }

        while (true)
        {
            if (!confirmDialogVisible || confirmDialogResultFail)
            {
                setConfirmDialogVisibleOn(statusCodeText, retryDialog, false, true, resumeGameConnection, goReloginScene);
                break;
            }
            yield return null;
        }
    }

    void goReloginScene()
    {
        // Forces normal speed before leaving. The close may have restored a scale such as 5x
        // fast-forward or 0.
        Time.timeScale = 1.0f;
        GameConnectionEvent.Instance.relogin();
        Application.LoadLevel("Rfo_chi_begin");
    }

    void resumeGameConnection()
    {
        GameConnectionEvent.Instance.reconnect();
    }
}
