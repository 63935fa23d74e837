using System;
using UnityEngine;

/// <summary>
/// A handle on a sound spawned by the Sound Factory; the chained calls do nothing once the sound is gone (see IsValid).
/// </summary>
public class SoundFactoryHandle
{
    public readonly SoundFactoryInstance instance;

    private readonly int _generation;
    private readonly string _status;
    private readonly string _name;

    public SoundFactoryHandle(SoundFactoryInstance instance, string status, string name)
    {
        this.instance = instance;
        _generation = instance != null ? instance.Generation : 0;
        _status = status;
        _name = name;
    }

    /// <summary>Whether the handle still controls its sound (it was spawned and has not been removed).</summary>
    public bool IsValid()
    {
        return instance != null && instance.Generation == _generation;
    }

    public SoundFactoryHandle Play(float delay = 0f)
    {
        if (IsValid())
        {
            instance.Play(false, delay);
        }
        else
        {
            Debug.LogWarningFormat("Sound '{0}' was not played: {1}", _name, _status);
        }
        return this;
    }

    public SoundFactoryHandle PlayLoop()
    {
        if (IsValid()) instance.Play(true, 0f);
        return this;
    }

    public SoundFactoryHandle Stop()
    {
        if (IsValid()) instance.Stop();
        return this;
    }

    public void Remove()
    {
        if (IsValid()) instance.Remove();
    }

    public SoundFactoryHandle Fade(float volume, float time, SoundFactorySilenceBehaviour silenceBehaviour)
    {
        if (IsValid()) instance.Fade(volume, time, silenceBehaviour);
        return this;
    }

    public SoundFactoryHandle SetVolume(float volume)
    {
        if (IsValid()) instance.Volume = volume;
        return this;
    }

    public SoundFactoryHandle SetPitch(float pitch)
    {
        if (IsValid()) instance.Pitch = pitch;
        return this;
    }

    public SoundFactoryHandle RandomTime()
    {
        if (IsValid()) instance.RandomTime();
        return this;
    }

    /// <summary>Places the sound in the world, or relative to the listener (following it).</summary>
    public SoundFactoryHandle SetPosition(Vector3 position, bool relativeToListener = false)
    {
        if (IsValid())
        {
            Transform listener = relativeToListener && SoundFactory.Listener != null ? SoundFactory.Listener.transform : null;
            instance.transform.SetParent(listener);
            if (listener != null)
            {
                instance.transform.localPosition = position;
            }
            else
            {
                instance.transform.position = position;
            }
        }
        return this;
    }

    public SoundFactoryHandle SetPositionToListener()
    {
        return SetPosition(Vector3.zero, true);
    }

    /// <summary>Attaches the sound to the target so it follows it.</summary>
    public SoundFactoryHandle SetTransform(Transform target, Vector3 offset = default(Vector3))
    {
        if (IsValid())
        {
            instance.transform.SetParent(target);
            instance.transform.localPosition = offset;
        }
        return this;
    }

    public SoundFactoryHandle OnComplete(Action<SoundFactoryInstance> onComplete)
    {
        if (IsValid()) instance.AddCompleteListener(onComplete);
        return this;
    }
}
