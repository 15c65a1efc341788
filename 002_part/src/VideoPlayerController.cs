using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// videoClips and rendText.renderTextures must have matching order and length, since one index
/// selects from both.
/// </summary>
public class VideoPlayerController : MonoBehaviour
{
    public VideoPlayer videoPlayer; // Video Player component
    public VideoClip[] videoClips; // Array to hold multiple video clips
    public GameObject targetObject; // Object to grab RenderTexture from
    public RendText rendText; // Reference to RendText script

    // Method to play a specific video by index
    public void PlayVideo(int index)
    {
        Debug.Log("PlayVideo called with index: " + index);
        // Stop current video if it's playing
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }

        // Check the validity of the index and play the corresponding video
        if (index >= 0 && index < videoClips.Length)
        {
            videoPlayer.clip = videoClips[index]; 
            // May return null, so the player then gets no target texture.
            RenderTexture renderTexture = rendText.AssignRenderTexture(index);
            videoPlayer.targetTexture = renderTexture;
            videoPlayer.Play();
        }
        else
        {
            Debug.LogError("Index out of range.");
        }
    }

    // Method to restart the current video
    public void PlayVideo()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
        videoPlayer.Play();
    }

    // Method to stop the video
    public void StopVideo()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
    }
}
