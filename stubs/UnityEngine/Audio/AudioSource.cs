// Stand-in for UnityEngine.AudioSource: playback state only; a sound plays until stopped or its clip's length has passed in Time.time.
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        float _startTime, _pausedAt;
        bool _playing, _paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed => (_paused ? _pausedAt : Time.time) - _startTime;

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused) return false;
                if (!loop && (clip == null || Elapsed * Mathf.Abs(pitch) >= clip.length)) _playing = false;
                return _playing;
            }
        }

        public float time
        {
            get => _playing && clip != null && clip.length > 0 ? Elapsed * Mathf.Abs(pitch) % clip.length : 0f;
            set => _startTime = (_paused ? _pausedAt : Time.time) - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startTime = Time.time;
        }

        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public void Stop() { _playing = false; _paused = false; }

        public void Pause()
        {
            if (_playing && !_paused) { _paused = true; _pausedAt = Time.time; }
        }

        public void UnPause()
        {
            if (!_paused) return;
            _startTime += Time.time - _pausedAt;
            _paused = false;
        }
    }

    // Stand-in for UnityEngine.AudioClip: a named length of sound with no samples.
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    // Stand-in for UnityEngine.AudioListener: the global volume and pause, kept.
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
