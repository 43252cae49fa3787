// Stand-in for the iTween tweening library: MoveTo, ScaleTo, ScaleBy, RotateTo, RotateAdd and
// ValueTo add an iTween component to the target that moves its transform (or a value) over frames
// from where it is to the end value, easing as asked and looping as asked; a value tween sends each
// value to its onupdate method. At the end of a tween that does not loop, the oncomplete method
// named in the hash is called through SendMessage. Keys of the hash are read without regard to case.
// Without "time" or "speed" a tween takes one second; without "easetype" it is linear.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInOutQuad,
        easeInOutCirc,
        easeOutBounce
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    private enum Kind
    {
        Move,
        Rotate,
        Scale,
        Value
    }

    private static readonly List<iTween> running = new List<iTween>();

    private Kind kind;
    private Dictionary<string, object> args;
    private string tweenName;
    private float duration = 1f;
    private float delay;
    private EaseType easeType = EaseType.linear;
    private LoopType loopType = LoopType.none;
    private bool isLocal;
    private bool ignoreTimeScale;
    private Vector3 fromVector;
    private Vector3 toVector;
    private float fromValue;
    private float toValue;
    private bool intValues;
    private float delayElapsed;
    private float elapsed;
    private bool started;
    private bool reversed;
    private bool finished;

    /// <summary>
    /// A hash of the arguments given as name, value pairs.
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash: an odd number of arguments; they must come in name, value pairs");
            return null;
        }

        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2)
        {
            table.Add(args[i], args[i + 1]);
        }
        return table;
    }

    /// <summary>
    /// Moves the target to "position" (world space, or local space with "islocal").
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Move, "position");
    }

    /// <summary>
    /// Turns the target to the euler angles "rotation", the short way round each axis.
    /// </summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Rotate, "rotation");
    }

    /// <summary>
    /// Turns the target by the euler angles "amount".
    /// </summary>
    public static void RotateAdd(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Rotate, "amount");
    }

    /// <summary>
    /// Scales the target to the local scale "scale".
    /// </summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale, "scale");
    }

    /// <summary>
    /// Multiplies the target's local scale by "amount", axis by axis.
    /// </summary>
    public static void ScaleBy(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale, "amount");
    }

    /// <summary>
    /// Runs a number from "from" to "to", sending each value to the "onupdate" method (an int when
    /// both ends are ints).
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Value, "to");
    }

    /// <summary>
    /// Stops every running tween of that name, without its oncomplete.
    /// </summary>
    public static void StopByName(string name)
    {
        foreach (iTween tween in running.ToArray())
        {
            if (tween.tweenName == name)
            {
                tween.Stop();
            }
        }
    }

    private static void Launch(GameObject target, Hashtable table, Kind kind, string endKey)
    {
        if (target == null || table == null)
        {
            Debug.LogError("iTween: a tween needs a target and a hash of arguments");
            return;
        }

        Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in table)
        {
            args[entry.Key.ToString()] = entry.Value;
        }
        if (!args.ContainsKey(endKey) || (kind == Kind.Value && !args.ContainsKey("from")))
        {
            Debug.LogError("iTween: the hash lacks \"" + (args.ContainsKey(endKey) ? "from" : endKey) + "\"");
            return;
        }

        // A newer tween of a transform takes over from an older one of the same kind on that object.
        if (kind != Kind.Value)
        {
            foreach (iTween other in running.ToArray())
            {
                if (other.kind == kind && other.gameObject == target)
                {
                    other.Stop();
                }
            }
        }

        iTween tween = target.AddComponent<iTween>();
        tween.Configure(kind, args);
        running.Add(tween);
    }

    private void Configure(Kind kind, Dictionary<string, object> args)
    {
        this.kind = kind;
        this.args = args;
        tweenName = Get<string>("name", null);
        duration = Get<float>("time", 1f);
        delay = Get<float>("delay", 0f);
        isLocal = Get<bool>("islocal", false);
        ignoreTimeScale = Get<bool>("ignoretimescale", false);

        object ease;
        if (args.TryGetValue("easetype", out ease))
        {
            easeType = ease is EaseType ? (EaseType)ease : Parse(ease.ToString(), EaseType.linear);
        }
        object loop;
        if (args.TryGetValue("looptype", out loop))
        {
            loopType = loop is LoopType ? (LoopType)loop : Parse(loop.ToString(), LoopType.none);
        }
    }

    private T Get<T>(string key, T fallback)
    {
        object value;
        if (!args.TryGetValue(key, out value) || value == null)
        {
            return fallback;
        }
        if (value is T)
        {
            return (T)value;
        }
        return (T)Convert.ChangeType(value, typeof(T));
    }

    private static T Parse<T>(string text, T fallback) where T : struct
    {
        T parsed;
        if (Enum.TryParse(text, out parsed))
        {
            return parsed;
        }
        Debug.LogError("iTween: unknown " + typeof(T).Name + " \"" + text + "\"");
        return fallback;
    }

    private void Update()
    {
        if (finished)
        {
            return;
        }

        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!started)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += delta;
                return;
            }
            Begin();
            if (finished)
            {
                return;
            }
        }

        elapsed += delta;
        float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
        Apply(Ease(reversed ? 1f - t : t));
        if (t < 1f)
        {
            return;
        }

        switch (loopType)
        {
            case LoopType.loop:
                elapsed = 0f;
                break;
            case LoopType.pingPong:
                elapsed = 0f;
                reversed = !reversed;
                break;
            default:
                Complete();
                break;
        }
    }

    /// <summary>
    /// Calls onstart, then takes the start values from where the target is now.
    /// </summary>
    private void Begin()
    {
        started = true;
        Callback("onstart");
        if (finished || this == null)
        {
            return;
        }

        Transform t = transform;
        switch (kind)
        {
            case Kind.Move:
                fromVector = isLocal ? t.localPosition : t.position;
                toVector = Get<Vector3>("position", fromVector);
                break;
            case Kind.Rotate:
                fromVector = isLocal ? t.localEulerAngles : t.eulerAngles;
                if (args.ContainsKey("amount"))
                {
                    toVector = fromVector + Get<Vector3>("amount", Vector3.zero);
                }
                else
                {
                    Vector3 end = Get<Vector3>("rotation", fromVector);
                    toVector = new Vector3(fromVector.x + ShortTurn(fromVector.x, end.x), fromVector.y + ShortTurn(fromVector.y, end.y),
                        fromVector.z + ShortTurn(fromVector.z, end.z));
                }
                break;
            case Kind.Scale:
                fromVector = t.localScale;
                toVector = args.ContainsKey("amount") ? Vector3.Scale(fromVector, Get<Vector3>("amount", Vector3.one)) : Get<Vector3>("scale", fromVector);
                break;
            case Kind.Value:
                object from = args["from"];
                object to = args["to"];
                intValues = from is int && to is int;
                fromValue = Convert.ToSingle(from);
                toValue = Convert.ToSingle(to);
                break;
        }

        // A speed (units a second) sets the time from the distance to go.
        float speed = Get<float>("speed", 0f);
        if (speed > 0f)
        {
            float distance = kind == Kind.Value ? Mathf.Abs(toValue - fromValue) : Vector3.Distance(fromVector, toVector);
            duration = distance / speed;
        }
    }

    private static float ShortTurn(float from, float to)
    {
        float turn = (to - from) % 360f;
        if (turn > 180f)
        {
            turn -= 360f;
        }
        else if (turn < -180f)
        {
            turn += 360f;
        }
        return turn;
    }

    private void Apply(float p)
    {
        if (kind == Kind.Value)
        {
            float value = fromValue + (toValue - fromValue) * p;
            object sent = intValues ? (object)Mathf.RoundToInt(value) : value;
            string onUpdate = Get<string>("onupdate", null);
            if (onUpdate != null)
            {
                object target;
                args.TryGetValue("onupdatetarget", out target);
                GameObject receiver = target as GameObject;
                if (receiver == null)
                {
                    receiver = gameObject;
                }
                receiver.SendMessage(onUpdate, sent, SendMessageOptions.DontRequireReceiver);
            }
            return;
        }

        Vector3 v = Vector3.LerpUnclamped(fromVector, toVector, p);
        Transform t = transform;
        switch (kind)
        {
            case Kind.Move:
                if (isLocal)
                {
                    t.localPosition = v;
                }
                else
                {
                    t.position = v;
                }
                break;
            case Kind.Rotate:
                if (isLocal)
                {
                    t.localEulerAngles = v;
                }
                else
                {
                    t.eulerAngles = v;
                }
                break;
            case Kind.Scale:
                t.localScale = v;
                break;
        }
    }

    private float Ease(float p)
    {
        switch (easeType)
        {
            case EaseType.easeInOutQuad:
                return p < 0.5f ? 2f * p * p : 1f - (2f - 2f * p) * (2f - 2f * p) / 2f;
            case EaseType.easeInOutCirc:
                return p < 0.5f
                    ? (1f - Mathf.Sqrt(1f - 4f * p * p)) / 2f
                    : (Mathf.Sqrt(1f - (2f - 2f * p) * (2f - 2f * p)) + 1f) / 2f;
            case EaseType.easeOutBounce:
                return Bounce(p);
            default:
                return p;
        }
    }

    private static float Bounce(float p)
    {
        const float n = 7.5625f;
        const float d = 2.75f;
        if (p < 1f / d)
        {
            return n * p * p;
        }
        if (p < 2f / d)
        {
            p -= 1.5f / d;
            return n * p * p + 0.75f;
        }
        if (p < 2.5f / d)
        {
            p -= 2.25f / d;
            return n * p * p + 0.9375f;
        }
        p -= 2.625f / d;
        return n * p * p + 0.984375f;
    }

    private void Complete()
    {
        finished = true;
        running.Remove(this);
        Callback("oncomplete");
        Destroy(this);
    }

    private void Stop()
    {
        finished = true;
        running.Remove(this);
        Destroy(this);
    }

    /// <summary>
    /// Sends the method named under key (with its keyparams) to its keytarget, or to the tweened object.
    /// </summary>
    private void Callback(string key)
    {
        string method = Get<string>(key, null);
        if (string.IsNullOrEmpty(method))
        {
            return;
        }

        GameObject receiver = null;
        object target;
        if (args.TryGetValue(key + "target", out target))
        {
            receiver = target as GameObject;
        }
        if (receiver == null)
        {
            receiver = gameObject;
        }
        object param;
        args.TryGetValue(key + "params", out param);
        receiver.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
    }

    private void OnDestroy()
    {
        finished = true;
        running.Remove(this);
    }
}
