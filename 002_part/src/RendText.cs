using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// renderTextures is indexed in parallel with the video clips, so index n must match clip n.
/// </summary>
public class RendText : MonoBehaviour
{
    public RawImage rawImage; // Raw Image for displaying the video
    public RenderTexture[] renderTextures; // Array to hold RenderTexture assets for each video

    /// <summary>
    /// Returns null on a null array, an out of range index or a missing rawImage; callers receive
    /// null in all three cases.
    /// </summary>
    public RenderTexture AssignRenderTexture(int index)
    {
        Debug.Log("AssignRenderTexture called with index: " + index);
        if (renderTextures == null)
        {
            Debug.LogError("renderTextures array is null!");
            return null;
        }

        Debug.Log("Length of renderTextures: " + renderTextures.Length);
        // For a length of 3, only indices 0, 1 and 2 pass.
        if (index >= 0 && index < renderTextures.Length)
        {
            if (rawImage != null)
            {
                rawImage.texture = renderTextures[index]; // Assign the RenderTexture to the Raw Image
                return renderTextures[index]; // Return the assigned RenderTexture
            }
            else
            {
                Debug.LogError("Raw Image not assigned!");
            }
        }
        else
        {
            Debug.LogError("Index out of range. Check if the index is correct.");
        }
        return null; // Return null if something goes wrong
    }

}
