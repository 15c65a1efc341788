/*
 * Plays one clip from the array through this object's AudioSource at the chosen volume.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
    public AudioClip[] audioClips;
    public float soundVolume = 1.0f; // Default volume

    public void PlaySoundClip(int clipIndex)
    {
        // Valid indexes run from 0 to Length minus 1, so with three clips an index of 3 is logged
        // and not played.
        if (clipIndex >= 0 && clipIndex < audioClips.Length)
        {
            AudioSource audioSource = GetComponent<AudioSource>();
            if (audioSource != null)
            {
                audioSource.volume = soundVolume; // Set volume before playing
                audioSource.clip = audioClips[clipIndex];
                audioSource.Play();
            }
        }
        else
        {
            Debug.LogWarning("Clip index is out of range.");
        }
    }
}
