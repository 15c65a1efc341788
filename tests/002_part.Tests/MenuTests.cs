/*
 * Tests the menu and level scripts by driving them through the engine classes that Host runs
 * in-process. Each test starts from a reset Host with logs silenced and three build scenes, so
 * scene loads by name or by next index work. Parallel runs are disabled for the assembly because
 * Host, the scene manager, AudioListener and Application keep static state that the tests share.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    public MenuTests()
    {
        // Clears the state earlier tests left, before the build scenes are registered again.
        Host.Reset();
        Host.EchoLogs = false;
        // Build order sets the indices 0 to 2, so "next" from CircleBalloonGame is Level2 and
        // there is none after Level2.
        Host.SetBuildScenes("MainMenu", "CircleBalloonGame", "Level2");
    }

    /// <summary>
    /// Panels start inactive so the tests can see a menu showing them.
    /// </summary>
    static GameObject Panel(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    [Fact]
    public void PlayAndExitAskFirst()
    {
        var menu = new GameObject("Menu").AddComponent<MainMenu>();
        menu.confirmationPanel = Panel("Confirm");
        menu.secondConfirmationPanel = Panel("ConfirmExit");

        menu.OnPlayButtonClicked();
        Assert.True(menu.confirmationPanel.activeSelf);
        // Declining hides the panel and loads nothing, so the active scene stays MainMenu.
        menu.OnFirstConfirmation(false);
        Assert.False(menu.confirmationPanel.activeSelf);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        menu.OnPlayButtonClicked();
        menu.OnFirstConfirmation(true);
        Assert.Equal("CircleBalloonGame", SceneManager.GetActiveScene().name);

        menu.OnExitButtonClicked();
        menu.OnSecondConfirmation(false);
        Assert.False(Application.QuitCalled);
        menu.OnExitButtonClicked();
        menu.OnSecondConfirmation(true);
        // Accepting the exit hides its panel as well as quitting.
        Assert.False(menu.secondConfirmationPanel.activeSelf);
        Assert.True(Application.QuitCalled);
    }

    [Fact]
    public void VolumeSliderSetsListenerVolume()
    {
        var options = new GameObject("Options").AddComponent<OptionsScript>();
        options.options = Panel("OptionsPanel");
        var sound = new GameObject("Sound").AddComponent<SoundManager>();
        sound.VolumeSlider = new GameObject("Slider").AddComponent<Slider>();
        // The test wires the slider to SetVolume itself; setting value then fires onValueChanged.
        sound.VolumeSlider.onValueChanged.AddListener(_ => sound.SetVolume());

        options.OnOptionsButtonClicked();
        sound.VolumeSlider.value = 0.25f;
        Assert.Equal(0.25f, AudioListener.volume);
        options.OnCloseButtonClicked();
        Assert.False(options.options.activeSelf);
    }

    [Fact]
    public void PlaysChosenVideoOnItsTexture()
    {
        var go = new GameObject("Video");
        var controller = go.AddComponent<VideoPlayerController>();
        controller.videoPlayer = go.AddComponent<VideoPlayer>();
        // Length 1 keeps the clip from ending before isPlaying is checked, as no time passes in
        // between.
        controller.videoClips = new[] { new VideoClip { name = "intro", length = 1 }, new VideoClip { name = "ending", length = 1 } };
        controller.rendText = go.AddComponent<RendText>();
        controller.rendText.rawImage = new GameObject("Screen").AddComponent<RawImage>();
        controller.rendText.renderTextures = new[] { new RenderTexture(16, 16, 0), new RenderTexture(16, 16, 0) };

        // The one index chooses both the clip and the render texture, which is also shown on the
        // RawImage.
        controller.PlayVideo(1);
        Assert.True(controller.videoPlayer.isPlaying);
        Assert.Equal("ending", controller.videoPlayer.clip.name);
        Assert.Same(controller.rendText.renderTextures[1], controller.videoPlayer.targetTexture);
        Assert.Same(controller.rendText.renderTextures[1], controller.rendText.rawImage.texture);

        // Index 2 is past both two-element arrays; the controller logs an error instead of
        // throwing.
        controller.PlayVideo(2);
        Assert.Contains("Error: Index out of range.", Host.Logs);
        controller.StopVideo();
        Assert.False(controller.videoPlayer.isPlaying);
    }

    [Fact]
    public void RetryReloadsAndNextLoadsFollowingLevel()
    {
        var outcome = new GameObject("Outcome").AddComponent<OutcomeManager>();
        // Makes CircleBalloonGame active and the first entry in LoadHistory.
        SceneManager.LoadScene("CircleBalloonGame");

        outcome.retry();
        // retry loads the active scene again, so the name appears twice.
        Assert.Equal(new[] { "CircleBalloonGame", "CircleBalloonGame" }, SceneManager.LoadHistory);
        outcome.next();
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        // Level2 is the last build scene, so LoadNextScene leaves the active scene as it is.
        new GameObject("Scenes").AddComponent<SceneManagement>().LoadNextScene();
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ShowsScreensAndPlaysSounds()
    {
        var canvas = new GameObject("Win").AddComponent<Canvas>();
        canvas.gameObject.SetActive(false);
        var activator = new GameObject("Activator").AddComponent<CanvasActivator>();
        activator.canvasToActivate = canvas;
        // The coroutine is started by name with a 0.1 s delay, which four stepped frames do not
        // cover and a fifth does.
        activator.StartCoroutine("ActivateCanvasAfterDelay", 0.1f);
        Host.Step(4);
        Assert.False(canvas.gameObject.activeSelf);
        Host.Step();
        Assert.True(canvas.gameObject.activeSelf);

        // The AudioSource is added with the object so PlaySound finds it on the same GameObject.
        var player = new GameObject("Sfx", typeof(AudioSource)).AddComponent<PlaySound>();
        // 44100 samples at 44100 Hz in one channel make a one-second mono clip that is not
        // streamed.
        player.audioClips = new[] { AudioClip.Create("pop", 44100, 1, 44100, false) };
        player.soundVolume = 0.5f;
        player.PlaySoundClip(0);
        var source = player.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Equal("pop", source.clip.name);
        Assert.Equal(0.5f, source.volume);
    }
}
