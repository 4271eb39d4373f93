/*
 * Keeps settings in a static dictionary of JSON elements that is loaded from disk when the class
 * is first used. The whole file is rewritten after every Set. Getters return the caller's default
 * when a key is missing or the stored value has the wrong JSON kind. Load and save errors are
 * swallowed, so a missing, unreadable or malformed file just gives empty settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MergeMate.Services;

/// <summary>
/// Lightweight synchronous JSON key-value settings store.
/// Reads from disk on first access; writes are flushed immediately.
/// Stored at %LocalAppData%\MergeMate\settings.json.
/// </summary>
public static class UserSettings
{
    public const string KeyAppTheme   = "AppTheme";
    public const string KeyDiffFont   = "DiffFontSize";
    public const string KeyOnboarding = "OnboardingDone";

    private static readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MergeMate", "settings.json");

    private static readonly JsonSerializerOptions _writeOpts = new() { WriteIndented = true };

    /// <summary>
    /// Static field initializers run in textual order. _path must stay declared above this line, or
    /// LoadFromDisk would run while _path is still null.
    /// </summary>
    private static Dictionary<string, JsonElement> _data = LoadFromDisk();

    private static Dictionary<string, JsonElement> LoadFromDisk()
    {
        try
        {
            if (!File.Exists(_path))
                return [];
            using var stream = File.OpenRead(_path);
            // A file holding just the JSON literal null deserializes to null, which becomes an
            // empty dictionary.
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(stream) ?? [];
        }
        catch
        {
            return [];
        }
    }

    private static void SaveToDisk()
    {
        try
        {
            // Creates the MergeMate folder on the first save if it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(_data, _writeOpts));
        }
        catch
        {
            // Best-effort; don't crash the app over a settings save failure.
        }
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        if (!_data.TryGetValue(key, out var el))
            return defaultValue;
        // GetBoolean throws unless the element is true or false, so a stored string such as "yes"
        // returns the default.
        try { return el.GetBoolean(); }
        catch { return defaultValue; }
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        if (!_data.TryGetValue(key, out var el))
            return defaultValue;
        // GetInt32 throws for non-numbers, fractions such as 3.5, and values outside the Int32
        // range; each of these returns the default.
        try { return el.GetInt32(); }
        catch { return defaultValue; }
    }

    public static string GetString(string key, string defaultValue = "")
    {
        if (!_data.TryGetValue(key, out var el))
            return defaultValue;
        // GetString throws unless the element is a string or null, and a JSON null falls back to
        // the default.
        try { return el.GetString() ?? defaultValue; }
        catch { return defaultValue; }
    }

    public static void Set(string key, bool value)
    {
        // Replaces any existing value of any type under this key, then writes the entire
        // dictionary to disk.
        _data[key] = JsonSerializer.SerializeToElement(value);
        SaveToDisk();
    }

    public static void Set(string key, int value)
    {
        _data[key] = JsonSerializer.SerializeToElement(value);
        SaveToDisk();
    }

    public static void Set(string key, string value)
    {
        _data[key] = JsonSerializer.SerializeToElement(value);
        SaveToDisk();
    }
}
