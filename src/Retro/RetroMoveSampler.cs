/*
 * Moves a GameObject's position from start to end over a duration by giving the base sampler a
 * per-step delegate that takes a time value. The constructors store the object and its Rigidbody,
 * if it has one, and select world-space stepping. UseLocalSpace and UseWorldSpace later swap the
 * delegate and, for target-based types, re-read the current position as the missing endpoint. With
 * a Rigidbody, positions are written through the body, which is kept kinematic while the base
 * routine runs.
 */
using System.Collections;
using System;
using UnityEngine;

namespace Retro
{
	// Class that creates move sample
	public class RetroMoveSampler : RetroTweenSampler
	{
		private RetroTweenTransformType transformType;
		private Vector3 start;
		private Vector3 end;
		private GameObject gameObject;
		private Transform transform;
		private Rigidbody body;


		/// <summary>
		/// SetAsWorld runs before the explicit endpoints are stored, so start and end overwrite any
		/// position it reads from the transform.
		/// </summary>
		public RetroMoveSampler(RetroTweenSequence controller, GameObject tweenObject, Vector3 start, Vector3 end, float duration) : base(controller, null, duration)
		{
			gameObject = tweenObject;
			transform = gameObject.transform;
			body = tweenObject.GetComponent<Rigidbody>();
			SetAsWorld();
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// Only one endpoint comes from target; SetAsWorld has already filled the other from the
		/// object's current world position, e.g. ToTarget on an object at (0,0,0) with target
		/// (5,0,0) moves from (0,0,0) to (5,0,0).
		/// </summary>
		public RetroMoveSampler(RetroTweenSequence controller, GameObject tweenObject, Vector3 target, RetroTweenTransformType type, float duration) : base(controller, null, duration)
		{
			transformType = type;
			gameObject = tweenObject;
			transform = tweenObject.transform;
			body = tweenObject.GetComponent<Rigidbody>();
			SetAsWorld();

			if (transformType == RetroTweenTransformType.ToTarget)
			{
				end = target;
			}
			else if (transformType == RetroTweenTransformType.FromTarget)
			{
				start = target;
			}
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
				_tween = MoveProcessWorld;
			}
			else
			{
				_tween = MoveProcessWorldRigidbody;
			}

			switch (transformType)
			{
				case RetroTweenTransformType.ToTarget:
					start = transform.position;
					break;
				case RetroTweenTransformType.FromTarget:
					end = transform.position;
					break;
				case RetroTweenTransformType.Offset:
					throw new NotImplementedException();
			}
		}

		void SetAsLocal()
		{
			if (body == null)
			{
				_tween = MoveProcessLocal;
			}
			else
			{
				_tween = MoveProcessLocalRigidbody;
			}

			switch (transformType)
			{
				case RetroTweenTransformType.ToTarget:
					start = transform.localPosition;
					break;
				case RetroTweenTransformType.FromTarget:
					end = transform.localPosition;
					break;
				case RetroTweenTransformType.Offset:
					throw new ArgumentOutOfRangeException();
				case RetroTweenTransformType.Reverse:
					start = transform.localPosition;
					break;
			}
		}

		/// <summary>
		/// Kinematic mode keeps physics from moving the body while each step writes its position;
		/// the old flag is restored once the base routine finishes.
		/// </summary>
		public override IEnumerator TweenRoutine()
		{
			bool storeIsKinematic = false;
			if (body != null)
			{
				storeIsKinematic = body.isKinematic;
				body.isKinematic = true;
			}

			yield return StartCoroutine(base.TweenRoutine());

			if(body != null)
			{
				// Restore isKinematic
				body.isKinematic = storeIsKinematic;
			}
		}

		void MoveProcessWorld(float time)
		{
			transform.position = RetroMath.Lerp(start, end, time);
		}

		void MoveProcessLocal(float time)
		{
			transform.localPosition = RetroMath.Lerp(start, end, time);
		}

		void MoveProcessWorldRigidbody(float time)
		{
			body.position = RetroMath.Lerp(start, end, time);
		}

		/// <summary>
		/// Rigidbody.position is in world space, so the blended local point is mapped through the
		/// parent; e.g. an unrotated, unscaled parent at (10,0,0) turns local (1,0,0) into world
		/// (11,0,0).
		/// </summary>
		void MoveProcessLocalRigidbody(float time)
		{
			body.position = transform.parent == null ? RetroMath.Lerp(start, end, time) : transform.parent.TransformPoint(RetroMath.Lerp(start, end, time));
		}
	}
}
