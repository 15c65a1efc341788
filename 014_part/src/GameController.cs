using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    // =========================
    // UI - História
    // =========================
    [System.Serializable]
    public class HistoryRowUI
    {
        public Image[] maskSlots;       // masky v riadku
        public Image[] feedbackIcons;
        public GameObject root;         // objekt celého riadku
    }

    /// <summary>
    /// One guess and its score: bulls count right masks in right places, cows right masks
    /// misplaced.
    /// </summary>
    private struct GuessRecord
    {
        public int[] guess;
        public int bulls;
        public int cows;
    }

    public HistoryRowUI[] historyRows;  // riadky histórie, zhora nadol
    public Sprite[] maskSprites;        // druhy masiek
    public Color bullColor = Color.green;
    public Color cowColor = Color.yellow;

    private int[] secret;               // tajný rad masiek
    private readonly List<GuessRecord> history = new List<GuessRecord>();

    public void StartNewGame()
    {
        secret = new int[historyRows[0].maskSlots.Length];
        for (int i = 0; i < secret.Length; i++) secret[i] = Random.Range(0, maskSprites.Length);
        history.Clear();
        foreach (var row in historyRows) row.root.SetActive(false);
    }

    /// <summary>
    /// Scores a guess against the secret row and shows it in the next history row: one icon per
    /// bull, then one per cow.
    /// </summary>
    public void SubmitGuess(int[] guess)
    {
        if (history.Count == historyRows.Length) return;
        var record = new GuessRecord { guess = guess };
        var unmatched = new int[maskSprites.Length];
        for (int i = 0; i < secret.Length; i++) if (guess[i] == secret[i]) record.bulls++; else unmatched[secret[i]]++;
        for (int i = 0; i < secret.Length; i++) if (guess[i] != secret[i] && unmatched[guess[i]]-- > 0) record.cows++;
        var rowUI = historyRows[history.Count];
        history.Add(record);
        rowUI.root.SetActive(true);
        for (int i = 0; i < guess.Length; i++) rowUI.maskSlots[i].sprite = maskSprites[guess[i]];
        for (int i = 0; i < rowUI.feedbackIcons.Length; i++)
        {
            rowUI.feedbackIcons[i].enabled = i < record.bulls + record.cows;
            rowUI.feedbackIcons[i].color = i < record.bulls ? bullColor : cowColor;
        }
    }
}
