// Stand-in for DOTween (DG.Tweening): tweens and sequences that really run, frame by frame, driven by
// the Update of a hidden "[DOTween]" object made on first use (and again after Engine.Reset).
// A tween starts moving in the frame after it is made; it takes its start value when it first runs
// (inside a sequence: when the sequence reaches it) and keeps it for its loops. A tween whose target
// is destroyed stops without OnComplete, and so does a sequence holding it. Tweeners ease OutQuad by
// default, sequences Linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;

public delegate void TweenCallback();

public enum Ease { Unset, Linear, OutQuad, OutBack }

public abstract class Tween
{
    const float Epsilon = 1e-5f;      // float sums of frame times may fall just short of the end
    internal float duration;          // of one loop
    internal int loops = 1;           // -1: forever
    internal Ease ease;
    internal TweenCallback onComplete;
    internal bool killed, nestedDone;
    internal int createdFrame;
    internal Sequence owner;
    float position;
    int completedLoops;

    /// <summary>With complete, jumps to the end and calls OnComplete first.</summary>
    public void Kill(bool complete = false)
    {
        if (killed) return;
        if (complete) { Goto(duration); Finish(); }
        else killed = true;
    }

    internal abstract void Goto(float time);     // apply the state at this time of one loop
    internal virtual void Rewind() { }           // a new loop begins
    internal abstract bool TargetGone();
    internal abstract bool Targets(object target);

    internal float Eased(float time) => duration <= 0 ? 1 : DOTween.Evaluate(ease, time / duration);
    internal float FullDuration => loops < 0 ? duration : duration * Math.Max(loops, 1);

    void Finish()
    {
        killed = true;
        onComplete?.Invoke();
    }

    internal void Advance(float dt)
    {
        position += dt;
        while (!killed)
        {
            if (duration > 0 && position < duration - Epsilon) { Goto(position); return; }
            Goto(duration);
            completedLoops++;
            if (duration <= 0 || (loops >= 0 && completedLoops >= Math.Max(loops, 1))) { Finish(); return; }
            position -= duration;
            Rewind();
        }
    }

    // Inside a sequence: local is the time since the sequence reached this tween.
    internal void GotoNested(float local)
    {
        if (nestedDone || killed) return;
        if (local >= FullDuration - Epsilon)
        {
            Goto(duration);
            nestedDone = true;
            onComplete?.Invoke();
            return;
        }
        if (duration > 0) Goto(local - (int)(local / duration) * duration);
    }
}

public sealed class Tweener : Tween
{
    readonly UnityEngine.Object target;
    readonly Func<Action<float>> setup;
    Action<float> apply;

    internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> setup)
    {
        this.target = target;
        this.duration = duration;
        this.setup = setup;
        ease = Ease.OutQuad;
    }

    internal override void Goto(float time)
    {
        if (apply == null) apply = setup();
        apply(Eased(time));
    }

    internal override bool TargetGone() => !target;
    internal override bool Targets(object t) => ReferenceEquals(target, t);
}

public sealed class Sequence : Tween
{
    readonly List<(Tween tween, float at)> items = new List<(Tween, float)>();

    internal Sequence() { ease = Ease.Linear; }

    /// <summary>Adds the tween at the end of the sequence.</summary>
    public Sequence Append(Tween t)
    {
        DOTween.Detach(t);
        t.owner = this;
        items.Add((t, duration));
        duration += t.FullDuration;
        return this;
    }

    internal override void Goto(float time)
    {
        float t = duration <= 0 ? 0 : duration * DOTween.Evaluate(ease, time / duration);
        if (time >= duration) t = duration;
        foreach (var (tween, at) in items)
        {
            if (t < at) break;
            tween.GotoNested(t - at);
        }
    }

    internal override void Rewind()
    {
        foreach (var (tween, _) in items)
        {
            tween.nestedDone = false;
            tween.Rewind();
        }
    }

    internal override bool TargetGone() => items.Exists(i => i.tween.TargetGone());
    internal override bool Targets(object t) => items.Exists(i => i.tween.Targets(t));
}

public static class DOTween
{
    static readonly List<Tween> active = new List<Tween>();
    static TweenDriver driver;
    internal static System.Random rng = new System.Random(7);

    public static Sequence Sequence() => Add(new DG.Tweening.Sequence());

