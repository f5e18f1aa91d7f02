// Stand-in for More Effective Coroutines (MovementEffects): coroutines of IEnumerator<float>, driven by
// the Update of a hidden "[Timing]" object made on first use (and again after Engine.Reset).
// A coroutine runs at once up to its first yield. The yielded value is the game time to resume at
// (Timing.WaitForSeconds gives Time.time + s); a value at or below the current time resumes next frame.
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects;

public static class Timing
{
    sealed class Routine
    {
        public IEnumerator<float> e;
        public float resumeAt;
        public int lastFrame;
        public bool killed;
    }

    static readonly List<Routine> routines = new List<Routine>();
    static TimingDriver driver;

    /// <summary>Returns the coroutine itself, as the handle for KillCoroutines.</summary>
    public static IEnumerator<float> RunCoroutine(IEnumerator<float> coroutine)
    {
        if (coroutine == null) return null;
        if (driver == null) driver = new GameObject("[Timing]").AddComponent<TimingDriver>();
        var r = new Routine { e = coroutine };
        routines.Add(r);
        Step(r);
        return coroutine;
    }

    public static float WaitForSeconds(float waitTime) => Time.time + waitTime;

    /// <summary>Stops the coroutine of this handle (null is fine); returns how many were stopped.</summary>
    public static int KillCoroutines(IEnumerator<float> handle)
    {
        if (handle == null) return 0;
        int n = 0;
        foreach (var r in routines)
            if (r.e == handle && !r.killed) { r.killed = true; n++; }
        routines.RemoveAll(r => r.killed);
        return n;
    }

    public static int KillCoroutines()
    {
        foreach (var r in routines) r.killed = true;
        int n = routines.Count;
        routines.Clear();
        return n;
    }

    static void Step(Routine r)
    {
        r.lastFrame = Time.frameCount;
        bool more;
        try { more = r.e.MoveNext(); }
        catch { r.killed = true; routines.Remove(r); throw; }
        if (!more || r.killed) { r.killed = true; routines.Remove(r); return; }
        r.resumeAt = r.e.Current;
    }

    internal static void Update()
    {
        foreach (var r in routines.ToArray())
            if (!r.killed && r.lastFrame < Time.frameCount && !(Time.time < r.resumeAt - Engine.TimeEpsilon)) Step(r);
    }

    internal static void ResetAll()
    {
        KillCoroutines();
        driver = null;
    }
}

sealed class TimingDriver : MonoBehaviour
{
    void Update() => Timing.Update();
}
