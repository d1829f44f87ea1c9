// Small working replacement for the ModConfig mod's API: a mod registers its settings page, reads its
// values, and the page stores what the user sets (values kept in memory). Not the ModConfig mod.
namespace ModConfig;

public enum ConfigType
{
    Bool,
    Button,
}

public class ConfigEntry
{
    public string Key { get; set; } = "";
    public ConfigType Type { get; set; }
    public object? DefaultValue { get; set; }
    public string Label { get; set; } = "";
    public Dictionary<string, string>? Labels { get; set; }
    public string Description { get; set; } = "";
    public Dictionary<string, string>? Descriptions { get; set; }
    public string ButtonText { get; set; } = "";
    public Dictionary<string, string>? ButtonTexts { get; set; }
    /// <summary>Called with the new value when the page sets it; for a Button, when it is pressed.</summary>
    public Action<object?>? OnChanged { get; set; }
}

public static class ModConfigApi
{
    private sealed record ModPage(Dictionary<string, ConfigEntry> Entries)
    {
        public Dictionary<string, object?> Values { get; } = new();
    }

    private static readonly Dictionary<string, ModPage> Pages = new();

    public static void Register(string modId, string displayName, Dictionary<string, string> labels, ConfigEntry[] entries) =>
        Pages[modId] = new ModPage(entries.ToDictionary(e => e.Key));

    /// <summary>The value set, else the entry's DefaultValue; throws for an unknown mod or key.</summary>
    public static T GetValue<T>(string modId, string key)
    {
        var page = Pages[modId];
        var entry = page.Entries[key];
        return (T)(page.Values.TryGetValue(key, out var value) ? value : entry.DefaultValue)!;
    }

    /// <summary>What the settings page does when the user changes an entry or presses its button.</summary>
    public static void SetValue(string modId, string key, object? value)
    {
        var page = Pages[modId];
        var entry = page.Entries[key];
        page.Values[key] = value;
        entry.OnChanged?.Invoke(value);
    }
}
