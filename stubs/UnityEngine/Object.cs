// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour.
// Objects live in Engine's static registry; messages are sent by Engine (see Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    static int nextId;
    readonly int id = ++nextId;
    string objName = "";
    internal bool destroyed;

    public virtual string name { get => objName; set => objName = value; }
    public int GetInstanceID() => id;

    static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
    /// <summary>A destroyed object counts as null, as in Unity.</summary>
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    // By reference, so collections keep telling destroyed objects apart.
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => id;
    public override string ToString() => name + " (" + GetType().Name + ")";

    /// <summary>At the end of the frame, or t seconds later.</summary>
    public static void Destroy(Object obj, float t = 0) { if (obj) Engine.QueueDestroy(obj, t); }
    public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }

    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static Object Instantiate(Object original) => Engine.Clone(original);

    /// <summary>Components of T on active scene objects (prefab templates are not in the scene).</summary>
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var result = new List<T>();
        foreach (var go in Engine.LiveObjects())
        {
            if (!go.activeInHierarchy) continue;
            if (go is T g) result.Add(g);
            foreach (var c in go.components)
                if (c is T t && !c.destroyed) result.Add(t);
        }
        return result.ToArray();
    }

    public static T FindObjectOfType<T>() where T : Object
    {
        var all = FindObjectsOfType<T>();
        return all.Length > 0 ? all[0] : null;
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool template;   // part of a loaded prefab: outside the scene, gets no messages
    internal bool active = true;
    internal bool dying;
    public int layer;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        template = Engine.buildingTemplate;
        Attach(new Transform());
        if (!template) Engine.objects.Add(this);
        foreach (var t in components) AddComponent(t);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    public bool activeInHierarchy => !template && !destroyed && active &&
        (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value) return;
        active = value;
        Engine.Refresh(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        var c = AddInternal(type);
        Engine.Refresh(this);
        return c;
    }

    internal Component AddInternal(Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWithRect();
            return transform;
        }
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (!template) Engine.Register(c);
        return c;
    }

    internal void Attach(Component c)
    {
        c.go = this;
        components.Add(c);
    }

    public T GetComponent<T>()
    {
        foreach (var c in components) if (c is T t) return t;
        return default;
    }

    public Component GetComponent(Type type)
    {
        foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
        return null;
    }

    /// <summary>Self first, then the children depth-first.</summary>
    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list, true);
        return list.Count > 0 ? list[0] : default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list, false);
        return list.ToArray();
    }

    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
    {
        result.Clear();
        Collect(this, includeInactive, result, false);
    }

    static bool Collect<T>(GameObject go, bool includeInactive, List<T> result, bool firstOnly)
    {
        // Within a prefab template the activeSelf chain counts (templates are never active in the scene).
        if (!includeInactive && !(go.template ? go.active : go.activeInHierarchy)) return false;
        foreach (var c in go.components)
            if (c is T t)
            {
                result.Add(t);
                if (firstOnly) return true;
            }
        foreach (var child in go.transform.children)
            if (Collect(child.gameObject, includeInactive, result, firstOnly) && firstOnly) return true;
        return false;
    }
}

public class Component : Object
{
    internal GameObject go;

    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public override string name { get => go?.name; set { if (go != null) go.name = value; } }

    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => go.GetComponentsInChildren(includeInactive, result);
}

public class Behaviour : Component
{
    internal bool isEnabled = true;

    /// <summary>Toggling it on an active object calls OnEnable / OnDisable.</summary>
    public bool enabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value) return;
            isEnabled = value;
            if (this is MonoBehaviour mb) Engine.Reconcile(mb);
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, onEnabled, started;
    internal Engine.Messages msgs;
    internal readonly List<Coroutine> routines = new List<Coroutine>();
    internal readonly List<(string method, float time, int frame)> invokes = new List<(string, float, int)>();

    /// <summary>Runs at once up to the first yield; then null waits a frame, WaitForSeconds its time,
    /// a nested IEnumerator runs inside, a Coroutine waits until that one ends.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var co = new Coroutine(this, routine);
        if (destroyed || !go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because '" + name + "' is inactive");
            co.done = true;
            return co;
        }
        routines.Add(co);
        co.Step();
        return co;
    }

    public void Invoke(string methodName, float time) =>
        invokes.Add((methodName, Time.time + time, Time.frameCount));
}

public sealed class Coroutine
{
    internal readonly MonoBehaviour owner;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    float waitUntil;
    int resumeFrame;
    Coroutine waitFor;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        stack.Push(routine);
    }

    internal bool Ready => !done && Time.frameCount >= resumeFrame && Time.time >= waitUntil - Engine.TimeEpsilon &&
                           (waitFor == null || waitFor.done);

    internal void Step()
    {
        waitFor = null;
        waitUntil = 0;
        while (!done)
        {
            var top = stack.Peek();
            bool more;
            // An exception from the routine ends this coroutine and is rethrown to whoever called
            // Step, which includes the caller of StartCoroutine, whereas Unity logs the exception
            // and stops only that coroutine.
            try { more = top.MoveNext(); }
            catch { done = true; owner.routines.Remove(this); throw; }
            if (!more)
            {
                stack.Pop();
                if (stack.Count == 0) { done = true; owner.routines.Remove(this); }
                continue;
            }
            var y = top.Current;
            if (y is IEnumerator nested) { stack.Push(nested); continue; }
            if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
            else if (y is Coroutine c) waitFor = c;
            resumeFrame = Time.frameCount + 1;
            return;
        }
    }
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}
