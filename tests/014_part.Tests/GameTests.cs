using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    readonly GameController game;
    readonly int[] secret;

    public GameTests()
    {
        Host.Reset();
        game = new GameObject("Game").AddComponent<GameController>();
        game.maskSprites = Enumerable.Range(0, 6).Select(i => Sprite.Named("mask" + i)).ToArray();
        game.historyRows = Enumerable.Range(0, 2).Select(r => new GameController.HistoryRowUI
        {
            root = new GameObject("Row" + r),
            maskSlots = Enumerable.Range(0, 4).Select(i => new GameObject("Slot").AddComponent<Image>()).ToArray(),
            feedbackIcons = Enumerable.Range(0, 4).Select(i => new GameObject("Icon").AddComponent<Image>()).ToArray(),
        }).ToArray();
        Random.InitState(7);
        secret = Enumerable.Range(0, 4).Select(_ => Random.Range(0, 6)).ToArray();
        Random.InitState(7);
        game.StartNewGame();
    }

    [Fact]
    public void NewGameHidesHistory()
    {
        game.SubmitGuess(secret);
        game.StartNewGame();
        Assert.All(game.historyRows, row => Assert.False(row.root.activeSelf));
    }

    [Fact]
    public void GuessIsScoredInBullsAndCows()
    {
        // Swap the first two masks (when they differ) and replace the last with one the secret lacks.
        var guess = (int[])secret.Clone();
        guess[0] = secret[1]; guess[1] = secret[0];
        guess[3] = Enumerable.Range(0, 6).First(k => !secret.Contains(k));
        int bulls = guess.Where((g, i) => g == secret[i]).Count();
        int cows = secret[0] == secret[1] ? 0 : 2;

        game.SubmitGuess(guess);

        var row = game.historyRows[0];
        Assert.True(row.root.activeSelf);
        Assert.Equal("mask" + guess[3], row.maskSlots[3].sprite.name);
        Assert.Equal(bulls, row.feedbackIcons.Count(i => i.enabled && i.color == game.bullColor));
        Assert.Equal(cows, row.feedbackIcons.Count(i => i.enabled && i.color == game.cowColor));
        game.SubmitGuess(secret);
        Assert.All(game.historyRows[1].feedbackIcons, i => Assert.Equal(game.bullColor, i.color));
    }

    [Fact]
    public void QuitAsksTheApplicationToQuit()
    {
        new GameObject("UI").AddComponent<UIController>().QuitGame();
        Assert.True(Application.QuitCalled);
    }
}
