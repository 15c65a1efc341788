using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class DemocracyTests : Scene
{
    static T Ui<T>(string name) where T : Component
    {
        var go = Obj(name);
        go.AddComponent<RectTransform>();
        var c = go.AddComponent<T>();
        go.SetActive(true);
        return c;
    }

    static Slider Slider(float max, float value)
    {
        var s = Ui<Slider>("Slider");
        s.maxValue = max;
        s.value = value;
        return s;
    }

    /// <summary>A prefab: an active object kept under an inactive holder, so that only its copies come alive.</summary>
    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Obj("Assets").transform);
        return go;
    }

    /// <summary>The menu scene: the settings screen with its sliders, buttons and the console run's screen.</summary>
    static StatsManager Menu(int voters, int rounds, int network)
    {
        Host.SetBuildScenes("MenuScene", "SimulationScene", "StatsScene");
        var run = Prefab("NonSimulation").AddComponent<NonSimulationScript>();
        run.voterPrefab = Prefab("Voter").AddComponent<VoterScript>();
        var stats = Add<StatsManager>(Obj("StatsManager"), "setupScreen", Ui<Image>("Setup"), "advScreen", Ui<Image>("Advanced"),
            "runScreen", Ui<Image>("Run"), "runPrefab", run, "runNumber", Ui<Text>("RunNumber"),
            "runTitle", Ui<Text>("RunTitle"), "visualisationButton", Ui<Button>("Visual"), "consoleButton", Ui<Button>("Console"),
            "roundTypeDropdown", Ui<Dropdown>("RoundType"), "numVoterSlider", Slider(1000, voters), "numVoterText", Ui<Text>("Voters"),
            "numRoundsSlider", Slider(10000, rounds), "numRoundsText", Ui<Text>("Rounds"), "networkSlider", Slider(1000, network),
            "numNetworkText", Ui<Text>("Network"), "alphaSlider", Slider(100, 2), "alphaText", Ui<Text>("Alpha"));
        foreach (var b in new[] { stats.visualisationButton, stats.consoleButton }) b.gameObject.AddComponent<Image>();
        stats.gameObject.SetActive(true);
        Host.Step();
        return stats;
    }

    [Fact]
    public void TheNetworkSliderIsCappedAtTheVoterCount()
    {
        var stats = Menu(10, 3, 30);
        Assert.Equal(10, stats.networkSlider.value);
        Assert.Equal("10", stats.numNetworkText.text);
    }

    /// <summary>The simulation scene: a voter prefab with its model, head, body and hat, the camera, the option boards
    /// and the labels; and the results screen.</summary>
    static void BuildScene(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "SimulationScene")
        {
            var prefab = Prefab("Voter").AddComponent<VoterHandler>();
            GameObject Part(string name) { var go = new GameObject(name); go.transform.SetParent(prefab.transform); go.AddComponent<MeshRenderer>(); return go; }
            prefab.voter = Part("Model");
            prefab.voter.AddComponent<Animator>();
            prefab.head = Part("Head");
            prefab.body = Part("Body");
            prefab.hat = Part("Hat");
            Add<LiquidDemocracy>(Obj("Simulation"), "voterPrefab", prefab, "camera", Obj("Camera").AddComponent<Camera>(),
                "optionA", Obj("A").AddComponent<TextMesh>(), "optionB", Obj("B").AddComponent<TextMesh>(), "roundText", Ui<Text>("Round"),
                "progressText", Ui<Text>("Progress"), "agentStatsScreen", Ui<Image>("AgentStats")).gameObject.SetActive(true);
        }
        if (scene.name == "StatsScene")
            Add<StatsUIHandler>(Obj("Results"), "correctNum", Ui<Text>("Correct"), "incorrectNum", Ui<Text>("Incorrect"), "guruNum", Ui<Text>("Gurus"),
                "powerNum", Ui<Text>("Power"), "compNum", Ui<Text>("Comp"), "avgCompVal", Ui<Text>("AvgComp"), "compImpVal", Ui<Text>("CompImp"),
                "prefAttachVal", Ui<Text>("PrefAttach")).gameObject.SetActive(true);
    }

    [Fact]
    public void VisualRunSpawnsVotersAndShowsTheResults()
    {
        var stats = Menu(12, 2, 5);
        stats.speed = 100f;
        SceneManager.sceneLoaded += BuildScene;
        stats.StartSimulation();
        Host.Step(20);
        Assert.Equal(12, Object.FindObjectsOfType<VoterHandler>().Length);
        Host.StepSeconds(5f);
        Assert.Equal("StatsScene", SceneManager.GetActiveScene().name);
        Assert.Equal(2, stats.correct + stats.incorrect);
        Assert.Equal(stats.correct.ToString(), Object.FindObjectOfType<StatsUIHandler>().correctNum.text);
    }

    [Fact]
    public void ConsoleRunSpawnsVotersAndWritesItsCsv()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        var cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir.FullName;
        try
        {
            var stats = Menu(12, 3, 5);
            stats.VisualisationOff();
            stats.StartSimulation();
            Host.Step(200);
            Assert.Equal("StatsScene", SceneManager.GetActiveScene().name);
            Assert.Equal(3, stats.correct + stats.incorrect);
            var csv = File.ReadAllLines("TestData/runData.csv");
            Assert.StartsWith("3,", csv[3]);
            Assert.Equal("Summary", csv[5]);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            dir.Delete(true);
        }
    }
}
