/*
 * Builds one tween through chained setter calls, then drives it from a coroutine that turns
 * elapsed time into a value passed to the _tween callback. Time wrapping, easing, ping-pong
 * reversal, waiting, time step and the end test are each held as a swappable delegate, so setters
 * only replace delegates and TweenRoutine calls whichever are set. Each step adds a time step,
 * divides by _duration and counts whole passes. It then runs the value through _modifyTime, _ease
 * and _loop before invoking _tween. Then() hands back the owning RetroTweenSequence so a chain can
 * continue there.
 */
using System.Collections;
using UnityEngine;

namespace Retro
{
    public class RetroTweenSampler
    {
        protected RetroTweenSequence _controller;
        protected RetroTweenProcess _tween;
        protected float _duration;
        protected float _time;
        protected float _delay;
        /// <summary>
        /// _time divided by _duration, left unwrapped, so 2.5 means halfway through the third pass.
        /// End tests and loop counting read this value.
        /// </summary>
        protected float _normalizedTime;
        protected float _tweenValue;
        /// <summary>
        /// The default end test compares _normalizedTime against this threshold: 1 for a single
        /// pass, or the count given to Loop(int) or PingPong(int).
        /// </summary>
        protected float _endTime;
        /// <summary>
        /// Whole passes completed, the floor of _normalizedTime at the last step. Its parity sets
        /// the ping-pong direction.
        /// </summary>
        protected int _loopCount;
        protected RetroTweenSamplerStatus _status;
        protected RetroTweenSamplerPhase _phase;
        protected RetroEaseFunction _ease;
        protected RetroTweenTimeFunction _loop;
        protected RetroTweenTimeFunction _modifyTime;
        protected RetroTweenTimeStepFunction _timeStep;
        protected RetroTweenWaitFunction _wait;
        protected RetroTweenTestFunction _endWhen;
        protected RetroTweenLoopCallback _onLoop;          // Callback to execute when the tween loops.
        protected string _identifier;
        protected bool _doStopAll;
        protected string _stopAllIdentifier;
        protected bool _doSkipAll;
        protected string _skipAllIdentifier;
        protected Space _space;
        protected AnimationCurve _curve;

        public RetroTweenSampler(RetroTweenSequence controller, RetroTweenProcess process, float duration)
        {
            _duration = duration;
            _controller = controller;
            _tween = process;
            _delay = 0.0f;

            // The defaults give a single linear pass clamped to 0..1, stepped by Time.deltaTime
            // once per frame, ending when _normalizedTime reaches 1, in world space.
            _modifyTime = ClampedTime;

            _wait = WaitDeltaTime;
            _timeStep = TimeStepDelta;
            _loop = LoopDirect;
            _ease = RetroEase.EaseLinear;

            _status = RetroTweenSamplerStatus.None;
            _phase = RetroTweenSamplerPhase.Initialized;

            _endWhen = TestEndOnNormalizedTime;
            _endTime = 1.0f;
            _space = Space.World;
        }

        public bool IsRunning
        {
            get
            {
                return _status == RetroTweenSamplerStatus.Running;
            }
        }

        public bool IsPaused
        {
            get
            {
                return _status == RetroTweenSamplerStatus.Paused;
            }
        }

        public bool IsStopped
        {
            get
            {
                return _status == RetroTweenSamplerStatus.Stopped;
            }
        }

        public bool IsSkipped
        {
            get
            {
                return _status == RetroTweenSamplerStatus.Skipped;
            }
        }

        public Coroutine TheCoroutine { get; private set; }

        public RetroTweenSequence Then()
        {
            return _controller;
        }

        public RetroTweenSampler AddTween(RetroTweenProcess extraTween)
        {
            // Combines delegates, so every added process is called with the same tweened value
            // each step.
            _tween += extraTween;
            return this;
        }

        // Duration sets the time that the tween will last.
        public RetroTweenSampler Duration(float duration)
        {
            _duration = duration;
            return this;
        }

