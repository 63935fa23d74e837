using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;

/// <summary>
/// A generator for spawning and control sounds without the use of audio clips or sources in a scene. The Sound Factory 
/// holds a data-driven, serialized prototype of sounds and allows a developer to spawn (and control) these sounds (and their
/// variants) from script. You should work to integrate your sound effects into the prototype pattern to avoid having audio
/// sources, components, clips, and event logic in your scene unnecessarily.
/// </summary>
[AddComponentMenu("RetroFactories/Sound Factory")]
public class SoundFactory : MonoBehaviour
{
	public static bool		AppClosing = false;
	public static List<SoundFactory>	soundFactories = new List<SoundFactory>();
	private static AudioListener		listener;
    private static bool		dirty;
    private static SoundFactory		dynamicFactory;
    private static Dictionary<string, SoundFactoryPrototype> _prototypes;
    private static List<SoundFactoryChannel>	_channels;
    private static string		_lastStatus = string.Empty;
	
    /// <summary>
    /// A collection of factory prototypes for shared use across scenes.
    /// </summary>
    public List<SoundFactoryPrototype> factoryPrototypes;
    /// <summary>
    /// AUDIO CHANNELS - list of collections of sounds that shared channel data
    /// such as mixer groups, volume controls, and spawning constraints
    /// </summary>
    public List<SoundFactoryChannel> channels;
    /// <summary>
    /// PREFAB SOURCE - Audio sources spawned by Sound Factory can be based
    /// on a prototype prefab (that has an AudioSource component on it)
    /// instead of spawning empty new objects.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("defaultSourcePrefab")]
    private AudioSource 	_defaultPrefabSource;
    [SerializeField]
    [Tooltip("When disabled, all sounds will be destroyed when completed.")]
    private bool		_recycleAudioSources = true;
    [SerializeField]
    private SoundFactoryEvent	_soundFactoryEvent;
    private Dictionary<string, SoundFactoryPrototype> prototypes;
    
    public static AudioListener Listener {
    	get {
    		if (listener == null || !listener.enabled) {
	        	AudioListener[] listeners = (AudioListener[]) FindObjectsOfType(typeof (AudioListener));
	    	    foreach (AudioListener candidate in listeners) {
	        	    if (candidate.enabled) {
	            	    listener = candidate;
	                	break;
	            	}
	        	}
	        }
	        return listener;
	    }
    }
    
    public static bool Mute {
    	get {
    		return PlayerPrefs.GetInt("soundMuted", 0) == 1;
    	}
    	set {
    		PlayerPrefs.SetInt("soundMuted", value ? 1 : 0);
    		AudioListener.volume = (value ? 0 : 1);
    	}
    }
    
    public static void AddFactory(SoundFactory soundFactory) {
    	if (!soundFactories.Contains(soundFactory)) {
    		soundFactories.Add(soundFactory);
    	}
    }
    
    public static SoundFactory Resource {
    	get {
    		return Resources.Load("SoundFactory", typeof (SoundFactory)) as SoundFactory;
    	}
    }
    
    /// <summary>
    /// Returns false while quitting so no factory gets created during shutdown. Otherwise it reuses
    /// registered factories, then a scene factory, then a copy of the Resources asset, and finally
    /// a new empty one.
    /// </summary>
    public static bool Validate() {
    	// only validate on apps that aren't closing
    	if (AppClosing) {
    		return false;
    	}
    	
    	// see if we have any good factories
    	if (soundFactories != null) {
    		// Destroyed factories compare equal to null in Unity, so they are pruned here before
    		// counting.
    		soundFactories.RemoveAll( s => s == null);
    		if (soundFactories.Count > 0) {
    			return true;
    		}
    	}
    	
    	// we didn't find any sound factories, let's see if there's one in the scene
    	SoundFactory factory = FindObjectOfType<SoundFactory>();
    	if (factory == null) {
    		// still nothing, let's see if there's one in Resources
    		factory = Resource;
    		if (factory != null) {
    			// Instantiating runs OnEnable, which already registers the copy. AddFactory
    			// ignores the duplicate.
    			AddFactory(Instantiate(factory));
    		}
    	}
    	
    	// nothing still - let's create a brand new one
    	if (factory == null) {
    		// AddComponent runs OnEnable, which registers the factory, so the following AddFactory
    		// is a no-op.
    		GameObject obj = new GameObject("SoundFactory (Dynamic)");
    		factory = obj.AddComponent<SoundFactory>();
    		AddFactory(factory);
    	}

    	// check for success
    	if (soundFactories == null || soundFactories.Count == 0) {
    		return false;
    	}
    	
    	return true;
    }
    
