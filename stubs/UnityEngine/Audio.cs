// Stand-in for the engine's audio (AudioClip, AudioSource, AudioListener): no sound; a source keeps its clip, volume
// and whether it is playing (a non-looping clip stops after its length in unscaled time); one-shots are recorded.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public partial class AudioSource : Behaviour
    {
        bool playing, paused;
        float startedAt;

        /// <summary>Host side: every clip played through PlayOneShot or PlayClipAtPoint, in order.</summary>
        public static readonly List<AudioClip> OneShots = new List<AudioClip>();
        /// <summary>Host side: how many times Play was called on this source.</summary>
        public int PlayCount { get; private set; }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float time { get { return playing ? Time.unscaledTime - startedAt : 0f; } set { startedAt = Time.unscaledTime - value; } }
        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (!loop && clip != null && clip.length > 0 && Time.unscaledTime - startedAt >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play() { playing = true; paused = false; startedAt = Time.unscaledTime; PlayCount++; }
        /// <summary>
        /// The delay or start time is ignored and the source starts playing at once, unlike Unity,
        /// which waits before it starts.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayScheduled(double time) { Play(); }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// The clip is only recorded and volumeScale is ignored; Unity plays the clip over this
        /// source.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { OneShots.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { OneShots.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { OneShots.Add(clip); }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
