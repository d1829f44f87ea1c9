/*
 * Before the character select background's _Ready runs, replaces the skeleton of its SpineSprite
 * child when a custom match exists, then starts that skeleton's first animation.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using HarmonyLib;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(NRegentCharacterSelectBg))]
    internal static class NRegentCharacterSelectBgPatch
    {
        [HarmonyPatch("_Ready")]
        [HarmonyPrefix]
        internal static void Prefix(NRegentCharacterSelectBg __instance)
        {
            // The prefix returns void, so the original _Ready always runs after it, whether or not
            // a swap happened or an error was caught.
            try
            {
                var spineSprite = __instance.GetNodeOrNull<Godot.Node>("SpineSprite");
                if (spineSprite == null) return;

                var name = SpineHelper.GetSkeletonName(spineSprite);
                if (string.IsNullOrEmpty(name)) return;

                var skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(name);
                if (skelData == null) return;

                ModLogger.Debug($"[CustomSkeletonLoader] NRegentCharacterSelectBg: replacing skeleton for {name}");

                var spine = new MegaSprite(spineSprite);
                spine.SetSkeletonDataRes(skelData);

                // The first animation of the new skeleton is played, looped on track 0, because no
                // animation name from the old skeleton is carried over.
                SpineHelper.PlayFirstAvailableAnimation(spineSprite);
                ModLogger.Debug($"[CustomSkeletonLoader] NRegentCharacterSelectBg: skeleton replaced and animation started for {name}");
            }
            catch (Exception ex)
            {
                ModLogger.Warn($"[CustomSkeletonLoader] NRegentCharacterSelectBg prefix error: {ex.Message}");
            }
        }
    }
}
