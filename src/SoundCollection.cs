/*
 * Defines serializable groups of unit clips and a component that returns the clip for an
 * EUnitSounds value. Each frame the component moves a shared tagged listener to where the camera's
 * view direction meets a horizontal plane.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UnitSoundCommands
{
    public AudioClip walk;
    public AudioClip run;
}
[System.Serializable]
public class UnitSoundMovement
{
    public AudioClip walkCavalry;
    public AudioClip walkInfantry;
    public AudioClip walkArtillery;
    public AudioClip runCavalry;
    public AudioClip runInfantry;
}
[System.Serializable]
public class UnitSoundAttack
{
    public AudioClip attackCavalry;
    public AudioClip attackInfanty;
    public AudioClip attackArtillery;
    public AudioClip meleeCavalry;
    public AudioClip meleeInfantry;
}

[RequireComponent(typeof(AudioSource))]
public class SoundCollection : MonoBehaviour
{
    public UnitSoundCommands commands;
    public UnitSoundMovement movement;
    public UnitSoundAttack attack;

    /// <summary>
    /// Shared by all instances and looked up by the SoundListener tag on an instance's first
    /// Update; SetListenerPosition needs it to have been found.
    /// </summary>
    static GameObject listener;
    bool firstUpdate = true;

    /// <summary>
    /// Values not listed fall through, log an error and return null.
    /// </summary>
    public AudioClip GetSound(EUnitSounds esound)
    {
        switch (esound)
        {
            case EUnitSounds.CmdRun: return commands.run;
            case EUnitSounds.CmdWalk: return commands.walk;

            case EUnitSounds.WalkArtillery: return movement.walkArtillery;
            case EUnitSounds.WalkCavalry: return movement.walkCavalry;
            case EUnitSounds.WalkInfantry: return movement.walkInfantry;
            case EUnitSounds.RunCavalry: return movement.runCavalry;
            case EUnitSounds.RunInfantry: return movement.runInfantry;

            case EUnitSounds.MeleeCavalry: return attack.meleeCavalry;
            case EUnitSounds.MeleeInfantry: return attack.meleeInfantry;
            case EUnitSounds.AttackCavalry: return attack.attackCavalry;
            case EUnitSounds.AttackInfantry: return attack.attackInfanty;
            case EUnitSounds.AttackArtillery: return attack.attackArtillery;


        }
        Debug.LogError("wrong sound ID");
        return null;
    }
    public static void SetListenerPosition(Vector3 pos)
    {
        listener.transform.position = pos;
    }

    void FindListener()
    {
        if (listener == null)
        {
            listener = GameObject.FindGameObjectWithTag("SoundListener");
        }
    }

    void Update()
    {
        if (firstUpdate)
        {
            FindListener();
            firstUpdate = false;
        }
        SetListenerByCameraDirection();
    }

    public void SetListenerByCameraDirection()
    {
        var camT = RuntimeVars.sceneCamera.transform;
        Vector3 camPos = camT.position;
        Vector3 camForwardPoint = camPos + camT.forward;

        Vector3 planeUp = new Vector3(0, 1, 0);
        Vector3 planePos = new Vector3(0, 7, 0);

        // Ray-plane intersection with the plane y = 7, where distance = (7 - camera y) / forward
        // y. A camera at y 27 with forward y -0.5 gives 40, placing the listener 40 units along
        // the view direction at y 7.
        float distance = Vector3.Dot(planeUp, planePos - camPos) / Vector3.Dot(planeUp, camForwardPoint - camPos);
        Vector3 intersectionPoint = camPos + distance * (camForwardPoint - camPos);

        SoundCollection.SetListenerPosition(intersectionPoint);
    }
}
