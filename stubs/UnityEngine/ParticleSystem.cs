// Stand-in for UnityEngine.ParticleSystem: Play/Stop state and emitted counts; no particles are simulated.
namespace UnityEngine
{
    public sealed partial class ParticleSystem : Component
    {
        bool playing;
        public int EmittedCount { get; private set; }
        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        public bool isEmitting { get { return playing; } }
        public int particleCount { get { return playing ? EmittedCount : 0; } }
        public void Play() { playing = true; }
        public void Play(bool withChildren) { Play(); }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { Stop(); }
        /// <summary>
        /// Pause here reads as stopped; Unity reports a paused system as paused, not stopped.
        /// </summary>
        public void Pause() { playing = false; }
        public void Clear() { EmittedCount = 0; }
        public void Emit(int count) { EmittedCount += count; }
    }
}
