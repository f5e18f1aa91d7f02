// Stand-in for the Unity engine (UnityEngine): the frame loop, the registry of live objects, message
// sending, destruction and Instantiate. Engine is the host's handle (not Unity API):
//   Engine.Step(frames)  runs frames of Time.deltaTime (1/30 s) each;
//   Engine.Reset()       destroys every scene object and clears all static state of the stand-ins;
//   Engine.ResourcesRoot the folder Resources.Load and I2 read from.
// A frame: Time advances; Start for behaviours not started yet; Update; Invoke calls and coroutines;
// LateUpdate; trigger messages; OnRenderObject and OnRenderImage (when an enabled camera exists); OnGUI;
// then the destructions that are due (OnDisable, OnDestroy, removal).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine;

public static class Time
{
    /// <summary>Fixed: 1/30 s a frame.</summary>
    public static float deltaTime => Engine.DeltaTime;
    public static float time { get; internal set; }
    public static int frameCount { get; internal set; }
}

public static class Engine
{
    public const float DeltaTime = 1f / 30f;
    internal const float TimeEpsilon = 1e-4f;

    static string resourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
    /// <summary>Where Resources.Load and I2Languages.csv are read from.</summary>
    public static string ResourcesRoot
    {
        get => resourcesRoot;
        set { resourcesRoot = value; Resources.ClearCache(); I2.Loc.LocalizationManager.Unload(); }
    }

