/*
 * Spawns the hit effect halfway between the firing point and the target, turned to face along the
 * firing line and scaled uniformly by _scale. The coroutine keeps running until that effect's
 * ParticleHandler signals "Complete", so anything yielding on Fire waits for the whole blast.
 */
using Retro;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ClaymoreEffect : BaseWeaponEffect
{
	[SerializeField, ObjectFactoryPrototype]
	private string _hitEffect;

	[SerializeField]
	private float _scale = 3;

	public override Coroutine Fire(Transform origin, Vector3 localOffset, Vector3 targetPosition)
	{
		return StartCoroutine(FireRoutine(origin.TransformPoint(localOffset), targetPosition));
	}

	private IEnumerator FireRoutine(Vector3 startPosition, Vector3 targetPosition)
	{
		// The midpoint of (0,0,0) and (10,0,0) is (5,0,0).
		Vector3 effectPosition = (startPosition + targetPosition) / 2f;

		var handler = ObjectFactory
			.Prefetch(_hitEffect)
			.Position(effectPosition)
			.Rotation(Quaternion.LookRotation(targetPosition - startPosition))
			.LocalScale(new Vector3(_scale, _scale, _scale))
			.Spawn().GetComponent<ParticleHandler>();

		bool waiting = true;
		UnityAction completionAction = () => waiting = false;
		handler.AddCompletionListener("Complete", completionAction);
		while (waiting)
			yield return null;
		// The delegate is kept in a variable so that the same reference can be removed here.
		handler.RemoveCompletionListener("Complete", completionAction);
	}
}
