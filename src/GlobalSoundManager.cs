/*
 * Plays the music, ambient, voice and one-shot effect sounds of the lobby, camp and battle screens
 * from one object that persists across scenes. Each state change sets target volumes and a fade
 * speed and resets the fade clock. Update then calls FadeSources every frame, which lerps the
 * music, first ambient and voice sources toward those targets scaled by the SoundController
 * levels. Clip swaps wait on Invoke by method name or, for battle, on the initBattleSound flag
 * polled in Update. InitCamp, SetCampState, InitBattle, InitLobby and SetLobbyState first call
 * CancelInvoke, so the latest request replaces a pending delayed switch.
 */
using UnityEngine;

public class GlobalSoundManager : MonoBehaviour
{
    /// <summary>
    /// The camp, battle and lobby forwarders reach the manager through this field.
    /// </summary>
    public static GlobalSoundManager instance;

    /// <summary>
    /// Real time at which the last form-line effect played. It starts at 0.
    /// </summary>
    private float lastFormLineTime;

    /// <summary>
    /// InitCamp and InitLobby fade out first only when this is not NOTHING. InitBattle branches on
    /// CAMP and LOBBY.
    /// </summary>
    private eSoundState state;
    /// <summary>
    /// Fade progress passed to Mathf.Lerp as t. Each state change resets it to 0, and Update grows
    /// it by real seconds times fadeTime; for example, 10 s at fadeTime 0.01 gives 0.1.
    /// </summary>
    private float time;
    /// <summary>
    /// Grows by 0.01 per frame, but only while Time.timeScale is 0. It gates the deferred
    /// InitBattleSound.
    /// </summary>
    private float internalTime;

    #region Variables

    #region Audio sources
    [Header("AudioSources")]
    [SerializeField]
    private AudioSource musicSource;
    /// <summary>
    /// Inspector volume of the music source, captured in Start. It is used as the full music
    /// target.
    /// </summary>
    private float initialMusicVolume;
    /// <summary>
    /// Target music volume before scaling by SoundController.musicLevel. It starts at 0.
    /// </summary>
    private float musicVolume;


    [SerializeField]
    private AudioSource ambientSource1;
    /// <summary>
    /// Inspector volume of the first ambient source, captured in Start and used as its normal
    /// target.
    /// </summary>
    private float initialAmbient1Volume;
    /// <summary>
    /// Target ambient volume before scaling by SoundController.volumeLevel.
    /// </summary>
    private float ambient1Volume;

    [SerializeField]
    private AudioSource ambientSource2;

    [SerializeField]
    private AudioSource voiceSource;
    /// <summary>
    /// Inspector voice volume, captured in Start. SetLobbyState case 2 restores it.
    /// </summary>
    private float initialVoiceVolume;
    /// <summary>
    /// Target voice volume before scaling by SoundController.volumeLevel. It starts at 0.
    /// </summary>
    private float voiceVolume;

    /// <summary>
    /// Carries all one-shot effects. Its volume is set straight to SoundController.volumeLevel,
    /// with no fade.
    /// </summary>
    [SerializeField]
    private AudioSource eventSource;
    #endregion

    #region Ambient
    [SerializeField]
    [Header("Ambient")]
    private AudioClip lobby;
    [SerializeField]
    private AudioClip army;
    [SerializeField]
    private AudioClip armory;
    [SerializeField]
    private AudioClip academy;
    [SerializeField]
    private AudioClip career;
    #endregion

    #region Musics
    [Header("Music")]
    [SerializeField]
    private AudioClip[] musicLobby;
    [SerializeField]
    private AudioClip[] musicCamp;
    [SerializeField]
    private AudioClip[] musicDeployment;
    [SerializeField]
    private AudioClip[] victory;
    [SerializeField]
    private AudioClip[] defeat;
    [SerializeField]
    private AudioClip endGame;
    #endregion

    #region Effects
    [Header("Effects")]
    [SerializeField]
    private AudioClip[] click;
    [SerializeField]
    private AudioClip[] inBattleNotification;
    [SerializeField]
    private AudioClip[] paper;
    [SerializeField]
    private AudioClip[] selectBattle;
    [SerializeField]
    private AudioClip[] formLine;
    [SerializeField]
    private AudioClip[] startBattle;
    [SerializeField]
    private AudioClip[] yesSir;
    [SerializeField]
    private AudioClip[] money;
    [SerializeField]
    private AudioClip[] heavySwitch;
    [SerializeField]
    private AudioClip[] selectUnit;
    #endregion

