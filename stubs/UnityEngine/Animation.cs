// Stands in for the Unity engine's animation parts: Animation (legacy) with its clips and states,
// Animator with its parameters, AnimationCurve. Nothing moves: a clip played reports itself
// finished at once (isPlaying false, its state disabled at the end of the clip).
using System;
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
    }

    /// <summary>A clip: its name and length (seconds), as a view description gives them.</summary>
    public sealed class AnimationClip : Object
    {
        public float length;
    }

    public sealed class AnimationState : TrackedReference
    {
        readonly AnimationClip clip;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
            name = clip.name;
        }

        public string name { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public int layer { get; set; }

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

    /// <summary>Legacy animation: holds its clips (the default one in clip, all of them in
    /// m_Animations); Play reports the clip finished at once.</summary>
    public sealed class Animation : Behaviour
    {
        [SerializeField]
        AnimationClip m_Animation;
        [SerializeField]
        AnimationClip[] m_Animations = new AnimationClip[0];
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

        public bool IsPlaying(string name)
        {
            return false;
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            // Unlike Unity, which starts the clip and keeps it playing, this stub never plays
            // anything. It moves the state's time to the clip's end and disables the state, so
            // callers see the clip as already finished.
            s.time = s.length;
            s.enabled = false;
            return true;
        }

        /// <summary>
        /// The PlayMode is ignored here. In Unity it chooses whether other animations are stopped
        /// (those on the same layer, or all of them).
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            return Play(animation);
        }

        /// <summary>
        /// Unlike Unity, which fades in the clip over fadeLength seconds, this stub ignores
        /// fadeLength and finishes the clip at once through Play.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public void Blend(string animation)
        {
            Play(animation);
        }

        /// <summary>
        /// This stub only disables the states. Unity's Stop also rewinds the stopped animations to
        /// their start.
        /// </summary>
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

        public void Rewind(string name)
        {
            AnimationState s = this[name];
            if (s != null)
                s.time = 0f;
        }

        /// <summary>
        /// This stub's body is empty. Unity samples the animations here at their current state.
        /// </summary>
        public void Sample()
        {
        }
    }

    /// <summary>Animator: keeps its integer parameters; its states don't run, so a trigger is used up at once.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void SetInteger(string name, int value)
        {
            ints[name] = value;
        }

        /// <summary>
        /// This stub's body is empty, so nothing is kept. Unity sets the trigger and keeps it set
        /// until a transition uses it.
        /// </summary>
        public void SetTrigger(string name)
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
    }

    /// <summary>A curve of keys, evaluated as Hermite segments from the keys' tangents.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        List<Keyframe> m_Keys = new List<Keyframe>();

        /// <summary>A copy of the keys, by time.</summary>
        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>Adds the key in time order; -1 when a key already stands at that time.</summary>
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
    }
}
