// Host for 014's mask guessing game: builds the board's history rows, starts a game, plays guesses and prints
// each row as the game filled it (masks, then the bull and cow icons), then quits.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static void Main()
    {
        UnityEngine.Random.InitState(2024);
        var game = new GameObject("Game").AddComponent<GameController>();
        game.maskSprites = new[] { "sun", "moon", "fox", "owl", "bear", "crow" }.Select(Sprite.Named).ToArray();
        game.historyRows = Enumerable.Range(0, 8).Select(r => new GameController.HistoryRowUI
        {
            root = new GameObject("Row" + r),
            maskSlots = Enumerable.Range(0, 4).Select(i => new GameObject("Slot").AddComponent<Image>()).ToArray(),
            feedbackIcons = Enumerable.Range(0, 4).Select(i => new GameObject("Icon").AddComponent<Image>()).ToArray(),
        }).ToArray();

        game.StartNewGame();
        Console.WriteLine("new game: rows shown = " + game.historyRows.Count(r => r.root.activeSelf));

        foreach (var guess in new[] { new[] { 0, 1, 2, 3 }, new[] { 4, 5, 0, 1 }, new[] { 2, 2, 3, 3 } })
        {
            game.SubmitGuess(guess);
            var row = game.historyRows.Last(r => r.root.activeSelf);
            int bulls = row.feedbackIcons.Count(i => i.enabled && i.color == game.bullColor);
            int cows = row.feedbackIcons.Count(i => i.enabled && i.color == game.cowColor);
            Console.WriteLine(row.root.name + ": " + string.Join(" ", row.maskSlots.Select(s => s.sprite.name)) + " -> bulls " + bulls + ", cows " + cows);
        }

        new GameObject("UI").AddComponent<UIController>().QuitGame();
        Console.WriteLine("Quit pressed: Application.Quit called = " + Application.QuitCalled);
    }
}
