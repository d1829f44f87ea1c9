// Stand-in for the Godot engine's file and resource access (GodotSharp): res:// is one folder on disk
// that the host sets; DirAccess, FileAccess, ResourceLoader, CompressedTexture2D and Image read through
// it. Not the engine.
using System.Text;
using System.Text.RegularExpressions;

namespace Godot;

public static class ProjectSettings
{
    /// <summary>The folder that res:// names, set by the host.</summary>
    public static string ResourceRoot { get; set; } = Directory.GetCurrentDirectory();

    public static string GlobalizePath(string path) =>
        path.StartsWith("res://") ? Path.Combine(ResourceRoot, path["res://".Length..]) : path;
}

public class DirAccess : GodotObject
{
    private readonly string _dir;
    private string[] _entries = [];
    private int _next;

    private DirAccess(string dir) => _dir = dir;

    public static DirAccess? Open(string path) =>
        Directory.Exists(ProjectSettings.GlobalizePath(path)) ? new DirAccess(ProjectSettings.GlobalizePath(path)) : null;

    public Error ListDirBegin()
    {
        _entries = Directory.GetFileSystemEntries(_dir);
        _next = 0;
        return Error.Ok;
    }

    /// <summary>The next entry's name, or "" when there are no more.</summary>
    public string GetNext() => _next < _entries.Length ? Path.GetFileName(_entries[_next++]) : "";

    public bool CurrentIsDir() => _next > 0 && Directory.Exists(_entries[_next - 1]);

    public void ListDirEnd() => _entries = [];
}

public class FileAccess : GodotObject
{
    public enum ModeFlags { Read = 1 }

    private readonly byte[] _data;

    private FileAccess(byte[] data) => _data = data;

    public static byte[] GetFileAsBytes(string path) =>
        File.Exists(ProjectSettings.GlobalizePath(path)) ? File.ReadAllBytes(ProjectSettings.GlobalizePath(path)) : [];

    public static FileAccess? Open(string path, ModeFlags flags) =>
        File.Exists(ProjectSettings.GlobalizePath(path)) ? new FileAccess(File.ReadAllBytes(ProjectSettings.GlobalizePath(path))) : null;

    public ulong GetLength() => (ulong)_data.Length;

    public byte[] GetBuffer(long length) => _data[..(int)Math.Min(length, _data.Length)];
}

public static class ResourceLoader
{
    public enum CacheMode { Ignore, Reuse, Replace }

    public static T? Load<T>(string path, string? typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class =>
        Load(path) as T;

    private static Resource? Load(string path)
    {
        var file = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(file))
        {
            GD.PrintErr($"Cannot open file '{path}'.");
            return null;
        }
        Resource? resource = Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".tres" => LoadText(File.ReadAllText(file)),
            ".ctex" => new CompressedTexture2D(File.ReadAllBytes(file)),
            ".atlas" => LoadWith(new SpineAtlasResource(), r => r.LoadFromAtlasFile(path)),
            ".skel" or ".json" => LoadWith(new SpineSkeletonFileResource(), r => r.LoadFromFile(path)),
            _ => null,
        };
        if (resource == null)
            GD.PrintErr($"Failed loading resource: {path}.");
        else
            resource.ResourcePath = path;
        return resource;
    }

    private static T? LoadWith<T>(T resource, Func<T, Error> load) where T : Resource =>
        load(resource) == Error.Ok ? resource : null;

    /// <summary>
    /// A text resource: the [gd_resource] header's type, each [ext_resource] loaded from its path,
    /// and each [resource] key that names ExtResource("id") set to that resource.
    /// </summary>
    private static Resource? LoadText(string text)
    {
        var type = Regex.Match(text, @"\[gd_resource[^\]]*\btype=""(\w+)""").Groups[1].Value;
        if (ClassDB.Instantiate(type).AsGodotObject() is not Resource resource)
            return null;

        var external = new Dictionary<string, Resource?>();
        foreach (Match ext in Regex.Matches(text, @"^\[ext_resource\b([^\]]*)\]", RegexOptions.Multiline))
        {
            var attributes = Regex.Matches(ext.Groups[1].Value, @"(\w+)=""([^""]*)""")
                .ToDictionary(a => a.Groups[1].Value, a => a.Groups[2].Value);
            if (attributes.TryGetValue("id", out var id) && attributes.TryGetValue("path", out var extPath))
                external[id] = Load(extPath);
        }

        var body = text.IndexOf("[resource]", StringComparison.Ordinal) is var start and >= 0 ? text[start..] : "";
        foreach (Match key in Regex.Matches(body, @"^(\w+)\s*=\s*ExtResource\(""([^""]+)""\)", RegexOptions.Multiline))
            resource.Set(key.Groups[1].Value, external.GetValueOrDefault(key.Groups[2].Value));
        return resource;
    }
}

public class CompressedTexture2D : Resource
{
    private readonly byte[] _data;

    internal CompressedTexture2D(byte[] data) => _data = data;

    /// <summary>
    /// A .ctex file: "GST2", then eight uint32s (version, width, height, flags, mipmap limit, three
    /// reserved); then the image: its data format (1 for PNG), width and height as uint16s, mipmap
    /// count and pixel format, and the first level's size as a uint32 before its bytes.
    /// </summary>
    public Image? GetImage()
    {
        const int header = 36, imageData = header + 20;
        if (_data.Length < imageData || Encoding.ASCII.GetString(_data, 0, 4) != "GST2" || BitConverter.ToUInt32(_data, header) != 1)
            return null;
        var size = (int)BitConverter.ToUInt32(_data, imageData - 4);
        return imageData + size <= _data.Length ? new Image(_data[imageData..(imageData + size)]) : null;
    }
}

public class Image : Resource
{
    private readonly byte[] _png;

    internal Image(byte[] png) => _png = png;

    public Error SavePng(string path)
    {
        File.WriteAllBytes(ProjectSettings.GlobalizePath(path), _png);
        return Error.Ok;
    }
}
