// Stand-in for the Godot Spine extension (spine-godot): its classes, made by name through ClassDB and
// reached through Call. Bones and animations are read from a skeleton file in Spine's JSON form
// (bones[].name and the animations keys); a binary .skel loads but gives no bones and no animations.
// Nothing is drawn. Not the extension.
using System.Text.Json;

namespace Godot;

public class SpineAtlasResource : Resource
{
    public string SourcePath { get; private set; } = "";

    /// <summary>Fails when the atlas, or a page image that it names, is missing.</summary>
    public Error LoadFromAtlasFile(string path)
    {
        var file = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(file))
        {
            GD.PrintErr($"Can't load atlas file: {path}");
            return Error.FileNotFound;
        }
        // A page name is the first line of the file and the first line after each blank one.
        var pageNext = true;
        foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()))
        {
            if (pageNext && line.Length > 0 && !File.Exists(Path.Combine(Path.GetDirectoryName(file)!, line)))
            {
                GD.PrintErr($"Can't load atlas page image: {line}");
                return Error.FileNotFound;
            }
            pageNext = line.Length == 0;
        }
        SourcePath = path;
        return Error.Ok;
    }
}

public class SpineSkeletonFileResource : Resource
{
    internal List<string> Bones { get; } = new();
    internal List<string> Animations { get; } = new();

    /// <summary>Fails when the file is missing or empty.</summary>
    public Error LoadFromFile(string path)
    {
        var file = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(file) || new FileInfo(file).Length == 0)
        {
            GD.PrintErr($"Can't load skeleton file: {path}");
            return File.Exists(file) ? Error.FileCorrupt : Error.FileNotFound;
        }
        try
        {
            using var json = JsonDocument.Parse(File.ReadAllBytes(file));
            if (json.RootElement.TryGetProperty("bones", out var bones))
                Bones.AddRange(bones.EnumerateArray().Select(b => b.GetProperty("name").GetString() ?? ""));
            if (json.RootElement.TryGetProperty("animations", out var animations))
                Animations.AddRange(animations.EnumerateObject().Select(a => a.Name));
        }
        catch (JsonException)
        {
            // Spine's binary form: loaded, with no bones or animations read.
        }
        return Error.Ok;
    }
}

public class SpineSkeletonDataResource : Resource
{
    public SpineAtlasResource? AtlasRes { get; set; }
    public SpineSkeletonFileResource? SkeletonFileRes { get; set; }

    public SpineAnimation? FindAnimation(string name) =>
        SkeletonFileRes?.Animations.Contains(name) == true ? new SpineAnimation(name) : null;

    public List<SpineAnimation> GetAnimations() =>
        (SkeletonFileRes?.Animations ?? []).Select(name => new SpineAnimation(name)).ToList();
}

public class SpineSprite : Node2D
{
    private SpineSkeletonDataResource? _skeletonDataRes;
    private SpineSkeleton? _skeleton;
    private SpineAnimationState? _animationState;

    /// <summary>Setting it builds a new skeleton and animation state.</summary>
    public SpineSkeletonDataResource? SkeletonDataRes
    {
        get => _skeletonDataRes;
        set
        {
            _skeletonDataRes = value;
            _skeleton = value == null ? null : new SpineSkeleton(value);
            _animationState = value == null ? null : new SpineAnimationState(value);
        }
    }

    public void SetSkeletonDataRes(SpineSkeletonDataResource? skeletonDataRes) => SkeletonDataRes = skeletonDataRes;
    public SpineSkeleton? GetSkeleton() => _skeleton;
    public SpineAnimationState? GetAnimationState() => _animationState;
}

public class SpineSkeleton : GodotObject
{
    private readonly SpineSkeletonDataResource _data;
    private readonly Dictionary<string, SpineBone> _bones;

    internal SpineSkeleton(SpineSkeletonDataResource data)
    {
        _data = data;
        _bones = (data.SkeletonFileRes?.Bones ?? []).Distinct().ToDictionary(name => name, _ => new SpineBone());
    }

    public SpineSkeletonDataResource GetData() => _data;
    public SpineBone? FindBone(string boneName) => _bones.GetValueOrDefault(boneName);
}

public class SpineBone : GodotObject { }

public class SpineAnimationState : GodotObject
{
    private readonly SpineSkeletonDataResource _data;
    private readonly Dictionary<int, SpineTrackEntry> _tracks = new();

    internal SpineAnimationState(SpineSkeletonDataResource data) => _data = data;

    /// <summary>A name the skeleton data lacks prints an error and gives null.</summary>
    public SpineTrackEntry? SetAnimation(string animName, bool loop, int track)
    {
        var animation = _data.FindAnimation(animName);
        if (animation == null)
        {
            GD.PrintErr($"Can't find animation: {animName}");
            return null;
        }
        return _tracks[track] = new SpineTrackEntry(animation);
    }

    public SpineTrackEntry? GetCurrent(int track) => _tracks.GetValueOrDefault(track);
}

public class SpineTrackEntry : GodotObject
{
    private readonly SpineAnimation _animation;
    internal SpineTrackEntry(SpineAnimation animation) => _animation = animation;
    public SpineAnimation GetAnimation() => _animation;
}

public class SpineAnimation : GodotObject
{
    private readonly string _name;
    internal SpineAnimation(string name) => _name = name;
    public string GetName() => _name;
}
