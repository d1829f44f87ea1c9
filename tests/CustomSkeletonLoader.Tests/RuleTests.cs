/*
 * Checks the rules the jobs depend on, using the fixture's shared state. These cover how names
 * come from .tres paths and how skins are matched with fallbacks. They cover the log line each
 * malformed fixture skin produces, and that non-.tres paths pass through untouched. They also
 * cover the guards on deferred swaps when nodes are freed first, attribute order in the .tres
 * parser, export folder layout, and the debug-log default when ModConfig holds no value. Tests
 * that change settings put them back so later tests see the registered values.
 */
using System.Reflection;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Nodes.Animation;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using ModConfig;
using Xunit;
using static CustomSkeletonLoader.Tests.GameFixture;
using static CustomSkeletonLoader.Tests.JobTests;

namespace CustomSkeletonLoader.Tests;

/// <summary>The rules and error paths that the jobs rest on.</summary>
[Collection("game")]
public class RuleTests(GameFixture game)
{
    /// <summary>
    /// The cases show that _skel_data.tres is dropped, that merchant_hand becomes merchanthand, and
    /// that a name without _skel_data only loses its .tres extension.
    /// </summary>
    [Theory]
    [InlineData("res://a/Hubris_Regent_skel_data.tres", "Hubris_Regent")]
    [InlineData("res://a/merchant_hand_skel_data.tres", "merchanthand")]
    [InlineData("res://a/tracker_ruby_raider.tres", "tracker_ruby_raider")]
    public void ResolveNameFromPath_DropsTheSuffixAndJoinsTheMerchantHandSpellings(string path, string name) =>
        Assert.Equal(name, SkeletonLoader.ResolveNameFromPath(path));

    /// <summary>
    /// IRONCLAD matches the lowercase skin, main_menu_logo and characterselect_regent reach
    /// mainmenulogo and regent, both defect merchant names fall back to defect, ironclad_merchant
    /// picks the shop atlas, and silent has no skin.
    /// </summary>
    [Theory]
    [InlineData("IRONCLAD", "ironclad/ironclad.atlas", "victory")]
    [InlineData("main_menu_logo", "mainmenulogo/mainmenulogo.atlas", "logo_spin")]
    [InlineData("characterselect_regent", "regent/regent.atlas", "regent_idle")]
    [InlineData("defect_merchant", "defect/defect.atlas", "wave")]
    [InlineData("defect_merchanthand", "defect/defect.atlas", "wave")]
    [InlineData("ironclad_merchant", "ironclad/ironclad_shop.atlas", "victory")]
    [InlineData("silent", null, null)]
    public void GetSkeleton_MatchesAtlasByNameThenFallbacks(string name, string? atlas, string? animation)
    {
        // The cast yields null both when no skeleton is returned and when its bound object is not
        // skeleton data.
        var data = SkeletonLoader.GetSkeleton(name)?.BoundObject as SpineSkeletonDataResource;

        Assert.Equal(atlas == null ? null : Skin(atlas), data?.AtlasRes?.SourcePath);
        // The animation check only confirms that the named animation exists in the skeleton.
        if (animation != null)
            Assert.NotNull(data!.FindAnimation(animation));
    }

    [Fact]
    public void GetSkeleton_LooksAFailedBuildUpAgain()
    {
        // The first call fails because brokenpage has no png; after the png is written the same
        // name loads, so the failure is not remembered.
        var output = Capture(() => Assert.Null(SkeletonLoader.GetSkeleton("brokenpage")));
        Assert.Contains("[WARN] [CustomSkeletonLoader] Failed to load atlas for brokenpage: FileNotFound", output);

        File.WriteAllBytes(Skin("brokenpage/brokenpage.png"), [0x89]);
        Assert.NotNull(SkeletonLoader.GetSkeleton("brokenpage"));
    }

    /// <summary>
    /// An empty skel file is reported as corrupt with a warning, while a missing one is reported as
    /// info; both give null.
    /// </summary>
    [Theory]
    [InlineData("emptyskel", "[WARN] [CustomSkeletonLoader] Failed to load skeleton for emptyskel: FileCorrupt")]
    [InlineData("noskel", "[INFO] [CustomSkeletonLoader] No skel file found for: noskel")]
    public void GetSkeleton_GivesNoReplacementWithoutALoadableSkeleton(string name, string log)
    {
        var output = Capture(() => Assert.Null(SkeletonLoader.GetSkeleton(name)));
        Assert.Contains(log, output);
    }

    [Fact]
    public void LoadAsset_LeavesAPathThatIsNotTresToTheGame()
    {
        const string atlas = "res://animations/characters/ironclad/ironclad.atlas";
        Assert.Equal(atlas, Assert.IsType<SpineAtlasResource>(AssetCache.LoadAsset(atlas)).ResourcePath);
    }

