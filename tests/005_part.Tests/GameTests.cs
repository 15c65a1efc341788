using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    public GameTests()
    {
        Host.Reset();
        Host.EchoLogs = false;
        RuntimeManager.OneShots.Clear();
        Host.SetBuildScenes("Menu", "Level1", "Level2");
        new GameObject("Audio").AddComponent<AudioManager>();
        new GameObject("Game").AddComponent<GameManager>();
    }

    static string[] Played() { return RuntimeManager.OneShots.Select(s => s.path).ToArray(); }

    static BEffector Effector() { var e = new GameObject("Effector").AddComponent<BEffector>(); e.effectData = new EffectData(); return e; }

    static Ability Player(out BarkSystem bs)
    {
        bs = new GameObject("Barks").AddComponent<BarkSystem>();
        bs.shortPuns = new[] { "pun" };
        bs.buildUps = new[] { "setup", "unused" };
        bs.punchLine = new[] { "punchline" };
        bs.monologe = new[] { "line 1", "line 2" };
        bs.blubl = new GameObject("LeftBubble"); bs.blubl.SetActive(false);
        bs.blubr = new GameObject("RightBubble"); bs.blubr.SetActive(false);
        bs.textl = bs.blubl.AddComponent<TextMeshProUGUI>();
        bs.textr = bs.blubr.AddComponent<TextMeshProUGUI>();
        bs.isMono = false;
        var ab = new GameObject("Player").AddComponent<Ability>();
        ab.bs = bs;
        ab.fastPush = Effector(); ab.leadIn = Effector(); ab.punchLine = Effector(); ab.monolouge = Effector();
        Host.Step();
        return ab;
    }

    static void SeedFor(bool fastJoke)
    {
        int seed = Enumerable.Range(0, 1000).First(s => { Random.InitState(s); return Random.Range(0, 100) >= 50 == fastJoke; });
        Random.InitState(seed);
    }

    [Fact]
    public void TwoStageJokeShowsSetupThenPunchlineAndHoldsCooldown()
    {
        var ab = Player(out var bs);
        SeedFor(false);
        ab.TriggerAbility1();
        Assert.True(bs.blubl.activeSelf);
        Assert.Equal("setup", bs.textl.text);
        Assert.Equal(3f, bs.blubTime);

        ab.TriggerAbility1();
        Assert.Equal(new[] { "event:/Outlaw/Two_Stage_JokeSetup" }, Played());
        Host.StepSeconds(1.6f);
        Assert.True(bs.blubr.activeSelf);
        Assert.Equal("punchline", bs.textr.text);
        Assert.Contains("event:/Outlaw/Two_Stage_JokeResolution", Played());

        Host.StepSeconds(1.5f);
        Assert.True(bs.blubTime <= 0);
        SeedFor(true);
        ab.TriggerAbility1();
        Assert.Equal("pun", bs.textl.text);
        Assert.Equal("event:/Outlaw/Fast_Joke-Active", Played().Last());
    }

    [Fact]
    public void TwoStageJokeBubblesCloseAndTheNextJokeOpensThemAgain()
    {
        var ab = Player(out var bs);
        SeedFor(false);
        ab.TriggerAbility1();
        Host.StepSeconds(8.5f);
        Assert.False(bs.blubl.activeSelf);
        Assert.False(bs.blubr.activeSelf);

        SeedFor(false);
        ab.TriggerAbility1();
        Assert.True(bs.blubl.activeSelf);
        Host.StepSeconds(1.6f);
        Assert.True(bs.blubr.activeSelf);
    }

    [Fact]
    public void RescueScoreAndFinalCountdown()
    {
        var v = new GameObject("Vengence").AddComponent<Vengence>();
        v.BoidWorth = 10;
        v.CountToWin = 2;
        v.Score = new GameObject("Score").AddComponent<TextMeshProUGUI>();
        v.FinalPanel = new GameObject("FinalPanel");
        v.FinalPanel.SetActive(false);
        v.FinalTimerText = new GameObject("Timer").AddComponent<TextMeshProUGUI>();
        v.boidUp(); v.boidUp(); v.hurt();
        Host.Step();
        Assert.Equal("3 / 10", v.Score.text);

        v.FinalTimer();
        Assert.True(v.FinalPanel.activeSelf);
        Assert.Equal("3", v.FinalTimerText.text);
        Host.StepSeconds(2f);
        Assert.Equal("1", v.FinalTimerText.text);
        Host.StepSeconds(1f);
        Assert.Equal("GO!", v.FinalTimerText.text);
        Assert.False(v.Rush);
        Host.StepSeconds(1f);
        Assert.False(v.FinalPanel.activeSelf);
        Assert.True(v.Rush);
        Assert.Equal(new[] { "event:/Sounds/Final-Timer/Final-Timer_Start", "event:/Sounds/Final-Timer/Final-Timer_Rush" }, Played());

        v.NextSceneID = 2;
        v.NextLoader();
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MenuSetsScreenModeAndLoadsScenes()
    {
        var menu = new GameObject("Menu").AddComponent<Menu>();
        menu.SetScreenmode(1);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        menu.SetScreenmode(5);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        menu.SetScreenmode(0);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);

        menu.SceneLoader(1);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "event:/Menu/Select" }, Played());
    }
}
