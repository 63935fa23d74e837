/*
 * Holds one channel's settings: a volume stored in PlayerPrefs under playerPreference, a mixer
 * group, and spawn limits. Instances join through Add and leave through Remove. Add also starts a
 * cooldown, and CanSpawnNow checks that cooldown together with the cap on concurrent instances.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class SoundFactoryChannel
{
	public string	name;
	public string	playerPreference;
	[Range(0.0f, 1.0f)]
	public float	defaultValue = 1.0f;
	[System.NonSerialized]
	public System.Collections.Generic.List<SoundFactoryInstance> instances = new System.Collections.Generic.List<SoundFactoryInstance>();
	public AudioMixerGroup	audioMixerGroup;
	
	[SerializeField]
	[Range(0.0f, 1.0f)]
	private float 	_minTimeBetweenSounds;
	[SerializeField]
	private int		_maxConcurrentSounds;
	
	[SerializeField]
	private AudioSource	_prefabSource;
	
	private float	_lastTime;

	public AudioSource PrefabSource
	{
		get { return _prefabSource; }
	}
	
    public SoundFactoryChannel(string name, string playerPreference, float defaultValue) {
    	this.name = name;
		this.playerPreference = playerPreference;
		this.defaultValue = defaultValue;
    }
    
    public void Initialize(SoundFactory factory) {
    }
	
	public float volume
	{
		get { 
			return PlayerPrefs.GetFloat(playerPreference, defaultValue);
		}
		set {
			PlayerPrefs.SetFloat(playerPreference, value);
			// An empty list is rebuilt from the active sounds whose channel name matches, so
			// sounds that never went through Add still get the new volume.
			if (instances == null || instances.Count == 0) {
				instances = SoundFactoryInstance.ActiveSounds.FindAll( s=> s.Channel.name == name);
			}
			if (instances != null) {
				foreach (SoundFactoryInstance instance in instances) {
					instance.UpdateVolume();
				}
			}
		}
	}
	
	public void Add(SoundFactoryInstance instance) {
		if (instances == null) {
			instances = new System.Collections.Generic.List<SoundFactoryInstance>();
		}
		// Null entries are pruned before the duplicate check so they don't count toward the
		// concurrency cap.
		instances.RemoveAll( i=> i == null);
		if (!instances.Contains(instance)) {
			// The cooldown restarts only for newly added instances. For example, with a minimum of
			// 0.2 at time 10.0, CanSpawnNow stays false until 10.2.
			_lastTime = Time.realtimeSinceStartup + _minTimeBetweenSounds;
			instances.Add(instance);
		}
	}

	public void Remove(SoundFactoryInstance instance) {
	  	if (instances != null) {
			instances.RemoveAll(  s => s == instance);
    	}
    }
    
	public bool CanSpawnNow() {
		// A cap of 0 means unlimited. With a cap of 3, three registered instances block spawning,
		// and both conditions must hold.
		return ((_maxConcurrentSounds == 0 || instances == null || _maxConcurrentSounds > instances.Count) && _lastTime <= Time.realtimeSinceStartup);
	}
}
