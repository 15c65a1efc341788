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

    public void StartNewGame() { }
}