    public static SoundFactory DynamicFactory {
    	get {
    		if (dynamicFactory == null) {
    			GameObject factoryObject = new GameObject("SoundFactory (Dynamic)", new Type[] {
    				typeof (SoundFactory)
    			});
    			dynamicFactory = factoryObject.GetComponent<SoundFactory>();
    		}
    		return dynamicFactory;
    	}
    }
    
    public static Dictionary<string, SoundFactoryPrototype> Prototypes {
    	get {
    		// The merged table is rebuilt whenever any factory is enabled or disabled, since both
    		// set dirty.
    		if (_prototypes == null || dirty) {
    			if (_prototypes != null) {
    				_prototypes.Clear();
    			} else {
    				_prototypes = new Dictionary<string, SoundFactoryPrototype>();
    			}
    			soundFactories.RemoveAll( o => o == null);
    			for (int i = 0 ; i < soundFactories.Count ; i++ ) {
    				// Factories are merged in registration order. On a duplicate name the earlier
    				// factory's prototype wins, and later ones are logged and skipped.
    				foreach (KeyValuePair<string, SoundFactoryPrototype> pair in soundFactories[i].prototypes) {
    					if (_prototypes.ContainsKey(pair.Key)) {
    						Debug.LogError(string.Format("Duplicate sound prototype found {0}", pair.Key));
    						continue;
    					}
    					_prototypes.Add(pair.Key, pair.Value);
    				}
    			}
    			dirty = false;
    		}
    		return _prototypes;
    	}
    }
    
    public static List<SoundFactoryChannel> Channels {
    	 get {
    	 	// An empty cache is treated like an unbuilt one, so with no channels anywhere the list
    	 	// is rebuilt on every access.
    	 	if (_channels == null || _channels.Count == 0) {
    	 		_channels = new List<SoundFactoryChannel>();
    	 		if (soundFactories != null) {
    	 			soundFactories.RemoveAll( o => o == null);
		    		for (int i = 0 ; i < soundFactories.Count ; i++ ) {
    					foreach (SoundFactoryChannel channel in soundFactories[i].channels) {
    						_channels.Add(channel);
    					}
    				}
    			}
    		}
    		return _channels;
    	}
    }
    
	public static void SetVolume(string name, float volume) {
		// Every channel with this name is updated across all factories, not just the first.
		List<SoundFactoryChannel> channels = Channels.FindAll(c => c.name == name);
		if (channels != null && channels.Count > 0) {
			channels.ForEach( c => c.volume = volume);
		} else {
			Debug.LogWarning(string.Format("{0} does not exist [{0}:{1}]", name, volume));
		}
	}
	
	public static float GetVolume(string name) {
		SoundFactoryChannel channel = Channels.Find(c => c.name == name);
		if (channel != null) {
			return channel.volume;
		}
		// A missing channel reads as 0, the same as a silenced one.
		return 0.0f;
	}
	
	public static SoundFactoryPrototype GetPrototype(string name) {
		Dictionary<string, SoundFactoryPrototype> prototypes = Prototypes;
		if (prototypes.ContainsKey(name) && prototypes[name] != null) {
			return prototypes[name];
		}
		return null;
	}
	
	public bool RecycleAudioSources
	{
		get { return _recycleAudioSources; }
	}
	
	private void Reset() {
		channels = new List<SoundFactoryChannel>(2);
		channels.Add(new SoundFactoryChannel("SoundFX","soundfx",1.0f));
		channels.Add(new SoundFactoryChannel("Music","music",1.0f));
	}
	
	private void OnApplicationQuit() {
		AppClosing = true;
	}
	
	private void OnEnable() {
		AddFactory(this);
		_channels = null;
		
		// Reapplies the stored mute flag to AudioListener.volume each time a factory is enabled.
		Mute = Mute;
		
		for (int i = 0 ; i < channels.Count ; i++ ) {
			channels[i].Initialize(this);
		}
		
		prototypes = new Dictionary<string, SoundFactoryPrototype>();
		foreach (SoundFactoryPrototype proto in factoryPrototypes) {
			if (prototypes.ContainsKey(proto.name)) {
				Debug.LogError(string.Format("Duplicate Factory Prototype found: {0}", proto.name));
				continue;
			}
			// Later spawns read the default prefab and the event from the factory that owns the
			// prototype.
			proto.factory = this;
			prototypes.Add(proto.name, proto);
		}
		
		// Forces the static prototype table to be rebuilt on its next access, so it includes this
		// factory's entries.
		dirty = true;
	}
	
