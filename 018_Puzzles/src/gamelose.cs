/*
 * Runs the lose sequence: the player explode animation and sound play at once, and the lose UI
 * appears 2 seconds later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class gamelose : MonoBehaviour
{
    [SerializeField] private GameObject GameLoseUI;
    [SerializeField] private Animator playeranim;
    [SerializeField] private AudioSource _audiosource;
    [SerializeField] private AudioClip clip;
    private bool hasPlayedAudio = false;

    /// <summary>
    /// Obstacle, Swordfish and Evolver all call this method, and each call schedules its own
    /// showUi.
    /// </summary>
    public void onGameLose()
    {
        startAnimPlayer();
        Invoke("showUi", 2f);
    }
    private void showUi()
    {
        if (GameLoseUI != null) GameLoseUI.SetActive(true);
    }
    public void startAnimPlayer()
    {
        if (playeranim != null)
        {
            playeranim.SetBool("isExplode", true);

            // The assigned source only gates playback; PlayClipAtPoint plays the clip at the main
            // camera's position, and the flag limits it to once per instance.
            if (_audiosource != null && !hasPlayedAudio)
            {
                AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
                hasPlayedAudio = true;
            }
        }
    }
}
