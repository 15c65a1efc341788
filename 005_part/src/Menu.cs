/*
 * Backs menu buttons: loading scenes, toggling panels, screen mode, quitting and unpausing. The
 * first two also play the select sound.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Menu : MonoBehaviour
{
    public List<string> ResolutionNames = new List<string>();

    public void SceneLoader(int id)
    {
        AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.MenuSelect);
        GameManager.Instance.ToScene(id);
    }

    public void ToggleUi(GameObject canvas)
    {
        AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.MenuSelect);
        // Flips the canvas's own active flag, so one button both opens and closes the same panel.
        if (canvas.activeSelf == true)
        {
            canvas.SetActive(false);
            return;
        }
        if (canvas.activeSelf == false)
        {
            canvas.SetActive(true);
            return;
        }
    }

    public void YoinkySploinkyDropdownValue()
    {

    }

    public void SetScreenmode(int ddvalue)
    {
        // 0 gives a borderless full-screen window and 1 gives windowed; any other dropdown value
        // leaves the mode unchanged.
        switch (ddvalue)
        {
            case 0:
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                return;
            case 1:
                Screen.fullScreenMode = FullScreenMode.Windowed;
                return;
        }
    }

    public void SetResolution()
    {

    }
    public void KillGame()
    {
        Application.Quit(0);
    }

    public void ResumeTime()
    {
        // BarkSystem.Update stops the joke cooldown at zero only when timeScale is 1, so this also
        // lets the cooldown settle again.
        Time.timeScale = 1;
    }
}