	private void OnDisable() {
		if (soundFactories != null) {
			soundFactories.RemoveAll( s=> s == this);
		}
		dirty = true;
		_channels = null;
		prototypes = null;
	}

	private void Awake() {
		// reset timers for all prototypes
		factoryPrototypes.ForEach( p => p.lastSpawnTime = Mathf.NegativeInfinity);
	}

	private void Update() {
		SoundFactoryInstance.UpdateTimeScale();
	}
	
	/// <summary>
	/// Prefetch an AudioClip and Sound Factory information and return handle.
	/// </summary>
	public static SoundFactoryHandle Prefetch(string name) {
		return Prefetch(name, null);
	}
	
	/// <summary>
	/// Prefetch an AudioClip and Sound Factory information and return handle.
	/// </summary>
	public static SoundFactoryHandle Prefetch(AudioClip clip) {
		return Prefetch(clip, null);
	}
	
	/// <summary>
	/// Prefetch the specified string name and sourcePrototype.
	/// </summary>
	public static SoundFactoryHandle Prefetch(string name, AudioSource sourcePrototype) {
		SoundFactoryInstance instance = SpawnBase(name, sourcePrototype);
		// _lastStatus is shared static state. It is read immediately after the spawn so it
		// reflects that call.
		return new SoundFactoryHandle(instance, _lastStatus, name).SetPositionToListener();
	}
	
	/// <summary>
	/// Prefetch the specified clip and sourcePrototype.
	/// </summary>
	public static SoundFactoryHandle Prefetch(AudioClip clip, AudioSource sourcePrototype) {
		SoundFactoryInstance instance = SpawnBase(clip, sourcePrototype);
		return new SoundFactoryHandle(instance, _lastStatus, clip.name).SetPositionToListener();
	}
	
	/// <summary>
	/// Spawns an audio clip at the listener's position and returns a self-managing instance. The
	/// audio source is spawned from the given source prototype, the default prefab source, or a new
	/// GameObject, and is assigned to the first channel.
	/// </summary>
	public static SoundFactoryInstance SpawnBase(AudioClip clip, AudioSource sourcePrototype) {
		Validate();
		
		GameObject spawnedGameObject;
		AudioSource workingSource;
		
		if (sourcePrototype != null) {
			workingSource = ObjectFactory.Prefetch(sourcePrototype).Spawn().GetComponent<AudioSource>();
			spawnedGameObject = workingSource.gameObject;
			spawnedGameObject.name = string.Format("{0} - {1}", sourcePrototype.name, clip.name);
		} else if (dynamicFactory != null && dynamicFactory._defaultPrefabSource != null) {
			workingSource = ObjectFactory.Prefetch(dynamicFactory._defaultPrefabSource).Spawn().GetComponent<AudioSource>();
			spawnedGameObject = workingSource.gameObject;
			spawnedGameObject.name = string.Format("{0} - {1}", dynamicFactory._defaultPrefabSource.name, clip.name);
		} else {
			spawnedGameObject = new GameObject(string.Format("SpawnedAudio - {0}", clip.name));
			workingSource = spawnedGameObject.AddComponent<AudioSource>();
		}

		// Listener is null when no enabled AudioListener exists in the scene.
		spawnedGameObject.transform.position = Listener.transform.position;

		workingSource.clip = clip;
		workingSource.volume = 1.0f;
		workingSource.pitch = 1.0f;
		workingSource.loop = false;

		SoundFactoryInstance instance = SoundFactoryInstance.GetInstance(spawnedGameObject);
		instance.Initialize();

		if (Channels.Count > 0) {
			instance.Channel = Channels[0];
		}
		
		// A zero pitch with time running would never finish playing, so the source is recycled and
		// null returned.
		if (workingSource.pitch == 0.0f && Time.timeScale > 0.0f) {
			workingSource.Stop();
			ObjectFactory.Recycle(spawnedGameObject);
			Debug.LogWarning("Sound Factory: Zero Pitch Sound, Recycling (infinite play time)");
			return null;
		}
		
		return instance;
	}

