// The start: does the game's part. res:// is a game folder (the sample game copied beside this program,
// or the folder given as the first argument); the mods in its mods/ are loaded, then the game loads
// skeleton assets, builds the six patched node kinds, and the settings page is used.
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Animation;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using ModConfig;

// The game folder is the first argument if one is given, otherwise "game" beside the executable.
// GetFullPath turns it into an absolute path, so the printed folder and every path combined from
// it are absolute.
var game = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "game"));
ProjectSettings.ResourceRoot = Path.Combine(game, "res");
Console.WriteLine($"== Game folder: {game}");
// Mods are loaded first, so each mod's initializer has run before any asset below is loaded or any
// node is built.
ModManager.LoadMods(Path.Combine(game, "mods"));

const string ironclad = "res://animations/characters/ironclad/ironclad_skel_data.tres";
const string silent = "res://animations/characters/silent/silent_skel_data.tres";
const string ironcladMerchant = "res://animations/merchant/ironclad/ironclad_merchant_skel_data.tres";
const string defectMerchant = "res://animations/merchant/defect/defect_merchant_skel_data.tres";
const string merchantHand = "res://animations/backgrounds/merchant_room/hand/merchant_hand_skel_data.tres";
const string regentSelect = "res://animations/character_select/regent/characterselect_regent_skel_data.tres";
const string menuLogo = "res://animations/backgrounds/mainmenu/logo/main_menu_logo_skel_data.tres";

Console.WriteLine("== AssetCache.LoadAsset");
// LoadAsset goes through ResourceLoader and caches the result by path. AtlasOf prints "(none)"
// when the result is not skeleton data or has no atlas.
Console.WriteLine($"{ironclad}: atlas {AtlasOf(AssetCache.LoadAsset(ironclad))}");
Console.WriteLine($"{silent}: atlas {AtlasOf(AssetCache.LoadAsset(silent))}");
Console.WriteLine("== AssetLoadingSession");
// The session writes each loaded resource straight into the cache. Silent was cached by LoadAsset
// above, so its entry is replaced here and GetCached below reads what the session stored.
new AssetLoadingSession([defectMerchant, silent]).LoadAll();
Console.WriteLine($"{defectMerchant}: atlas {AtlasOf(AssetCache.GetCached(defectMerchant))}");
Console.WriteLine($"{silent}: atlas {AtlasOf(AssetCache.GetCached(silent))}");

// The SceneTree constructor puts Root in the tree, so a node added under Root gets its _Ready
// immediately.
var tree = new SceneTree();
Show("NCreatureVisuals", new NCreatureVisuals(), Sprite("Visuals", ironclad));
Show("NMerchantButton", new NMerchantButton(), Sprite("MerchantVisual", ironcladMerchant));
var merchant = Sprite("Merchant", defectMerchant);
Show("NMerchantCharacter", new NMerchantCharacter(), merchant);
var hand = Sprite("Merchant", merchantHand);
// The hand goes under the sprite because its _Ready takes its parent as the Spine sprite. The
// sprite is not in the tree yet, so that _Ready waits until Show adds the plain Node2D wrapper to
// Root.
hand.AddChild(new NMerchantHand());
Show("NMerchantHand", new Node2D(), hand);
Show("NRegentCharacterSelectBg", new NRegentCharacterSelectBg(), Sprite("SpineSprite", regentSelect));
var logo = Sprite("Logo", menuLogo);
// Same pattern as the hand: NSpineAutoPlayer plays its AnimationName, idle_loop by default, on its
// parent sprite once the wrapper enters the tree.
logo.AddChild(new NSpineAutoPlayer());
Show("NSpineAutoPlayer", new Node2D(), logo);
// This is the same node kind as the first case but with Silent's skeleton, which the heading marks
// as not skinned.
Show("Not skinned (NCreatureVisuals)", new NCreatureVisuals(), Sprite("Visuals", silent));

Console.WriteLine("== Settings page: Enable Debug Logs off, then an asset load (no debug lines)");
// SetValue stores the value and runs the entry's OnChanged, as the settings page would. It throws
// unless a page "CustomSkeletonLoader" with this key was registered.
ModConfigApi.SetValue("CustomSkeletonLoader", "enable_debug_logs", false);
// Ironclad is already cached from the first load, so the stub cache returns the stored resource
// without calling ResourceLoader.
AssetCache.LoadAsset(ironclad);
Console.WriteLine("== Enable Debug Logs on, then the same load");
ModConfigApi.SetValue("CustomSkeletonLoader", "enable_debug_logs", true);
AssetCache.LoadAsset(ironclad);

Console.WriteLine("== Settings page: Export pressed");
ModConfigApi.SetValue("CustomSkeletonLoader", "export_skeletons", true);
var export = Path.Combine(game, "mods", "CustomSkeletonLoader", "Spine_resource");
Console.WriteLine($"== Exported to {export}:");
foreach (var file in Directory.GetFiles(export, "*", SearchOption.AllDirectories).Order())
    Console.WriteLine($"  {Path.GetRelativePath(export, file)}");

// Each sprite gets its skeleton data before any node's _Ready reads it. A missing .tres gives null
// here.
SpineSprite Sprite(string name, string tres) =>
    new() { Name = name, SkeletonDataRes = ResourceLoader.Load<SpineSkeletonDataResource>(tres) };

string AtlasOf(Resource? resource) => (resource as SpineSkeletonDataResource)?.AtlasRes?.SourcePath ?? "(none)";

// Adds the node, with the sprite under it, to the tree, runs one frame, and prints what the sprite shows.
void Show(string kind, Node node, SpineSprite sprite)
{
    Console.WriteLine($"== {kind}");
    // The sprite is attached before the node enters the tree. When the node joins Root, the
    // sprite's _Ready runs before the node's own, children first.
    node.AddChild(sprite);
    tree.Root.AddChild(node);
    // One frame runs the calls queued with CallDeferred, including any queued by the _Ready calls
    // above.
    tree.ProcessFrame();
    // Track 0 is where the patched nodes set their animation; a null anywhere along the chain
    // prints "(none)".
    var animation = sprite.GetAnimationState()?.GetCurrent(0)?.GetAnimation().GetName() ?? "(none)";
    Console.WriteLine($"{kind}: atlas {AtlasOf(sprite.SkeletonDataRes)}, playing {animation}");
}
