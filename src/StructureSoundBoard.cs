/*
 * Adds selection voice-overs and a detection voice-over to a structure's sound board. The
 * detection line plays only when the structure belongs to the enemy and the human player is the
 * one detecting it; becoming undetected plays nothing.
 */
using UnityEngine;

public class StructureSoundBoard : SoundBoard, ISelectable, IDetectableListener
{
	[SerializeField]
	private SelectionSounds _selection;
	[SerializeField]
	private DetectionSounds _detection;

	public void OnSelected()
	{
		VoiceOverManager.PushVO(_selection.voSelectionSound);
	}

	public void OnDeselected()
	{
		VoiceOverManager.PushVO(_selection.voDeselectionSound);
		if(_selection.selectedHandle != null)
		{
			// Fades any held selection sound to silence over 0.25 seconds and destroys it, then
			// clears the reference so a later deselection does not touch it again.
			_selection.selectedHandle.Fade(0f, 0.25f, SoundFactorySilenceBehaviour.Destroy);
			_selection.selectedHandle = null;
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
}
