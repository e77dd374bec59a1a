/*
 * Forwards lobby sounds to GlobalSoundManager.instance. Awake keeps the first instance in a static
 * field. Start asks the manager to start the lobby music and ambience, fading out any earlier
 * scene's sound first unless nothing has played yet. SetState passes a lobby page id straight to
 * SetLobbyState.
 */
using UnityEngine;

public class LobbySound : MonoBehaviour
{
    public static LobbySound instance;

    //----------------------------------------------------------------------
    private void Awake()
    {
        if (instance == null) instance = this;
    }

    //----------------------------------------------------------------------
    public void Click()
    {
        GlobalSoundManager.instance.PlayClickEffect();
    }

    //----------------------------------------------------------------------
    public void Paper()
    {
        GlobalSoundManager.instance.PlayPaperEffect();
    }

    //----------------------------------------------------------------------
    public void SelectBattle()
    {
        GlobalSoundManager.instance.PlaySelectBattleEffect();
    }

    //----------------------------------------------------------------------
    public void StartBattle()
    {
        GlobalSoundManager.instance.PlayStartBattleEffect();
    }

    //----------------------------------------------------------------------
    private void Start()
    {
        GlobalSoundManager.instance.InitLobby();
    }

    //----------------------------------------------------------------------
    public void SetState(int id)
    {
        // Ids 0, 1 and 2 pick music only, music with ambience, or ambience with the delayed voice
        // clip. Any other id changes nothing.
        GlobalSoundManager.instance.SetLobbyState(id);
    }
}
