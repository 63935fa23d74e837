// Stand-in for UnityEngine.ParticleSystem: play state and emission settings kept; no particles are simulated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool _playing, _paused;
        bool _emissionEnabled = true;
        MinMaxCurve _rateOverTime = 10f;

        public bool isPlaying => _playing && !_paused;
        public bool isPaused => _paused;
        public bool isStopped => !_playing && !_paused;
        public int particleCount => 0;
        public EmissionModule emission => new EmissionModule(this);

        // Like Unity, these act on the child systems too unless told otherwise.
        public void Play() => Play(true);
        public void Play(bool withChildren) => ForEach(withChildren, p => { p._playing = true; p._paused = false; });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => ForEach(withChildren, p => { p._playing = false; p._paused = false; });
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => ForEach(withChildren, p => { if (p._playing) p._paused = true; });
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }

        void ForEach(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
        }

        // A view onto the system's emission settings: writes go to the system, as in Unity.
        public struct EmissionModule
        {
            readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }

            public bool enabled { get => _system._emissionEnabled; set => _system._emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => _system._rateOverTime; set => _system._rateOverTime = value; }
        }

        // A constant value (curves are not modelled).
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
