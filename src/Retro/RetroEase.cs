/*
 * Maps each RetroEaseType value to an easing function that bends normalized time, usually 0 to 1,
 * into a curved progress value. Get returns one of the public ref-taking methods as a
 * RetroEaseFunction delegate. Each of those methods overwrites the caller's time with the eased
 * value and also returns it. Back and Elastic delegate to overloads taking an overshoot s, an
 * amplitude a and a period p. InOut variants double time so the first half runs the In curve on
 * 0..1 and the second half runs the Out curve, joined at 0.5.
 */
using UnityEngine;

namespace Retro
{
    public static class RetroEase
    {

        private static RetroEaseFunction emptyEase;

        private static RetroEaseFunction smoothFunction;

        private static RetroEaseFunction easeBackIn;

        private static RetroEaseFunction easeBackOut;

        private static RetroEaseFunction easeBackInOut;

        private static RetroEaseFunction easeBounceOut;

        private static RetroEaseFunction easeBounceIn;

        private static RetroEaseFunction easeBounceInOut;

        private static RetroEaseFunction easeCircIn;

        private static RetroEaseFunction easeCircOut;

        private static RetroEaseFunction easeCircInOut;

        private static RetroEaseFunction easeCubicIn;

        private static RetroEaseFunction easeCubicOut;

        private static RetroEaseFunction easeCubicInOut;

        private static RetroEaseFunction easeElasticIn;

        private static RetroEaseFunction easeElasticOut;

        private static RetroEaseFunction easeElasticInOut;

        private static RetroEaseFunction easeExpoIn;

        private static RetroEaseFunction easeExpoOut;

        private static RetroEaseFunction easeExpoInOut;

        private static RetroEaseFunction easeQuadIn;

        private static RetroEaseFunction easeQuadOut;

        private static RetroEaseFunction easeQuadInOut;

        private static RetroEaseFunction easeQuartIn;

        private static RetroEaseFunction easeQuartOut;

        private static RetroEaseFunction easeQuartInOut;

        private static RetroEaseFunction easeQuintIn;

        private static RetroEaseFunction easeQuintOut;

        private static RetroEaseFunction easeQuintInOut;

        private static RetroEaseFunction easeSineIn;

        private static RetroEaseFunction easeSineOut;

        private static RetroEaseFunction easeSineInOut;

