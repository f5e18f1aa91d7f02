// Stand-in for the Unity engine (UnityEngine): Resources.Load from files under Engine.ResourcesRoot.
//   GameObject (or a component of its root) from "path.prefab", AudioClip where "path.wav" exists,
//   TextAsset from "path.csv" or "path.txt"; null when there is no such file.
// Prefab format, one object a line, children indented two spaces further than their parent:
//   name: Component field=value field="some text", Component
// Components by simple type name (any loaded assembly; the game's global types first, then UnityEngine's);
// public fields or properties set from text: numbers (invariant culture), bools, enum names, strings.
// Blank lines and lines starting with '#' are ignored. A loaded prefab is a template outside the scene:
// it gets no messages and no Find or Physics query sees it; Instantiate makes the live copy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine;

public static class Resources
{
    static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    public static Object Load(string path) => Load(path, typeof(Object));

    public static Object Load(string path, Type type)
    {
        var key = (type, path);
        if (cache.TryGetValue(key, out var hit) && hit) return hit;
        var file = Path.Combine(Engine.ResourcesRoot, path.Replace('/', Path.DirectorySeparatorChar));
        Object result = null;
        bool wantsGo = type.IsAssignableFrom(typeof(GameObject));
        if ((wantsGo || typeof(Component).IsAssignableFrom(type)) && File.Exists(file + ".prefab"))
        {
            var go = LoadPrefab(path, file);
            result = wantsGo ? go : go.GetComponent(type);
        }
        // The wav file is only checked for existence and never read, so the clip holds just its
        // name; Unity's loaded clip carries the audio data.
        if (result == null && type.IsAssignableFrom(typeof(AudioClip)) && File.Exists(file + ".wav"))
            result = new AudioClip { name = Path.GetFileName(file) };
        // Only .csv and .txt files give a TextAsset here. Unity also imports other text
        // extensions, such as .json and .xml, as TextAssets.
        if (result == null && type.IsAssignableFrom(typeof(TextAsset)))
            foreach (var ext in new[] { ".csv", ".txt" })
                if (File.Exists(file + ext))
                {
                    result = new TextAsset(File.ReadAllText(file + ext)) { name = Path.GetFileName(file) };
                    break;
                }
        if (result != null) cache[key] = result;
        return result;
    }

    static GameObject LoadPrefab(string path, string file)
    {
        var key = (typeof(GameObject), path);
        if (cache.TryGetValue(key, out var hit) && hit) return (GameObject)hit;
        var go = ParsePrefab(file + ".prefab");
        cache[key] = go;
        return go;
    }

    internal static void ClearCache() => cache.Clear();

    static GameObject ParsePrefab(string file)
    {
        var stack = new List<GameObject>();
        GameObject root = null;
        var lines = File.ReadAllLines(file);
        Engine.buildingTemplate = true;
        try
        {
            for (int n = 0; n < lines.Length; n++)
            {
                var line = lines[n];
                var text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#")) continue;
                string where = file + ":" + (n + 1) + ": ";
                int depth = (line.Length - line.TrimStart(' ').Length) / 2;
                int colon = text.IndexOf(':');
                if (colon < 0) throw new FormatException(where + "expected 'name: Component, ...'");
                if (depth > stack.Count || (depth == 0 && root != null))
                    throw new FormatException(where + "bad indentation (one root, children two spaces deeper)");
                var go = new GameObject(text.Substring(0, colon).Trim());
                if (depth == 0) root = go;
                else go.transform.AttachRaw(stack[depth - 1].transform);
                stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                foreach (var spec in Split(text.Substring(colon + 1), ','))
                {
                    var tokens = Split(spec, ' ');
                    if (tokens.Count == 0) continue;
                    var type = FindType(tokens[0]) ?? throw new FormatException(where + "unknown component " + tokens[0]);
                    var comp = go.AddInternal(type);
                    for (int i = 1; i < tokens.Count; i++)
                    {
                        int eq = tokens[i].IndexOf('=');
                        if (eq <= 0) throw new FormatException(where + "expected field=value, got " + tokens[i]);
                        SetMember(comp, tokens[i].Substring(0, eq), Unquote(tokens[i].Substring(eq + 1)), where);
                    }
                }
            }
        }
        finally { Engine.buildingTemplate = false; }
        return root ?? throw new FormatException(file + ": empty prefab");
    }

    // Splits on sep (' ' meaning any whitespace) outside double quotes; drops empty parts.
    static List<string> Split(string s, char sep)
    {
        var parts = new List<string>();
        var cur = new StringBuilder();
        bool quoted = false;
        foreach (var ch in s)
        {
            if (ch == '"') quoted = !quoted;
            if (!quoted && (sep == ' ' ? char.IsWhiteSpace(ch) : ch == sep))
            {
                if (cur.ToString().Trim().Length > 0) parts.Add(cur.ToString().Trim());
                cur.Clear();
            }
            else cur.Append(ch);
        }
        if (cur.ToString().Trim().Length > 0) parts.Add(cur.ToString().Trim());
        return parts;
    }

    static string Unquote(string v) => v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v;

    static void SetMember(Component comp, string name, string value, string where)
    {
        var t = comp.GetType();
        var f = t.GetField(name, BindingFlags.Public | BindingFlags.Instance);
        if (f != null) { f.SetValue(comp, Parse(value, f.FieldType, where)); return; }
        var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        if (p != null && p.CanWrite) { p.SetValue(comp, Parse(value, p.PropertyType, where)); return; }
        throw new FormatException(where + t.Name + " has no public field or property " + name);
    }

    static object Parse(string v, Type t, string where)
    {
        try
        {
            if (t.IsEnum) return Enum.Parse(t, v, true);
            if (t == typeof(bool)) return bool.Parse(v);
            if (t == typeof(string)) return v;
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            throw new FormatException(where + "can't read '" + v + "' as " + t.Name, e);
        }
    }

    static Type FindType(string name)
    {
        if (types.TryGetValue(name, out var t)) return t;
        t = Search(name);
        if (t == null)
        {
            try { Assembly.Load("Game"); } catch (Exception) { }
            t = Search(name);
        }
        if (t != null) types[name] = t;
        return t;
    }

    static Type Search(string name)
    {
        Type best = null;
        int bestRank = int.MaxValue;
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.IsDynamic) continue;
            Type[] all;
            try { all = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { all = e.Types; }
            foreach (var t in all)
            {
                if (t == null || (t.Name != name && t.FullName != name) || !typeof(Component).IsAssignableFrom(t) ||
                    t.IsAbstract || t.IsGenericTypeDefinition) continue;
                int rank = t.Namespace == null ? 0 : t.Namespace == "UnityEngine" ? 1 : 2;
                if (rank < bestRank) { best = t; bestRank = rank; }
            }
        }
        return best;
    }
}
