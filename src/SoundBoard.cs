/*
 * Plays voice-over and world sounds for a cell object in response to build and health events.
 * Voice-overs go to the shared VoiceOverManager queue. World sounds go through SafePlay, which
 * prefetches a handle, ties it to this object's Detectable when the sound has a volume modifier,
 * and reports whether the caller may play it. The serializable sound groups at the end are set up
 * per prefab and read here and by the subclasses.
 */
using UnityEngine;

public class SoundBoard : MonoBehaviour, IBuildListener, IHealthListener
{
	[SerializeField] 
	[Tooltip("Voice-over that plays when the unit is built (won't play for prespawned units)")]
	[SoundPrototype]
	private string _voBuild;
	[SerializeField] 
	[Tooltip("World sound that plays when the unit is built (won't play for prespawned units)")]
	[SoundPrototype]
	private string _worldBuild;
	[SerializeField] 
	private DamageSounds _damage;

	private CellObject _cellObject;

	protected CellObject CellObject
	{
		// Resolved with GetComponent on first access and cached in the field afterwards.
		get
		{
			if(_cellObject == null)
			{
				_cellObject = GetComponent<CellObject>();
			}
			return _cellObject;
		}
	}
	
	/// <summary>
	/// Returns false with a null handle for an empty name, so callers should use the handle only
	/// when the result is true. Any invalid prefetched handle, world sound or not, logs a warning
	/// and also yields false.
	/// </summary>
	public bool SafePlay(string sound, bool worldSound, out SoundFactoryHandle handle)
	{
		if(string.IsNullOrEmpty(sound))
		{
			handle = null;
			return false;
		}

		handle = SoundFactory.Prefetch(sound);
		// Only world sounds get their volume modifier wired to this object's Detectable.
		if(worldSound && handle.IsValid())
		{
			DetectedVolumeModifier detectedVolumeModifier = handle.instance.GetComponent<DetectedVolumeModifier>();
			Detectable detectable = GetComponent<Detectable>();
			if(detectedVolumeModifier != null)
			{
				detectedVolumeModifier.SetDetectable(detectable);
			}
		}
		else if(!handle.IsValid())
		{
			Debug.LogWarningFormat("The sound '{0}' is invalid on object '{1}'", sound, name);
		}
		
		return handle.IsValid();
	}
	
	public void OnBuilt() 
	{
		VoiceOverManager.PushVO(_voBuild);
		if(SafePlay(_worldBuild, true, out SoundFactoryHandle handle))
		{
			// The built sound follows this object's transform, unlike the damage and death sounds
			// below, which are played without one.
			handle.Play().SetTransform(transform);
		}
	}

	public void OnTakeHit(Health health, CellObject source)
	{
		if(health.IsDead)
		{
			VoiceOverManager.PushVO(_damage.voDeath);
			if(SafePlay(_damage.worldDeath, true, out SoundFactoryHandle handle))
			{
				handle.Play();
			}
		}
		else
		{
			// Damage with no source, or caused by the unit itself, picks the take-damage line;
			// damage from any other source picks the take-hit line.
			if(source == health.Unit || source == null)
			{
				VoiceOverManager.PushVO(_damage.voTakeDamage);
			}
			else
			{
				VoiceOverManager.PushVO(_damage.voTakeHit);
			}
			if(SafePlay(_damage.worldTakeHit, true, out SoundFactoryHandle handle))
			{
				handle.Play();
			} 
		}
	}

	public void OnBreakdown() 
	{
		VoiceOverManager.PushVO(_damage.voBreakdown);
	}

	public void OnHeal() 
	{
		VoiceOverManager.PushVO(_damage.voHeal);
	}
}

[System.Serializable]
public class SelectionSounds
{
	[SoundPrototype]
	[Tooltip("Voice-Over when the unit/structure is selected")]
	public string voSelectionSound;
	[SoundPrototype]
	[Tooltip("Voice-Over when the unit/structure is deselected")]
	public string voDeselectionSound;

	[System.NonSerialized]
	public SoundFactoryHandle selectedHandle;
}

[System.Serializable]
public class DamageSounds
{
	[SoundPrototype]
	[Tooltip("Voice-Over for when the unit takes a hit from an enemy")]
	public string voTakeHit;
	[SoundPrototype]
	[Tooltip("Voice-Over for when the unit takes damage from not an enemy")]
	public string voTakeDamage;
	[SoundPrototype]
	[Tooltip("World sound for when the unit takes a hit")]
	public string worldTakeHit;
	[SoundPrototype]
	[Tooltip("Voice-Over for when the unit breaks down")]
	public string voBreakdown;
	[SoundPrototype]
	[Tooltip("Voice-Over for when the unit/structure is killed")]
	public string voDeath;
	[SoundPrototype]
	[Tooltip("World sound for when the unit/structure is killed")]
	public string worldDeath;
	[SoundPrototype]
	[Tooltip("Voice-Over for when the unit/structure is repaired/healed")]
	public string voHeal;
}

[System.Serializable]
public class DetectionSounds
{
	[SoundPrototype]
	[Tooltip("Voice-Over for when the unit/structure is detected by the human player")]
	public string voDetectedByHumanPlayer;
}

[System.Serializable]
public class CombatSounds
{
	[SoundPrototype]
	[Tooltip("Voice-Over direct audio sound")]
	public string voDirectCombat;
	[SoundPrototype]
	[Tooltip("World direct audio sound")]
	public string worldDirectCombat;
	[SoundPrototype]
	[Tooltip("Voice-Over indirect audio sound")]
	public string voIndirectCombat;
	[SoundPrototype]
	[Tooltip("World indirect audio sound")]
	public string worldIndirectCombat;
}