        /// <summary>
        /// Compares easeType against each supported value in turn and returns the matching method
        /// group. Any value not listed, including Linear, ends at the final fallback, so an unknown
        /// enum value behaves linearly instead of throwing.
        /// </summary>
        public static RetroEaseFunction Get(RetroEaseType easeType)
        {
            //Default
            if (easeType == RetroEaseType.Linear)
            {
                return EaseLinear;
            }

            // Misc
            if (easeType == RetroEaseType.SmoothStep)
            {
                return EaseSmoothStep;
            }

            // Back
            else if (easeType == RetroEaseType.BackIn)
            {
                return EaseBackIn;
            }
            else if (easeType == RetroEaseType.BackOut)
            {
                return EaseBackOut;
            }
            else if (easeType == RetroEaseType.BackInOut)
            {
                return EaseBackInOut;
            }

            //Bounce
            else if (easeType == RetroEaseType.BounceOut)
            {

                return EaseBounceOut;
            }
            else if (easeType == RetroEaseType.BounceIn)
            {

                return EaseBounceIn;
            }
            else if (easeType == RetroEaseType.BounceInOut)
            {

                return EaseBounceInOut;
            }

            // Circ
            else if (easeType == RetroEaseType.CircIn)
            {
                return EaseCircIn;
            }
            else if (easeType == RetroEaseType.CircOut)
            {
                return EaseCircOut;
            }
            else if (easeType == RetroEaseType.CircInOut)
            {
                return EaseCircInOut;
            }

            // Cubic
            else if (easeType == RetroEaseType.CubicIn)
            {
                return EaseCubicIn;
            }
            else if (easeType == RetroEaseType.CubicOut)
            {
                return EaseCubicOut;
            }
            else if (easeType == RetroEaseType.CubicInOut)
            {
                return EaseCubicInOut;
            }

            // Elastic
            else if (easeType == RetroEaseType.ElasticIn)
            {
                return EaseElasticIn;
            }
            else if (easeType == RetroEaseType.ElasticOut)
            {
                return EaseElasticOut;
            }
            else if (easeType == RetroEaseType.ElasticInOut)
            {
                return EaseElasticInOut;
            }

            // Expo
            else if (easeType == RetroEaseType.ExpoIn)
            {
                return EaseExpoIn;
            }
            else if (easeType == RetroEaseType.ExpoOut)
            {
                return EaseExpoOut;
            }
            else if (easeType == RetroEaseType.ExpoInOut)
            {
                return EaseExpoInOut;
            }

            // Quad
            else if (easeType == RetroEaseType.QuadIn)
            {
                return EaseQuadIn;
            }
            else if (easeType == RetroEaseType.QuadOut)
            {
                return EaseQuadOut;
            }
            else if (easeType == RetroEaseType.QuadInOut)
            {
                return EaseQuadInOut;
            }

            // Quart
            else if (easeType == RetroEaseType.QuartIn)
            {

                return EaseQuartIn;
            }
            else if (easeType == RetroEaseType.QuartOut)
            {

                return EaseQuartOut;
            }
            else if (easeType == RetroEaseType.QuartInOut)
            {

                return EaseQuartInOut;
            }

            // Quint
            else if (easeType == RetroEaseType.QuintIn)
            {
                return EaseQuintIn;
            }
            else if (easeType == RetroEaseType.QuintOut)
            {

                return EaseQuintOut;
            }
            else if (easeType == RetroEaseType.QuintInOut)
            {

                return EaseQuintInOut;
            }

            // Sine
            else if (easeType == RetroEaseType.SineIn)
            {
                return EaseSineIn;
            }
            else if (easeType == RetroEaseType.SineOut)
            {
                return EaseSineOut;
            }
            else if (easeType == RetroEaseType.SineInOut)
            {
                return EaseSineInOut;
            }


            //Default
            return EaseLinear;
        }

        // Linear
        public static float EaseLinear(ref float time)
        {
            // This is the only function here that leaves the caller's time untouched, because the
            // value already equals the result.
            return time;
        }

        // Misc
        public static float EaseSmoothStep(ref float time)
        {
            // The Hermite curve from Mathf.SmoothStep starts and ends with zero slope. For
            // example, 0.25 gives 0.15625 and 0.5 gives 0.5.
            return time =  Mathf.SmoothStep(0f,1f,time);
        }

        // Back
        public static float EaseBackIn(ref float time)
        {
            // Passing 0 for s selects the default overshoot of 1.70158 in the overload.
            return time = EaseBackIn(time, 0);
        }
        public static float EaseBackIn(float time, float s)
        {

            // An s of exactly zero cannot be requested, because it is treated as "use the
            // default".
            if (s == 0)
            {
                s = 1.70158f;
            }

            float start = 1;

            float scaled = time / 1;

            time = scaled;

            // This evaluates t²((s+1)t − s), since start is 1 and dividing by 1 leaves time
            // unchanged. With the default s and t = 0.5, it gives 0.25 × (1.35079 − 1.70158) ≈
            // −0.0877, so the curve dips below zero before reaching exactly 1 at t = 1.
            return start * scaled * time * ((s + 1) * time - s);
        }

        public static float EaseBackOut(ref float time)
        {
            return time = EaseBackOut(time, 0);
        }

