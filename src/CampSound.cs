/*
 * Forwards camp screen sounds and camp state changes to GlobalSoundManager.instance. Awake keeps
 * the first instance in a static field. Unlike the battle forwarder, nothing here starts the camp
 * sound on its own, so StartCamp must be called. FormLine and YesSir play only on a 15 percent
 * roll.
 */
using UnityEngine;

public class CampSound : MonoBehaviour
{
    public static CampSound instance;

    /// <summary>
    /// Camp pages by the id that GlobalSoundManager.SetCampState takes.
    /// </summary>
    public enum State
    {
        ARMY,
        ARMORY,
        BARACKS,
        CAREER,
        MAP,
    }

    /// <summary>
    /// The music state of the campaign's end screens: SetCampState's end-game music.
    /// </summary>
    public static class Campaign_military_01_state
    {
        /// <summary>
        /// 5 is the id for which SetCampState schedules SetEndGame.
        /// </summary>
        public const int camp_basic = 5;
    }

    private void Awake()
    {
        if (instance == null) instance = this;
    }

    public void StartCamp()
    {
        GlobalSoundManager.instance.InitCamp();
    }

    public void Click()
    {
        GlobalSoundManager.instance.PlayClickEffect();
    }

    public void Paper()
    {
        GlobalSoundManager.instance.PlayPaperEffect();
    }

    public void FormLine()
    {
        // Random.value lies in 0 to 1, so about one call in seven plays. The manager then also
        // drops form-line requests made within 5 real seconds of the last one.
        if (Random.value < 0.15f)
        {
            GlobalSoundManager.instance.PlayFormLineEffect();
        }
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
        if (Random.value < 0.15f)
        {
            GlobalSoundManager.instance.PlayYesSirEffect();
        }
    }

    public void StartBattle()
    {
        GlobalSoundManager.instance.PlayStartBattleEffect();
    }

    public void SelectUnit()
    {
        GlobalSoundManager.instance.PlaySelectUnitEffect();
    }

    /// <summary>
    /// Ids 0 to 5 each schedule a different ambience or music change after a 2 s dip. Any other id
    /// only dips the volumes.
    /// </summary>
    public void SetState(int id)
    {
        GlobalSoundManager.instance.SetCampState(id);
    }
}
