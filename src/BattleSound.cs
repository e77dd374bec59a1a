/*
 * Forwards this scene's sound requests to GlobalSoundManager.instance. Awake stores the first
 * BattleSound in a static field, and Start tells the manager to begin its battle sound setup.
 * Every other method is a one-line pass-through to one manager call.
 */
using UnityEngine;

public class BattleSound : MonoBehaviour
{
    public static BattleSound instance;

    private void Awake()
    {
        if(instance == null) instance = this;
    }

    private void Start()
    {
        GlobalSoundManager.instance.InitBattle();
    }

    /// <summary>
    /// Despite its name, this stops the music and fades out the ambience. The start-battle effect
    /// is played by StartBattleSound.
    /// </summary>
    public void StartBattle()
    {
        GlobalSoundManager.instance.StopMusicInBattle();
    }

    public void Click()
    {
        GlobalSoundManager.instance.PlayClickEffect();
    }

    public void Paper()
    {
        GlobalSoundManager.instance.PlayPaperEffect();
    }

    public void SelectBattle()
    {
        GlobalSoundManager.instance.PlaySelectBattleEffect();
    }

    public void Money()
    {
        GlobalSoundManager.instance.PlayMoneyEffect();
    }

    public void HeavySwitch()
    {
        GlobalSoundManager.instance.PlayHeavySwitchEffect();
    }

    public void YesSir()
    {
        GlobalSoundManager.instance.PlayYesSirEffect();
    }

    public void StartBattleSound()
    {
        GlobalSoundManager.instance.PlayStartBattleEffect();
    }

    public void PlayVictory()
    {
        GlobalSoundManager.instance.PlayVictoryBattle();
    }

    public void PlayDefeat()
    {
        GlobalSoundManager.instance.PlayDefeatBattle();
    }
}