    /// <summary>Kills the tweens on target and the sequences holding them; returns how many.</summary>
    public static int Kill(object target, bool complete = false)
    {
        int n = 0;
        foreach (var t in active.ToArray())
            if (!t.killed && t.owner == null && t.Targets(target)) { t.Kill(complete); n++; }
        return n;
    }

    internal static T Add<T>(T t) where T : Tween
    {
        t.createdFrame = Time.frameCount;
        active.Add(t);
        if (driver == null) driver = new GameObject("[DOTween]").AddComponent<TweenDriver>();
        return t;
    }

    internal static void Detach(Tween t) => active.Remove(t);

    internal static void Update(float dt)
    {
        foreach (var t in active.ToArray())
        {
            if (t.killed || t.owner != null || t.createdFrame >= Time.frameCount) continue;
            if (t.TargetGone()) { t.killed = true; continue; }
            t.Advance(dt);
        }
        active.RemoveAll(t => t.killed || t.owner != null);
    }

    internal static void ResetAll()
    {
        active.Clear();
        driver = null;
        rng = new System.Random(7);
    }

    // Standard easing curves of x in [0, 1]; OutBack overshoots (s = 1.70158).
    internal static float Evaluate(Ease e, float x)
    {
        const float s = 1.70158f, s1 = s + 1;
        switch (e)
        {
            case Ease.Linear: return x;
            case Ease.OutBack: { float u = x - 1; return 1 + s1 * u * u * u + s * u * u; }
            default: return 1 - (1 - x) * (1 - x);   // OutQuad, Unset
        }
    }
}

sealed class TweenDriver : MonoBehaviour
{
    void Update() => DOTween.Update(Time.deltaTime);
}

public static class TweenSettingsExtensions
{
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    /// <summary>-1 loops forever.</summary>
    public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
}

public static class ShortcutExtensions
{
    static Tweener Make(UnityEngine.Object target, float duration, Func<Action<float>> setup) =>
        DOTween.Add(new Tweener(target, duration, setup));

    public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => Make(t, duration, () =>
    {
        var from = t.localScale;
        return k => t.localScale = Vector3.LerpUnclamped(from, endValue, k);
    });

    public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);

    public static Tweener DOMoveY(this Transform t, float endValue, float duration) => Make(t, duration, () =>
    {
        var from = t.position.y;
        return k => { var p = t.position; p.y = Mathf.LerpUnclamped(from, endValue, k); t.position = p; };
    });

    public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) => Make(t, duration, () =>
    {
        var from = t.localPosition.y;
        return k => { var p = t.localPosition; p.y = Mathf.LerpUnclamped(from, endValue, k); t.localPosition = p; };
    });

    /// <summary>To the rotation Euler(endValue), the shortest way.</summary>
    public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) => Make(t, duration, () =>
    {
        var from = t.rotation;
        var to = Quaternion.Euler(endValue);
        return k => t.rotation = Quaternion.SlerpUnclamped(from, to, k);
    });

    /// <summary>Shakes localPosition around where it was: vibrato random offsets of up to strength,
    /// fading out, back to the start at the end. randomness is not modelled.</summary>
    public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10,
        float randomness = 90, bool snapping = false, bool fadeOut = true) => Make(t, duration, () =>
    {
        var from = t.localPosition;
        int n = Math.Max(vibrato, 1) + 1;
        var offsets = new Vector3[n + 1];
        for (int i = 1; i < n; i++)
        {
            var r = DOTween.rng;
            var dir = new Vector3((float)r.NextDouble() * 2 - 1, (float)r.NextDouble() * 2 - 1, (float)r.NextDouble() * 2 - 1).normalized;
            offsets[i] = dir * strength * (fadeOut ? 1 - (float)i / n : 1);
        }
        return k =>
        {
            float x = Mathf.Clamp01(k) * n;
            int i = Math.Min((int)x, n - 1);
            t.localPosition = from + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], x - i);
        };
    });

    public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) => Make(t, duration, () =>
    {
        var from = t.anchoredPosition;
        return k => t.anchoredPosition = Vector2.LerpUnclamped(from, endValue, k);
    });

    /// <summary>Kills the tweens on this target and the sequences holding them; returns how many.</summary>
    public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
}
