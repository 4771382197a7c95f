// Stand-in for Unity's AnimationCurve: keys sorted by time, Hermite interpolation between them, clamped outside.
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        // Public so that data files can set the keys (sorted by time).
        public Keyframe[] keys;

        public AnimationCurve()
        {
            keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public int length
        {
            get { return keys == null ? 0 : keys.Length; }
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            Keyframe first = keys[0];
            Keyframe last = keys[keys.Length - 1];
            if (time <= first.time)
                return first.value;
            if (time >= last.time)
                return last.value;

            int i = 1;
            while (keys[i].time < time)
                i++;
            Keyframe k0 = keys[i - 1];
            Keyframe k1 = keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            // An infinite tangent makes a step, as in Unity.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;

            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value
                 + (t3 - 2f * t2 + t) * m0
                 + (-2f * t3 + 3f * t2) * k1.value
                 + (t3 - t2) * m1;
        }
    }
}
