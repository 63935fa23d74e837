/*
 * Applies saved per-channel volumes to an audio mixer when the scene starts, and can put every
 * channel back to its configured default. Each Channel reads its level from PlayerPrefs under its
 * mixer parameter name, using defaultValue if nothing is saved. It converts that 0–1 volume to
 * decibels before writing it to the mixer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioInitializer : SingletonBehaviour<AudioInitializer>
{
    [Serializable]
    public class Channel
    {
        public string parameter;
        [Range(0.0f, 1.0f)]
        public float defaultValue;

        public void Set(AudioInitializer initializer)
        {
            // The PlayerPrefs key and the mixer parameter share one name, so renaming parameter
            // also loses any value saved under the old name.
            initializer._audioMixer.SetFloat(parameter, RetroMath.VolumeToDB(PlayerPrefs.GetFloat(parameter, defaultValue)));
        }

        public void Reset(AudioInitializer initializer)
        {
            // The saved preference is overwritten first, so the Set that follows reads back the
            // default rather than the old value.
            PlayerPrefs.SetFloat(parameter, defaultValue);
            Set(initializer);
        }
    }

    [SerializeField]
    AudioMixer _audioMixer;

    [SerializeField]
    List<Channel> _channels;

    #region MonoBehavior
    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < _channels.Count; ++i)
        {
            _channels[i].Set(this);
        }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Resets the volumes.
    /// </summary>
    public void ResetVolumes()
    {
        for (int i = 0; i < _channels.Count; ++i)
        {
            _channels[i].Reset(this);
        }
    }
    #endregion
}
