/*
 * Each test drives one game path the mod hooks into. Some go through the asset cache or a loading
 * session. The rest add a game node type that holds a SpineSprite to the shared scene tree and
 * process a frame. Assertions read back the sprite's atlas source path and its track-0 animation,
 * or the captured console output. Settings are changed through ModConfigApi.SetValue, and the
 * mod's handlers act on them within that call.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Animation;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using ModConfig;
using Xunit;
using static CustomSkeletonLoader.Tests.GameFixture;

namespace CustomSkeletonLoader.Tests;

/// <summary>One test for each job, run as the game runs it.</summary>
[Collection("game")]
public class JobTests(GameFixture game)
{
    /// <summary>
    /// The first Ironclad, DefectMerchant, MerchantHand, RegentSelect and MenuLogo have matching
    /// skins in the sample, while Silent has none; RuleTests reuses these paths through a static
    /// import.
    /// </summary>
    internal const string Ironclad = "res://animations/characters/ironclad/ironclad_skel_data.tres";
    internal const string Silent = "res://animations/characters/silent/silent_skel_data.tres";
    internal const string IroncladMerchant = "res://animations/merchant/ironclad/ironclad_merchant_skel_data.tres";
    internal const string DefectMerchant = "res://animations/merchant/defect/defect_merchant_skel_data.tres";
    internal const string MerchantHand = "res://animations/backgrounds/merchant_room/hand/merchant_hand_skel_data.tres";
    internal const string RegentSelect = "res://animations/character_select/regent/characterselect_regent_skel_data.tres";
    internal const string MenuLogo = "res://animations/backgrounds/mainmenu/logo/main_menu_logo_skel_data.tres";

    [Fact]
    public void Load_RegistersSettingsAndPatchesEightMethods()
    {
        // The patch count is matched exactly, so hooking a method more or fewer changes this line.
        Assert.Contains("[INFO] [CustomSkeletonLoader] Loaded successfully! 8 methods patched.", game.LoadOutput);
        Assert.Contains("[CustomSkeletonLoader] ModConfig registered successfully", game.LoadOutput);
    }

    [Fact]
    public void LoadAsset_ReturnsTheSkinForASkinnedNameAndTheGamesOwnOtherwise()
    {
        var skinned = Assert.IsType<SpineSkeletonDataResource>(AssetCache.LoadAsset(Ironclad));
        Assert.Equal(Skin("ironclad/ironclad.atlas"), skinned.AtlasRes!.SourcePath);
        // The replacement carries no ResourcePath, whereas the unskinned Silent resource keeps its
        // .tres path.
        Assert.Equal("", skinned.ResourcePath);

        var own = Assert.IsType<SpineSkeletonDataResource>(AssetCache.LoadAsset(Silent));
        Assert.Equal(Silent, own.ResourcePath);
    }

    [Fact]
    public void LoadingSession_CachesTheSkinInPlaceOfSkeletonDataOnly()
    {
        const string atlas = "res://animations/characters/ironclad/ironclad.atlas";
        // The session loads both a skeleton-data .tres and a plain atlas path, and only the .tres
        // entry is replaced in the cache.
        new AssetLoadingSession([DefectMerchant, atlas]).LoadAll();

        var skinned = Assert.IsType<SpineSkeletonDataResource>(AssetCache.GetCached(DefectMerchant));
        Assert.Equal(Skin("defect/defect.atlas"), skinned.AtlasRes!.SourcePath);
        Assert.Equal(atlas, Assert.IsType<SpineAtlasResource>(AssetCache.GetCached(atlas)).ResourcePath);
    }

    [Fact]
    public void CreatureVisuals_SwapsSpineBodyAndRestoresItsAnimation()
    {
        var sprite = Sprite("Visuals", Ironclad);
        Show(new NCreatureVisuals(), sprite);

        Assert.Equal(Skin("ironclad/ironclad.atlas"), Atlas(sprite));
        // idle_loop, which played on the game's skeleton, is started again on the swapped one.
        Assert.Equal("idle_loop", Animation(sprite));
    }

    [Fact]
    public void MerchantButton_SwapsMerchantVisualToTheShopAtlas()
    {
        var sprite = Sprite("MerchantVisual", IroncladMerchant);
        Show(new NMerchantButton(), sprite);

        // The ironclad merchant is matched to ironclad_shop.atlas rather than ironclad.atlas.
        Assert.Equal(Skin("ironclad/ironclad_shop.atlas"), Atlas(sprite));
    }

    [Fact]
    public void MerchantCharacter_SwapsPlaysFirstAnimationThenReplaysRelaxedLoop()
    {
        var sprite = Sprite("Merchant", DefectMerchant);
        // Output is captured because the swap first plays the skeleton's first animation, wave,
        // and only a later deferred replay settles on relaxed_loop.
        var output = Capture(() => Show(new NMerchantCharacter(), sprite));

        Assert.Equal(Skin("defect/defect.atlas"), Atlas(sprite));
        Assert.Contains("Playing first available animation: wave", output);
        Assert.Contains("NMerchantCharacter: deferred animation replay completed", output);
        Assert.Equal("relaxed_loop", Animation(sprite));
    }

    [Fact]
    public void MerchantHand_SwapsParentAndRelinksRotateMeAfterAFrame()
    {
        // Here the sprite that gets swapped is the hand node's parent, and the plain Node2D only
        // roots it in the tree.
        var sprite = Sprite("Merchant", MerchantHand);
        var hand = new NMerchantHand();
        sprite.AddChild(hand);
        Show(new Node2D(), sprite);

        Assert.Equal(Skin("merchanthand/merchanthand.atlas"), Atlas(sprite));
        Assert.Equal("point", Animation(sprite));
        // The private _bone field is read by reflection to check that it now points at rotate_me
        // in the new skeleton, not the old one.
        var bone = typeof(NMerchantHand).GetField("_bone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        Assert.Same(sprite.GetSkeleton()!.FindBone("rotate_me"), ((MegaBone)bone.GetValue(hand)!).BoundObject);
    }

    [Fact]
    public void CharacterSelectBg_SwapsSpineSpriteAndPlaysFirstAnimation()
    {
        var sprite = Sprite("SpineSprite", RegentSelect);
        Show(new NRegentCharacterSelectBg(), sprite);

        Assert.Equal(Skin("regent/regent.atlas"), Atlas(sprite));
        Assert.Equal("regent_idle", Animation(sprite));
    }

    [Fact]
    public void SpineAutoPlayer_SkipsItsOwnReadyAndSwapsParentAfterAFrame()
    {
        var sprite = Sprite("Logo", MenuLogo);
        // AnimationName is set to "animation", yet logo_spin ends up playing, so the auto player's
        // own choice is not what runs.
        sprite.AddChild(new NSpineAutoPlayer { AnimationName = "animation" });
        var node = new Node2D();
        node.AddChild(sprite);
        game.Tree.Root.AddChild(node);
        // Before any frame has been processed nothing plays, because the swap waits for the frame.
        Assert.Null(Animation(sprite));

        game.Tree.ProcessFrame();
        Assert.Equal(Skin("mainmenulogo/mainmenulogo.atlas"), Atlas(sprite));
        Assert.Equal("logo_spin", Animation(sprite));
    }

    [Fact]
    public void DebugLogToggle_OffSilencesDebugButNotWarnOrError()
    {
        // The finally block turns debug logs back on so that later tests in the shared collection
        // still see debug lines.
        string output;
        try
        {
            ModConfigApi.SetValue("CustomSkeletonLoader", ModConfigIntegration.KeyEnableDebugLogs, false);
            output = Capture(() =>
            {
                AssetCache.LoadAsset(Ironclad);
                ModLogger.Warn("warn line");
                ModLogger.Error("error line");
            });
        }
        finally
        {
            ModConfigApi.SetValue("CustomSkeletonLoader", ModConfigIntegration.KeyEnableDebugLogs, true);
        }

        // The output is compared exactly: with debug off, LoadAsset prints nothing, and only the
        // warn and error lines remain.
        Assert.Equal($"[WARN] warn line{Environment.NewLine}[ERROR] error line{Environment.NewLine}", output);
        Assert.Contains("Cache intercepting", Capture(() => AssetCache.LoadAsset(Ironclad)));
    }

    [Fact]
    public void ExportButton_WritesEachSkeletonMergesSharedOnesAndLogsProgress()
    {
        // The export runs inside SetValue, so its files and progress lines exist as soon as the
        // call returns.
        var output = Capture(() => ModConfigApi.SetValue("CustomSkeletonLoader", ModConfigIntegration.KeyExportSkeletons, true));

        foreach (var file in new[] { "ironclad.atlas", "ironclad.skel", "ironclad.png", "unified/ironclad.atlas", "unified/ironclad.skel", "unified/ironclad.png" })
            Assert.True(File.Exists(Path.Combine(ExportRoot, "ironclad", file)), file);
        // The exported atlas must match the sample's atlas text exactly, and the png must start
        // with the first four bytes of the PNG signature.
        Assert.Equal(File.ReadAllText(Path.Combine(Sample, "res/animations/characters/ironclad/ironclad.atlas")),
            File.ReadAllText(Path.Combine(ExportRoot, "ironclad", "ironclad.atlas")));
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(ExportRoot, "ironclad", "ironclad.png"))[..4]);

        // Progress is reported at 25 and again at the final count, with an ok, fail and skip
        // tally.
        Assert.Contains("[CustomSkeletonLoader] Progress: 25/152", output);
        Assert.Contains("[CustomSkeletonLoader] Progress: 152/152 (ok=7 fail=145 skip=0)", output);
        Assert.Contains("[CustomSkeletonLoader] Success           : 7", output);
    }

    private void Show(Node node, SpineSprite sprite)
    {
        // The sprite is attached before the node enters the tree, and one frame is processed so
        // deferred swaps have run before the assertions.
        node.AddChild(sprite);
        game.Tree.Root.AddChild(node);
        game.Tree.ProcessFrame();
    }
}
