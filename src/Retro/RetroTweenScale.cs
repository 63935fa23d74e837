/*
 * Extension methods that queue a scale tween on a sequence: each builds a scale sampler, appends
 * its tween routine as the next step, and returns the sampler for further setup.
 */
using UnityEngine;

namespace Retro
{
	public static class RetroTweenScale
	{
		public static RetroTweenSampler Scale(this RetroTweenSequence tween, GameObject target, Vector3 startScale, Vector3 endScale, float time)
		{
			RetroScaleSampler sampler = new RetroScaleSampler(tween, target, startScale, endScale, time);
			tween.AddStep(sampler.TweenRoutine());
			return sampler;
		}

		public static RetroTweenSampler ScaleTo(this RetroTweenSequence tween, GameObject target, Vector3 targetScale, float time)
		{
			// ScaleTo and ScaleFrom call the same constructor with one vector; only the transform
			// type flag tells the sampler which role that vector plays.
			RetroScaleSampler sampler = new RetroScaleSampler(tween, target, targetScale, RetroTweenTransformType.ToTarget, time);
			tween.AddStep(sampler.TweenRoutine());
			return sampler;
		}

		public static RetroTweenSampler ScaleFrom(this RetroTweenSequence tween, GameObject target, Vector3 startScale, float time)
		{
			// The vector passed here is the startScale argument, marked FromTarget rather than
			// ToTarget.
			RetroScaleSampler sampler = new RetroScaleSampler(tween, target, startScale, RetroTweenTransformType.FromTarget, time);
			tween.AddStep(sampler.TweenRoutine());
			return sampler;
		}
	}
}
