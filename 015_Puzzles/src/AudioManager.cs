/*
 * Plays background music and sound effects through two AudioSources. A background change runs as a
 * coroutine that pauses the current track, waits the asset's AudioDuaration, then swaps in and
 * plays the new clip. Effects play as one-shots on the other source, so they can overlap. The
 * static instance is set in Awake.
 */
using System.Collections;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    [SerializeField] private AudioSource bgSource;
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioClip ahaClip;
    [SerializeField] private AudioClip notAhaClip;

    private void Awake()
    {
        instance = this;
    }
    
    public void PlayBGAudio(AudioScriptable clipDetails)
    {
        if (clipDetails == null) return;
        StartCoroutine(PauseAndPlayAudio(clipDetails));
    }

    IEnumerator PauseAndPlayAudio(AudioScriptable clipDetails)
    {
        bgSource.Pause();
        // The pause lasts the asset's delay, e.g. 1.5 gives 1.5 seconds of silence before the new
        // clip starts.
        yield return new WaitForSeconds(clipDetails.AudioDuaration);
        bgSource.clip = clipDetails.BgAudioClip;
        bgSource.Play();
    }
    
    public void PlaySfxAudio(AudioScriptable clipDetails)
    {
        if (clipDetails == null) return;
        sfxSource.PlayOneShot(clipDetails.SfxAudioClip);
    }
    
    public void PlaySfxAudioOneShot(AudioClip clip)
    {
        sfxSource.PlayOneShot(clip);
    }

    
    public void PlayAhaSound()
    {
        sfxSource.PlayOneShot(ahaClip);
    }
    
    public void PlayNotAhaSound()
    {
        sfxSource.PlayOneShot(notAhaClip);
    }
    
}
