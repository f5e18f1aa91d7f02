// Stand-in for I2 Localization (I2.Loc): terms and languages read from I2Languages.csv in
// Engine.ResourcesRoot (header "Key,<language>,<language>...", one term a line, fields may be quoted),
// loaded on first use. "{[NAME]}" in a translation is filled from the first of ParamManagers that gives
// a value for NAME.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc;

public interface ILocalizationParamsManager
{
    string GetParameterValue(string Param);
}

public delegate void OnLocalizeCallback();

public static class LocalizationManager
{
    static List<string> languages;
    static Dictionary<string, string[]> terms;
    static string current;

    public static event OnLocalizeCallback OnLocalizeEvent;
    public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

    /// <summary>The first language of the source until set; setting a language HasLanguage knows localizes all.</summary>
    public static string CurrentLanguage
    {
        get { Load(); return current ?? (languages.Count > 0 ? languages[0] : ""); }
        set
        {
            var found = Match(value, true);
            if (found == null) return;
            current = found;
            LocalizeAll(true);
        }
    }

    /// <summary>allowDiscardingRegion: "English (Canada)" or "en-CA" matches "English" / "en".</summary>
    public static bool HasLanguage(string lang, bool allowDiscardingRegion = true, bool initialize = true) =>
        Match(lang, allowDiscardingRegion) != null;

    /// <summary>Null when the term is unknown.</summary>
    public static string GetTermTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0)
    {
        Load();
        if (term == null || !terms.TryGetValue(term, out var row)) return null;
        int col = languages.IndexOf(CurrentLanguage);
        var text = col >= 0 && col < row.Length ? row[col] : "";
        return ApplyParams(text);
    }

    /// <summary>Raises OnLocalizeEvent.</summary>
    public static void LocalizeAll(bool force = false) => OnLocalizeEvent?.Invoke();

    static string ApplyParams(string text)
    {
        int start = 0;
        while ((start = text.IndexOf("{[", start, StringComparison.Ordinal)) >= 0)
        {
            int end = text.IndexOf("]}", start + 2, StringComparison.Ordinal);
            if (end < 0) break;
            var name = text.Substring(start + 2, end - start - 2);
            string value = null;
            foreach (var pm in ParamManagers.ToArray())
                if ((value = pm.GetParameterValue(name)) != null) break;
            if (value == null) { start = end + 2; continue; }
            text = text.Substring(0, start) + value + text.Substring(end + 2);
            start += value.Length;
        }
        return text;
    }

    static string Match(string lang, bool discardRegion)
    {
        Load();
        if (string.IsNullOrEmpty(lang)) return null;
        foreach (var l in languages)
            if (string.Equals(l, lang, StringComparison.OrdinalIgnoreCase)) return l;
        if (discardRegion)
            foreach (var l in languages)
                if (string.Equals(BaseName(l), BaseName(lang), StringComparison.OrdinalIgnoreCase)) return l;
        return null;
    }

    static string BaseName(string lang)
    {
        int i = lang.IndexOfAny(new[] { '(', '-', '_' });
        return (i < 0 ? lang : lang.Substring(0, i)).Trim();
    }

    static void Load()
    {
        if (terms != null) return;
        languages = new List<string>();
        terms = new Dictionary<string, string[]>();
        var file = Path.Combine(Engine.ResourcesRoot, "I2Languages.csv");
        if (!File.Exists(file)) return;
        var rows = ParseCsv(File.ReadAllText(file));
        if (rows.Count == 0) return;
        for (int i = 1; i < rows[0].Count; i++) languages.Add(rows[0][i].Trim());
        for (int r = 1; r < rows.Count; r++)
        {
            var row = rows[r];
            if (row.Count == 0 || row[0].Length == 0) continue;
            var values = new string[languages.Count];
            for (int i = 0; i < values.Length; i++) values[i] = i + 1 < row.Count ? row[i + 1] : "";
            terms[row[0]] = values;
        }
    }

    // Plain CSV: comma separated, fields may be double-quoted ("" inside is a quote, newlines allowed).
    static List<List<string>> ParseCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') { quoted = true; any = true; }
            else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                if (any || field.Length > 0) row.Add(field.ToString());
                if (row.Count > 0) rows.Add(row);
                row = new List<string>(); field.Clear(); any = false;
            }
            else if (c != '\uFEFF' || i > 0) { field.Append(c); any = true; }
        }
        if (any || field.Length > 0) row.Add(field.ToString());
        if (row.Count > 0) rows.Add(row);
        return rows;
    }

    /// <summary>Drops the loaded terms (read again on next use).</summary>
    internal static void Unload() { terms = null; languages = null; }

    /// <summary>Back to defaults: no language set, no parameter managers, no listeners, terms unloaded.</summary>
    internal static void ResetAll()
    {
        Unload();
        current = null;
        ParamManagers.Clear();
        OnLocalizeEvent = null;
    }
}
