using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the global listener volume, which affects every AudioSource; slider value should stay in 0
/// to 1.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public Slider VolumeSlider; // Reference to the slider in the UI

    // Method to set volume based on slider value
    public void SetVolume()
    {
        AudioListener.volume = VolumeSlider.value; // Adjust volume based on slider
    }
}
