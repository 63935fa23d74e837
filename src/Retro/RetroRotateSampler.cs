/*
 * Rotates a GameObject by blending Euler-angle triples from start to end over a duration, giving
 * the base sampler a per-step delegate. One constructor takes both angles, and the other starts
 * from the object's current world Euler angles. UseLocalSpace and UseWorldSpace swap the step
 * delegate and, for ToTarget and Reverse, re-read the starting angles in the chosen space. With a
 * Rigidbody, rotation is written through the body, which stays kinematic while the base routine
 * runs.
 */
using System.Collections;
using UnityEngine;

namespace Retro
{
	// Class that creates rotate sample
	public class RetroRotateSampler : RetroTweenSampler
	{
		private RetroTweenTransformType transformType;
		private Vector3 start;
		private Vector3 end;
		private GameObject gameObject;
		private Transform transform;
		private Rigidbody body;

		public RetroRotateSampler(RetroTweenSequence controller, GameObject tweenObject, Vector3 start, Vector3 target, float duration) : base(controller, null, duration)
		{
			transformType = RetroTweenTransformType.Tween;
			gameObject = tweenObject;
			transform = gameObject.transform;
			body = tweenObject.GetComponent<Rigidbody>();
			SetAsWorld();
			this.start = start;
			end = target;
		}

		public RetroRotateSampler(RetroTweenSequence controller, GameObject tweenObject, Vector3 target, float duration) : base(controller, null, duration)
		{
			transformType = RetroTweenTransformType.ToTarget;
			gameObject = tweenObject;
			transform = gameObject.transform;
			body = tweenObject.GetComponent<Rigidbody>();
			SetAsWorld();
			// SetAsWorld has already read these same world angles, so start matches the object's
			// rotation at construction.
			start = transform.eulerAngles;
			end = target;
		}

		public override RetroTweenSampler UseLocalSpace()
		{
			base.UseLocalSpace();
			SetAsLocal();
			return this;
		}

		public override RetroTweenSampler UseWorldSpace()
		{
			base.UseWorldSpace();
			SetAsWorld();
			return this;
		}

		void SetAsWorld()
		{
			if (body == null)
			{
				_tween = RotateProcessWorld;
			}
			else
			{
				_tween = RotateProcessWorldRigidbody;
			}

			switch (transformType)
			{
				case RetroTweenTransformType.ToTarget:
					start = transform.eulerAngles;
					break;
				case RetroTweenTransformType.Offset:
					throw new System.ArgumentOutOfRangeException();
				case RetroTweenTransformType.Reverse:
					start = transform.eulerAngles;
					break;
			}
		}

		void SetAsLocal()
		{
			if (body == null)
			{
				_tween = RotateProcessLocal;
			}
			else
			{
				_tween = RotateProcessLocalRigidbody;
			}

			switch (transformType)
			{
				case RetroTweenTransformType.ToTarget:
					start = transform.localEulerAngles;
					break;
				case RetroTweenTransformType.Offset:
					throw new System.ArgumentOutOfRangeException();
				case RetroTweenTransformType.Reverse:
					start = transform.localEulerAngles;
					break;
			}
		}

		public override IEnumerator TweenRoutine()
		{
			bool storeIsKinematic = false;
			bool isStored = false;
			if (body != null)
			{
				storeIsKinematic = body.isKinematic;
				body.isKinematic = true;
				isStored = true;
			}

			yield return StartCoroutine(base.TweenRoutine());

			// isStored records that the flag was changed, so it is written back only in that case;
			// the inner check also covers a body destroyed in the meantime, since Unity reports
			// destroyed objects as null.
			if (isStored)
			{
				// Restore isKinematic
				if (body != null)
				{
					body.isKinematic = storeIsKinematic;
				}
			}
		}

		/// <summary>
		/// The null check skips the step once the transform is gone.
		/// </summary>
		void RotateProcessWorld(float time)
		{
			if (transform != null)
			{
				transform.eulerAngles = RetroMath.Lerp(start, end, time);
			}
		}

		void RotateProcessLocal(float time)
		{
			if (transform != null)
			{
				transform.localEulerAngles = RetroMath.Lerp(start, end, time);
			}
		}

		void RotateProcessWorldRigidbody(float time)
		{
			if (body != null)
			{
				body.rotation = Quaternion.Euler(RetroMath.Lerp(start, end, time));
			}
		}

		/// <summary>
		/// Rigidbody.rotation is a world rotation, so the local Euler blend is composed with the
		/// parent's rotation; with no parent, the local angles are used as world angles.
		/// </summary>
		void RotateProcessLocalRigidbody(float time)
		{
			if (body != null)
			{
				body.rotation = (transform.parent != null ? transform.parent.rotation : Quaternion.identity) * Quaternion.Euler(RetroMath.Lerp(start, end, time));
			}
		}
	}
}
