// Stand-in for LeanTween (LeanTween, LTDescr, LeanTweenType; third-party tweening library), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeOutQuad, easeInQuad, easeInOutQuad, easeOutCirc, easeOutExpo, easeShake, clamp, once }

public class LTDescr
{
    internal enum Kind { Value, Delayed, Move, MoveLocal, MoveLocalY, Scale, ScaleX, ScaleY, Rotate, RotateZ, RotateAround, Color, Alpha }
    internal enum Loop { None, Once, Clamp, PingPong }

    internal Kind kind;
    internal GameObject go;
    internal bool hasTarget, started, done, reversed, useUnscaled;
    internal float time, passed, delay;
    internal Vector3 from, to;
    internal UnityEngine.Color fromColor, toColor;
    internal SpriteRenderer sprite;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Loop loop = Loop.None;
    internal int runsLeft = 1;
    internal bool repeatSet;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setUseEstimatedTime(bool useEstimatedTime) { useUnscaled = useEstimatedTime; return this; }
    public LTDescr setRepeat(int repeat) { runsLeft = repeat == 0 ? 1 : repeat; repeatSet = true; if (loop == Loop.None) loop = Loop.Clamp; return this; }
    public LTDescr setLoopPingPong() { loop = Loop.PingPong; if (!repeatSet) runsLeft = -1; return this; }
    public LTDescr setLoopClamp() { loop = Loop.Clamp; if (!repeatSet) runsLeft = -1; return this; }
    public LTDescr setLoopOnce() { loop = Loop.Once; runsLeft = 1; return this; }
}

public class LeanTween : MonoBehaviour
{
    /// <summary>
    /// The list grows without bound, while LeanTween itself keeps tweens in a fixed number of slots
    /// (400 unless init sets another size) and reports an error when all of them are in use.
    /// </summary>
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    // The number of tweens running (the game reads it as a measure of load).
    public static int maxSearch { get { return tweens.Count; } }
    internal static void EngineReset() { tweens.Clear(); }

    static LTDescr Add(LTDescr.Kind kind, GameObject go, float time)
    {
        LTDescr d = new LTDescr();
        d.kind = kind; d.go = go; d.hasTarget = (object)go != null; d.time = time;
        tweens.Add(d);
        return d;
    }

