// Stand-in for UnityEngine (Unity engine API): AnimationCurve and Keyframe, Hermite interpolation between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> keys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys.AddRange(keys);
            this.keys.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public int AddKey(float time, float value)
        {
            int i = keys.FindIndex(k => k.time >= time);
            if (i >= 0 && keys[i].time == time) return -1;
            if (i < 0) i = keys.Count;
            keys.Insert(i, new Keyframe(time, value));
            Keyframe p = keys[Math.Max(i - 1, 0)], n = keys[Math.Min(i + 1, keys.Count - 1)];
            float slope = n.time > p.time ? (n.value - p.value) / (n.time - p.time) : 0f;
            keys[i] = new Keyframe(time, value, slope, slope);
            return i;
        }

        public float Evaluate(float time)
        {
            if (keys.Count == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            int i = keys.FindIndex(k => k.time > time);
            if (i < 0) return keys[keys.Count - 1].value;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
