using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// A named sound of the Sound Factory: its clip variants, channel, spawning limits and controls.
/// </summary>
[System.Serializable]
public class SoundFactoryPrototype
{
    public string name;
    public List<AudioClip> clips = new List<AudioClip>();
    [Tooltip("Name of the factory channel; the first channel when empty or unknown.")]
    public string channel;
    [Range(0, 256)]
    public int priority = 128;
    [Tooltip("Minimum seconds between two spawns of this sound.")]
    public float minTimeDifference;
    [Tooltip("Maximum number of these sounds playing at once; 0 for no limit.")]
    public int maxConcurrent;
    public bool useTimeScale;
    public AudioMixerGroup customAudioGroup;
    [SerializeField]
    private AudioSource _prefabSource;

    public SoundFactoryControl volumeControl = new SoundFactoryControl(1f, 1f, SoundFactoryControlType.Constant);
    public SoundFactoryControl pitchControl = new SoundFactoryControl(1f, 1f, SoundFactoryControlType.Constant);
    public SoundFactoryControl spreadControl = new SoundFactoryControl(0f, 0f, SoundFactoryControlType.None);
    public SoundFactoryControl panControl = new SoundFactoryControl(0f, 0f, SoundFactoryControlType.None);

    [System.NonSerialized]
    public SoundFactory factory;
    [System.NonSerialized]
    public float lastSpawnTime = Mathf.NegativeInfinity;
    [System.NonSerialized]
    public List<SoundFactoryInstance> instances = new List<SoundFactoryInstance>();

    public AudioSource PrefabSource { get { return _prefabSource; } }

    public SoundFactoryChannel Channel
    {
        get
        {
            SoundFactoryChannel found = factory.channels.Find(c => c.name == channel);
            return found ?? factory.channels[0];
        }
    }

    /// <summary>A random clip of the variants; null when there are none.</summary>
    public AudioClip GetClip()
    {
        return clips.Count == 0 ? null : clips[Random.Range(0, clips.Count)];
    }
}