        // Delay sets the amount of time to wait before starting the tween.
        public RetroTweenSampler Delay(float delay)
        {
            _delay = delay;
            return this;
        }

        // Ease sets the ease function to be applied to the normalized tween time.
        public RetroTweenSampler Ease(RetroEaseFunction easeFunction)
        {
            _ease = easeFunction;
            return this;
        }

        // Adds an easing function to the existing easeFunction.
        public RetroTweenSampler AppendEase(RetroEaseFunction easeFunction)
        {
            // _ease takes its argument by ref, and all entries of a combined delegate share that
            // variable. So each appended ease sees the previous result, provided that result was
            // written back through the ref, as EaseCurve does. The value returned is the last
            // entry's.
            _ease += easeFunction;
            return this;
        }

        public RetroTweenSampler EaseBackIn()
        {
            return Ease(RetroEase.EaseBackIn);
        }

        public RetroTweenSampler EaseBackInOut()
        {
            return Ease(RetroEase.EaseBackInOut);
        }

        public RetroTweenSampler EaseBackOut()
        {
            return Ease(RetroEase.EaseBackOut);
        }

        public RetroTweenSampler EaseBounceIn()
        {
            return Ease(RetroEase.EaseBounceIn);
        }

        public RetroTweenSampler EaseBounceInOut()
        {
            return Ease(RetroEase.EaseBounceInOut);
        }

        public RetroTweenSampler EaseBounceOut()
        {
            return Ease(RetroEase.EaseBounceOut);
        }

        public RetroTweenSampler EaseCircIn()
        {
            return Ease(RetroEase.EaseCircIn);
        }

        public RetroTweenSampler EaseCircInOut()
        {
            return Ease(RetroEase.EaseCircInOut);
        }

        public RetroTweenSampler EaseCircOut()
        {
            return Ease(RetroEase.EaseCircOut);
        }

        public RetroTweenSampler EaseCubicIn()
        {
            return Ease(RetroEase.EaseCubicIn);
        }

        public RetroTweenSampler EaseCubicInOut()
        {
            return Ease(RetroEase.EaseCubicInOut);
        }

        public RetroTweenSampler EaseCubicOut()
        {
            return Ease(RetroEase.EaseCubicOut);
        }

        public RetroTweenSampler EaseElasticIn()
        {
            return Ease(RetroEase.EaseElasticIn);
        }

        public RetroTweenSampler EaseElasticInOut()
        {
            return Ease(RetroEase.EaseElasticInOut);
        }

        public RetroTweenSampler EaseElasticOut()
        {
            return Ease(RetroEase.EaseElasticOut);
        }

        public RetroTweenSampler EaseExpoIn()
        {
            return Ease(RetroEase.EaseExpoIn);
        }

        public RetroTweenSampler EaseExpoInOut()
        {
            return Ease(RetroEase.EaseExpoInOut);
        }

        public RetroTweenSampler EaseExpoOut()
        {
            return Ease(RetroEase.EaseExpoOut);
        }

        public RetroTweenSampler EaseLinear()
        {
            return Ease(RetroEase.EaseLinear);
        }

        public RetroTweenSampler EaseQuadIn()
        {
            return Ease(RetroEase.EaseQuadIn);
        }

        public RetroTweenSampler EaseQuadInOut()
        {
            return Ease(RetroEase.EaseQuadInOut);
        }

        public RetroTweenSampler EaseQuadOut()
        {
            return Ease(RetroEase.EaseQuadOut);
        }

        public RetroTweenSampler EaseQuartIn()
        {
            return Ease(RetroEase.EaseQuartIn);
        }

        public RetroTweenSampler EaseQuartInOut()
        {
            return Ease(RetroEase.EaseQuartInOut);
        }

        public RetroTweenSampler EaseQuartOut()
        {
            return Ease(RetroEase.EaseQuartOut);
        }

        public RetroTweenSampler EaseQuintIn()
        {
            return Ease(RetroEase.EaseQuintIn);
        }