    static LTDescr To(LTDescr.Kind kind, GameObject go, Vector3 to, float time)
    {
        LTDescr d = Add(kind, go, time);
        d.to = to;
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Value, gameObject, time);
        d.from = new Vector3(from, 0f, 0f); d.to = new Vector3(to, 0f, 0f); d.onUpdate = callOnUpdate;
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback) { return delayedCall(null, delayTime, callback); }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr d = Add(LTDescr.Kind.Delayed, gameObject, delayTime);
        d.onComplete = callback;
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return To(LTDescr.Kind.Move, gameObject, to, time); }
    public static LTDescr move(GameObject gameObject, Vector2 to, float time) { return To(LTDescr.Kind.Move, gameObject, new Vector3(to.x, to.y, gameObject.transform.position.z), time); }
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return To(LTDescr.Kind.MoveLocal, gameObject, to, time); }
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return To(LTDescr.Kind.MoveLocalY, gameObject, new Vector3(0f, to, 0f), time); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return To(LTDescr.Kind.Scale, gameObject, to, time); }
    public static LTDescr scaleX(GameObject gameObject, float to, float time) { return To(LTDescr.Kind.ScaleX, gameObject, new Vector3(to, 0f, 0f), time); }
    public static LTDescr scaleY(GameObject gameObject, float to, float time) { return To(LTDescr.Kind.ScaleY, gameObject, new Vector3(0f, to, 0f), time); }
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) { return To(LTDescr.Kind.Rotate, gameObject, to, time); }
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return To(LTDescr.Kind.RotateZ, gameObject, new Vector3(0f, 0f, to), time); }
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time) { return To(LTDescr.Kind.RotateAround, gameObject, axis * add, time); }

    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Color, gameObject, time);
        d.toColor = to;
        return d;
    }

    public static LTDescr alpha(GameObject gameObject, float to, float time) { return To(LTDescr.Kind.Alpha, gameObject, new Vector3(to, 0f, 0f), time); }

    // Stops the GameObject's tweens without calling their on-complete.
    public static void cancel(GameObject gameObject)
    {
        for (int i = tweens.Count - 1; i >= 0; i--)
            if (tweens[i].hasTarget && ReferenceEquals(tweens[i].go, gameObject)) { tweens[i].done = true; tweens.RemoveAt(i); }
    }

    public static bool isTweening(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
            if (d.hasTarget && !d.done && ReferenceEquals(d.go, gameObject)) return true;
        return false;
    }

    // Driver hook (not LeanTween API): the frame loop calls this once a frame, after LateUpdate.
    internal static void EngineUpdate(float dt, float unscaledDt)
    {
        // LeanTween itself steps its tweens from its own MonoBehaviour's Update, so there they
        // move before LateUpdate rather than after it as here.
        LTDescr[] now = tweens.ToArray();
        foreach (LTDescr d in now)
        {
            if (d.done) continue;
            if (d.hasTarget && d.go == null) { Finish(d); continue; }
            try { Step(d, d.useUnscaled ? unscaledDt : dt); }
            catch (Exception e) { Finish(d); Console.WriteLine("Exception in a LeanTween callback: " + e); }
        }
    }

    static void Finish(LTDescr d)
    {
        d.done = true;
        tweens.Remove(d);
    }

    static void Step(LTDescr d, float dt)
    {
        if (d.delay > 0f)
        {
            d.delay -= dt;
            if (d.delay > 0f) return;
            dt = -d.delay;
            d.delay = 0f;
        }
        if (!d.started) { d.started = true; Begin(d); }
        d.passed += dt;
        float t = d.time > 0f ? Math.Min(d.passed / d.time, 1f) : 1f;
        Apply(d, Ease(d.ease, d.reversed ? 1f - t : t));
        if (t < 1f) return;
        if (d.loop != LTDescr.Loop.None && d.loop != LTDescr.Loop.Once && (d.runsLeft < 0 || --d.runsLeft > 0))
        {
            d.passed = d.time > 0f ? d.passed - d.time : 0f;
            if (d.loop == LTDescr.Loop.PingPong) d.reversed = !d.reversed;
            return;
        }
        Finish(d);
        if (d.onComplete != null) d.onComplete();
    }

    // Takes the starting values when the tween starts (after its delay).
    static void Begin(LTDescr d)
    {
        if (!d.hasTarget || d.kind == LTDescr.Kind.Value) return;
        Transform tr = d.go.transform;
        switch (d.kind)
        {
            case LTDescr.Kind.Move: d.from = tr.position; break;
            case LTDescr.Kind.MoveLocal: case LTDescr.Kind.MoveLocalY: d.from = tr.localPosition; break;
            case LTDescr.Kind.Scale: case LTDescr.Kind.ScaleX: case LTDescr.Kind.ScaleY: d.from = tr.localScale; break;
            case LTDescr.Kind.Rotate: case LTDescr.Kind.RotateZ: case LTDescr.Kind.RotateAround: d.from = tr.eulerAngles; break;
            case LTDescr.Kind.Color: case LTDescr.Kind.Alpha:
                d.sprite = d.go.GetComponent<SpriteRenderer>();
                if (d.sprite != null) d.fromColor = d.sprite.color;
                if (d.kind == LTDescr.Kind.Alpha) { d.toColor = d.fromColor; d.toColor.a = d.to.x; }
                break;
        }
    }

    static float Lerp(float a, float b, float e) { return a + (b - a) * e; }

    static void Apply(LTDescr d, float e)
    {
        if (d.kind == LTDescr.Kind.Value) { if (d.onUpdate != null) d.onUpdate(Lerp(d.from.x, d.to.x, e)); return; }
        if (d.kind == LTDescr.Kind.Delayed) return;
        Transform tr = d.go.transform;
        Vector3 v;
        switch (d.kind)
        {
            case LTDescr.Kind.Move: tr.position = d.from + (d.to - d.from) * e; break;
            case LTDescr.Kind.MoveLocal: tr.localPosition = d.from + (d.to - d.from) * e; break;
            case LTDescr.Kind.MoveLocalY: v = tr.localPosition; v.y = Lerp(d.from.y, d.to.y, e); tr.localPosition = v; break;
            case LTDescr.Kind.Scale: tr.localScale = d.from + (d.to - d.from) * e; break;
            case LTDescr.Kind.ScaleX: v = tr.localScale; v.x = Lerp(d.from.x, d.to.x, e); tr.localScale = v; break;
            case LTDescr.Kind.ScaleY: v = tr.localScale; v.y = Lerp(d.from.y, d.to.y, e); tr.localScale = v; break;
            case LTDescr.Kind.Rotate: tr.eulerAngles = d.from + (d.to - d.from) * e; break;
            case LTDescr.Kind.RotateZ: v = tr.eulerAngles; v.z = Lerp(d.from.z, d.to.z, e); tr.eulerAngles = v; break;
            case LTDescr.Kind.RotateAround: tr.eulerAngles = d.from + d.to * e; break;
            case LTDescr.Kind.Color: case LTDescr.Kind.Alpha:
                if (d.sprite == null) break;
                Color a = d.fromColor, b = d.toColor;
                d.sprite.color = new Color(Lerp(a.r, b.r, e), Lerp(a.g, b.g, e), Lerp(a.b, b.b, e), Lerp(a.a, b.a, e));
                break;
        }
    }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeOutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2.0, -10.0 * t);
            case LeanTweenType.easeShake: return (float)Math.Sin(2.0 * Math.PI * t); // out to 1, back through -1, ends where it began
            default: return t; // linear; clamp and once (loop kinds passed to setEase) run linearly
        }
    }
}
