// Stands in for the Unity engine's animation parts: Animation (legacy) with its clips and states,
// Animator with its parameters, AnimationCurve. Nothing moves: a clip played reports itself
// finished at once (isPlaying false, its state at the end).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TrackedReference
    {
        public static bool operator ==(TrackedReference x, TrackedReference y)
        {
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(TrackedReference x, TrackedReference y)
        {
            return !ReferenceEquals(x, y);
        }

        public override bool Equals(object o)
        {
            return ReferenceEquals(this, o);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public static implicit operator bool(TrackedReference exists)
        {
            return !ReferenceEquals(exists, null);
        }
    }

    public sealed class AnimationClip : Object
    {
        public float length;
        public float frameRate = 60f;
        public WrapMode wrapMode;
        public bool legacy = true;
    }

    public sealed class AnimationState : TrackedReference
    {
        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
            name = clip.name;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }

        public float length
        {
            get { return clip.length; }
        }

        public float normalizedTime
        {
            get { return clip.length > 0f ? time / clip.length : 0f; }
            set { time = value * clip.length; }
        }
    }

    /// <summary>Legacy animation: holds its clips; Play reports the clip finished at once.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField]
        AnimationClip m_Animation;
        [SerializeField]
        AnimationClip[] m_Animations = new AnimationClip[0];
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationClip clip
        {
            get { return m_Animation; }
            set { m_Animation = value; }
        }

        public bool isPlaying
        {
            get { return false; }
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (states.TryGetValue(name, out state))
                    return state;
                foreach (AnimationClip c in m_Animations)
                {
                    if (c != null && c.name == name)
                    {
                        state = new AnimationState(c);
                        states[name] = state;
                        return state;
                    }
                }
                if (m_Animation != null && m_Animation.name == name)
                {
                    state = new AnimationState(m_Animation);
                    states[name] = state;
                    return state;
                }
                return null;
            }
        }

        public int GetClipCount()
        {
            return m_Animations.Length;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s == null ? null : s.clip;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip.name != newName)
            {
                AnimationClip named = (AnimationClip)Object.Instantiate(clip);
                named.name = newName;
                clip = named;
            }
            Array.Resize(ref m_Animations, m_Animations.Length + 1);
            m_Animations[m_Animations.Length - 1] = clip;
        }

        public bool IsPlaying(string name)
        {
            return false;
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        public bool Play(PlayMode mode)
        {
            return Play();
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            s.time = s.length;
            s.enabled = false;
            return true;
        }

        public bool Play(string animation, PlayMode mode)
        {
            return Play(animation);
        }

        public void CrossFade(string animation)
        {
            Play(animation);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            Play(animation);
        }

        public void Blend(string animation)
        {
            Play(animation);
        }

        public void Blend(string animation, float targetWeight)
        {
            Play(animation);
        }

        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            Play(animation);
        }

        public AnimationState PlayQueued(string animation)
        {
            Play(animation);
            return this[animation];
        }

        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            return PlayQueued(animation);
        }

        public void Stop()
        {
            foreach (AnimationState s in states.Values)
                s.enabled = false;
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
                s.enabled = false;
        }

        public void Rewind()
        {
            foreach (AnimationState s in states.Values)
                s.time = 0f;
        }

        public void Rewind(string name)
        {
            AnimationState s = this[name];
            if (s != null)
                s.time = 0f;
        }

        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            List<AnimationState> all = new List<AnimationState>();
            foreach (AnimationClip c in m_Animations)
                if (c != null && this[c.name] != null)
                    all.Add(this[c.name]);
            return all.GetEnumerator();
        }
    }

    /// <summary>Animator: keeps its parameters; its states don't run.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public float speed = 1f;

        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }

        /// <summary>A trigger is used up at once, as its transition would take it.</summary>
        public void SetTrigger(string name) { bools.Remove(name); }
        public void ResetTrigger(string name) { bools.Remove(name); }

        public void Play(string stateName)
        {
        }

        public void Play(string stateName, int layer)
        {
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>A curve of keys, evaluated as Hermite segments from the keys' tangents.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys.AddRange(keys);
            m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length
        {
            get { return m_Keys.Count; }
        }

        public Keyframe this[int index]
        {
            get { return m_Keys[index]; }
        }

        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (m_Keys[i].time == key.time)
                    return -1;
                if (m_Keys[i].time > key.time)
                {
                    m_Keys.Insert(i, key);
                    return i;
                }
            }
            m_Keys.Add(key);
            return m_Keys.Count - 1;
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0)
                return 0f;
            if (time <= m_Keys[0].time)
                return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Count - 1];
            if (time >= last.time)
                return last.value;
            for (int i = 0; i < m_Keys.Count - 1; i++)
            {
                Keyframe a = m_Keys[i], b = m_Keys[i + 1];
                if (time > b.time)
                    continue;
                float dt = b.time - a.time;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                    + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return last.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
