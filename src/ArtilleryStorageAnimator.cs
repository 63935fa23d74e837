/*
 * Animates a unit moving into and out of a unit storage by tweening position, scale and rotation
 * together, and ties it to an artillery pit on the target cell. Initialize, registered to run
 * after cell objects, turns the parent unit to face +X. Unstoring records the pit found on the
 * target cell and loads the unit into it. Storing later unloads the unit from that recorded pit
 * once the tweens finish, and InstantlyStore hides the unit only when no pit is recorded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ArtilleryStorageAnimator : MonoBehaviour, IUnitStorageAnimator, IInitializable
{
	private Unit _unit;
	private ArtilleryPit _pit;
	/// <summary>
	/// Looked up from the parent hierarchy on first access and cached; the lookup repeats on each
	/// access while no Unit is found.
	/// </summary>
	public Unit Unit
	{
		get
		{
			if (_unit == null)
			{
				_unit = GetComponentInParent<Unit>();
			}
			return _unit;
		}
	}

	private void Awake()
	{
		Initializer.Register(this, InitializerOrder.AfterCellObjects);
	}

	public void Initialize()
	{
		if (Unit != null)
		{
			Unit.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
		}
	}

	public IEnumerator PlayStoreAnimation(UnitStorage storage)
	{
		Vector3 targetPosition = storage.transform.position;
		Quaternion target = Quaternion.LookRotation(Vector3.right, Vector3.up);
		// The duration is the longer of a turn at 360 degrees per second and travel at 30 units
		// per second, so all three tweens end together; e.g. a 90 degree turn (0.25 s) over 15
		// units (0.5 s) gives 0.5 s.
		float time = Mathf.Max(Quaternion.Angle(target, Unit.transform.rotation) / 360f, (targetPosition - Unit.transform.position).magnitude / 30f);
		Unit.transform.localScale = Vector3.one;
		Retro.RetroTweenMove.MoveTo(Retro.RetroTween.Single(this, "position"), Unit.gameObject, targetPosition, time).Then().Execute();
		Retro.RetroTweenScale.ScaleTo(Retro.RetroTween.Single(this, "scale"), Unit.gameObject, Vector3.one * 0.01f, time).Then().Execute();
		// Only the rotation tween is awaited, and the pit is unloaded after it completes.
		yield return Retro.RetroTweenRotate.RotateTo(Retro.RetroTween.Single(this, "rotate"), Unit.gameObject, Vector3.zero, time).Then().Execute();
		if (_pit != null)
		{
			_pit.UnloadArtillery(Unit);
		}
	}

	public IEnumerator PlayUnstoreAnimation(UnitStorage storage, Cell targetCell)
	{
		_pit = ArtilleryPit.GetArtilleryPit(targetCell);
		Unit.gameObject.SetActive(true);
		Vector3 targetPosition;
		if (_pit != null)
		{
			_pit.LoadArtillery(Unit);
			targetPosition = _pit.PitLocation.transform.position;
		}
		else
		{
			targetPosition = targetCell.Position;
		}
		// Starts shrunk at the storage with identity rotation, so the turn to face +X is 90
		// degrees and the duration is at least 0.25 s.
		Unit.transform.localScale = Vector3.one * 0.01f;
		Unit.transform.position = storage.transform.position;
		Unit.transform.rotation = Quaternion.identity;
		Quaternion target = Quaternion.LookRotation(Vector3.right, Vector3.up);
		float time = Mathf.Max(Quaternion.Angle(target, Unit.transform.rotation) / 360f, (targetPosition - Unit.transform.position).magnitude / 30f);
		Retro.RetroTweenMove.MoveTo(Retro.RetroTween.Single(this, "position"), Unit.gameObject, targetPosition, time).Then().Execute();
		Retro.RetroTweenScale.ScaleTo(Retro.RetroTween.Single(this, "scale"), Unit.gameObject, Vector3.one, time).Then().Execute();
		yield return Retro.RetroTweenRotate.RotateTo(Retro.RetroTween.Single(this, "rotate"), Unit.gameObject, target.eulerAngles, time).Then().Execute().TheCoroutine;
	}

	public IEnumerator PlayPreLoadAnimation()
	{
		yield return null;
	}

	public IEnumerator PlayTransferAnimation(UnitStorage currentStorage, UnitStorage targetStorage)
	{
		// Hides the unit only when it leaves a Garrison.
		if (Unit != null && currentStorage as Garrison != null)
		{
			Unit.gameObject.SetActive(false);
		}
		yield break;
	}

	public void InstantlyStore(UnitStorage storage)
	{
		if (Unit != null && _pit == null)
		{
			Unit.gameObject.SetActive(false);
		}
	}
}
