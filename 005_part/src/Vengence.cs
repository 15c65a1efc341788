/*
 * Tracks the boid count toward a level's goal, shows it as a score, and runs the final 3-2-1-GO
 * countdown that sets Rush. Scene changes go through GameManager.Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Vengence : MonoBehaviour
{
    public float BoidWorth;
    public int CountToWin;
    public int NextSceneID;
    public TextMeshProUGUI FinalTimerText;
    public GameObject FinalPanel;

    public UnityEngine.UI.Image Fillbar;
    public UnityEngine.UI.Image Maxbar;

    public GameObject WinnerPanel, LoserPanel;

    public void NextLoader()
    {
        GameManager.Instance.ToScene(NextSceneID);
    }

    public void boidUp()
    {
        CountToWin += 1;
    }
    public void hurt()
    {
        CountToWin -= 1;
    }
    //Final Timer Stuff Begins Now
    public int LevelNumber;
    public bool EditorMode;

    public void FinalTimer()
    {
        FinalPanel.SetActive(true);
        StartCoroutine(Countdown());
    }
    private void Start()
    {
        if (Score == null)
        {

        }
        else
        {
            // Written once at Start: for example, CountToWin 0 and BoidWorth 20 show "0 / 20".
            Score.text = CountToWin.ToString() + " / " + BoidWorth.ToString();
        }
    }
    public void Retry()
    {
        GameManager.Instance.ToScene(LevelNumber);
    }
    public TextMeshProUGUI Score;


    public bool Rush;
    /// <summary>
    /// Each step waits one second of scaled time, so the whole sequence takes four seconds and
    /// stalls while timeScale is 0.
    /// </summary>
    public IEnumerator Countdown()
    {
        FinalTimerText.text = "3";
        AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.FinalTimerStart);
        FinalPanel.SetActive(true);

        yield return new WaitForSeconds(1);
        FinalTimerText.text = "2";


        yield return new WaitForSeconds(1);
        FinalTimerText.text = "1";


        yield return new WaitForSeconds(1);
        FinalTimerText.color = Color.white;
        FinalTimerText.text = "GO!";

        yield return new WaitForSeconds(1);
        FinalPanel.SetActive(false);

        // Rush is set only if the text still reads "GO!" after the last wait, so text changed
        // meanwhile skips both the rush sound and the flag.
        if (FinalTimerText.text == "GO!")
        {
            AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.FinalTimerRush);
            Rush = true;
        }
    }

    public void PlayMusic()
    {
        AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.Music);
    }
}
