// Stand-in for the Unity engine (UnityEngine): plain holders that keep values and draw or play nothing:
// Debug, LayerMask, PlayerPrefs (kept in a file beside the program), attributes, Screen, Camera,
// renderers and materials, particles, audio, RenderTexture, Graphics, GUI (labels kept for the host),
// TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine;

/// <summary>Every message goes to standard error, so standard output stays the host's.</summary>
public static class Debug
{
    public static void Log(object message, Object context = null) => Console.Error.WriteLine(message);
    public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);
    public static void Break() => Console.Error.WriteLine("Debug.Break");
}

public struct LayerMask
{
    public int value;
    static readonly Dictionary<string, int> builtIn = new Dictionary<string, int>
        { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
    static readonly Dictionary<string, int> names = new Dictionary<string, int>(builtIn);

    /// <summary>A new name gets the next free layer, from 8 up, the first time it is asked for.</summary>
    public static int NameToLayer(string layerName)
    {
        if (names.TryGetValue(layerName, out var n)) return n;
        n = 8;
        while (names.ContainsValue(n)) n++;
        return names[layerName] = n;
    }

    internal static void ResetNames()
    {
        names.Clear();
        foreach (var kv in builtIn) names[kv.Key] = kv.Value;
    }
}

/// <summary>Kept between runs, as Unity keeps them: one "key=value" a line in a file beside the program.</summary>
public static class PlayerPrefs
{
    static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
    static Dictionary<string, int> values;

    static Dictionary<string, int> Values => values ??= File.Exists(file)
        ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(f => f[0], f => int.Parse(f[1]))
        : new Dictionary<string, int>();

    public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v : defaultValue;

    public static void SetInt(string key, int value)
    {
        Values[key] = value;
        File.WriteAllLines(file, values.Select(kv => kv.Key + "=" + kv.Value));
    }

    internal static void DeleteAll()
    {
        values = new Dictionary<string, int>();
        File.Delete(file);
    }
}

public sealed class HideInInspector : Attribute { }
public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

/// <summary>Settable by the host; Engine.Reset restores 1080 x 1920.</summary>
public static class Screen
{
    public static int width { get; set; } = 1080;
    public static int height { get; set; } = 1920;
}

public class Camera : Behaviour
{
    public float fieldOfView = 60;

    /// <summary>The first enabled camera on an active scene object.</summary>
    public static Camera main
    {
        get
        {
            Engine.cameras.RemoveAll(c => c.destroyed);
            foreach (var c in Engine.cameras)
                if (c.enabled && c.gameObject.activeInHierarchy) return c;
            return null;
        }
    }

    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;

    /// <summary>Perspective projection: pixels from the bottom-left corner, z the depth along the view.</summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        float f = pixelHeight * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
        return new Vector3(pixelWidth * 0.5f + p.x * f / z, pixelHeight * 0.5f + p.y * f / z, p.z);
    }
}

public class Material : Object
{
    readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
    public Color color = Color.white;

    public Material() { name = "Material"; }
    public Material(Material source)
    {
        name = source.name;
        color = source.color;
        foreach (var kv in source.vectors) vectors[kv.Key] = kv.Value;
    }

    public void SetVector(string propertyName, Vector4 vector) => vectors[propertyName] = vector;
    public Vector4 GetVector(string propertyName) => vectors.TryGetValue(propertyName, out var v) ? v : Vector4.zero;
}

public class Renderer : Component
{
    [NonSerialized] Material mat;
    public bool enabled { get; set; } = true;
    /// <summary>Each renderer has its own material, made on first use.</summary>
    public Material material { get => mat ?? (mat = new Material()); set => mat = value; }
}

public class MeshRenderer : Renderer { }

/// <summary>isPlaying: from Play until duration + startLifetime seconds of game time have passed (or Stop).</summary>
public class ParticleSystem : Component
{
    public float startLifetime = 1, duration = 1;
    [NonSerialized] bool playing;
    [NonSerialized] float startTime;

    public void Play() { playing = true; startTime = Time.time; }
    public void Stop() => playing = false;
    public bool isPlaying => playing && (Time.time < startTime + duration + startLifetime - Engine.TimeEpsilon);
}

/// <summary>A placeholder clip: 1 s long unless set.</summary>
public class AudioClip : Object
{
    public float length { get; set; } = 1;
}

/// <summary>isPlaying: from Play (with a clip) until the clip's length of game time has passed, or Stop; always with loop.</summary>
public class AudioSource : Behaviour
{
    public float volume = 1, pitch = 1;
    public AudioClip clip;
    public bool loop;
    [NonSerialized] bool playing;
    [NonSerialized] float startTime;

    public void Play() { playing = clip != null; startTime = Time.time; }
    public void Stop() => playing = false;
    public bool isPlaying => playing && clip != null && (loop || Time.time < startTime + clip.length - Engine.TimeEpsilon);
}

public class RenderTexture : Object
{
    public int width, height, depth;
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
}

public static class Graphics
{
    public static void Blit(RenderTexture source, RenderTexture dest, Material mat) { }
}

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

public class GUIStyleState
{
    public Color textColor = Color.black;
}

public class GUIStyle
{
    public TextAnchor alignment;
    public int fontSize;
    public GUIStyleState normal = new GUIStyleState();
}

public static class GUI
{
    /// <summary>The texts drawn by GUI.Label in the last frame (cleared when a frame starts), for the host.</summary>
    public static readonly List<string> labels = new List<string>();

    public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
}

public class TextAsset : Object
{
    public string text { get; }
    public TextAsset(string text) { this.text = text; }
}
