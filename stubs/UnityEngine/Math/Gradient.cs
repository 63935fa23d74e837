// Stand-in for UnityEngine.Gradient: colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = Sorted(colorKeys, k => k.time);
            m_AlphaKeys = Sorted(alphaKeys, k => k.time);
        }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            T[] k = (T[])keys.Clone();
            Array.Sort(k, (a, b) => time(a).CompareTo(time(b)));
            return k;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys;
            if (ck.Length > 0)
            {
                int i = 0;
                while (i < ck.Length && ck[i].time < time) i++;
                if (i == 0) c = ck[0].color;
                else if (i == ck.Length) c = ck[ck.Length - 1].color;
                else c = Color.LerpUnclamped(ck[i - 1].color, ck[i].color, Mathf.InverseLerp(ck[i - 1].time, ck[i].time, time));
            }
            GradientAlphaKey[] ak = m_AlphaKeys;
            if (ak.Length > 0)
            {
                int i = 0;
                while (i < ak.Length && ak[i].time < time) i++;
                if (i == 0) c.a = ak[0].alpha;
                else if (i == ak.Length) c.a = ak[ak.Length - 1].alpha;
                else c.a = Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, Mathf.InverseLerp(ak[i - 1].time, ak[i].time, time));
            }
            return c;
        }
    }
}