        public RetroTweenSampler EaseQuintInOut()
        {
            return Ease(RetroEase.EaseQuintInOut);
        }

        public RetroTweenSampler EaseQuintOut()
        {
            return Ease(RetroEase.EaseQuintOut);
        }

        public RetroTweenSampler EaseSineIn()
        {
            return Ease(RetroEase.EaseSineIn);
        }

        public RetroTweenSampler EaseSineInOut()
        {
            return Ease(RetroEase.EaseSineInOut);
        }

        public RetroTweenSampler EaseSineOut()
        {
            return Ease(RetroEase.EaseSineOut);
        }

        public RetroTweenSampler EaseSmoothStep()
        {
            return Ease(RetroEase.EaseSmoothStep);
        }

        public RetroTweenSampler Ease(AnimationCurve easeCurve)
        {
            _curve = easeCurve;
            // EaseCurve reads _curve when it is called, using the incoming alpha value as the
            // curve's time.
            _ease = EaseCurve;
            return this;
        }
        public RetroTweenSampler AppendEase(AnimationCurve easeCurve)
        {
            _curve = easeCurve;
            _ease += EaseCurve;
            return this;
        }

        public RetroTweenSampler Ease(string namedEaseCurve)
        {
            // The named curve is looked up on the RetroTween instance now, when this setter runs,
            // not each step.
            _curve = RetroTween.Instance.GetCurve(namedEaseCurve);
            _ease = EaseCurve;
            return this;
        }

        public RetroTweenSampler AppendEase(string namedEaseCurve)
        {
            _curve = RetroTween.Instance.GetCurve(namedEaseCurve);
            _ease += EaseCurve;
            return this;
        }

        public RetroTweenSampler Ease(RetroEaseType easeType)
        {
            return Ease(RetroEase.Get(easeType));
        }

        public RetroTweenSampler AppendEase(RetroEaseType easeType)
        {
            return AppendEase(RetroEase.Get(easeType));
        }

        private float EaseCurve(ref float alphaValue)
        {
            // Writes the result back through the ref as well as returning it, which lets it chain
            // after other eases in a combined _ease.
            return alphaValue = _curve.Evaluate(alphaValue);
        }

        public RetroTweenSampler ClampTime01()
        {
            _modifyTime = ClampedTime;
            return this;
        }

        public RetroTweenSampler Loop()
        {
            _modifyTime = LoopedTime;
            // TestEndNever means this form never ends by itself; LoopedTime keeps the value
            // wrapped in 0..1.
            _endWhen = TestEndNever;
            _loop = LoopDirect;
            return this;
        }

        public RetroTweenSampler Loop(int loops)
        {
            _modifyTime = LoopedTime;
            _endWhen = TestEndOnNormalizedTime;
            // The loop count becomes the end threshold on unwrapped time: with duration 2 and
            // loops 3, the tween ends once _time reaches 6.
            _endTime = loops;
            _loop = LoopDirect;
            return this;
        }

        public RetroTweenSampler PingPong()
        {
            _modifyTime = PingPongedTime;
            _endWhen = TestEndNever;
            // Wrapping is the same as in Loop; the reversal on odd passes comes from LoopPingPong,
            // applied after easing.
            _loop = LoopPingPong;
            return this;
        }

        public RetroTweenSampler PingPong(int pingPongs)
        {
            _modifyTime = PingPongedTime;
            _endWhen = TestEndOnNormalizedTime;
            _endTime = pingPongs;
            _loop = LoopPingPong;
            return this;
        }

        public RetroTweenSampler OnLoop(RetroTweenLoopCallback callback)
        {
            // Added rather than replaced, so several callbacks can listen; each receives the new
            // _loopCount and this sampler.
            _onLoop += callback;        // call this (optional) callback when we loop round
            return this;
        }

        public RetroTweenSampler UseDeltaTime()
        {
            _timeStep = TimeStepDelta;
            _wait = WaitDeltaTime;
            return this;
        }