    [Fact]
    public void CreatureVisuals_SkipsAnAnimationTheNewSkeletonLacks()
    {
        var sprite = Sprite("Visuals", RegentSelect);
        var node = new NCreatureVisuals();
        node.AddChild(sprite);
        // No frame is processed, so the swap and the animation check happen while the node enters
        // the tree.
        var output = Capture(() => game.Tree.Root.AddChild(node));

        Assert.Contains("[WARN] [CustomSkeletonLoader] Animation 'idle_loop' not found in new skeleton. Skipping.", output);
        Assert.Equal(Skin("regent/regent.atlas"), Atlas(sprite));
        // Regent's skeleton has no idle_loop, so the sprite is still swapped but nothing plays on
        // track 0.
        Assert.Null(Animation(sprite));
    }

    [Fact]
    public void MerchantHand_WarnsWhenTheNewSkeletonHasNoRotateMe()
    {
        // The Ironclad skin has no rotate_me bone, so the hand only warns, while its parent is
        // still swapped and keeps idle_loop.
        var sprite = Sprite("Merchant", Ironclad);
        sprite.AddChild(new NMerchantHand());
        var output = Capture(() =>
        {
            game.Tree.Root.AddChild(sprite);
            game.Tree.ProcessFrame();
        });

        Assert.Contains("'rotate_me' not found in new skeleton", output);
        Assert.Equal(Skin("ironclad/ironclad.atlas"), Atlas(sprite));
        Assert.Equal("idle_loop", Animation(sprite));
    }

    [Fact]
    public void DeferredSwaps_SkipANodeFreedBeforeTheFrame()
    {
        var hand = Sprite("Merchant", MerchantHand);
        hand.AddChild(new NMerchantHand());
        var logo = Sprite("Logo", MenuLogo);
        logo.AddChild(new NSpineAutoPlayer());
        game.Tree.Root.AddChild(hand);
        game.Tree.Root.AddChild(logo);
        // Both nodes are freed after their deferred work is queued and before the frame that would
        // run it.
        hand.Free();
        logo.Free();

        var output = Capture(game.Tree.ProcessFrame);
        Assert.Contains("[MerchantHand] parent no longer valid, skipping", output);
        Assert.Contains("NSpineAutoPlayer: skipped deferred call, node no longer valid for main_menu_logo", output);
        // The freed hand's skeleton data still points at the game's .tres, so no swap took place.
        Assert.Equal(MerchantHand, hand.SkeletonDataRes!.ResourcePath);
    }

    [Fact]
    public void TresFileParser_NeedsBothReferencesWithUidBeforePath()
    {
        var text = File.ReadAllText(Path.Combine(Sample, "res/animations/characters/ironclad/ironclad_skel_data.tres"));
        // A valid parse gives the skeleton name and the skel path taken from the .tres references.
        var parsed = ModConfigIntegration.TresFileParser.Parse(Ironclad, text);
        Assert.True(parsed.IsValid);
        Assert.Equal(("ironclad", "res://animations/characters/ironclad/ironclad.skel"), (parsed.Name, parsed.SkelPath));

        // Only the order of the uid and path attributes changes, and the parse then fails.
        var pathFirst = text.Replace("uid=\"uid://s85165a738938\" path=\"res://animations/characters/ironclad/ironclad.skel\"",
            "path=\"res://animations/characters/ironclad/ironclad.skel\" uid=\"uid://s85165a738938\"");
        Assert.False(ModConfigIntegration.TresFileParser.Parse(Ironclad, pathFirst).IsValid);
    }

    [Fact]
    public void Export_WritesEveryAtlasPageMergesSharedSkeletonsWithoutUnified()
    {
        // This export can follow the one in JobTests, so the checks cover only files that must
        // exist either way.
        ModConfigApi.SetValue("CustomSkeletonLoader", ModConfigIntegration.KeyExportSkeletons, true);

        // Silent's two atlas pages are both written, at the top level and again under unified.
        foreach (var file in new[] { "silent.png", "silent_2.png", "unified/silent.png", "unified/silent_2.png" })
            Assert.True(File.Exists(Path.Combine(ExportRoot, "silent", file)), file);
        var merged = new[] { "defect_merchant", "ironclad_merchant" }.Select(d => Path.Combine(ExportRoot, d)).Where(Directory.Exists);
        // Single requires that exactly one of the two merchant folders exists, without fixing
        // which one.
        var folder = Assert.Single(merged);
        Assert.Equal(2, Directory.GetFiles(folder, "*.atlas").Length);
        Assert.Equal(2, Directory.GetFiles(folder, "*.png").Length);
        // The merged folder holds two atlases and two pngs and has no unified subfolder.
        Assert.False(Directory.Exists(Path.Combine(folder, "unified")));
    }

    [Fact]
    public void DebugLogs_StayOnWhenModConfigHasNoAnswer()
    {
        ModConfigApi.SetValue("CustomSkeletonLoader", ModConfigIntegration.KeyEnableDebugLogs, false);
        // Registering the mod again with no entries leaves the debug-log key without a value, even
        // though it was just set to false.
        ModConfigApi.Register("CustomSkeletonLoader", "CustomSkeletonLoader", new(), []);
        try
        {
            Assert.True(ModConfigIntegration.IsDebugLogEnabled());
        }
        finally
        {
            // Register restores the mod's real settings so that later tests can read and set its
            // keys again.
            ModConfigIntegration.Register();
        }
    }
}
