/*
 * Tracks score and a streak multiplier, refreshing two on-screen labels whenever a note is hit or
 * missed. At the end of a level it saves the score to PlayerPrefs under "ScoreSaved", then waits
 * for the music to stop before loading the configured scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public partial class GameManager : MonoBehaviour
{
    public AudioSource theMusic;
    public bool startPlaying;
    public BeatScroller theBS;
    public static GameManager instance;

    public int currentScore;
    public int scorePerNote = 100;
    public int currentMultiplier;

    public int multiplierTracker;
    public int[] multiplierThresholds;

    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI multiText;

    [Header("Configuração de Fim de Jogo")]
    public string sceneToLoad;

    // Método chamado quando acerta uma nota
    public void NoteHit()
    {
        if(currentMultiplier < multiplierThresholds.Length)
        {
            multiplierTracker++;

            // Each multiplier level needs its own count of consecutive hits. For example, with
            // thresholds {4, 8}, the fourth hit raises x0 to x1 and resets the tracker.
            if(multiplierThresholds[currentMultiplier] <= multiplierTracker)
            {
                multiplierTracker = 0;
                currentMultiplier++;
            }
        }
    
        multiText.text = "Multi: x" + currentMultiplier;

        // Max keeps a zero multiplier from zeroing the points, so x0 still scores scorePerNote.
        currentScore += scorePerNote * Mathf.Max(currentMultiplier, 1);

        scoreText.text = "Score: " + currentScore;
    }

    public void NodeMissed()
    {
        multiplierTracker = 0;
        currentMultiplier = 0;

        multiText.text = "Multi: x" + currentMultiplier;
    }

    public void EndLevelSequence()
    {
        PlayerPrefs.SetInt("ScoreSaved", currentScore);
        PlayerPrefs.Save();

        StartCoroutine(EndLevelRoutine());
    }

    // Espera a música terminar e carrega a cena do fim de jogo.
    IEnumerator EndLevelRoutine()
    {
        yield return new WaitWhile(() => theMusic.isPlaying);
        SceneManager.LoadScene(sceneToLoad);
    }
}
