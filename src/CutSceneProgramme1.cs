/*
 * Plays a fixed six-step cut scene. Step 0 waits one real second. Steps 1, 3 and 4 show a dialogue
 * line and wait for a click. Step 2 plays clip s2 on every actor and speeds up on click. Step 5
 * ends the scene. Update decides when to advance, startStep sets up the step entered and endStep
 * tears down the one left. Update never leaves step 2, so an outside startNextStep, such as
 * CutSceneEvent.stepProceed, has to end it. The IStoreAssetPath members report a finished load
 * with nothing to load.
 */
using System.Collections;
using UnityEngine;

public class CutSceneProgramme1 : CutSceneProgramme, IStoreAssetPath
{
    public Animation cameraPivot;
    public Animation mainChar;
    public Animation mob1;
    public Animation[] mobOthers;
    public ResourcesLoadedInlineTexture2D mainCharProtrait;
    public ResourcesLoadedInlineTexture2D mobProtrait;

    /// <summary>
    /// Step 0 has no case, so nothing shows while its timer runs.
    /// </summary>
    public override void startStep(int newStep, bool isInit)
    {
        base.startStep(newStep, isInit);
        switch (step)
        {
            case 1:
                dialogOn(mainCharProtrait.getResLoaded(), textResInstance.defLang[CUTSCENE_NAME_GROUP_ID][1]);
                break;
            case 2:
                syncPlay("s2");
                break;
            case 3:
                dialogOn(mobProtrait.getResLoaded(), textResInstance.defLang[CUTSCENE_NAME_GROUP_ID][2]);
                break;
            case 4:
                dialogOn(mainCharProtrait.getResLoaded(), textResInstance.defLang[CUTSCENE_NAME_GROUP_ID][3]);
                break;
            case 5:
                OnCutSceneEnd();
                break;
        }
    }

    public override void endStep()
    {
        // step still holds the step being left here. Leaving step 2 resets the 5x fast-forward to
        // normal speed.
        switch (step)
        {
            case 1:
                dialogOff();
                break;
            case 2:
                endHoldFastForward();
                break;
            case 3:
                dialogOff();
                break;
            case 4:
                dialogOff();
                break;
        }

        base.endStep();
    }

    protected override System.Collections.Generic.IEnumerable<Animation> enumAnimation()
    {
        // Null entries, including empty mobOthers slots, are skipped by syncPlay.
        yield return cameraPivot;
        yield return mainChar;
        yield return mob1;
        foreach (Animation mob in mobOthers)
            yield return mob;
    }


    protected override void Update()
    {
        base.Update();
        switch (step)
        {
            case 0:
                // Real time is used, so the one-second wait holds at any time scale.
                if ((Time.realtimeSinceStartup - stepRealTime) >= 1.0f)
                    startNextStep();
                break;
            case 1:
                waitPressToNextStep();
                break;
            case 2:
                holdButtonFastForward();
                break;
            case 3:
                waitPressToNextStep();
                break;
            case 4:
                waitPressToNextStep();
                break;
        }
    }

    #region IStoreAssetPath implementation

    /// <summary>
    /// Nothing is loaded: loadRes ends at once and the status calls report a finished, successful
    /// load.
    /// </summary>
    public IEnumerator loadRes()
    {
        yield break;
    }

    public void freeRes()
    {
    }

    public void addLoadResRefCount()
    {
    }

    public bool isLoadResSuccess()
    {
        return true;
    }

    public bool isLoadResFinish()
    {
        return true;
    }

    public bool isLoadResInProgress()
    {
        return false;
    }

    #endregion
}
