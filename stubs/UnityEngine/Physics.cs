// Stand-in for the Unity engine (UnityEngine): plain physics. Every Collider is a unit box at its
// transform's position; nothing moves by itself (no gravity, no velocity integration).
using System.Collections.Generic;

namespace UnityEngine;

public class Collider : Component
{
    public bool enabled { get; set; } = true;
}

public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

/// <summary>Holds values only; position and rotation are its transform's.</summary>
public class Rigidbody : Component
{
    public Vector3 velocity, angularVelocity;
    public bool isKinematic;
    /// <summary>Off: its object's colliders take part in no trigger message.</summary>
    public bool detectCollisions = true;

    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
    {
        // unit mass: Force and Acceleration act for one frame, Impulse and VelocityChange at once
        angularVelocity += mode == ForceMode.Force || mode == ForceMode.Acceleration ? torque * Time.deltaTime : torque;
    }
}

public static class Physics
{
    static HashSet<(int, int)> overlapping = new HashSet<(int, int)>();

    static bool Usable(Collider c) => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy;

    /// <summary>Enabled colliders of active scene objects whose position lies in the box (edges included).</summary>
    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
    {
        var result = new List<Collider>();
        foreach (var c in Engine.colliders)
        {
            if (c.destroyed) continue;
            var d = c.transform.position - center;
            if (Mathf.Abs(d.x) <= halfExtents.x && Mathf.Abs(d.y) <= halfExtents.y && Mathf.Abs(d.z) <= halfExtents.z && Usable(c))
                result.Add(c);
        }
        return result.ToArray();
    }

    // Once a frame, after LateUpdate: a pair (a collider whose object has a Rigidbody, another collider
    // on another object) that begins to overlap (|dx|, |dy|, |dz| all under 1) gets OnTriggerEnter on
    // both objects' behaviours, each with the other's collider.
    internal static void Step()
    {
        Engine.colliders.RemoveAll(c => c.destroyed);
        var live = new List<(Collider c, Vector3 p, bool body)>();
        foreach (var c in Engine.colliders)
        {
            if (!Usable(c)) continue;
            var rb = c.GetComponent<Rigidbody>();
            if (rb != null && !rb.detectCollisions) continue;
            live.Add((c, c.transform.position, rb != null));
        }
        var now = new HashSet<(int, int)>();
        var enter = new List<(Collider, Collider)>();
        for (int i = 0; i < live.Count; i++)
        {
            if (!live[i].body) continue;
            for (int j = 0; j < live.Count; j++)
            {
                var (a, pa, _) = live[i];
                var (b, pb, _) = live[j];
                if (i == j || ReferenceEquals(a.gameObject, b.gameObject)) continue;
                var d = pa - pb;
                if (Mathf.Abs(d.x) >= 1 || Mathf.Abs(d.y) >= 1 || Mathf.Abs(d.z) >= 1) continue;
                int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                var key = ia < ib ? (ia, ib) : (ib, ia);
                if (now.Add(key) && !overlapping.Contains(key)) enter.Add((a, b));
            }
        }
        overlapping = now;
        foreach (var (a, b) in enter)
        {
            if (a && b) Engine.SendTrigger(a.gameObject, b);
            if (a && b) Engine.SendTrigger(b.gameObject, a);
        }
    }

    internal static void ResetState() => overlapping.Clear();
}