        public static float EaseBackOut(float time, float s)
        {

            if (s == 0)
            {
                s = 1.70158f;
            }

            float start = 1;

            float shifted = time / 1 - 1;

            time = shifted;

            // With u = t − 1 this is u²((s+1)u + s) + 1, the mirror of BackIn. For t = 0.5, u =
            // −0.5, giving 0.25 × 0.35079 + 1 ≈ 1.0877, an overshoot past 1 that settles back to 1
            // at t = 1.
            return start * (shifted * time * ((s + 1) * time + s) + 1);
        }

        public static float EaseBackInOut(ref float time)
        {
            return time = EaseBackInOut(time, 0);
        }
        public static float EaseBackInOut(float time, float s)
        {
            if (s == 0)
            {
                s = 1.70158f;
            }

            // Dividing by 0.5 maps 0..1 onto 0..2, and the comparison against 1 picks the half.
            // Inside each half, s is scaled by 1.525 (default about 2.5949), which deepens the
            // overshoot to suit the halved range.
            if ((time /= 0.5f) < 1)
            {
                float halfStart = 0.5f;
                float squared = time * time;
                float scaledOvershoot = s * 1.525f;
                s = scaledOvershoot;
                // Half of an In curve on doubled time. For t = 0.25 (doubled 0.5), 0.5 × 0.25 ×
                // (3.5949 × 0.5 − 2.5949) ≈ −0.0997.
                return halfStart * (squared * ((scaledOvershoot + 1) * time - s));
            }
            float start = 0.5f;
            // The second half shifts doubled time back by 2 so it runs from −1 to 0. The "+ 2"
            // then lifts the Out shape so that half its value ends at exactly 1.
            float shifted = time - 2;

            time = shifted;

            float shiftedSquared = shifted * time;
            float overshoot = s * 1.525f;
            s = overshoot;
            return start * (shiftedSquared * ((overshoot + 1) * time + s) + 2);
        }

        // Bounce
        public static float EaseBounceOut(ref float time)
        {

            // Four parabolic arcs with curvature 7.5625 (= (11/4)²) split at 4/11, 8/11 and 10/11.
            // The first arc reaches exactly 1 at 4/11, and later arcs bottom out at 0.75, 0.9375
            // and 0.984375, giving smaller and smaller bounces.
            if (time < (4.0f / 11.0f))
            {
                time = 1 * (7.5625f * time * time);
            }
            else
            {
                if (time < (8.0f / 11.0f))
                {
                    // The compound assignment is evaluated first, so both factors use the shifted
                    // time. For t = 0.5, shifted ≈ −0.04545, squared × 7.5625 = 0.015625, plus
                    // 0.75 gives 0.765625.
                    time = 1 * (7.5625f * (time -= (6.0f / 11.0f)) * time + 0.75f);
                }
                else
                {
                    if (time < (10.0 / 11.0))
                    {
                        time = 1 * (7.5625f * (time -= (9.0f / 11.0f)) * time + 0.9375f);
                    }
                    else
                    {
                        // The last arc is centred at 21/22, halfway between 10/11 and 1, and it
                        // returns exactly 1 at t = 1.
                        time = 1 * (7.5625f * (time -= (21.0f / 22.0f)) * time + 0.984375f);
                    }
                }
            }
            return time;
        }

        public static float EaseBounceIn(ref float time)
        {

            // BounceIn is BounceOut mirrored in both axes: 1 − out(1 − t). For t = 0.5 this gives
            // 1 − 0.765625 = 0.234375.
            time = 1 - time;

            time = 1 - EaseBounceOut(ref time);

            return time;
        }
        public static float EaseBounceInOut(ref float time)
        {
            // The input is split at 0.5 and each half is rescaled to 0..1 before calling the
            // one-sided curve. That call also overwrites time through ref, and the result is then
            // halved.
            if (time < (0.5f))
            {

                time = time * 2;
                // For t = 0.25, doubled time 0.5 gives BounceIn 0.234375, and halving yields ≈
                // 0.117.
                return time = EaseBounceIn(ref time) * 0.5f;
            }
            else
            {
                time = time * 2 - 1;
                // The second half adds 0.5 so its range 0.5..1 joins the first half's range
                // 0..0.5.
                return time = EaseBounceOut(ref time) * 0.5f + 0.5f;
            }
        }