        public RetroTweenSampler UseLateDeltaTime()
        {
            _timeStep = TimeStepDelta;
            // Keeps Time.deltaTime as the step but resumes after rendering, through
            // WaitForEndOfFrame.
            _wait = WaitEndOfFrame;
            return this;
        }

        public RetroTweenSampler UseFixedDeltaTime()
        {
            _timeStep = TimeStepFixedDelta;
            // Pairs the fixed timestep with WaitForFixedUpdate, so one step is added per physics
            // update.
            _wait = WaitFixedDeltaTime;
            return this;
        }

        public RetroTweenSampler UseUnscaledDeltaTime()
        {
            // Unscaled delta ignores Time.timeScale, so the tween keeps advancing while timeScale
            // is 0.
            _timeStep = TimeStepUnscaledDelta;
            _wait = WaitDeltaTime;
            return this;
        }

        public RetroTweenSampler EndWhen(RetroTweenTestFunction testFunction)
        {
            // The test runs after each wait, before time advances, and receives this sampler.
            _endWhen = testFunction;
            return this;
        }

        public virtual RetroTweenSampler UseLocalSpace()
        {
            _space = Space.Self;
            return this;
        }

        public virtual RetroTweenSampler UseWorldSpace()
        {
            _space = Space.World;
            return this;
        }

        public virtual IEnumerator TweenRoutine()
        {
            _status = RetroTweenSamplerStatus.Running;
            // A zero duration skips the delay and the step loop, whose division by _duration would
            // not work, and applies the end value once.
            if (_duration == 0f)
            {
                ExecuteEvents(0.0f, 1.0f);
                //Do one callback at the end time
                _tween(1f);
                _time = 0f;
                yield break;
            }

            if (_tween != null)
            {
                _time = 0.0f;               // Reset the time to zero

                // Applies the start value before any delay so the target sits at its start while
                // waiting. This raw 0 does not go through easing.
                _tween(_time);              // Call the tween with a time of zero

                _phase = RetroTweenSamplerPhase.Running;

                if (_delay > 0f)
                {
                    float delay = _delay;
                    // The step is subtracted before the test. A delay of 0.5 with 0.2 steps waits
                    // twice (0.3, then 0.1) and exits at -0.1. Delay time is never added to _time.
                    while ((delay -= TimeStepInternal()) > 0f)
                    {
                        yield return WaitInternal();
                    }
                }

                while (true)
                {
                    yield return WaitInternal();
                    // Checked right after each wait and before advancing, so the step that first
                    // reached the threshold has already been applied when the loop exits.
                    if (TestEndInternal())
                    {
                        break;
                    }

                    // While _status is anything but Running, such as Paused, the loop keeps
                    // waiting and testing the end, but neither advances time nor calls the tween.
                    if (IsRunning)
                    {
                        _time += TimeStepInternal();
                        // store previous normalized time before updating it
                        float lastNormalizedTime = _normalizedTime;
                        // Example: _time 2.5 with _duration 2 gives 1.25.
                        _normalizedTime = _time / _duration;
                        // check for loop
                        var newLoopCount = Mathf.FloorToInt(_normalizedTime);
                        // loop count changed (assumes always goes up!)
                        if (LoopCountInternal(newLoopCount))
                        {
                            // True only when the floor changed: moving from 0.9 to 1.25 sets
                            // _loopCount to 1 and calls _onLoop once with 1. In the default
                            // clamped mode, this happens on the step that reaches 1.
                            if (_onLoop != null) _onLoop(_loopCount, this);
                        }
                        // apply any eases, loops etc then call the callback with this to get the tweened value
                        _tweenValue = ModifyTimeInternal(_normalizedTime);          // Value of a player clock (clamps/loops/pingpongs)

                        // Easing sees the wrapped 0..1 value, so the ping-pong reversal below
                        // applies to the eased value.
                        EaseInternal(ref _tweenValue);                              // Apply easing to the clamped/looped value

                        // PingPong example with linear ease at _normalizedTime 1.25: wrapping
                        // gives 0.25, easing keeps 0.25, and because _loopCount 1 is odd,
                        // LoopPingPong returns 0.75.
                        _tweenValue = LoopInternal(_tweenValue);                    // Take the value from easing and loop it if that property is set

                        ExecuteEvents(lastNormalizedTime, _normalizedTime);
                        _tween(_tweenValue);
                    }
                }
            }

            _phase = RetroTweenSamplerPhase.Complete;
            Remove();
        }