    #region Voices
    [Header("Voice")]
    [SerializeField]
    private AudioClip lincolnJefferson;
    #endregion


    #endregion

    #region Properties

    /// <summary>
    /// Each clip property returns a random element of its array, for example index 0, 1 or 2 for
    /// three clips, since the int Random.Range excludes its maximum. An empty array returns null.
    /// </summary>
    private AudioClip MusicLobby
    {
        get
        {
            if (musicLobby.Length > 0) return musicLobby[Random.Range(0, musicLobby.Length)];
            return null;
        }
    }

    private AudioClip MusicCamp
    {
        get
        {
            if (musicCamp.Length > 0) return musicCamp[Random.Range(0, musicCamp.Length)];
            return null;
        }
    }

    private AudioClip MusicDeployment
    {
        get
        {
            if (musicDeployment.Length > 0) return musicDeployment[Random.Range(0, musicDeployment.Length)];
            return null;
        }
    }

    private AudioClip Victory
    {
        get
        {
            if (victory.Length > 0) return victory[Random.Range(0, victory.Length)];
            return null;
        }
    }

    private AudioClip Defeat
    {
        get
        {
            if (defeat.Length > 0) return defeat[Random.Range(0, defeat.Length)];
            return null;
        }
    }

    private AudioClip Click
    {
        get
        {
            if (click.Length > 0) return click[Random.Range(0, click.Length)];
            return null;
        }
    }

    private AudioClip InBattleNotification
    {
        get
        {
            if (inBattleNotification.Length > 0) return inBattleNotification[Random.Range(0, inBattleNotification.Length)];
            return null;
        }
    }

    private AudioClip Paper
    {
        get
        {
            if (paper.Length > 0) return paper[Random.Range(0, paper.Length)];
            return null;
        }
    }

    private AudioClip SelectBattle
    {
        get
        {
            if (selectBattle.Length > 0) return selectBattle[Random.Range(0, selectBattle.Length)];
            return null;
        }
    }

    private AudioClip FormLine
    {
        get
        {
            if (formLine.Length > 0) return formLine[Random.Range(0, formLine.Length)];
            return null;
        }
    }

    private AudioClip StartBattle
    {
        get
        {
            if (startBattle.Length > 0) return startBattle[Random.Range(0, startBattle.Length)];
            return null;
        }
    }

    private AudioClip YesSir
    {
        get
        {
            if (yesSir.Length > 0) return yesSir[Random.Range(0, yesSir.Length)];
            return null;
        }
    }

    private AudioClip Money
    {
        get
        {
            if (money.Length > 0) return money[Random.Range(0, money.Length)];
            return null;
        }
    }

    private AudioClip HeavySwitch
    {
        get
        {
            if (heavySwitch.Length > 0) return heavySwitch[Random.Range(0, heavySwitch.Length)];
            return null;
        }
    }

    private AudioClip SelectUnit
    {
        get
        {
            if (selectUnit.Length > 0) return selectUnit[Random.Range(0, selectUnit.Length)];
            return null;
        }
    }

    #endregion

    //----------------------------------------------------------------------

    public static void Init()
    {
        // Loads the manager prefab from Resources and spawns it. Its Awake then fills instance.
        var prefab = Resources.Load<GameObject>("Prefabs/GlobalSoundManager");
        Instantiate(prefab);
    }

    private bool initBattleSound;