        // Circ
        public static float EaseCircIn(ref float time)
        {
            // This is 1 − √(1 − t²), for example 0.5 → 1 − 0.866 ≈ 0.134. For |t| > 1 the square
            // root argument is negative, and Mathf.Sqrt yields NaN.
            return time = -1 * (Mathf.Sqrt(1 - time * time) - 1);
        }
        public static float EaseCircOut(ref float time)
        {
            // Time is first overwritten with t − 1, and the result is √(1 − (t − 1)²). For
            // example, 0.5 gives √0.75 ≈ 0.866.
            return time = 1 * Mathf.Sqrt(1 - (time = time / 1 - 1) * time);
        }
        public static float EaseCircInOut(ref float time)
        {
            // The two halves are quarter-circle arcs on doubled time. The second half subtracts 2
            // inside the square root so its arc ends at value 1 when t = 1.
            if ((time /= 0.5f) < 1)
            {
                time = -0.5f * (Mathf.Sqrt(1 - time * time) - 1);
            }
            else
            {
                // For t = 0.75, doubled 1.5 becomes −0.5, so √0.75 + 1 = 1.866 and half of that is
                // ≈ 0.933.
                time = 0.5f * (Mathf.Sqrt(1 - (time -= 2) * time) + 1);
            }

            return time;
        }

        // Cubic
        public static float EaseCubicIn(ref float time)
        {
            // t³, for example 0.5 → 0.125.
            return time = 1 * time * time * time;
        }
        public static float EaseCubicOut(ref float time)
        {
            // (t − 1)³ + 1, for example 0.5 → −0.125 + 1 = 0.875.
            return time = 1 * ((time = time / 1 - 1) * time * time + 1);
        }
        public static float EaseCubicInOut(ref float time)
        {
            // On doubled time, the first half is 0.5·d³ and the second half is 0.5·((d − 2)³ + 2).
            // Both give 0.5 where they meet at t = 0.5.
            if ((time /= 0.5f) < 1)
            {
                time = 0.5f * time * time * time;
            }
            else
            {
                time = 0.5f * ((time -= 2) * time * time + 2);
            }

            return time;
        }

        // Elastic
        public static float EaseElasticIn(ref float time)
        {
            // An amplitude of 0 requests the default of 1, and the period is 0.3.
            return time = EaseElasticIn(time, 0, 0.3f);
        }
        public static float EaseElasticIn(float time, float a, float p)
        {

            float s = 0;
            // The endpoints return exactly 0 and 1, because the oscillating formula would not land
            // on them exactly.
            if (time == 0) return (0);
            if (time == 1) return (1);

            if (p == 0) p = 0.3f;
            // Any amplitude below 1 is replaced by 1, with phase s = p / 4. Larger amplitudes take
            // the phase from asin(1 / a), so the oscillation still passes through the endpoint
            // value.
            if (a == 0 || a < Mathf.Abs(1))
            {
                a = 1;
                s = p / 4;
            }
            else
            {
                s = p / (2 * Mathf.PI) * Mathf.Asin(1 / a);
            }

            float amplitude = a;
            float powerBase = 2;
            float exponentScale = 10;
            float shifted = time - 1;

            time = shifted;
            // This gives −(a · 2^(10(t − 1)) · sin((t − 1 − s) · 2π / p)). For t = 0.5, with the
            // default a and p: 2^−5 = 0.03125 and sin(−12.043) ≈ 0.4996, giving ≈ −0.0156. The
            // growing envelope makes the swings get stronger toward t = 1.
            return -(amplitude * Mathf.Pow(powerBase, exponentScale * shifted) * Mathf.Sin((time * 1 - s) * (2 * Mathf.PI) / p));
        }

