/*
 * Flies this pooled effect object from a randomly jittered start point to a randomly jittered
 * ground target, spawns a hit effect when it arrives, then hides it and recycles it after a delay.
 * Fire converts the local offset through the origin transform and starts FireRoutine. Its
 * coroutine ends once the flight tween finishes and the effect is hidden; the 3-second recycle
 * wait runs after that without holding up anyone yielding on Fire.
 */
using Retro;
using System.Collections;
using UnityEngine;

public class BasicMissileEffect : BaseWeaponEffect
{
	[SerializeField, ObjectFactoryPrototype]
	private string _hitEffect;

	[SerializeField]
	private float _randomStartPosition;

	[SerializeField]
	private float _randomTargetPosition;

	[SerializeField]
	private float _speed = 50;

	public override Coroutine Fire(Transform origin, Vector3 localOffset, Vector3 targetPosition)
	{
		// The random sphere offset is added in the origin's local space before TransformPoint, so
		// the origin's scale also scales _randomStartPosition. A value of zero gives the exact
		// offset point.
		return StartCoroutine(FireRoutine(origin.TransformPoint(localOffset + UnityEngine.Random.insideUnitSphere * _randomStartPosition), targetPosition));
	}

	private IEnumerator FireRoutine(Vector3 startPosition, Vector3 targetPosition)
	{
		// Passing true includes inactive child systems, so they are cleared and silenced as well.
		var systems = GetComponentsInChildren<ParticleSystem>(true);
		foreach (var system in systems)
		{
			system.Clear();

			var emission = system.emission;
			emission.enabled = false;
		}

		transform.position = startPosition;

		// Emission stays off for one frame after the move, so no particles are emitted along the
		// jump from wherever the pooled object last was.
		yield return null;

		foreach (var system in systems)
		{
			var emission = system.emission;
			emission.enabled = true;
		}

		// The jitter is horizontal only: the unit circle is mapped onto X/Z. With a value of 2 the
		// target shifts up to 2 units in X and Z, and Y is unchanged.
		targetPosition += UnityEngine.Random.insideUnitCircle.ToVector3XZ() * _randomTargetPosition;

		// The duration is distance divided by speed, so 100 units at the default 50 takes 2
		// seconds. The hit effect spawns in the step after the move, at the jittered target.
		yield return RetroTween.New(gameObject, "fire").Move(gameObject, startPosition, targetPosition, Vector3.Distance(startPosition, targetPosition) / _speed)
			.AddTween(new RetroTweenProcess(t => transform.LookAt(targetPosition)))
			.Then().Action((obj) =>
				ObjectFactory.Prefetch(_hitEffect).Position(targetPosition).Spawn()
			).Execute().TheCoroutine;

		// The mesh is hidden and emission stopped, but particles already emitted can play out
		// during the 3-second wait before recycling.
		var renderer = GetComponentInChildren<Renderer>();
		renderer.enabled = false;

		foreach (var system in systems)
		{
			var emission = system.emission;
			emission.enabled = false;
		}

		RetroTween.New(this).Wait(3).Action((obj) =>
			ObjectFactory.Recycle(gameObject)
		).Execute();
	}
}
