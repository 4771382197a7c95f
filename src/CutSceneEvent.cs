/*
 * Keeps references for a cut scene actor. Awake makes the idle1h clip loop, and the private
 * methods play a clip, show or hide the weapon hierarchy, or move the linked CutSceneProgramme on
 * by one step.
 */
using UnityEngine;

public class CutSceneEvent : MonoBehaviour
{
    public Animation unitAnimComponent;
    public Transform weapon;
    public Transform cameraPivot;
    public CutSceneProgramme cutSceneProgramme;
	
    void Awake()
    {
        if(unitAnimComponent != null && unitAnimComponent["idle1h"] != null)
            {
            unitAnimComponent["idle1h"].wrapMode = WrapMode.Loop;
            }
    }

    void Play(string animName)
    {
        unitAnimComponent.Play(animName);
    }

    void ShowWeapon(bool weaponShowFlag)
    {
        if(weapon != null)
            weapon.gameObject.SetActiveRecursively(weaponShowFlag);
    }

    /// <summary>
    /// The int argument is ignored, so every call moves exactly one step.
    /// </summary>
    void stepProceed(int s)
    {
        if(cutSceneProgramme != null)
        {
            cutSceneProgramme.startNextStep();
        }
    }
}
