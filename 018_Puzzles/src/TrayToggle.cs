/*
 * Flips a tray between shown and hidden by setting the IsVisible bool on its Animator, starting
 * hidden.
 */
using UnityEngine;

public class TrayToggle : MonoBehaviour
{
    public GameObject trayPanel;  // The tray panel GameObject

    private Animator trayAnimator;
    private bool isVisible = false;

    void Start()
    {
        // trayPanel must carry an Animator; it is cached here, so ToggleTray needs Start to have
        // run.
        trayAnimator = trayPanel.GetComponent<Animator>();
        trayAnimator.SetBool("IsVisible", isVisible);  // Initial state (hidden)
    }

    public void ToggleTray()
    {
        isVisible = !isVisible;

        Debug.Log("Toggling tray. New state: " + isVisible);
        trayAnimator.SetBool("IsVisible", isVisible);
    }
}
