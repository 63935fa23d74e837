using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// A sound spawned by the Sound Factory: drives its AudioSource from the prototype's controls, the channel volume,
/// the volume modifiers and fades, and removes itself when it has played.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SoundFactoryInstance : MonoBehaviour
{
    private static readonly List<SoundFactoryInstance> _activeSounds = new List<SoundFactoryInstance>();

    [NonSerialized] public SoundFactoryPrototype prototype;
    [NonSerialized] public bool managed;
    [NonSerialized] public float randomValue;
    [NonSerialized] public float normalizedTime;

    private AudioSource _source;
    private SoundFactoryChannel _channel;
    private ISoundFactoryVolumeModifier[] _volumeModifiers;
    private bool _volumeModifiersChanged;
    private Action<SoundFactoryInstance> _onComplete;
    private int _generation;
    private bool _playing;
    private bool _paused;
    private float _delay;
    private float _volume = 1f;
    private float _pitch = 1f;
    private float _fadeTarget;
    private float _fadeSpeed;
    private SoundFactorySilenceBehaviour _silenceBehaviour;

    public static List<SoundFactoryInstance> ActiveSounds { get { return _activeSounds; } }

    /// <summary>Changes each time the instance is reused or removed, so old handles can tell they are stale.</summary>
    public int Generation { get { return _generation; } }

    public SoundFactoryControl VolumeControl { get; set; }
    public SoundFactoryControl PitchControl { get; set; }
    public SoundFactoryControl SpreadControl { get; set; }
    public SoundFactoryControl PanControl { get; set; }
    public bool UseTimeScale { get; set; }

    public AudioMixerGroup audioMixerGroup
    {
        get { return _source.outputAudioMixerGroup; }
        set { _source.outputAudioMixerGroup = value; }
    }

    public SoundFactoryChannel Channel
    {
        get { return _channel; }
        set
        {
            if (_channel != null)
            {
                _channel.Remove(this);
            }
            _channel = value;
            if (_channel != null)
            {
                _channel.Add(this);
            }
            UpdateVolume();
        }
    }

    public float Volume
    {
        get { return _volume; }
        set
        {
            _volume = value;
            _fadeSpeed = 0f;
            UpdateVolume();
        }
    }

    public float Pitch
    {
        get { return _pitch; }
        set
        {
            _pitch = value;
            UpdatePitch();
        }
    }

    /// <summary>Length of the clip in seconds.</summary>
    public float length { get { return _source.clip != null ? _source.clip.length : 0f; } }

    public static SoundFactoryInstance GetInstance(GameObject target)
    {
        SoundFactoryInstance instance = target.GetComponent<SoundFactoryInstance>();
        return instance != null ? instance : target.AddComponent<SoundFactoryInstance>();
    }

    /// <summary>Applies a change of Time.timeScale to the sounds that follow it.</summary>
    public static void UpdateTimeScale()
    {
        _activeSounds.RemoveAll(s => s == null);
        for (int i = 0; i < _activeSounds.Count; i++)
        {
            if (_activeSounds[i].UseTimeScale)
            {
                _activeSounds[i].UpdatePitch();
            }
        }
    }

    /// <summary>Resets the instance for a new sound.</summary>
    public void Initialize()
    {
        _source = GetComponent<AudioSource>();
        _generation++;
        prototype = null;
        managed = false;
        randomValue = UnityEngine.Random.value;
        normalizedTime = 0f;
        _onComplete = null;
        _playing = false;
        _paused = false;
        _delay = 0f;
        _volume = 1f;
        _pitch = 1f;
        _fadeSpeed = 0f;
        VolumeControl = PitchControl = SpreadControl = PanControl = null;
        UseTimeScale = false;
        _volumeModifiers = GetComponents<ISoundFactoryVolumeModifier>();
        if (!_activeSounds.Contains(this))
        {
            _activeSounds.Add(this);
        }
    }

    public void MarkVolumeModifiersChanged()
    {
        _volumeModifiersChanged = true;
    }

    public void Play(bool loop, float delay)
    {
        _source.loop = loop;
        _delay = delay;
        _playing = true;
        _paused = false;
        if (prototype != null && !prototype.instances.Contains(this))
        {
            prototype.instances.Add(this);
        }
        if (delay <= 0f)
        {
            _source.Play();
        }
        UpdateVolume();
        UpdatePitch();
    }

    public void Stop()
    {
        _playing = false;
        _paused = false;
        _source.Stop();
    }

    /// <summary>Moves Volume to the target over the time; on reaching silence the behaviour applies.</summary>
    public void Fade(float volume, float time, SoundFactorySilenceBehaviour behaviour)
    {
        _silenceBehaviour = behaviour;
        if (_paused && volume > 0f)
        {
            _paused = false;
            _source.UnPause();
        }

        if (time <= 0f)
        {
            Volume = volume;
            ApplySilence();
            return;
        }
        _fadeTarget = volume;
        _fadeSpeed = Mathf.Max(Mathf.Abs(volume - _volume) / time, Mathf.Epsilon);
    }

    public void RandomTime()
    {
        _source.time = UnityEngine.Random.value * length;
    }

    public void AddCompleteListener(Action<SoundFactoryInstance> onComplete)
    {
        _onComplete += onComplete;
    }

    public void UpdateVolume()
    {
        if (_source == null)
        {
            return;
        }

        float volume = _volume;
        float control;
        if (VolumeControl != null && VolumeControl.UpdateValue(this, out control))
        {
            volume *= control;
        }
        if (_channel != null)
        {
            volume *= _channel.volume;
        }
        if (_volumeModifiers != null)
        {
            for (int i = 0; i < _volumeModifiers.Length; i++)
            {
                _volumeModifiers[i].ModifyVolume(ref volume);
            }
        }
        _source.volume = volume;
        _volumeModifiersChanged = false;
    }

    /// <summary>Stops the sound and gives its object back to the Object Factory (or destroys it).</summary>
    public void Remove()
    {
        _generation++;
        _playing = false;
        _activeSounds.Remove(this);
        if (_channel != null)
        {
            _channel.Remove(this);
            _channel = null;
        }
        if (prototype != null)
        {
            prototype.instances.Remove(this);
        }
        if (_source != null)
        {
            _source.Stop();
        }

        if (prototype == null || prototype.factory == null || prototype.factory.RecycleAudioSources)
        {
            ObjectFactory.Recycle(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void UpdatePitch()
    {
        if (_source == null)
        {
            return;
        }

        float pitch = _pitch;
        float control;
        if (PitchControl != null && PitchControl.UpdateValue(this, out control))
        {
            pitch *= control;
        }
        _source.pitch = UseTimeScale ? pitch * Time.timeScale : pitch;
    }

    private void ApplySilence()
    {
        if (_volume > 0f)
        {
            return;
        }

        switch (_silenceBehaviour)
        {
            case SoundFactorySilenceBehaviour.Pause:
                if (_playing && !_paused)
                {
                    _paused = true;
                    _source.Pause();
                }
                break;
            case SoundFactorySilenceBehaviour.Stop:
                Stop();
                break;
            case SoundFactorySilenceBehaviour.Destroy:
                Remove();
                break;
        }
    }

    private void Update()
    {
        if (_volumeModifiersChanged)
        {
            UpdateVolume();
        }

        if (!_playing || _source == null)
        {
            return;
        }

        if (_delay > 0f)
        {
            _delay -= UseTimeScale ? Time.deltaTime : Time.unscaledDeltaTime;
            if (_delay > 0f)
            {
                return;
            }
            _source.Play();
        }

        if (_fadeSpeed > 0f)
        {
            _volume = Mathf.MoveTowards(_volume, _fadeTarget, _fadeSpeed * Time.unscaledDeltaTime);
            if (_volume == _fadeTarget)
            {
                _fadeSpeed = 0f;
                ApplySilence();
            }
        }

        if (_paused || !_playing)
        {
            return;
        }

        if (!_source.isPlaying)
        {
            Action<SoundFactoryInstance> onComplete = _onComplete;
            _onComplete = null;
            if (onComplete != null)
            {
                onComplete(this);
            }
            Remove();
            return;
        }

        normalizedTime = length > 0f ? _source.time / length : 0f;
        UpdatePitch();
        UpdateVolume();
    }

    private void OnDestroy()
    {
        _activeSounds.Remove(this);
        if (_channel != null)
        {
            _channel.Remove(this);
        }
    }
}