    /// <summary>
    /// Spawns the sound prototype with the given name and returns a self-managing instance, configured
    /// from the prototype and its channel. Returns null when the prototype is missing or the spawning
    /// constraints of the prototype or its channel are not met; the reason is kept as the last status.
    /// </summary>
	public static SoundFactoryInstance SpawnBase(string name, AudioSource sourcePrototype) {
		Validate();
		
		SoundFactoryPrototype proto = GetPrototype(name);
		if (proto == null) {
			_lastStatus = "SF_NO_PROTOTYPE";
			return null;
		}
		
		SoundFactory factory = proto.factory;
		if (factory == null) {
			_lastStatus = "SF_NO_FACTORIES";
			return null;
		}

		if (!proto.Channel.CanSpawnNow()) {
			_lastStatus = "SF_CHANNEL_OVERSPAWN_TIME";
			return null;
		}
		
		// For example, with minTimeDifference 0.5 and the last spawn at 10.0, a call at 10.3 fails
		// (10.0 > 9.8) and a call at 10.6 succeeds (10.0 > 10.1 is false).
		if (proto.minTimeDifference > 0.0f && proto.lastSpawnTime > Time.time - proto.minTimeDifference) {
			_lastStatus = string.Format("SF_OVERSPAWN_TIME_{0}_{1}", proto.lastSpawnTime, Time.time - proto.minTimeDifference);
			return null;
		}
		
		// still spawned
		if (proto.maxConcurrent > 0 && proto.instances != null && proto.maxConcurrent <= proto.instances.Count) {
			_lastStatus = "SF_MAX_CONCURRENT";
			return null;
		}

		GameObject spawnedGameObject = null;
		AudioSource workingSource = null;
		
		// The timestamp is set before the source exists, so a spawn that fails below still counts
		// toward minTimeDifference.
		proto.lastSpawnTime = Time.time;

		AudioSource sourcePrefab = null;
		// Source precedence: explicit argument, then the prototype's prefab, then the channel's,
		// then the factory default, else a bare new GameObject.
		if (sourcePrototype != null) {
			sourcePrefab = sourcePrototype;
		} else if (proto.PrefabSource != null) {
			sourcePrefab = proto.PrefabSource;
		} else if (proto.Channel.PrefabSource != null) {
			sourcePrefab = proto.Channel.PrefabSource;
		} else if (factory._defaultPrefabSource != null) {
			sourcePrefab = factory._defaultPrefabSource;
		}

		if (sourcePrefab == null) {
			spawnedGameObject = new GameObject(string.Format("SpawnedAudio - {0}", name));
			workingSource = spawnedGameObject.AddComponent<AudioSource>();
		} else {
			workingSource = ObjectFactory.Prefetch(sourcePrefab).Spawn().GetComponent<AudioSource>();
			spawnedGameObject = workingSource.gameObject;
			spawnedGameObject.name = string.Format("{0} - {1}", sourcePrefab.name, name);
		}
		
		// This happens when the chosen prefab has no AudioSource component.
		if (workingSource == null) {
			return null;
		}

		// BEGIN CONFIGURE AUDIO SOURCE
		workingSource.clip = proto.GetClip();
		
		workingSource.priority = proto.priority;
		
		if (factory._soundFactoryEvent != null) {
			// The event receives the selected clip before the instance is configured.
			factory._soundFactoryEvent.Invoke(workingSource.clip);
		}

		SoundFactoryInstance instance = SoundFactoryInstance.GetInstance(spawnedGameObject);
		instance.Initialize();
		instance.prototype = proto;
		instance.managed = true;

		instance.Channel = proto.Channel;
		instance.UseTimeScale = proto.useTimeScale;
		
		// A prototype's own mixer group overrides its channel's group.
		instance.audioMixerGroup = proto.customAudioGroup == null ? proto.Channel.audioMixerGroup : proto.customAudioGroup;

		// Pitch and volume start neutral before the prototype's controls are attached and
		// initialized.
		instance.Pitch = 1.0f;
		instance.Volume = 1.0f;

		// get volume control
		instance.VolumeControl = proto.volumeControl;
		instance.VolumeControl.Initialize();

		instance.PitchControl = proto.pitchControl;
		instance.PitchControl.Initialize();

		instance.SpreadControl = proto.spreadControl;
		instance.SpreadControl.Initialize();

		instance.PanControl = proto.panControl;
		instance.PanControl.Initialize();
		
		if (workingSource.pitch == 0.0f && Time.timeScale > 0.0f) {
			workingSource.Stop();
			ObjectFactory.Recycle(spawnedGameObject);
			// Unlike the clip overload, this path records the reason in _lastStatus instead of
			// logging it.
			_lastStatus = "SF_ZERO_PITCH";
			return null;
		}
		
		_lastStatus = "SF_SPAWNED";
		return instance;
	}
	
	/// <summary>
	/// Return the local prototype for this sound factory. Only use this function if you actually 
	/// need to reference a local prototype.
	/// </summary>
	public SoundFactoryPrototype GetLocalPrototype(string name) {
		if (prototypes != null && prototypes.ContainsKey(name) && prototypes[name] != null) {
			return prototypes[name];
		}
		return null;
	}   
}