        // Elastic Out
        public static float EaseElasticOut(ref float time)
        {
            return time = EaseElasticOut(time, 0, 0.3f);
        }
        /// <summary>
        /// This mirrors ElasticIn: the envelope is 2^(−10t), which decays, and the wave is added to
        /// 1.
        /// </summary>
        public static float EaseElasticOut(float time, float a, float p)
        {
            float s = 0;
            if (time == 0) return (0);
            if (time == 1) return (1);
            if (p == 0) p = 0.3f;
            if (a == 0 || a < Mathf.Abs(1))
            {
                a = 1;
                s = p / 4;
            }
            else
            {
                s = p / (2 * Mathf.PI) * Mathf.Asin(1 / a);
            }
            // For t = 0.5: 0.03125 × sin(0.425 × 20.944 ≈ 8.901) ≈ 0.03125 × 0.5, plus 1 gives ≈
            // 1.0156.
            return a * Mathf.Pow(2, -10 * time) * Mathf.Sin((time * 1 - s) * (2 * Mathf.PI) / p) + 1;
        }

        // Elastic In Out
        public static float EaseElasticInOut(ref float time)
        {
            return time = EaseElasticInOut(time, 0, 0.3f);
        }
        public static float EaseElasticInOut(float time, float a, float p)
        {

            float s = 0;
            if (time == 0) return (0);
            // After doubling, time runs 0..2. A doubled value of exactly 2, meaning an input of 1,
            // returns 1 immediately.
            if (((time /= 0.5f)) == 2) return (1f);
            // A period of zero is replaced by 0.45, which is longer than the single-sided default.
            // The ref wrapper passes 0.3, so that value is what it uses.
            if (p == 0) p = (float)(0.3f * 1.5);
            if (a == 0 || a < Mathf.Abs(1))
            {
                a = 1;
                s = p / 4;
            }
            else
            {
                s = p / (2 * Mathf.PI) * Mathf.Asin(1 / a);
            }
            // Doubled time below 1 takes a halved, negated ElasticIn wave. Otherwise a halved
            // decaying wave is added to 1, so the curve oscillates around 0 early and around 1
            // late.
            if (time < 1)
            {
                float factor = -0.5f;
                float amplitude = a;
                float powerBase = 2;
                float exponentScale = 10;
                float shifted = time - 1;
                time = shifted;
                return factor * (amplitude * Mathf.Pow(powerBase, exponentScale * shifted) * Mathf.Sin((time * 1 - s) * (2 * Mathf.PI) / p));
            }

            float outAmplitude = a;
            float outPowerBase = 2;
            float outExponentScale = -10;
            float outShifted = time - 1;

            time = outShifted;

            // Here time − 1 runs 0..1, so the envelope 2^(−10u) starts at 1 in the middle of the
            // curve and decays toward the end.
            return outAmplitude * Mathf.Pow(outPowerBase, outExponentScale * outShifted) * Mathf.Sin((time * 1 - s) * (2 * Mathf.PI) / p) * 0.5f + 1;
        }

        // Expo In
        public static float EaseExpoIn(ref float time)
        {
            // 2^(10(t − 1)) gives 2^−10 ≈ 0.000977 at t = 0, so zero is special-cased to return
            // exactly 0. For example, 0.5 gives 0.03125.
            return time = (time == 0) ? 0 : 1 * Mathf.Pow(2, 10 * (time / 1 - 1));
        }

        // Expo Out
        public static float EaseExpoOut(ref float time)
        {
            // 1 − 2^(−10t) gives ≈ 0.999 at t = 1, so one is special-cased to return exactly 1.
            // For example, 0.5 gives 0.96875.
            return time = (time == 1) ? 1 : 1 * (-Mathf.Pow(2, -10 * time / 1) + 1);
        }

