// Host for 005's comedian game: the persistent audio and game managers, the player's joke abilities with their
// speech bubbles, the rescue counter with its final countdown, and the menu; prints what each changed, including
// the audio middleware events the game fired.
using System;
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    /// <summary>
    /// Holds how many one-shot sounds have already been printed, so each Report lists only the
    /// sounds fired since the call before it.
    /// </summary>
    static int heard;
    static void Report(string what)
    {
        // For example, with 3 sounds printed earlier and 5 fired now, Skip(3) leaves the two
        // newest, and heard becomes 5.
        var sounds = RuntimeManager.OneShots.Skip(heard).Select(s => s.path).ToArray();
        heard = RuntimeManager.OneShots.Count;
        Console.WriteLine(what + (sounds.Length > 0 ? "   [sounds: " + string.Join(", ", sounds) + "]" : ""));
    }

    /// <summary>
    /// Each effector gets its own new EffectData instance.
    /// </summary>
    static BEffector Effector(string name) { var e = new GameObject(name).AddComponent<BEffector>(); e.effectData = new EffectData(); return e; }

    static void Main()
    {
        // Log echo is off, so the output holds only the Report lines.
        Host.EchoLogs = false;
        Host.SetBuildScenes("Menu", "Level1", "Level2");
        // The fixed seed makes any random picks the same on every run.
        UnityEngine.Random.InitState(2);
        new GameObject("AudioManager").AddComponent<AudioManager>();
        new GameObject("GameManager").AddComponent<GameManager>();

        var bs = new GameObject("BarkSystem").AddComponent<BarkSystem>();
        bs.shortPuns = new[] { "I told a chemistry joke. No reaction." };
        bs.buildUps = new[] { "Why did the scarecrow win an award?", "(unused)" };
        bs.punchLine = new[] { "He was outstanding in his field." };
        bs.monologe = new[] { "So there I was...", "...and that's why I left the circus." };
        // Both bubbles start hidden, so the reports show which one the ability turned on.
        bs.blubl = new GameObject("LeftBubble"); bs.blubl.SetActive(false);
        bs.blubr = new GameObject("RightBubble"); bs.blubr.SetActive(false);
        bs.textl = bs.blubl.AddComponent<TextMeshProUGUI>();
        bs.textr = bs.blubr.AddComponent<TextMeshProUGUI>();
        var ab = new GameObject("Player").AddComponent<Ability>();
        ab.bs = bs;
        ab.fastPush = Effector("FastPush"); ab.leadIn = Effector("LeadIn"); ab.punchLine = Effector("PunchLine"); ab.monolouge = Effector("Monologue");
        // One frame runs the components' start-up before the first ability is triggered.
        Host.Step();

        // There are three rounds: the right bubble is checked 1.6 s after each use, and a further
        // 6 s (7.6 s per round) passes before the next use.
        for (int i = 0; i < 3; i++)
        {
            ab.TriggerAbility1();
            Report("ability 1: left bubble " + (bs.blubl.activeSelf ? "\"" + bs.textl.text + "\"" : "hidden") + ", cooldown " + bs.blubTime.ToString("0.00") + " s");
            Host.StepSeconds(1.6f);
            Report("  1.6 s later: right bubble " + (bs.blubr.activeSelf ? "\"" + bs.textr.text + "\"" : "hidden") + ", cooldown " + bs.blubTime.ToString("0.00") + " s");
            Host.StepSeconds(6f);
        }

        var v = new GameObject("Vengence").AddComponent<Vengence>();
        v.BoidWorth = 12; v.CountToWin = 0; v.NextSceneID = 2;
        v.Score = new GameObject("Score").AddComponent<TextMeshProUGUI>();
        v.FinalPanel = new GameObject("FinalPanel"); v.FinalPanel.SetActive(false);
        v.FinalTimerText = new GameObject("FinalTimer").AddComponent<TextMeshProUGUI>();
        // Five rescues and then one loss, with one frame stepped before the score text is read.
        for (int i = 0; i < 5; i++) v.boidUp();
        v.hurt();
        Host.Step();
        Report("rescued 5, lost 1: score text \"" + v.Score.text + "\"");
        v.FinalTimer();
        Report("final timer: \"" + v.FinalTimerText.text + "\"");
        // Four one-second steps track the countdown text, the panel and Rush from the moment
        // FinalTimer is called.
        for (int s = 1; s <= 4; s++)
        {
            Host.StepSeconds(1f);
            Report("  " + s + " s: \"" + v.FinalTimerText.text + "\", panel " + (v.FinalPanel.activeSelf ? "shown" : "hidden") + ", Rush = " + v.Rush);
        }
        // NextSceneID was set to 2, and build index 2 is Level2 in the list registered above.
        v.NextLoader();
        Report("next level: scene " + SceneManager.GetActiveScene().name);

        var menu = new GameObject("Menu").AddComponent<Menu>();
        // Dropdown index 1; the print shows the full-screen mode the menu set for it.
        menu.SetScreenmode(1);
        Report("screen mode dropdown 1: " + Screen.fullScreenMode);
        var options = new GameObject("OptionsCanvas");
        menu.ToggleUi(options);
        Report("toggle options canvas: active = " + options.activeSelf);
        // Index 0 is Menu in the build list.
        menu.SceneLoader(0);
        Report("menu button scene 0: scene " + SceneManager.GetActiveScene().name);
    }
}
