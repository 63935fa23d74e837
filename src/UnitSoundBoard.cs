/*
 * Extends the sound board for units with selection, detection, combat and idle sounds. Each combat
 * callback pushes a voice-over and plays an optional world sound, while the hit callbacks and
 * undetection do nothing. The idle loop is created once, attached to the audio socket, and faded
 * back in on each idle call.
 */
using UnityEngine;

public class UnitSoundBoard : SoundBoard, ICombatListener, IBreakdownListener, ISelectable, IDetectableListener
{
	[SerializeField]
	[Tooltip("World based sounds will be attached to this socket.")]
	protected TransformSocket _audioSocket;

	[SerializeField]
	private SelectionSounds _selection;
	[SerializeField]
	private DetectionSounds _detection;
	[SerializeField]
	private CombatSounds _combat;
	
	[SoundPrototype]
	[SerializeField]
	[Tooltip("Loop plays as long as the unit is alive.")]
	private string _worldIdle;
	protected SoundFactoryHandle _idleHandle;

	public void OnSelected()
	{
		VoiceOverManager.PushVO(_selection.voSelectionSound);
	}

	public void OnDeselected()
	{
		VoiceOverManager.PushVO(_selection.voDeselectionSound);
		if(_selection.selectedHandle != null)
		{
			_selection.selectedHandle.Fade(0f, 0.25f, SoundFactorySilenceBehaviour.Destroy);
			_selection.selectedHandle = null;
		}
	}

	public void OnDirectCombatAction(CellObject aggressor, CellObject defender)
	{
		VoiceOverManager.PushVO(_combat.voDirectCombat);
		if(SafePlay(_combat.worldDirectCombat, true, out SoundFactoryHandle sound))
		{
			sound.Play();
		}
	}

	public void OnIndirectCombatAction(CellObject aggressor, CellObject defender) 
	{
		VoiceOverManager.PushVO(_combat.voIndirectCombat);
		if(SafePlay(_combat.worldIndirectCombat, true, out SoundFactoryHandle sound))
		{
			sound.Play();
		}
	}

	public void OnIdle()
	{
		// The loop starts silent and its handle stays in the field, so later idle calls reuse it
		// instead of creating another.
		if(_idleHandle == null && SafePlay(_worldIdle, true, out _idleHandle))
		{
			_idleHandle.PlayLoop()
				.SetTransform(_audioSocket.GetTransform(transform))
				.SetVolume(0f);
		}

		if(_idleHandle.IsValid())
		{
			// A volume of zero means the loop has not been heard yet or was faded out, so playback
			// jumps to a random point before fading up; an idle call while the loop is already
			// audible keeps the current position.
			if(_idleHandle.instance.Volume == 0f)
			{
				_idleHandle.RandomTime();
			}
			_idleHandle.Fade(1f, 0.5f, SoundFactorySilenceBehaviour.Pause);
		}
	}
	
	public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
	{
		if(CellObject.PlayerType == PlayerType.Enemy && detectionSource.DetectingPlayerType == PlayerType.Human)
		{
			VoiceOverManager.PushVO(_detection.voDetectedByHumanPlayer);
		}
	}

	public void OnMyDetectableBecameUndetected(bool skipAnimation){}
	public void OnDirectCombatActionHit(CellObject aggressor, CellObject defender){}
	public void OnIndirectCombatActionHit(CellObject aggressor, CellObject defender){}
}
