/*
 * Builds one shared game setup for the whole test run. It makes a temporary copy of the sample res
 * tree and points ProjectSettings.ResourceRoot at it. It then rebuilds the skin folder beside the
 * test assembly from the sample mod's ReplaceResources plus three malformed skins. Last, it copies
 * the mod's DLL and manifest into a mods folder and runs ModManager.LoadMods with console output
 * captured. The static helpers let tests build sprites, read back the atlas and animation, and
 * locate skin files.
 */
using Godot;
using MegaCrit.Sts2.Core.Modding;
using Xunit;

namespace CustomSkeletonLoader.Tests;

/// <summary>
/// Both JobTests and RuleTests join this collection, so xUnit builds GameFixture once for them and
/// runs their tests one after another against the same state.
/// </summary>
[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

/// <summary>
/// Joins the mod to the stand-ins as the example does, once for the run: res:// is a temporary copy of
/// the sample game, the sample skins (and a few broken ones) lie beside the mod's DLL before
/// SkeletonLoader is first touched, and the game's loader loads the mod from a mods/ folder.
/// </summary>
public class GameFixture
{
    /// <summary>
    /// Skins and exports live under the test output directory, which is also where the mod's DLL
    /// and json are copied from.
    /// </summary>
    public static readonly string ModDir = AppContext.BaseDirectory;
    public static readonly string Skins = Path.Combine(ModDir, "ReplaceResources");
    public static readonly string ExportRoot = Path.Combine(ModDir, "Spine_resource");
    public static readonly string Sample = FindUp("stubs/game");

    public SceneTree Tree { get; } = new();
    public string LoadOutput { get; }

    public GameFixture()
    {
        var game = Directory.CreateTempSubdirectory("skeleton-game-").FullName;
        CopyDir(Path.Combine(Sample, "res"), Path.Combine(game, "res"));
        ProjectSettings.ResourceRoot = Path.Combine(game, "res");

        // Leftovers are removed because CopyDir uses File.Copy without overwrite, which throws on
        // an existing file, and so the export tests see only this run's output.
        foreach (var dir in new[] { Skins, ExportRoot }.Where(Directory.Exists))
            Directory.Delete(dir, true);
        CopyDir(Path.Combine(Sample, "mods", "CustomSkeletonLoader", "ReplaceResources"), Skins);
        // brokenpage has an atlas but no png, emptyskel has an empty skel and noskel has no skel
        // at all; RuleTests expects a distinct failure log from each.
        WriteSkin("brokenpage", png: false, skel: "{}");
        WriteSkin("emptyskel", png: true, skel: "");
        WriteSkin("noskel", png: true, skel: null);

        var mod = Directory.CreateDirectory(Path.Combine(game, "mods", "CustomSkeletonLoader")).FullName;
        foreach (var file in new[] { "CustomSkeletonLoader.dll", "CustomSkeletonLoader.json" })
            File.Copy(Path.Combine(ModDir, file), Path.Combine(mod, file));
        // Everything written to stdout and stderr while the mod loads is kept for the load-message
        // assertions.
        LoadOutput = Capture(() => ModManager.LoadMods(Path.Combine(game, "mods")));
    }

    public static string Capture(Action action)
    {
        // Both streams go to one writer so warn and error lines stay in the order they were
        // written; finally restores them even when the action throws, and then nothing is
        // returned.
        var (output, error) = (Console.Out, Console.Error);
        var writer = new StringWriter();
        Console.SetOut(writer);
        Console.SetError(writer);
        try { action(); }
        finally { Console.SetOut(output); Console.SetError(error); }
        return writer.ToString();
    }

    /// <summary>A SpineSprite showing the game's skeleton data loaded from a .tres.</summary>
    public static SpineSprite Sprite(string name, string tres) =>
        new() { Name = name, SkeletonDataRes = ResourceLoader.Load<SpineSkeletonDataResource>(tres) };

    /// <summary>
    /// Null-propagation yields null when the sprite has no skeleton data or atlas, or when nothing
    /// plays on track 0.
    /// </summary>
    public static string? Atlas(SpineSprite sprite) => sprite.SkeletonDataRes?.AtlasRes?.SourcePath;
    public static string? Animation(SpineSprite sprite) => sprite.GetAnimationState()?.GetCurrent(0)?.GetAnimation().GetName();
    public static string Skin(string file) => Path.Combine(Skins, file);

    public static void WriteSkin(string name, bool png, string? skel)
    {
        var dir = Directory.CreateDirectory(Path.Combine(Skins, name)).FullName;
        // The atlas names a single page, name.png, so whether loading succeeds depends only on the
        // png flag.
        File.WriteAllText(Path.Combine(dir, name + ".atlas"), $"{name}.png\nsize:1,1\n");
        if (png) File.WriteAllBytes(Path.Combine(dir, name + ".png"), [0x89]);
        if (skel != null) File.WriteAllText(Path.Combine(dir, name + ".skel"), skel);
    }

    private static string FindUp(string relative)
    {
        // The search walks from ModDir up to the filesystem root, and the first ancestor that
        // contains the relative path wins.
        for (var dir = new DirectoryInfo(ModDir); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, relative)))
                return Path.Combine(dir.FullName, relative);
        throw new DirectoryNotFoundException(relative);
    }

    private static void CopyDir(string from, string to)
    {
        // Files are copied recursively with their relative layout kept; directories that contain
        // no files are not recreated.
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }
}
