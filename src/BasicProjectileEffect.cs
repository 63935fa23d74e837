/*
 * Plays a near-instant projectile that does not travel. It emits particles near the muzzle, spawns
 * the hit effect at a jittered target after 0.05 s, and optionally waits for a named muzzle effect
 * to finish. It then recycles itself 3 seconds later.
 */
using Retro;
using System.Collections;
using UnityEngine;

public class BasicProjectileEffect : BaseWeaponEffect
{
	[SerializeField, ObjectFactoryPrototype]
	private string _hitEffect;

	[SerializeField]
	private float _randomTargetPosition;

	[SerializeField]
	private string _waitForMuzzleEffect = string.Empty;

	public override Coroutine Fire(Transform origin, Vector3 localOffset, Vector3 targetPosition)
	{
		// The facing is copied from the origin before the routine starts, so emitted particles
		// point along the firing direction.
		transform.forward = origin.forward;
		// This adds up to one local unit of random offset, scaled by the origin's transform.
		return StartCoroutine(FireRoutine(origin.TransformPoint(localOffset + UnityEngine.Random.insideUnitSphere), targetPosition));
	}

	private IEnumerator FireRoutine(Vector3 startPosition, Vector3 targetPosition)
	{
		var systems = GetComponentsInChildren<ParticleSystem>(true);
		foreach (var system in systems)
		{
			system.Clear();

			var emission = system.emission;
			emission.enabled = false;
		}

		transform.position = startPosition;

		yield return null;

		foreach (var system in systems)
		{
			var emission = system.emission;
			emission.enabled = true;
		}

		// This short pause separates the muzzle emission from the moment of impact.
		yield return new WaitForSeconds(.05f);

		targetPosition += UnityEngine.Random.insideUnitCircle.ToVector3XZ() * _randomTargetPosition;

		ObjectFactory.Prefetch(_hitEffect).Position(targetPosition).Spawn();

		var particles = GetComponent<ParticleHandler>();
		// The routine waits only when an effect name is set and a ParticleHandler sits on this
		// same object.
		if (!string.IsNullOrEmpty(_waitForMuzzleEffect) && particles != null)
		{
			bool wait = true;
			// When AddCompletionListener returns false, the general onParticlesComplete event is
			// used instead. Either listener clears the flag that ends the loop below.
			if (!particles.AddCompletionListener(_waitForMuzzleEffect, () => wait = false))
				particles.onParticlesComplete.AddListener(() => wait = false);
			while (wait)
				yield return null;
		}

		RetroTween.New(this).Wait(3).Action((obj) =>
			ObjectFactory.Recycle(gameObject)
		).Execute();
	}
}
