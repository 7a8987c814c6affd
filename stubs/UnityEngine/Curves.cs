// Stand-in for the Unity engine: AnimationCurve (Hermite between keys) and Gradient (blended keys).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // Clamped before the first and after the last key.
        public float Evaluate(float t)
        {
            if (m_Keys.Length == 0) return 0;
            if (t <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (t >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < t) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
                + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        /// <summary>
        /// Keeps the caller's arrays as they are, without copying or sorting them, so later edits
        /// to those arrays change this gradient. Unity copies the keys in. Blend expects the times
        /// in ascending order.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float t)
        {
            Color c = Blend(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, Color.Lerp, t, Color.white);
            c.a = Blend(alphaKeys.Length, i => alphaKeys[i].time, i => alphaKeys[i].alpha, Mathf.Lerp, t, 1f);
            return c;
        }

        static T Blend<T>(int n, Func<int, float> time, Func<int, T> value, Func<T, T, float, T> lerp, float t, T none)
        {
            if (n == 0) return none;
            if (t <= time(0)) return value(0);
            for (int i = 1; i < n; i++)
                if (t < time(i))
                    return lerp(value(i - 1), value(i), (t - time(i - 1)) / (time(i) - time(i - 1)));
            return value(n - 1);
        }
    }
}