        // Expo InOut
        public static float EaseExpoInOut(ref float time)
        {
            // Exact 0 and 1 are left as they are, so the endpoints come out exact without entering
            // the exponential formulas.
            if (time != 0 && time != 1)
            {
                if ((time /= 0.5f) < 1)
                {
                    time = 0.5f * Mathf.Pow(2, 10 * (time - 1));
                }
                else
                {
                    // The pre-decrement turns doubled time d into d − 1 before the power. For t =
                    // 0.75: d = 1.5 becomes 0.5, so 0.5 × (2 − 0.03125) ≈ 0.984.
                    time = 0.5f * (-Mathf.Pow(2, -10 * --time) + 2);
                }

            }

            return time;
        }

        // Quad
        public static float EaseQuadIn(ref float time)
        {
            return time = 1 * time * time;
        }
        public static float EaseQuadOut(ref float time)
        {
            // Equivalent to t(2 − t), for example 0.5 → 0.75, with slope 0 at t = 1.
            return time = -1.0f * time * (time - 2);
        }
        public static float EaseQuadInOut(ref float time)
        {

            if ((time /= 0.5f) < 1)
            {
                time = 0.5f * time * time;
            }
            else
            {
                // The pre-decrement shifts doubled time by 1 before the product. For t = 0.75: d =
                // 1.5 becomes 0.5, 0.5 × (−1.5) − 1 = −1.75, and −0.5 × −1.75 = 0.875.
                time = -0.5f * ((--time) * (time - 2) - 1);
            }

            return time;
        }

        // Quart
        public static float EaseQuartIn(ref float time)
        {
            return time = 1 * time * time * time * time;
        }
        public static float EaseQuartOut(ref float time)
        {
            // 1 − (t − 1)⁴, for example 0.5 → 1 − 0.0625 = 0.9375.
            return time = -1 * ((time = time / 1 - 1) * time * time * time - 1);
        }
        public static float EaseQuartInOut(ref float time)
        {

            if ((time /= 0.5f) < 1)
            {
                time = 0.5f * time * time * time * time;
            }
            else
            {
                // On doubled time shifted by 2 this is 1 − 0.5·u⁴. For t = 0.75: u = −0.5, so −0.5
                // × (0.0625 − 2) ≈ 0.969.
                time = -0.5f * ((time -= 2) * time * time * time - 2);
            }

            return time;
        }

        // Quint
        public static float EaseQuintIn(ref float time)
        {
            return time = 1 * time * time * time * time * time;
        }
        public static float EaseQuintOut(ref float time)
        {
            // (t − 1)⁵ + 1, for example 0.5 → −0.03125 + 1 = 0.96875.
            return time = 1 * ((time = time / 1 - 1) * time * time * time * time + 1);
        }
        public static float EaseQuintInOut(ref float time)
        {
            if ((time /= 0.5f) < 1)
            {
                time = 0.5f * time * time * time * time * time;
            }
            else
            {
                time = 0.5f * ((time -= 2) * time * time * time * time + 2);
            }
            return time;
        }

        // Sine In
        public static float EaseSineIn(ref float time)
        {
            // 1 − cos(tπ/2), for example 0.5 → 1 − 0.7071 ≈ 0.293.
            return time = -1 * Mathf.Cos(time / 1 * (Mathf.PI / 2)) + 1;
        }
        public static float EaseSineOut(ref float time)
        {
            // sin(tπ/2), for example 0.5 → ≈ 0.7071.
            return time = 1 * Mathf.Sin(time / 1 * (Mathf.PI / 2));
        }
        public static float EaseSineInOut(ref float time)
        {
            // 0.5(1 − cos(πt)) needs no halves split, because one cosine period already rises
            // symmetrically. For example, 0.25 gives ≈ 0.146 and 0.5 gives exactly 0.5.
            return time = -0.5f * (Mathf.Cos(Mathf.PI * time / 1) - 1);
        }
    }
}
