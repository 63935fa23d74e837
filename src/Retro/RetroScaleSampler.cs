/*
 * Scales a GameObject's localScale from start to end over a duration through a per-step delegate
 * given to the base sampler. The target constructor fills one endpoint from target and, through
 * SetAsWorld, the other from the current localScale; UseLocalSpace and UseWorldSpace redo that
 * capture. There is no Rigidbody handling, so TweenRoutine simply waits on the base routine.
 */
using System.Collections;
using System;
using UnityEngine;

namespace Retro
{
	// Class that creates scale sample
	public class RetroScaleSampler : RetroTweenSampler
	{
		private RetroTweenTransformType transformType;
		private Vector3 start;
		private Vector3 end;
		private GameObject gameObject;
		private Transform transform;


		/// <summary>
		/// SetAsWorld runs first so that the explicit start and end replace anything it captured.
		/// </summary>
		public RetroScaleSampler(RetroTweenSequence controller, GameObject tweenObject, Vector3 start, Vector3 end, float duration) : base(controller, null, duration)
		{
			gameObject = tweenObject;
			transform = gameObject.transform;
			SetAsWorld();
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// For FromTarget the object scales from target back to its current scale, e.g. target
		/// (0,0,0) on an object with scale (1,1,1) runs from zero to one.
		/// </summary>
		public RetroScaleSampler(RetroTweenSequence controller, GameObject tweenObject, Vector3 target, RetroTweenTransformType type, float duration) : base(controller, null, duration)
		{
			transformType = type;
			gameObject = tweenObject;
			transform = tweenObject.transform; 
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

		/// <summary>
		/// Both modes step localScale; they differ only in which endpoints are captured here, e.g.
		/// in this mode Reverse fills end with the current scale.
		/// </summary>
		void SetAsWorld()
		{
			_tween = ScaleProcessWorld;
			switch (transformType)
			{
				case RetroTweenTransformType.ToTarget:
					start = transform.localScale;
					break;
				case RetroTweenTransformType.FromTarget:
					end = transform.localScale;
					break;
				case RetroTweenTransformType.Offset:
					throw new ArgumentOutOfRangeException();
				case RetroTweenTransformType.Reverse:
					end = transform.localScale;
					break;
			}
		}

		void SetAsLocal()
		{
			_tween = ScaleProcessLocal;
			switch (transformType)
			{
				case RetroTweenTransformType.ToTarget:
					start = transform.localScale;
					break;
				case RetroTweenTransformType.FromTarget:
					end = transform.localScale;
					break;
				case RetroTweenTransformType.Offset:
					throw new NotImplementedException();
			}
		}

		public override IEnumerator TweenRoutine()
		{
			yield return StartCoroutine(base.TweenRoutine());
		}

		void ScaleProcessWorld(float time)
		{
			transform.localScale = RetroMath.Lerp(start, end, time);
		}

		void ScaleProcessLocal(float time)
		{
			transform.localScale = RetroMath.Lerp(start, end, time);
		}
	}
}
