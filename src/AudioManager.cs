/*
 * Plays the game's music and sound effects through three AudioSource components: one whose clip is
 * swapped for music, one for general effects and one for the spinning wheel. Callers reach it
 * through the static instance set in Awake and choose a sound by enum, and a switch maps each enum
 * value to one assigned clip. Effects use PlayOneShot, so several can overlap on one source. Music
 * replaces the current clip. The mute methods zero the source volumes, and they check the global
 * mute flags before raising a volume back to 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    public enum MUSIC
    {
        Main,
        Spinning
    }

    public enum SFX
    {
        Tap1,
        Tap2,
        Tap3,
        Tap4,
        TapCritical,
        CoinDrop,
        EnemyDies,
        LevelUp,
        PickUp
    }

    public enum SFXWheel
    {
        PrizeMelody,
        Laugh,
        Coins,
        Chest,
        Gem,
        Treasure,
        RotateTreasureCard
    }

    /// <summary>
    /// Holds the first AudioManager to wake. Any AudioManager's OnDestroy sets it back to null.
    /// </summary>
    public static AudioManager instance = null;

    public AudioSource musicAS;
    public AudioSource sfxAS;
    public AudioSource wheelAS;

    [Header("Tap Sounds")]
    public AudioClip s_tap1;
    public AudioClip s_tap2;
    public AudioClip s_tap3;
    public AudioClip s_tap4;
    public AudioClip s_tapCritical;

    [Header("SpinningWheel")]
    public AudioClip s_prizeMelody;
    public AudioClip s_laugh;

    [Header("Various")]
    public AudioClip s_coinDrop;
    public AudioClip s_enemyDies;
    public AudioClip s_levelUp;
    public AudioClip s_pickUp;

    [Header("Music")]
    public AudioClip m_main;
    public AudioClip m_spinning;

    [Header("SpinningWheel prizes sounds")]
    public AudioClip s_Treasure;
    public AudioClip s_Gem;
    public AudioClip s_Coins;
    public AudioClip s_Chest;

    [Header("SpinningWheel treasures sounds")]
    public AudioClip s_TreasureRotating;

    /// <summary>
    /// Bounds for the random pitch used by the randomize methods. The float Random.Range returns a
    /// value between them, here 0.93 to 1.07, about seven percent either way.
    /// </summary>
    public float lowPitchRange = .93f;
    public float highPitchRange = 1.07f;

    /// <summary>
    /// A cached one-second wait, reused by RandomizeCoins so each call does not allocate a new
    /// WaitForSeconds.
    /// </summary>
    private WaitForSeconds normalWait = new WaitForSeconds(1f);

    // Use this for initialization
    void Awake()
    {
        // Only the first instance registers. A second AudioManager is not destroyed, but it is not
        // reachable through instance.
        if (instance == null)
        {
            instance = this;
        }
    }


    void Start()
    {
        PlayMusic(MUSIC.Main);
    }

    public void PlaySFX(SFX effectToPlay)
    {
        // The randomize methods leave sfxAS at a random pitch, so it is set back to 1 here for the
        // effects this method plays.
        sfxAS.pitch = 1f;
        switch (effectToPlay)
        {
            case SFX.Tap1:
                sfxAS.PlayOneShot(s_tap1);
                break;
            case SFX.Tap2:
                sfxAS.PlayOneShot(s_tap2);
                break;
            case SFX.Tap3:
                sfxAS.PlayOneShot(s_tap3);
                break;
            case SFX.Tap4:
                sfxAS.PlayOneShot(s_tap4);
                break;
            case SFX.TapCritical:
                sfxAS.PlayOneShot(s_tapCritical);
                break;
            case SFX.CoinDrop:
                sfxAS.PlayOneShot(s_coinDrop);
                break;
            case SFX.EnemyDies:
                sfxAS.PlayOneShot(s_enemyDies);
                break;
            case SFX.LevelUp:
                sfxAS.PlayOneShot(s_levelUp);
                break;
            case SFX.PickUp:
                sfxAS.PlayOneShot(s_pickUp);
                break;
        }
    }

    public void RandomizeSfx(params AudioClip[] clips)
    {
        // The integer Random.Range excludes the upper bound, so with three clips the index is 0, 1
        // or 2. An empty array makes the clip lookup throw.
        int randomIndex = Random.Range(0, clips.Length);
        float randomPitch = Random.Range(lowPitchRange, highPitchRange);

        sfxAS.pitch = randomPitch;
        sfxAS.PlayOneShot(clips[randomIndex]);
    }

    /// <summary>
    /// This coroutine overload must be run with StartCoroutine. It applies the pitch now and plays
    /// the clip one frame later.
    /// </summary>
    public IEnumerator RandomizeSfx(AudioClip clip)
    {
        float randomPitch = Random.Range(lowPitchRange, highPitchRange);
        sfxAS.pitch = randomPitch;
        yield return null;
        sfxAS.PlayOneShot(clip);
    }

    /// <summary>
    /// Waits one second, then applies the random pitch and plays the clip. It must be started as a
    /// coroutine.
    /// </summary>
    public IEnumerator RandomizeCoins(AudioClip clip)
    {
        float randomPitch = Random.Range(lowPitchRange, highPitchRange);
        yield return normalWait;
        sfxAS.pitch = randomPitch;
        sfxAS.PlayOneShot(clip);
    }

    /// <summary>
    /// Assigning the clip and calling Play restarts the track from the beginning, even when the
    /// same track is already playing.
    /// </summary>
    public void PlayMusic(MUSIC musicToPlay)
    {
        switch (musicToPlay)
        {
            case MUSIC.Main:
                musicAS.clip = m_main;
                musicAS.Play();
                break;
            case MUSIC.Spinning:
                musicAS.clip = m_spinning;
                musicAS.Play();
                break;

        }
        
    }

    /// <summary>
    /// Wheel sounds go through wheelAS, so the pitch changes made on sfxAS do not affect them.
    /// </summary>
    public void PlaySFXWheel(SFXWheel effectToPlay)
    {
        switch (effectToPlay)
        {
            case SFXWheel.PrizeMelody:
                wheelAS.PlayOneShot(s_prizeMelody);
                break;
            case SFXWheel.Laugh:
                wheelAS.PlayOneShot(s_laugh);
                break;
            case SFXWheel.Coins:
                wheelAS.PlayOneShot(s_Coins);
                break;
            case SFXWheel.Chest:
                wheelAS.PlayOneShot(s_Chest);
                break;
            case SFXWheel.Gem:
                wheelAS.PlayOneShot(s_Gem);
                break;
            case SFXWheel.Treasure:
                wheelAS.PlayOneShot(s_Treasure);
                break;
            case SFXWheel.RotateTreasureCard:
                wheelAS.PlayOneShot(s_TreasureRotating);
                break;
        }
    }

    /// <summary>
    /// Muting always zeroes the given source. Unmuting restores full volume only while the global
    /// effects mute flag is off, so effects the user has muted stay silent.
    /// </summary>
    public void MuteSounds(AudioSource source, bool  flag)
    {
        if (flag)
            source.volume = 0f;
        else
            if (!Global.GlobalVariables.isFXMuted)
                source.volume = 1f;
    }

    public void MuteAllSounds(bool flag)
    {
        if (flag)
        {
            sfxAS.volume = 0f;
            wheelAS.volume = 0f;
        }
        else
            if (!Global.GlobalVariables.isFXMuted)
            {
                sfxAS.volume = 1f;
                wheelAS.volume = 1f;
            }
    }

    /// <summary>
    /// Follows the same rule as the effect sources, but checks the music mute flag.
    /// </summary>
    public void MuteMusic(bool flag)
    {
        if (flag)
            musicAS.volume = 0f;
        else
            if (!Global.GlobalVariables.isMusicMuted)
                musicAS.volume = 1f;
    }

    public bool IsMusicPlaying(AudioSource source)
    {
        return source.isPlaying;
    }

    void OnDestroy()
    {
        instance = null;
    }
}
