// Host for 002's menu and outcome scripts: builds the menu scene's objects, wires the buttons and slider as the
// scene would, clicks through them and prints what the scripts changed.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Each block below builds its objects, calls the script's handlers the way the scene's buttons,
/// slider or timeline would, and prints the fields those handlers changed.
/// </summary>
static class Program
{
    /// <summary>
    /// The object is switched off at creation, so the panels made with it start hidden and the
    /// prints show whether a handler turned them on.
    /// </summary>
    static GameObject Hidden(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    static void Main()
    {
        // The build list is registered before any handler runs, because the Yes click, next() and
        // retry() all change the active scene.
        Host.SetBuildScenes("MainMenu", "CircleBalloonGame", "Level2");

        var menu = new GameObject("Menu").AddComponent<MainMenu>();
        menu.confirmationPanel = Hidden("ConfirmPanel");
        menu.secondConfirmationPanel = Hidden("ExitPanel");
        var play = new GameObject("Play").AddComponent<Button>();
        // The listener is added by hand, as the scene's OnClick entry would add it;
        // OnPointerClick(null) below then fires it.
        play.onClick.AddListener(menu.OnPlayButtonClicked);
        var yes = new GameObject("Yes").AddComponent<Button>();
        // The lambda supplies the true argument that the inspector would otherwise pass.
        yes.onClick.AddListener(() => menu.OnFirstConfirmation(true));

        play.OnPointerClick(null);
        Console.WriteLine("after Play: confirm panel active = " + menu.confirmationPanel.activeSelf);
        yes.OnPointerClick(null);
        Console.WriteLine("after Yes: scene = " + SceneManager.GetActiveScene().name + ", confirm panel active = " + menu.confirmationPanel.activeSelf);

        var sound = new GameObject("Sound").AddComponent<SoundManager>();
        sound.VolumeSlider = new GameObject("Volume").AddComponent<Slider>();
        // The listener drops the new value, so SetVolume is called with no argument; assigning 0.4
        // to the slider is what fires it.
        sound.VolumeSlider.onValueChanged.AddListener(_ => sound.SetVolume());
        sound.VolumeSlider.value = 0.4f;
        Console.WriteLine("volume slider 0.4: AudioListener.volume = " + AudioListener.volume);

        var video = new GameObject("Video");
        var controller = video.AddComponent<VideoPlayerController>();
        controller.videoPlayer = video.AddComponent<VideoPlayer>();
        // Both clips last 2 s, so index 1 selects balloon-ending, and the 2.1 s step below goes
        // just past its end.
        controller.videoClips = new[] { new VideoClip { name = "balloon-intro", length = 2 }, new VideoClip { name = "balloon-ending", length = 2 } };
        controller.rendText = video.AddComponent<RendText>();
        controller.rendText.rawImage = new GameObject("Screen").AddComponent<RawImage>();
        // The print after PlayVideo(1) shows which of these two textures the player was given as
        // its target.
        controller.rendText.renderTextures = new[] { new RenderTexture(64, 64, 0) { name = "rt0" }, new RenderTexture(64, 64, 0) { name = "rt1" } };
        controller.PlayVideo(1);
        Console.WriteLine("PlayVideo(1): playing " + controller.videoPlayer.clip.name + " on " + controller.videoPlayer.targetTexture.name + ", isPlaying = " + controller.videoPlayer.isPlaying);
        Host.StepSeconds(2.1f);
        Console.WriteLine("2.1 s later: isPlaying = " + controller.videoPlayer.isPlaying);

        var win = new GameObject("WinCanvas").AddComponent<Canvas>();
        win.gameObject.SetActive(false);
        var activator = new GameObject("Activator").AddComponent<CanvasActivator>();
        activator.canvasToActivate = win;
        // The coroutine is started by name with a 0.5 s argument, and exactly 0.5 s is then
        // stepped, so the print shows the canvas at that boundary.
        activator.StartCoroutine("ActivateCanvasAfterDelay", 0.5f);
        Host.StepSeconds(0.5f);
        Console.WriteLine("0.5 s after the delayed activation: win canvas active = " + win.gameObject.activeSelf);

        // The AudioSource comes with the object, so it already exists when PlaySound is added.
        var sfx = new GameObject("Sfx", typeof(AudioSource)).AddComponent<PlaySound>();
        // At 44100 Hz, 22050 samples make a clip of 0.5 s.
        sfx.audioClips = new[] { AudioClip.Create("pop", 22050, 1, 44100, false) };
        sfx.PlaySoundClip(0);
        Console.WriteLine("PlaySoundClip(0): " + sfx.GetComponent<AudioSource>().clip.name + " playing = " + sfx.GetComponent<AudioSource>().isPlaying);

        var outcome = new GameObject("Outcome").AddComponent<OutcomeManager>();
        outcome.next();
        Console.WriteLine("next(): scene = " + SceneManager.GetActiveScene().name);
        outcome.retry();
        // LoadHistory lists the loads so far, so the Yes, next() and retry() loads can be compared
        // in order.
        Console.WriteLine("retry(): scene = " + SceneManager.GetActiveScene().name + " (loads so far: " + string.Join(", ", SceneManager.LoadHistory) + ")");

        // The exit pair is called directly, without buttons, and the print reports whether a quit
        // was requested.
        menu.OnExitButtonClicked();
        menu.OnSecondConfirmation(true);
        Console.WriteLine("exit confirmed: Application.Quit called = " + Application.QuitCalled);
    }
}