    internal static bool buildingTemplate;
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Collider> colliders = new List<Collider>();
    internal static readonly List<Camera> cameras = new List<Camera>();
    static readonly List<(Object obj, float time)> pending = new List<(Object, float)>();
    static bool stepping;

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) StepOne();
    }

    static void StepOne()
    {
        if (stepping) throw new InvalidOperationException("Engine.Step called from inside a frame");
        stepping = true;
        try
        {
            Time.frameCount++;
            Time.time = (float)(Time.frameCount / 30.0);
            GUI.labels.Clear();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            var snap = behaviours.ToArray();
            foreach (var b in snap)
                if (Live(b) && !b.started) { b.started = true; Send(b, M(b).start); }
            foreach (var b in snap)
                if (M(b).update != null && Live(b) && b.started) Send(b, M(b).update);
            foreach (var b in snap)
                if ((b.invokes.Count > 0 || b.routines.Count > 0) && !b.destroyed && b.go.activeInHierarchy) RunTimers(b);
            foreach (var b in snap)
                if (M(b).lateUpdate != null && Live(b) && b.started) Send(b, M(b).lateUpdate);
            // Triggers are processed once a frame, after LateUpdate, in this stub; Unity handles
            // physics and OnTriggerEnter in its fixed-timestep loop, before Update.
            Physics.Step();
            if (Camera.main != null)
            {
                foreach (var b in snap)
                    if (M(b).onRenderObject != null && Live(b)) Send(b, M(b).onRenderObject);
                // OnRenderImage receives two newly made screen-sized textures every frame here,
                // not the camera's rendered image that Unity passes in.
                RenderTexture src = new RenderTexture(Screen.width, Screen.height, 24), dst = new RenderTexture(Screen.width, Screen.height, 24);
                foreach (var cam in cameras.ToArray())
                    if (!cam.destroyed && cam.enabled && cam.gameObject.activeInHierarchy)
                        foreach (var c in cam.gameObject.components.ToArray())
                            if (c is MonoBehaviour b && Live(b) && M(b).onRenderImage != null) Send(b, M(b).onRenderImage, src, dst);
            }
            foreach (var b in snap)
                if (M(b).onGUI != null && Live(b)) Send(b, M(b).onGUI);
            ProcessDestroys();
        }
        finally { stepping = false; }
    }

    /// <summary>Destroys every scene object and clears the stand-ins' static state, for a new scene.</summary>
    public static void Reset()
    {
        if (stepping) throw new InvalidOperationException("Engine.Reset called from inside a frame");
        try
        {
            for (int pass = 0; pass < 5; pass++)
            {
                var roots = objects.FindAll(o => !o.destroyed && o.transform.parent == null);
                if (roots.Count == 0) break;
                foreach (var r in roots) DestroyNow(r);
            }
        }
        finally
        {
            foreach (var o in objects)
            {
                o.destroyed = true;
                foreach (var c in o.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); colliders.Clear(); cameras.Clear(); pending.Clear();
            Time.time = 0; Time.frameCount = 0;
            // PlayerPrefs are wiped here, while Unity keeps them on disk across scene loads.
            Physics.ResetState(); GUI.labels.Clear(); PlayerPrefs.DeleteAll(); LayerMask.ResetNames();
            // The screen size is fixed at 1080 by 1920 here; Unity reports the real display or
            // window size.
            Screen.width = 1080; Screen.height = 1920;
            Resources.ClearCache();
            DG.Tweening.DOTween.ResetAll();
            MovementEffects.Timing.ResetAll();
            I2.Loc.LocalizationManager.ResetAll();
        }
    }

    internal static List<GameObject> LiveObjects()
    {
        objects.RemoveAll(o => o.destroyed);
        return objects;
    }

    internal static void Register(Component c)
    {
        if (c is MonoBehaviour mb) { mb.msgs = M(mb); behaviours.Add(mb); }
        else if (c is Collider col) colliders.Add(col);
        else if (c is Camera cam) cameras.Add(cam);
    }

    static bool Live(MonoBehaviour b) => !b.destroyed && b.onEnabled;

    // ---- messages ----

    internal sealed class Messages
    {
        public MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy,
            onTriggerEnter, onRenderObject, onRenderImage, onGUI;
    }

    static readonly Dictionary<Type, Messages> tables = new Dictionary<Type, Messages>();
    static readonly Dictionary<(Type, string), MethodInfo> named = new Dictionary<(Type, string), MethodInfo>();
    static readonly object[] noArgs = new object[0];

    internal static Messages M(MonoBehaviour b) => b.msgs ?? (b.msgs = TableOf(b.GetType()));

    static Messages TableOf(Type t)
    {
        if (tables.TryGetValue(t, out var m)) return m;
        m = new Messages
        {
            awake = Find(t, "Awake", 0), onEnable = Find(t, "OnEnable", 0), start = Find(t, "Start", 0),
            update = Find(t, "Update", 0), lateUpdate = Find(t, "LateUpdate", 0), onDisable = Find(t, "OnDisable", 0),
            onDestroy = Find(t, "OnDestroy", 0), onTriggerEnter = Find(t, "OnTriggerEnter", 1),
            onRenderObject = Find(t, "OnRenderObject", 0), onRenderImage = Find(t, "OnRenderImage", 2), onGUI = Find(t, "OnGUI", 0),
        };
        return tables[t] = m;
    }

    /// <summary>Public or private, in the class or a base class; the most derived one wins.</summary>
    static MethodInfo Find(Type t, string name, int argc)
    {
        for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) return m;
        return null;
    }

    /// <summary>Exceptions thrown by the message propagate unwrapped.</summary>
    static void Send(MonoBehaviour b, MethodInfo m, params object[] args)
    {
        if (m == null) return;
        // Unity logs an exception thrown by a message and goes on with the other behaviours. Here
        // it leaves Engine.Step, so the rest of that frame, destructions included, does not run.
        var r = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? noArgs : args, null);
        if (r is IEnumerator e) b.StartCoroutine(e);
    }

    internal static void SendTrigger(GameObject go, Collider other)
    {
        foreach (var c in go.components.ToArray())
            if (c is MonoBehaviour b && !b.destroyed && b.awoken && M(b).onTriggerEnter != null) Send(b, M(b).onTriggerEnter, other);
    }

    static void RunTimers(MonoBehaviour b)
    {
        foreach (var inv in b.invokes.ToArray())
        {
            if (b.destroyed || !b.go.activeInHierarchy) return;
            if (Time.frameCount <= inv.frame || Time.time < inv.time - TimeEpsilon) continue;
            b.invokes.Remove(inv);
            var key = (b.GetType(), inv.method);
            if (!named.TryGetValue(key, out var m)) named[key] = m = Find(b.GetType(), inv.method, 0);
            if (m == null) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + inv.method + " couldn't be called.");
            else Send(b, m);
        }
        foreach (var co in b.routines.ToArray())
        {
            if (b.destroyed || !b.go.activeInHierarchy) return;
            if (co.Ready) co.Step();
        }
    }

    // ---- lifecycle ----

    /// <summary>Brings every behaviour under go in line with its object's state (Awake, OnEnable, OnDisable).</summary>
    internal static void Refresh(GameObject go)
    {
        if (go.template || go.destroyed) return;
        foreach (var c in go.components.ToArray())
            if (c is MonoBehaviour mb) Reconcile(mb);
        foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
    }

    internal static void Reconcile(MonoBehaviour b)
    {
        if (b.destroyed || b.go == null || b.go.template) return;
        bool active = b.go.activeInHierarchy;
        if (!active)
        {
            foreach (var co in b.routines) co.done = true;
            b.routines.Clear();
            b.invokes.Clear();
        }
        if (active && !b.awoken)
        {
            b.awoken = true;
            Send(b, M(b).awake);
            if (b.destroyed) return;
            active = b.go.activeInHierarchy;
        }
        bool want = active && b.isEnabled;
        if (want && !b.onEnabled) { b.onEnabled = true; Send(b, M(b).onEnable); }
        else if (!want && b.onEnabled) { b.onEnabled = false; Send(b, M(b).onDisable); }
    }

    internal static void QueueDestroy(Object obj, float t) => pending.Add((obj, Time.time + t));

    static void ProcessDestroys()
    {
        for (int pass = 0; pass < 100; pass++)
        {
            var due = pending.FindAll(p => p.time <= Time.time + TimeEpsilon);
            if (due.Count == 0) return;
            pending.RemoveAll(p => p.time <= Time.time + TimeEpsilon);
            foreach (var p in due)
                if (p.obj) DestroyNow(p.obj);
        }
    }

    internal static void DestroyNow(Object obj)
    {
        if (obj is GameObject g)
        {
            if (g.dying || g.destroyed) return;
            var all = new List<GameObject>();
            Subtree(g, all);
            foreach (var o in all) o.dying = true;
            foreach (var o in all)
                foreach (var c in o.components.ToArray())
                    if (c is MonoBehaviour mb) Kill(mb);
            g.transform.DetachFromParent();
            foreach (var o in all)
            {
                o.destroyed = true;
                foreach (var c in o.components) c.destroyed = true;
            }
        }
        else if (obj is Transform)
            Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
        else if (obj is Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) Kill(mb);
            c.destroyed = true;
            c.go.components.Remove(c);
        }
        else obj.destroyed = true;
    }

    static void Subtree(GameObject g, List<GameObject> all)
    {
        all.Add(g);
        foreach (var t in g.transform.children) Subtree(t.gameObject, all);
    }

    static void Kill(MonoBehaviour mb)
    {
        if (mb.destroyed) return;
        foreach (var co in mb.routines) co.done = true;
        mb.routines.Clear();
        mb.invokes.Clear();
        if (mb.onEnabled) { mb.onEnabled = false; Send(mb, M(mb).onDisable); }
        if (mb.awoken) { mb.awoken = false; Send(mb, M(mb).onDestroy); }
    }

    // ---- Instantiate ----

    internal static Object Clone(Object original)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is Material mat) return new Material(mat);
        var srcGo = original as GameObject ?? (original as Component)?.gameObject
                    ?? throw new NotSupportedException("Instantiate of " + original.GetType().Name);
        var map = new Dictionary<Object, Object>();
        var root = CloneTree(srcGo, map);
        root.name = srcGo.name + "(Clone)";
        root.transform.SetWorldAsRoot(srcGo.transform);
        foreach (var kv in map)
            if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
        Refresh(root);
        return map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var go = new GameObject(src.name) { layer = src.layer, active = src.active };
        if (src.transform is RectTransform) go.transform.ReplaceWithRect();
        map[src] = go;
        map[src.transform] = go.transform;
        go.transform.CopyLocal(src.transform);
        foreach (var c in src.components.ToArray())
            if (!(c is Transform) && !c.destroyed) map[c] = go.AddInternal(c.GetType());
        foreach (var child in src.transform.children.ToArray())
            if (!child.gameObject.destroyed) CloneTree(child.gameObject, map).transform.AttachRaw(go.transform);
        return go;
    }

    static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

    // Copied: value types, strings, Object references (remapped into the clone), arrays and Lists of
    // those (new containers). Delegates, [NonSerialized] and readonly fields, and other reference types
    // (dictionaries, plain classes) keep what the new instance's constructor made, as Unity would.
    static List<FieldInfo> FieldsOf(Type type)
    {
        if (fieldCache.TryGetValue(type, out var list)) return list;
        list = new List<FieldInfo>();
        for (var t = type; t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ft = f.FieldType;
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(ft)) continue;
                // Private fields are copied too, while Unity copies only public fields and those
                // marked SerializeField. Fields holding [Serializable] plain classes, which Unity
                // copies, keep their constructor value here.
                if (ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) ||
                    (ft.IsArray && ft.GetArrayRank() == 1) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                    list.Add(f);
            }
        return fieldCache[type] = list;
    }

    static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
    {
        if (src is Behaviour sb) ((Behaviour)dst).isEnabled = sb.isEnabled;
        foreach (var f in FieldsOf(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
    }

    static object Remap(object v, Dictionary<Object, Object> map) =>
        v is Object o && map.TryGetValue(o, out var r) ? r : v;

    static object CopyValue(object v, Dictionary<Object, Object> map)
    {
        if (v is Array a)
        {
            var copy = (Array)a.Clone();
            if (!a.GetType().GetElementType().IsValueType)
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
            return copy;
        }
        if (v is IList list && v.GetType().IsGenericType)
        {
            var copy = (IList)Activator.CreateInstance(v.GetType());
            foreach (var e in list) copy.Add(Remap(e, map));
            return copy;
        }
        return Remap(v, map);
    }
}