        private void Remove()
        {
        }

        private void ExecuteEvents(float lastNormalizedTime, float normalizedTime)
        {
        }

        protected Coroutine StartCoroutine(IEnumerator enumerator)
        {
            return _controller.StartCoroutine(enumerator);
        }

        protected void StopCoroutine(Coroutine coroutine)
        {
            _controller.Master.StopCoroutine(coroutine);
        }

        private float LoopInternal(float normalizedTime)
        {
            return _loop(normalizedTime);
        }

        protected float LoopDirect(float normalizedTime)
        {
            return normalizedTime;
        }

        protected float LoopPingPong(float normalizedTime)
        {
            if (LoopDirection() < 0f)
            {
                return 1.0f - normalizedTime;
            }
            return normalizedTime;
        }

        protected float LoopDirection()
        {
            // Tests the low bit, so odd passes (1, 3, ...) give -1 and play backwards.
            return (_loopCount & 1) > 0 ? -1.0f : 1.0f;
        }

        private bool LoopCountInternal(int newLoopCount)
        {
            // Only a change is reported. _loopCount jumps straight to the new floor, so a step
            // from 0.9 to 3.1 fires one callback, with 3.
            if (newLoopCount == _loopCount)
            {
                return false;
            }
            _loopCount = newLoopCount;
            return true;
        }

        private float EaseInternal(ref float normalizedTime)
        {
            return normalizedTime = _ease(ref normalizedTime);
        }

        private float ModifyTimeInternal(float normalizedTime)
        {
            return _modifyTime(normalizedTime);
        }

        protected static float ClampedTime(float normalizedTime)
        {
            return Mathf.Clamp01(normalizedTime);
        }

        protected static float LoopedTime(float normalizedTime)
        {
            // Keeps the fractional part for positive input: 2.25 becomes 0.25, and exactly 1.0
            // becomes 0.
            return Mathf.Repeat(normalizedTime, 1.0f);
        }

        protected static float PingPongedTime(float normalizedTime)
        {
            return Mathf.Repeat(normalizedTime, 1.0f);
        }

        protected YieldInstruction WaitInternal()
        {
            return _wait();
        }

        protected static YieldInstruction WaitDeltaTime()
        {
            // Yielding null resumes the coroutine on the next frame, after Update.
            return null;
        }

        protected static YieldInstruction WaitEndOfFrame()
        {
            return new WaitForEndOfFrame();
        }

        protected static YieldInstruction WaitFixedDeltaTime()
        {
            return new WaitForFixedUpdate();
        }

        protected float TimeStepInternal()
        {
            return _timeStep();
        }

        protected static float TimeStepDelta()
        {
            return Time.deltaTime;
        }

        protected static float TimeStepUnscaledDelta()
        {
            return Time.unscaledDeltaTime;
        }

        protected static float TimeStepFixedDelta()
        {
            return Time.fixedDeltaTime;
        }

        protected bool TestEndInternal()
        {
            return _endWhen(this);
        }

        protected static bool TestEndOnNormalizedTime(RetroTweenSampler sampler)
        {
            // Uses >=, so landing exactly on the threshold ends the tween.
            return sampler._normalizedTime >= sampler._endTime;
        }

        protected static bool TestEndOnAbsoluteTime(RetroTweenSampler sampler)
        {
            return sampler._normalizedTime >= sampler._endTime;
        }

        protected static bool TestEndNever(RetroTweenSampler sampler)
        {
            return false;
        }
    }
}
