using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RhythmTests
{
    readonly GameManager manager;

    public RhythmTests()
    {
        Host.Reset();
        Host.EchoLogs = false;
        Host.SetBuildScenes("Rhythm", "Results");
        manager = new GameObject("GameManager", typeof(AudioSource)).AddComponent<GameManager>();
        manager.theMusic = manager.GetComponent<AudioSource>();
        manager.multiplierThresholds = new[] { 2, 4 };
        manager.scoreText = new GameObject("Score").AddComponent<TextMeshProUGUI>();
        manager.multiText = new GameObject("Multi").AddComponent<TextMeshProUGUI>();
        manager.sceneToLoad = "Results";
    }

    [Fact]
    public void HitsRaiseMultiplierAndMissResetsIt()
    {
        manager.NoteHit();
        manager.NoteHit();
        manager.NoteHit();
        Assert.Equal(100 + 100 + 100, manager.currentScore);
        Assert.Equal("Multi: x1", manager.multiText.text);
        manager.NodeMissed();
        Assert.Equal("Multi: x0", manager.multiText.text);
        Assert.Equal("Score: 300", manager.scoreText.text);
        manager.NoteHit();
        Assert.Equal("Score: 400", manager.scoreText.text);
    }

    [Fact]
    public void EndSavesScoreAndLoadsSceneWhenMusicEnds()
    {
        manager.theMusic.clip = AudioClip.Create("song", 4410, 1, 44100, false);
        manager.theMusic.Play();
        manager.currentScore = 1200;
        manager.EndLevelSequence();
        Assert.Equal(1200, PlayerPrefs.GetInt("ScoreSaved"));
        Assert.Equal(1, PlayerPrefs.SaveCount);
        Host.Step(2);
        Assert.Equal("Rhythm", SceneManager.GetActiveScene().name);
        Host.StepSeconds(0.1f);
        Assert.Equal("Results", SceneManager.GetActiveScene().name);
    }
}

public class MemoryTests
{
    readonly Sprite back = Sprite.Named("back"), star = Sprite.Named("star"), moon = Sprite.Named("moon");
    readonly CardController controller;

    public MemoryTests()
    {
        Host.Reset();
        controller = new GameObject("Controller").AddComponent<CardController>();
        controller.timeRemaining = 0.5f;
    }

    Card NewCard(Sprite icon)
    {
        var card = new GameObject("Card", typeof(AudioSource)).AddComponent<Card>();
        card.efeito = card.GetComponent<AudioSource>();
        card.iconImage = card.gameObject.AddComponent<Image>();
        card.hiddenIconSprite = back;
        card.setIconSprite(icon);
        card.Hide();
        return card;
    }

    [Fact]
    public void MatchingCardsStayAndOthersTurnBack()
    {
        var a = NewCard(star); var b = NewCard(star); var c = NewCard(moon); var d = NewCard(star);
        a.OnCardClick();
        b.OnCardClick();
        Assert.True(a.efeito.isPlaying);
        c.OnCardClick();
        d.OnCardClick();
        Assert.Same(moon, c.iconImage.sprite);
        Host.StepSeconds(0.5f);
        Assert.Same(star, a.iconImage.sprite);
        Assert.Same(star, b.iconImage.sprite);
        Assert.Same(back, c.iconImage.sprite);
        Assert.Same(back, d.iconImage.sprite);
        Assert.False(c.is_selected);
    }
}
