using UnityEngine;
using UnityEngine.Events;

/// <summary>Raised by the Sound Factory with the clip of each sound it spawns.</summary>
[System.Serializable]
public class SoundFactoryEvent : UnityEvent<AudioClip>
{
}
