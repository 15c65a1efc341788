// Stand-in for UnityEngine.Video: a VideoPlayer keeps its clip/url, target texture and play state (a non-looping
// clip ends after its length and raises loopPointReached when the host steps past it); nothing is decoded.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed partial class VideoClip : Object
    {
        public double length { get; set; }
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30;
        public string originalPath { get; set; }
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        bool playing, paused;
        double startedAt, pausedAt;

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoSource source { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.RenderTexture;
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPaused { get { return paused; } }
        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                // Only a non-looping clip ends here, and only when isPlaying is read, so looping
                // playback never raises loopPointReached; Unity raises it at the end of each pass,
                // looping or not.
                if (!isLooping && clip != null && clip.length > 0 && time >= clip.length) { playing = false; loopPointReached?.Invoke(this); }
                return playing;
            }
        }
        public double length { get { return clip != null ? clip.length : 0; } }
        public double time
        {
            get { return !playing ? 0 : paused ? pausedAt : (Time.unscaledTime - startedAt) * playbackSpeed; }
            set { startedAt = Time.unscaledTime - value / Math.Max(playbackSpeed, 1e-6f); }
        }
        public long frame { get { return (long)(time * (clip != null ? clip.frameRate : 30)); } }

        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event ErrorEventHandler errorReceived;

        /// <summary>
        /// Preparation finishes at once in this stub and prepareCompleted fires inside the call,
        /// whereas Unity prepares asynchronously and raises it later.
        /// </summary>
        public void Prepare() { isPrepared = true; prepareCompleted?.Invoke(this); }
        public void Play()
        {
            if (clip == null && string.IsNullOrEmpty(url)) { errorReceived?.Invoke(this, "No clip or URL to play."); return; }
            if (paused) { paused = false; startedAt = Time.unscaledTime - pausedAt; return; }
            isPrepared = true;
            playing = true;
            startedAt = Time.unscaledTime;
            started?.Invoke(this);
        }
        public void Pause() { if (playing && !paused) { pausedAt = time; paused = true; } }
        public void Stop() { playing = false; paused = false; isPrepared = false; }

        void Update() { var _ = isPlaying; }
    }
}