    [SerializeField]
    private float fadeTime = 0.01f;
    //----------------------------------------------------------------------
    #region Unity calls
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        } else
        {
            Debug.LogError("Duplicated Sound manager");
        }
        // Keeps the manager across scene loads, so music and running fades carry over between
        // scenes.
        DontDestroyOnLoad(gameObject);

        state = eSoundState.NOTHING;
        // Level changes set the source volumes at once, bypassing the fade.
        SoundController.OnMusicLevelChanged += OnMusicLevelChanged;
        SoundController.OnVolumeLevelChanged += OnVolumeLevelChanged;
    }

    private void OnMusicLevelChanged(float oldValue, float newValue)
    {
        // Both arguments are ignored; the current level is read back from SoundController.
        musicSource.volume = musicVolume*SoundController.musicLevel;
    }

    private void OnVolumeLevelChanged(float oldValue, float newValue)
    {
        voiceSource.volume = voiceVolume * SoundController.volumeLevel;
        ambientSource1.volume = ambient1Volume * SoundController.volumeLevel;
        eventSource.volume = SoundController.volumeLevel;
    }

    private void Start()
    {
        initialMusicVolume = musicSource.volume;
        // musicVolume is still 0 here, so music starts silent until a state method raises the
        // target.
        musicSource.volume = musicVolume * SoundController.musicLevel;

        initialAmbient1Volume = ambientSource1.volume;
        ambientSource1.volume = initialAmbient1Volume * SoundController.volumeLevel;

        initialVoiceVolume = voiceSource.volume;
        voiceSource.volume = voiceVolume * SoundController.volumeLevel;
        eventSource.volume = SoundController.volumeLevel;
    }
    #endregion

    #region Effects
    public void PlayClickEffect()
    {
        // PlayOneShot lets effects overlap on the one event source instead of replacing its clip.
        eventSource.PlayOneShot(Click);
    }

    public void PlayInBattleNotificationEffect()
    {
        // Plays at 0.2 of the event source volume.
        eventSource.PlayOneShot(InBattleNotification, 0.2f);
    }

    public void PlayPaperEffect()
    {
        eventSource.PlayOneShot(Paper);
    }

    public void PlaySelectBattleEffect()
    {
        eventSource.PlayOneShot(SelectBattle);
    }

    public void PlayStartBattleEffect()
    {
        eventSource.PlayOneShot(StartBattle);
    }

    public void PlayFormLineEffect()
    {
        // Drops a request made within 5 real seconds of the last one. Since the field starts at 0,
        // requests in the first 5 s after startup are dropped too.
        if(Time.realtimeSinceStartup - lastFormLineTime < 5)
        {
            return;
        }
        lastFormLineTime = Time.realtimeSinceStartup;
        eventSource.PlayOneShot(FormLine, 0.5f);
    }

    public void PlayYesSirEffect()
    {
        eventSource.PlayOneShot(YesSir);
    }

    public void PlayMoneyEffect()
    {
        eventSource.PlayOneShot(Money);
    }

    public void PlayHeavySwitchEffect()
    {
        eventSource.PlayOneShot(HeavySwitch);
    }

    public void PlaySelectUnitEffect()
    {
        eventSource.PlayOneShot(SelectUnit);
    }
    #endregion

    #region Sources
    /// <summary>
    /// Moves each fading source a fraction time of its remaining gap toward its target. Mathf.Lerp
    /// clamps t to 0..1 and t grows every frame, so a source reaches its target at the latest when
    /// t hits 1, which is after 100 real seconds at fadeTime 0.01. It gets there much sooner in
    /// practice, because each frame starts from the already moved volume.
    /// </summary>
    private void FadeSources(float time)
    {
        //Fade ambient 1
        if (ambient1Volume != ambientSource1.volume)
        {
            ambientSource1.volume = Mathf.Lerp(ambientSource1.volume, ambient1Volume * SoundController.volumeLevel,
                time);
        }

        //Fade voice
        float targetValue = voiceVolume * SoundController.volumeLevel;
        if (targetValue != voiceSource.volume)
        {
            voiceSource.volume = Mathf.Lerp(voiceSource.volume, targetValue, time);
        }

        //Fade music
        targetValue = musicVolume * SoundController.musicLevel;
        if (targetValue != musicSource.volume)
        {
            musicSource.volume = Mathf.Lerp(musicSource.volume, targetValue, time);
        }
    }

    #endregion

    #region Camp
    public void InitCamp()
    {
        // Drops any pending delayed switch, such as a camp or lobby clip change.
        CancelInvoke();

        voiceSource.Stop();

        // Starting from NOTHING, no camp setup happens at all. Otherwise music and ambience fade
        // toward silence at the faster 0.1 speed for 2 s before InitCampLogic swaps the clips.
        if (state != eSoundState.NOTHING)
        {
            musicVolume = 0;
            ambient1Volume = 0;
            fadeTime = 0.1f;
            time = 0;
            state = eSoundState.CAMP;
            Invoke("InitCampLogic", 2f);
        }
    }

    /// <summary>
    /// Loops a random camp track with a 0.1 target and starts the army ambience. It then sets the
    /// state to LOBBY, not CAMP, which changes how InitBattle treats the voice.
    /// </summary>
    private void InitCampLogic()
    {
        musicSource.clip = MusicCamp;
        musicSource.loop = true;
        musicSource.Play();
        musicVolume = 0.1f;

        ambientSource1.loop = true;
        SetArmy();
        state = eSoundState.LOBBY;
    }

    /// <summary>
    /// Dips the ambience to 0 and the music to 0.05, then after 2 s the invoked method changes the
    /// ambience or music. Ids outside 0 to 5 only dip and schedule nothing.
    /// </summary>
    public void SetCampState(int id)
    {
        CancelInvoke();

        fadeTime = 0.1f;

        ambient1Volume = 0f;
        musicVolume = 0.05f;

        time = 0;
        switch (id)
        {
            case 0:
                // Invoke finds the method by its name string at run time, so renaming a Set method
                // breaks these calls without a compile error.
                Invoke("SetArmy", 2);
                break;

            case 1:
                Invoke("SetArmory", 2);
                break;

            case 2:
                Invoke("SetAcademy", 2);
                break;

            case 3:
                Invoke("SetCareer", 2);
                break;
            // Battle
            case 4:
                Invoke("SetBattle", 2);
                break;

            case 5:
                Invoke("SetEndGame", 2);
                break;
        }
    }

    /// <summary>
    /// Stops the ambience and loops the end-game track at full music volume.
    /// </summary>
    private void SetEndGame()
    {
        time = 0;
        fadeTime = 0.01f;

        ambient1Volume = 0f;
        ambientSource1.Stop();

        musicSource.clip = endGame;
        musicSource.loop = true;
        musicSource.Play();
        musicVolume = initialMusicVolume;
    }

    private void SetArmy()
    {
        time = 0;
        fadeTime = 0.01f;
        ambient1Volume = initialAmbient1Volume;
        ambientSource1.clip = army;
        ambientSource1.loop = true;
        // Uses the float Random.Range, so a 60 s clip starts anywhere between 0 and 30 s.
        ambientSource1.time = Random.Range(0, army.length / 2);
        ambientSource1.Play();
    }

    private void SetArmory()
    {
        time = 0;
        fadeTime = 0.01f;
        ambient1Volume = initialAmbient1Volume;
        ambientSource1.clip = armory;
        ambientSource1.loop = true;
        ambientSource1.time = Random.Range(0, armory.length / 2);
        ambientSource1.Play();
    }

    /// <summary>
    /// Fades at half the usual speed. It uses a quiet 0.05 ambience and raises the music to 0.2
    /// instead of leaving it dipped.
    /// </summary>
    private void SetCareer()
    {
        time = 0;
        fadeTime = 0.005f;
        ambient1Volume = 0.05f;
        musicVolume = 0.2f;
        ambientSource1.clip = career;
        ambientSource1.loop = true;
        ambientSource1.time = Random.Range(0, career.length / 2);
        ambientSource1.Play();
    }

    private void SetAcademy()
    {
        time = 0;
        fadeTime = 0.01f;
        ambient1Volume = initialAmbient1Volume;
        ambientSource1.clip = academy;
        ambientSource1.loop = true;
        ambientSource1.time = Random.Range(0, academy.length / 2);
        ambientSource1.Play();
    }

    /// <summary>
    /// Used for id 4: silences the music and loops the lobby ambience.
    /// </summary>
    private void SetBattle()
    {
        time = 0;
        fadeTime = 0.01f;
        musicVolume = 0;

        ambient1Volume = initialAmbient1Volume;

        ambientSource1.clip = lobby;
        ambientSource1.loop = true;
        ambientSource1.time = Random.Range(0, lobby.length / 2);
        ambientSource1.Play();
    }

    #endregion

    #region Battle

    /// <summary>
    /// Fades music and ambience out and raises initBattleSound. Update then calls InitBattleSound
    /// once internalTime passes 2. Only the LOBBY branch also mutes the voice; in the other
    /// branches the voice keeps its target.
    /// </summary>
    public void InitBattle()
    {
        CancelInvoke();
        if (state == eSoundState.CAMP)
        {
            musicVolume = 0;
            ambient1Volume = 0;
            fadeTime = 0.01f;
            time = 0;

            initBattleSound = true;
        }
        else if (state == eSoundState.LOBBY)
        {
            musicVolume = 0;
            ambient1Volume = 0;
            fadeTime = 0.01f;
            time = 0;
            voiceVolume = 0f;
            initBattleSound = true;
        }
        else
        {
            musicVolume = 0;
            ambient1Volume = 0;
            fadeTime = 0.01f;
            time = 0;
            initBattleSound = true;
        }
    }

    /// <summary>
    /// Clears the flag first, so Update runs this only once. It then plays army ambience at 0.5 and
    /// loops a random deployment track at full music volume.
    /// </summary>
    private void InitBattleSound()
    {
        initBattleSound = false;
        fadeTime = 0.01f;
        ambientSource1.clip = army;
        ambientSource1.time = Random.Range(0, army.length / 2);
        ambientSource1.Play();
        ambient1Volume = 0.5f;
        musicSource.clip = MusicDeployment;
        musicSource.loop = true;
        musicSource.Play();
        musicVolume = initialMusicVolume;

        state = eSoundState.BATTLE;
    }

    /// <summary>
    /// Clearing the flag cancels a battle start still waiting in Update. Turning loop off lets the
    /// ambience clip end while its volume fades.
    /// </summary>
    public void StopMusicInBattle()
    {
        initBattleSound = false;

        time = 0;
        fadeTime = 0.01f;
        musicVolume = 0;
        ambient1Volume = 0;
        ambientSource1.loop = false;
    }

    /// <summary>
    /// Swaps the music clip and restores full volume. loop keeps whatever the last music setup set.
    /// </summary>
    public void PlayVictoryBattle()
    {
        time = 0;
        fadeTime = 0.01f;
        musicSource.clip = Victory;
        musicSource.Play();
        musicVolume = initialMusicVolume;
    }

    public void PlayDefeatBattle()
    {
        time = 0;
        fadeTime = 0.01f;
        musicSource.clip = Defeat;
        musicSource.Play();
        musicVolume = initialMusicVolume;
    }

    #endregion

    #region Lobby

    /// <summary>
    /// From NOTHING, the lobby sound starts at once. From any other state, music and ambience first
    /// fade out at speed 0.1 for 2 s.
    /// </summary>
    public void InitLobby()
    {
        CancelInvoke();
        if (state != eSoundState.NOTHING)
        {
            musicVolume = 0;
            ambient1Volume = 0;
            fadeTime = 0.1f;
            time = 0;
            Invoke("InitLobbyLogic", 2f);
        } else
        {
            InitLobbyLogic();
        }
    }

    /// <summary>
    /// SetLobbyState(0) sets the targets, so the new clips start at the faded volumes and then
    /// rise.
    /// </summary>
    private void InitLobbyLogic()
    {
        ambientSource1.clip = lobby;
        ambientSource1.loop = true;
        ambientSource1.Play();
        musicSource.clip = MusicLobby;
        musicSource.loop = true;
        musicSource.Play();
        SetLobbyState(0);
        state = eSoundState.LOBBY;
    }

    /// <summary>
    /// Id 0 plays music only. Id 1 brings in the ambience under quieter music and stops the voice.
    /// Id 2 adds the voice clip after 5 s over music at 0.05. Any other id only cancels pending
    /// invokes. Ids 1 and 2 keep the current fadeTime.
    /// </summary>
    public void SetLobbyState(int id)
    {
        CancelInvoke();
        switch (id)
        {
            case 0:
                musicVolume = initialMusicVolume;
                fadeTime = 0.01f;
                ambient1Volume = 0;
                time = 0;
                voiceVolume = 0;

                break;

            case 1:
                ambient1Volume = initialAmbient1Volume;
                musicVolume = 0.1f;
                voiceSource.Stop();
                time = 0;
                break;

            case 2:
                ambient1Volume = initialAmbient1Volume;
                voiceVolume = initialVoiceVolume;
                Invoke("PlayVoice", 5); //lincolnJefferson
                musicVolume = 0.05f;
                time = 0;
                break;
        }
    }

    private void PlayVoice()
    {
        voiceSource.clip = lincolnJefferson;
        voiceSource.Play();
    }

    #endregion

    //----------------------------------------------------------------------

    private void Update()
    {
        // Dividing by timeScale turns scaled deltaTime back into real seconds, so fades keep their
        // speed in slow motion. At timeScale 0, a fixed 0.01 per frame is used instead.
        if (Time.timeScale != 0)
        {
            time += Time.deltaTime / Time.timeScale * fadeTime;
        } else
        {
            time += 0.01f * fadeTime;
            internalTime += 0.01f;
        }

        FadeSources(time);

        // Fires once internalTime exceeds 2, which takes more than 200 frames at timeScale 0. The
        // counter is then reset.
        if(initBattleSound && internalTime > 2)
        {
            InitBattleSound();
            internalTime = 0;
        }
    }

    //----------------------------------------------------------------------
    #region Others
    private enum eSoundState
    {
        NOTHING,
        LOBBY,
        CAMP,
        BATTLE,
        END_WIN,
        END_LOST
    }

    #endregion
}
