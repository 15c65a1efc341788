/*
 * Keeps one persistent audio manager and turns each AudioEventNames value into a fire-and-forget
 * FMOD one-shot. Other scripts call PlayAudioEvent through the static Instance, so an AudioManager
 * must have run Awake in a loaded scene before they do, or Instance is still null.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{

    /// <summary>
    /// Each value has exactly one case in PlayAudioEvent. A new value needs its own case, because
    /// the switch has no default and an unmatched value plays nothing.
    /// </summary>
    public enum AudioEventNames
    {
        Menu,
        Level1,
        Level2,
        Walk_Wood,
        Fast_Joke,
        Two_Stage_Setup,
        Two_Stage_Resolution,
        boid_shuffle,
        Exit_Suction,
        Level_Sucess,
        Level_Fail,
        Level_Start,
        Music,
        MidHit,
        Switch,
        Catwalk,
        MenuMove,
        MenuSelect,
        MenuBack,
        FinalTimerStart,
        Level1_5,
        FinalTimerRush,
        Monolouge,
        MonoEnd,
        Silence
    }

    /// <summary>
    /// Set by the first AudioManager to wake. BarkSystem, Menu and Vengence read it to play sounds.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    public void Awake()
    {
        // Marks the object to survive scene loads before the duplicate check. A later copy from a
        // reloaded scene is destroyed right after, so the first instance remains the only one
        // across scenes.
        DontDestroyOnLoad(gameObject);
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Each case plays its FMOD event path once at this object's position. Because the manager
    /// persists, every sound comes from wherever it sits, not from the caller.
    /// </summary>
    public void PlayAudioEvent(AudioEventNames name)
    {
        switch (name)
        {
            case AudioEventNames.Menu:
                // FMOD looks events up by path, so each string must match the event name in the
                // FMOD project exactly, spelling included.
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Menu", transform.position);
                break;
            case AudioEventNames.Level1:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Level1", transform.position);
                break;
            case AudioEventNames.Level2:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Level2", transform.position);
                break;
            case AudioEventNames.Walk_Wood:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Outlaw/Walk_Wood", transform.position);
                break;
            case AudioEventNames.Fast_Joke:
                // Fast_Joke and the two Two_Stage values are played by BarkSystem.joke. The setup
                // and the resolution are 1.5 timer-seconds apart.
                FMODUnity.RuntimeManager.PlayOneShot("event:/Outlaw/Fast_Joke-Active", transform.position);
                break;
            case AudioEventNames.Two_Stage_Setup:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Outlaw/Two_Stage_JokeSetup", transform.position);
                break;
            case AudioEventNames.Two_Stage_Resolution:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Outlaw/Two_Stage_JokeResolution", transform.position);
                break;
            case AudioEventNames.boid_shuffle:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Boids/Boid_Shuffle", transform.position);
                break;
            case AudioEventNames.Exit_Suction:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Boids/Boid_Exit_Suction_Loop", transform.position);
                break;
            case AudioEventNames.Level_Fail:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Boids/Level_Fail_Blob", transform.position);
                break;
            case AudioEventNames.Level_Sucess:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Boids/Level_Sucess_Blob-Victory", transform.position);
                break;
            case AudioEventNames.Level_Start:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Boids/Level_Start_Bloob-Hype", transform.position);
                break;
            case AudioEventNames.Music:
                // The Music value plays the path under Sounds named SoundtTest; Vengence.PlayMusic
                // uses it.
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/SoundtTest", transform.position);
                break;
            case AudioEventNames.MidHit:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Mid-Level_Hit", transform.position);
                break;
            case AudioEventNames.Switch:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Switch", transform.position);
                break;
            case AudioEventNames.Catwalk:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Catwalk", transform.position);
                break;
            case AudioEventNames.MenuMove:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Menu/Move", transform.position);
                break;
            case AudioEventNames.MenuSelect:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Menu/Select", transform.position);
                break;
            case AudioEventNames.MenuBack:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Menu/Back", transform.position);
                break;
            case AudioEventNames.FinalTimerStart:
                // FinalTimerStart and FinalTimerRush bracket Vengence's countdown: the start sound
                // plays at "3" and the rush sound after "GO!".
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Final-Timer/Final-Timer_Start", transform.position);
                break;
            case AudioEventNames.Level1_5:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Level1.5", transform.position);
                break;
            case AudioEventNames.FinalTimerRush:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Final-Timer/Final-Timer_Rush", transform.position);
                break;
            case AudioEventNames.Monolouge:
                // BarkSystem plays Monolouge when a monologue begins and MonoEnd when it finds the
                // right bubble hidden on the last line.
                FMODUnity.RuntimeManager.PlayOneShot("event:/Outlaw/Monolouuuuuuuuuuuuuuuuuuuuudge", transform.position);
                break;
            case AudioEventNames.MonoEnd:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Outlaw/Monolouuuuuuuuuuuuuuuuuuuuudge-Ending", transform.position);
                break;
            case AudioEventNames.Silence:
                FMODUnity.RuntimeManager.PlayOneShot("event:/Sounds/Silence", transform.position);
                break;
        }
    }
}
