using System.Collections;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    
    
    /// <summary>
    /// Runs as a coroutine on this MonoBehaviour, so disabling or destroying the manager stops any
    /// pending wait.
    /// </summary>
    public void PlayBGAudio(AudioScriptable clipDetails)
    {
        StartCoroutine(PauseAndPlayAudio(clipDetails));
    }

    IEnumerator PauseAndPlayAudio(AudioScriptable clipDetails)
    {
        // Yields for the asset's AudioDuaration in seconds; a zero or negative value resumes on
        // the next frame.
        yield return new WaitForSeconds(clipDetails.AudioDuaration);
    }
    
    public void PlaySfxAudio(AudioScriptable clipDetails)
    {
    }
    
    public void PlaySfxAudioOneShot(AudioClip clip)
    {
    }

    
    public void PlayAhaSound()
    {
    }
    
    public void PlayNotAhaSound()
    {
    }
    
}
