using UnityEngine;

namespace Retro
{
    // The delegates through which tween sequences and samplers are driven.
    public delegate void RetroTweenProcess(float time);

    public delegate float RetroEaseFunction(ref float time);

    public delegate float RetroTweenTimeFunction(float normalizedTime);

    public delegate float RetroTweenTimeStepFunction();

    public delegate YieldInstruction RetroTweenWaitFunction();

    public delegate bool RetroTweenTestFunction(RetroTweenSampler sampler);

    public delegate void RetroTweenLoopCallback(int loopCount, RetroTweenSampler sampler);

    public delegate void RetroTweenSequenceAction(RetroTweenSequence sequence);
}
