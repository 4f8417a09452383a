// Stands in for the MAUI platform: preferences kept in a small JSON file.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace MauiHost;

public sealed class FilePreferences : IPreferences
{
    readonly string path;
    readonly Dictionary<string, string> values;

    FilePreferences(string path)
    {
        this.path = path;
        values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
            : [];
    }

    /// <summary>
    /// Makes a file's preferences the ones that Preferences.Default answers with; the package
    /// keeps that seam internal.
    /// </summary>
    public static void Install(string path) =>
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new FilePreferences(path)]);

    static string Key(string key, string? sharedName) => sharedName is null ? key : sharedName + "/" + key;

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (values) return values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (values) { values.Remove(Key(key, sharedName)); Save(); }
    }

    public void Clear(string? sharedName = null)
    {
        lock (values)
        {
            // With no shared name this removes every key, shared ones included, whereas MAUI's
            // Clear() empties only the default store and leaves named ones alone.
            foreach (var key in values.Keys.Where(x => sharedName is null || x.StartsWith(sharedName + "/")).ToList())
                values.Remove(key);
            Save();
        }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        if (value is null) { Remove(key, sharedName); return; }
        lock (values) { values[Key(key, sharedName)] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""; Save(); }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (values)
            return values.TryGetValue(Key(key, sharedName), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
    }

    void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(values));
    }
}
