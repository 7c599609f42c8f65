/*
 * Plays the looping theme on one AudioSource and sound effects through a pool of AudioSources
 * added to the same GameObject, and shows the player's sound and music settings on two toggle
 * buttons. Instance is set in Awake, but the pool and theme source are created in Start, so
 * PlaySound does nothing before Start has run. The theme starts once, from whichever of the
 * PlayerDataSaved or UpdateFinished handlers first sees music on, the theme not yet started, and
 * the player logged in; that handler then unsubscribes both. Enum values index the SoundEffects
 * clip list, so both must stay in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Managers;
using UnityEngine.UI;
using UnityEngine;

public class SoundManager : MonoBehaviour {

    #region Variables

    /// <summary>
    /// Set in Awake and nulled in OnDestroy; SpinWheelManager checks it for null before playing win
    /// sounds.
    /// </summary>
    public static SoundManager Instance;

    /// <summary>
    /// Grows when every entry is busy or looping; entries are reused but never removed.
    /// </summary>
    private List<SoundObj> _soundEffectsAudio;

    private AudioSource _themeMusic;

    public List<AudioClip> SoundEffects;

    public Button SoundToggle, MusicToggle;

    public Sprite SoundOn, SoundOff, MusicOn, MusicOff;

    /// <summary>
    /// Set by PlayTheme even when no theme source exists, so the theme is never started twice.
    /// </summary>
    private bool didStartTheme;
    #endregion

    #region Enums

    /// <summary>
    /// Each member's integer value is its index in SoundEffects: TapButton is 0, and Theme is 5, so
    /// the theme clip is SoundEffects[5]. Inserting a member shifts every later clip.
    /// </summary>
    public enum SoundEffectsList
    {
	    TapButton,
        Swish,
        CollectCoin,
        BonusWheelClick,
        SpawnModal,
        Theme,
        WinSmall,
        WinMed,
        WinLarge,
        SpinBonus,
        Confetti,
        CollectTicket,
        CollectSpin,
        VictoryWin,
        Electricity,
        ElectricShock,
        BT_PaddleBounce, 
        BT_WallBounce,
        BT_BrickDeath,
        BT_PaddleDeath,
        BT_BallDeath,
        BT_BulletFire,
        BT_BulletImpact,
        BT_BallImpact,
        BT_BoostAcquired,
        SL_PullHandle,
        SL_SpinReelLoop,
        SL_ReelStop,
        SL_JackPotStop,
        SL_MiniGameStop,
        SL_PreWin,
        SL_Win,
        SL_Stars,
        SL_WinMedium
	}
    #endregion

    #region MonoBehaviors

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start () {
        _soundEffectsAudio = new List<SoundObj>();
        _themeMusic = gameObject.AddComponent<AudioSource>();
        Player.Instance.PlayerDataSaved += PlayerLogin;
        DataManager.Instance.UpdateFinished += UpdateFinished;
    }

    public void UpdateFinished() {
        // Unlike PlayerLogin, this path does not wait for the loading screen to be gone.
        if(Player.Instance.Music && !didStartTheme && Player.Instance.IsLoggedIn()) {
            Player.Instance.PlayerDataSaved -= PlayerLogin;
            DataManager.Instance.UpdateFinished -= UpdateFinished;
            PlayTheme();
        }
    }

    public void PlayerLogin() {
        // The toggle sprites are refreshed on every PlayerDataSaved event until this handler
        // unsubscribes.
        SoundToggle.image.sprite = Player.Instance.SoundEffects ? SoundOn : SoundOff;
        MusicToggle.image.sprite = Player.Instance.Music ? MusicOn : MusicOff;
        if(Player.Instance.Music && !didStartTheme && Main.Instance.LoadingScreen == null && Player.Instance.IsLoggedIn()) {
            Player.Instance.PlayerDataSaved -= PlayerLogin;
            DataManager.Instance.UpdateFinished -= UpdateFinished;
            PlayTheme();
        }
    }

    #endregion

    #region Theme Song

    public void PauseTheme()
    {
        if (_themeMusic != null)
            _themeMusic.Pause();
    }

    public void ResumeTheme()
    {
        if (Player.Instance.Music)
            _themeMusic.Play();
    }

    public void PlayTheme()
    {
        didStartTheme = true;
        // didStartTheme is already true here, so a missing source means the theme is not tried
        // again on login.
        if (_themeMusic == null) return;
        _themeMusic.clip = SoundEffects[(int)SoundEffectsList.Theme];
        _themeMusic.volume = 0.03f;
        _themeMusic.loop = true;
        _themeMusic.Play();
    }

    #endregion

    #region Play Sounds

    public void TurnMusicOnOff()
    {
        Player.Instance.Music = !Player.Instance.Music;
        MusicToggle.image.sprite = Player.Instance.Music ? MusicOn : MusicOff;
        // A theme that has started before is resumed, a first turn-on starts it, and turning off
        // pauses it; the new setting is then saved.
        if (Player.Instance.Music && didStartTheme)
        {
            _themeMusic.Play();
        }
        else if(Player.Instance.Music) {
            PlayTheme();
        }
        else
        {
            _themeMusic.Pause();
        }
        Player.Instance.SaveData();
    }

    public void PlaySound(SoundEffectsList clip, ulong delay = 0, float volume = 1, bool shouldLoop = false)
    {
        if (_soundEffectsAudio == null) return;

        // With effects off, one-shot sounds are dropped, but looping sounds are still registered
        // silently so TurnSoundOnOff can start them later.
        if (!Player.Instance.SoundEffects && !shouldLoop) return;

        // All is true on an empty list, so the first call always adds a source. Looping entries
        // are never reused, even while paused.
        if (_soundEffectsAudio.All(x => x.Audio.isPlaying || x.IsLoop))
        {
            _soundEffectsAudio.Add(new SoundObj(SoundEffects[(int)clip],
                gameObject.AddComponent<AudioSource>(), clip, delay, volume, shouldLoop));
        }
        else
        {
            var obj = _soundEffectsAudio.First(x => !x.Audio.isPlaying && !x.IsLoop);
            obj.Setup(SoundEffects[(int)clip], obj.Audio, clip, delay, volume, shouldLoop);
        }
    }

    public void StopSound(SoundEffectsList clip, bool fadeout = true)
    {
        // Stops every pooled entry of that type, not just the latest.
        foreach (var result in _soundEffectsAudio.Where(x => x.Type == clip))
        {
            result.TurnOff(fadeout);
        }   
    }

    public void TurnSoundOnOff()
    {
        Player.Instance.SoundEffects = !Player.Instance.SoundEffects;
        SoundToggle.image.sprite = Player.Instance.SoundEffects ? SoundOn : SoundOff;
        Player.Instance.SaveData();
        // Only looping entries are resumed or paused; one-shots already playing run to their end.
        foreach (var loopingSound in _soundEffectsAudio.Where(x => x.IsLoop))
        {
            if (Player.Instance.SoundEffects)
            {
                loopingSound.TurnOn();
            }
            else
            {
                loopingSound.TurnedSoundOff();
            }
        }
    }

    /// <summary>
    /// Pairs a pooled AudioSource with the volume, loop flag and effect type it was set up with, so
    /// TurnOn can restore it and StopSound can find it.
    /// </summary>
    public class SoundObj
    {
        #region Vars

        public AudioSource Audio;

        public float OriginalVolume;

        public bool IsLoop;

        public SoundEffectsList Type;

        #endregion

        public SoundObj(AudioClip audioClip, AudioSource audioSource, SoundEffectsList type, ulong delay, float volume, bool shouldLoop)
        {
            Setup(audioClip, audioSource, type, delay, volume, shouldLoop);
        }

        public void Setup(AudioClip audioClip, AudioSource audioSource, SoundEffectsList type, ulong delay, float volume, bool shouldLoop)
        {
            Audio = audioSource;
            Audio.clip = audioClip;
            Audio.volume = volume;
            Audio.loop = shouldLoop;
            // With effects off, the source is configured but not played.
            if (Player.Instance.SoundEffects)
                Audio.Play(delay);
            OriginalVolume = volume;
            IsLoop = shouldLoop;
            Type = type;
        }

        public void TurnOn()
        {
            Audio.volume = OriginalVolume;
            Audio.loop = IsLoop;
            Audio.Play();
        }

        public void TurnOff(bool fadeOut)
        {
            if (!fadeOut)
            {
                // Zeroing OriginalVolume means a later TurnOn plays silently. Clearing IsLoop
                // frees the slot for PlaySound and removes it from TurnSoundOnOff.
                OriginalVolume = 0f;
                IsLoop = false;
                TurnedSoundOff();
            }
            else
            {
                // SoundObj is not a MonoBehaviour, so the fade runs on Main's coroutine runner.
                Main.Instance.StartCoroutine(FadeOut());
            }
        } 

        public void TurnedSoundOff()
        {
            Audio.loop = false;
            Audio.Pause();
        }

        public IEnumerator FadeOut()
        {
            // Volume falls 0.005 per frame, so a sound at volume 1 takes 200 frames before the
            // final TurnOff(false).
            while (Audio.volume > 0) {
                yield return new WaitForEndOfFrame();
                Audio.volume -= 0.005f;
            }
            TurnOff(false);
        }
    }
    #endregion

    /// <summary>
    /// Clears the static reference and unsubscribes both handlers, in case the theme never started.
    /// </summary>
    public void OnDestroy()
    {
        Instance = null;
        Player.Instance.PlayerDataSaved -= PlayerLogin;
        DataManager.Instance.UpdateFinished -= UpdateFinished;
    }

}
