// Stand-in for Unity's animation module: Animator (parameters, trigger record, IK goals,
// OnAnimatorMove/OnAnimatorIK messages), AnimatorStateInfo, AvatarIKGoal, AnimationClip,
// AnimationCurve and Keyframe (Hermite evaluation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>IK goals of a humanoid.</summary>
    public enum AvatarIKGoal
    {
        /// <summary>Left foot.</summary>
        LeftFoot,
        /// <summary>Right foot.</summary>
        RightFoot,
        /// <summary>Left hand.</summary>
        LeftHand,
        /// <summary>Right hand.</summary>
        RightHand,
    }

    /// <summary>State of the current animator state.</summary>
    public struct AnimatorStateInfo
    {
        /// <summary>Time in the state, in loops (1 = one full play of the state).</summary>
        public float normalizedTime { get; internal set; }
        /// <summary>Length of the state in seconds.</summary>
        public float length { get; internal set; }
    }

    /// <summary>An animator: named parameters; a trigger starts a new state and runs bound handlers.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<AvatarIKGoal, (Vector3 pos, Quaternion rot, float posWeight, float rotWeight)> ik =
            new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();
        [NonSerialized]
        Dictionary<string, List<Action>> bound = new Dictionary<string, List<Action>>();
        float stateTime;

        /// <summary>Host API: every trigger set, in order (a copy made by Instantiate starts empty, without bindings).</summary>
        [NonSerialized]
        public List<string> TriggerHistory = new List<string>();

        /// <summary>Host API: length in seconds of every state (a trigger starts a new state).</summary>
        public float StateLength = 1f;

        /// <summary>Host API: runs handler whenever the trigger is set (standing in for an animation event).</summary>
        public void BindTrigger(string trigger, Action handler)
        {
            if (!bound.TryGetValue(trigger, out List<Action> list))
            {
                bound[trigger] = list = new List<Action>();
            }
            list.Add(handler);
        }

        /// <summary>Sets a float parameter.</summary>
        public void SetFloat(string name, float value) => parameters[name] = value;
        /// <summary>Gets a float parameter (0 when unset).</summary>
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        /// <summary>Sets a bool parameter.</summary>
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>Gets a bool parameter (false when unset).</summary>
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;

        /// <summary>Sets a trigger: recorded, starts a new state, runs bound handlers.</summary>
        public void SetTrigger(string name)
        {
            TriggerHistory.Add(name);
            stateTime = 0f;
            if (bound.TryGetValue(name, out List<Action> list))
            {
                foreach (Action a in list.ToArray())
                {
                    a();
                }
            }
        }

        /// <summary>Info on the current state of a layer.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = StateLength > 0f ? stateTime / StateLength : 1f, length = StateLength };

        /// <summary>Root rotation after animation (no root motion here: the transform's).</summary>
        public Quaternion rootRotation => transform.rotation;

        /// <summary>Animated position of an IK goal: the child named like it, else the root.</summary>
        public Vector3 GetIKPosition(AvatarIKGoal goal)
        {
            Transform t = Find(transform, goal.ToString());
            return t != null ? t.position : transform.position;
        }

        /// <summary>Sets the IK target position.</summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => SetIK(goal, g => (goalPosition, g.rot, g.posWeight, g.rotWeight));
        /// <summary>Sets the IK target rotation.</summary>
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => SetIK(goal, g => (g.pos, goalRotation, g.posWeight, g.rotWeight));
        /// <summary>Sets the IK position weight.</summary>
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => SetIK(goal, g => (g.pos, g.rot, value, g.rotWeight));
        /// <summary>Sets the IK rotation weight.</summary>
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => SetIK(goal, g => (g.pos, g.rot, g.posWeight, value));

        /// <summary>Host-visible look-at target and weight (set by SetLookAtPosition/SetLookAtWeight).</summary>
        public Vector3 LookAtPosition { get; private set; }
        /// <summary>Host-visible look-at weight.</summary>
        public float LookAtWeight { get; private set; }

        /// <summary>Sets the look-at weight.</summary>
        public void SetLookAtWeight(float weight) => LookAtWeight = weight;
        /// <summary>Sets the look-at target.</summary>
        public void SetLookAtPosition(Vector3 lookAtPosition) => LookAtPosition = lookAtPosition;

        void SetIK(AvatarIKGoal goal, Func<(Vector3 pos, Quaternion rot, float posWeight, float rotWeight), (Vector3, Quaternion, float, float)> f)
        {
            ik.TryGetValue(goal, out var g);
            ik[goal] = f(g);
        }

        static Transform Find(Transform t, string name)
        {
            foreach (Transform c in t)
            {
                if (c.name == name)
                {
                    return c;
                }
                Transform r = Find(c, name);
                if (r != null)
                {
                    return r;
                }
            }
            return null;
        }

        // The animation pass after Update: advances the state and sends OnAnimatorMove and OnAnimatorIK(0).
        void LateUpdate()
        {
            stateTime += Time.deltaTime;
            gameObject.SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
            gameObject.SendMessage("OnAnimatorIK", 0, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>An animation clip: curves by path and property.</summary>
    public class AnimationClip : Object
    {
        readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();
        float baseLength;

        /// <summary>Length in seconds: the last key of its curves (host may set a longer one).</summary>
        public float length
        {
            get
            {
                float l = baseLength;
                foreach (AnimationCurve c in curves.Values)
                {
                    if (c.length > 0)
                    {
                        l = Math.Max(l, c[c.length - 1].time);
                    }
                }
                return l;
            }
            set => baseLength = value;
        }

        /// <summary>Sets (or with null removes) the curve animating a property.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            string key = relativePath + "|" + type?.Name + "|" + propertyName;
            if (curve == null)
            {
                curves.Remove(key);
            }
            else
            {
                curves[key] = curve;
            }
        }
    }

    /// <summary>A key of an animation curve.</summary>
    public struct Keyframe
    {
        /// <summary>Time of the key.</summary>
        public float time;
        /// <summary>Value at the key.</summary>
        public float value;
        /// <summary>Incoming slope.</summary>
        public float inTangent;
        /// <summary>Outgoing slope.</summary>
        public float outTangent;

        /// <summary>A key with flat tangents.</summary>
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        /// <summary>A key with the given tangents.</summary>
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>A curve through keys, evaluated as cubic Hermite segments, clamped at the ends.</summary>
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();

        /// <summary>A curve through the given keys.</summary>
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>The keys (a copy), sorted by time.</summary>
        public Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list = new List<Keyframe>(value ?? new Keyframe[0]);
                list.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>Number of keys.</summary>
        public int length => list.Count;

        /// <summary>Key by index.</summary>
        public Keyframe this[int index] => list[index];

        /// <summary>A curve easing from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Adds a key with smoothed tangents; returns its index, or -1 if a key has that time.</summary>
        public int AddKey(float time, float value)
        {
            if (list.Exists(k => k.time == time))
            {
                return -1;
            }
            int i = list.FindIndex(k => k.time > time);
            if (i < 0)
            {
                i = list.Count;
            }
            list.Insert(i, new Keyframe(time, value));
            SmoothTangents(i, 0f);
            return i;
        }

        /// <summary>Sets both tangents of a key to the mean slope towards its neighbours.</summary>
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= list.Count)
            {
                return;
            }
            Keyframe k = list[index];
            float slope = 0f;
            int n = 0;
            if (index > 0 && list[index].time > list[index - 1].time)
            {
                slope += (k.value - list[index - 1].value) / (k.time - list[index - 1].time);
                n++;
            }
            if (index + 1 < list.Count && list[index + 1].time > k.time)
            {
                slope += (list[index + 1].value - k.value) / (list[index + 1].time - k.time);
                n++;
            }
            k.inTangent = k.outTangent = n > 0 ? slope / n : 0f;
            list[index] = k;
        }

        /// <summary>Value of the curve at a time.</summary>
        public float Evaluate(float time)
        {
            if (list.Count == 0)
            {
                return 0f;
            }
            if (time <= list[0].time)
            {
                return list[0].value;
            }
            if (time >= list[list.Count - 1].time)
            {
                return list[list.Count - 1].value;
            }
            int i = list.FindIndex(k => k.time > time) - 1;
            Keyframe a = list[i], b = list[i + 1];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
