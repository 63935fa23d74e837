/*
 * An inspector-set sound identifier and delay. It prefetches a SoundFactory handle on first use
 * and plays it after the delay; an empty identifier leaves the handle null, and TryPlay then does
 * nothing.
 */
using System;
using UnityEngine;

[Serializable]
public struct SoundCue 
{
    [SerializeField] private string _identifier;

    [SerializeField] private float _delay;

    private SoundFactoryHandle _handle;

    public SoundFactoryHandle Handle
    {
        get
        {
            if (_handle == null && !string.IsNullOrEmpty(_identifier))
            {
                _handle = SoundFactory.Prefetch(_identifier);
            }

            return _handle;
        }
    }

    public void TryPlay()
    {
        if (_handle == null && !string.IsNullOrEmpty(_identifier))
        {
            _handle = SoundFactory.Prefetch(_identifier);
        }

        if (_handle != null)
        {
            _handle.Play(_delay);
        }
    }
}
