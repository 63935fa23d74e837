/*
 * Extension methods that add position tweens to a RetroTweenSequence. Each one builds a
 * RetroMoveSampler, queues its TweenRoutine as the next step and returns the sampler to the
 * caller.
 */
using UnityEngine;

namespace Retro
{
    public static class RetroTweenMove
    {
        public static RetroTweenSampler Move(this RetroTweenSequence tween, GameObject target, Vector3 startPosition, Vector3 endPosition, float time)
        {

            RetroMoveSampler sampler = new RetroMoveSampler(tween, target, startPosition, endPosition, time);

            // Steps run in the order these calls queue them.
            tween.AddStep(sampler.TweenRoutine());

            return sampler;
        }

        public static RetroTweenSampler MoveTo(this RetroTweenSequence tween, GameObject target, Vector3 targetPosition, float time)
        {
            // Only the destination is given; the ToTarget type takes the start from the target.
            RetroMoveSampler sampler = new RetroMoveSampler(tween, target, targetPosition, RetroTweenTransformType.ToTarget, time);

            tween.AddStep(sampler.TweenRoutine());

            return sampler;
        }

        public static RetroTweenSampler MoveFrom(this RetroTweenSequence tween, GameObject target, Vector3 startPosition, float time)
        {
            // The given position is the start, and FromTarget moves back toward the target's
            // position.
            RetroMoveSampler sampler = new RetroMoveSampler(tween, target, startPosition, RetroTweenTransformType.FromTarget, time);

            tween.AddStep(sampler.TweenRoutine());

            return sampler;
        }
    }
}
