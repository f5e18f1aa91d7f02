// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform.
// Local values are the truth; world values are cached and pushed down the tree on every change.
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World, Self }

public class Transform : Component
{
    Vector3 lp, ls = Vector3.one, wp, wsc = Vector3.one;
    Quaternion lr = Quaternion.identity, wr = Quaternion.identity;
    Transform par;
    internal readonly List<Transform> children = new List<Transform>();

    internal Transform() { }

    public Transform parent { get => par; set => SetParent(value, true); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Vector3 localPosition { get => lp; set { lp = value; Changed(); } }
    public Quaternion localRotation { get => lr; set { lr = Norm(value); Changed(); } }
    public Vector3 localScale { get => ls; set { ls = value; Changed(); } }

    public Vector3 position
    {
        get => wp;
        set { lp = par == null ? value : par.InverseTransformPoint(value); Changed(); }
    }
    public Quaternion rotation
    {
        get => wr;
        set { lr = Norm(par == null ? value : Quaternion.Inverse(par.wr) * value); Changed(); }
    }

    /// <summary>Setting it turns the transform to look along the value.</summary>
    public Vector3 forward { get => wr * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => wr * Vector3.right;
    public Vector3 up => wr * Vector3.up;

    public Vector3 TransformPoint(Vector3 p) => wp + wr * Vector3.Scale(wsc, p);
    public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(wr) * (p - wp), wsc);

    public void SetParent(Transform parent) => SetParent(parent, true);
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (!parent) parent = null;
        if (ReferenceEquals(parent, par)) return;
        for (var t = parent; t != null; t = t.par)
            if (t == this) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
        Vector3 pos = wp, scale = wsc;
        Quaternion rot = wr;
        par?.children.Remove(this);
        par = parent;
        parent?.children.Add(this);
        if (worldPositionStays)
        {
            lp = parent == null ? pos : parent.InverseTransformPoint(pos);
            lr = Norm(parent == null ? rot : Quaternion.Inverse(parent.wr) * rot);
            ls = parent == null ? scale : Div(scale, parent.wsc);
        }
        Changed();
        Engine.Refresh(gameObject);
    }

    /// <summary>A direct child by name (or a path "a/b"), else null.</summary>
    public Transform Find(string name)
    {
        var t = this;
        foreach (var part in name.Split('/'))
        {
            Transform found = null;
            foreach (var c in t.children)
                if (c.name == part) { found = c; break; }
            if (found == null) return null;
            t = found;
        }
        return t;
    }

    public Transform FindChild(string name) => Find(name);

    /// <summary>By default about the local axis (Space.Self), as in Unity.</summary>
    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
    {
        var q = Quaternion.AngleAxis(angle, axis);
        if (relativeTo == Space.Self) localRotation = lr * q;
        else rotation = q * wr;
    }

    internal void CopyLocal(Transform src)
    {
        lp = src.lp; lr = src.lr; ls = src.ls;
        Changed();
    }

    internal void SetWorldAsRoot(Transform src)
    {
        lp = src.wp; lr = src.wr; ls = src.wsc;
        Changed();
    }

    internal void AttachRaw(Transform parent)
    {
        par = parent;
        parent.children.Add(this);
        Changed();
    }

    internal void DetachFromParent()
    {
        par?.children.Remove(this);
        par = null;
    }

    internal void ReplaceWithRect()
    {
        Transform rt = new RectTransform();
        rt.go = go; rt.lp = lp; rt.lr = lr; rt.ls = ls; rt.par = par;
        if (par != null) par.children[par.children.IndexOf(this)] = rt;
        rt.children.AddRange(children);
        foreach (var c in children) c.par = rt;
        children.Clear();
        go.components[0] = rt;
        destroyed = true;
        rt.Changed();
    }

    /// <summary>
    /// World scale multiplies per axis and ignores rotation, so a rotated child of a non-uniformly
    /// scaled parent gets no shear, and its points differ from Unity's full matrix.
    /// </summary>
    void Changed()
    {
        if (par == null) { wp = lp; wr = lr; wsc = ls; }
        else { wp = par.TransformPoint(lp); wr = par.wr * lr; wsc = Vector3.Scale(par.wsc, ls); }
        foreach (var c in children) c.Changed();
    }

    static Quaternion Norm(Quaternion q)
    {
        float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return m < 1e-8f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }

    static float Div(float a, float b) => Mathf.Abs(b) < 1e-8f ? 0 : a / b;
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
}

/// <summary>anchoredPosition is the x and y of localPosition here (no anchors are modelled).</summary>
public sealed class RectTransform : Transform
{
    internal RectTransform() { }

    public Vector2 anchoredPosition
    {
        get => localPosition;
        set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
}
