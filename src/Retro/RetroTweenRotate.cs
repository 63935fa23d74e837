/*
 * Extension methods that queue a rotation on a sequence: each builds a rotate sampler, appends its
 * tween routine as the next step, and returns the sampler for further setup.
 */
using UnityEngine;

namespace Retro
{
	public static class RetroTweenRotate
	{
		public static RetroTweenSampler Rotate(this RetroTweenSequence tween, GameObject target, Vector3 startEuler, Vector3 endEuler, float time)
		{
			RetroRotateSampler sampler = new RetroRotateSampler(tween, target, startEuler, endEuler, time);
			tween.AddStep(sampler.TweenRoutine());
			return sampler;
		}

		/// <summary>
		/// Unlike Rotate, no start angles are passed to the sampler, only the end angles.
		/// </summary>
		public static RetroTweenSampler RotateTo(this RetroTweenSequence tween, GameObject target, Vector3 endEuler, float time)
		{
			RetroRotateSampler sampler = new RetroRotateSampler(tween, target, endEuler, time);
			tween.AddStep(sampler.TweenRoutine());
			return sampler;
		}
	}
}
