using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Video;

public class CanvasActivatorNew : MonoBehaviour
{
    /// <summary>
    /// Both fields are only set from the Inspector.
    /// </summary>
    public Canvas canvasToActivate; // Assign the new Canvas in the inspector
    public VideoPlayer videoPlayer; // Reference to the VideoPlayer component

}
