// Stand-in for UnityEngine.Random: one global, seedable xorshift128 generator with a saveable state.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0, s1, s2, s3;
        }

        static State _state = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            uint a = (uint)seed;
            uint b = a * 1812433253u + 1u, c = b * 1812433253u + 1u, d = c * 1812433253u + 1u;
            return new State { s0 = (int)a, s1 = (int)b, s2 = (int)c, s3 = (int)d };
        }

        public static State state { get { return _state; } set { _state = value; } }

        public static void InitState(int seed) { _state = Seeded(seed); }

        static uint Next()
        {
            uint t = (uint)_state.s0;
            t ^= t << 11;
            t ^= t >> 8;
            uint w = (uint)_state.s3;
            _state.s0 = _state.s1; _state.s1 = _state.s2; _state.s2 = _state.s3;
            w = w ^ (w >> 19) ^ t;
            _state.s3 = (int)w;
            return w;
        }

        // In [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;

        // max excluded; min when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)(Next() % (uint)((long)max - min));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
            }
        }

    }
}
