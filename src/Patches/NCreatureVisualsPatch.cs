/*
 * After a combat creature's visuals are ready, replaces the skeleton on its SpineBody when
 * SkeletonLoader has a match for the current skeleton name, and keeps the animation that was
 * playing.
 */
using Godot;
using MegaCrit.Sts2.Core.Nodes.Combat;
using HarmonyLib;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(NCreatureVisuals))]
    internal static class NCreatureVisualsPatch
    {
        [HarmonyPatch("_Ready")]
        [HarmonyPostfix]
        internal static void Postfix(NCreatureVisuals __instance)
        {
            try
            {
                if (__instance == null) return;

                if (__instance.SpineBody == null) return;

                var spineObj = __instance.SpineBody.BoundObject;
                if (spineObj == null) return;

                var name = SpineHelper.GetSkeletonName(spineObj);
                if (string.IsNullOrEmpty(name)) return;

                var skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(name);
                if (skelData == null) return;

                // The track 0 animation is read before the swap so it can be re-applied to the new
                // skeleton. SetAnimation skips it if the new skeleton lacks that name.
                var savedAnim = SpineHelper.GetCurrentAnimationName(spineObj);

                try
                {
                    __instance.SpineBody.SetSkeletonDataRes(skelData);

                    if (!string.IsNullOrEmpty(savedAnim))
                    {
                        SpineHelper.SetAnimation(spineObj, savedAnim);
                        ModLogger.Debug($"[CustomSkeletonLoader] NCreatureVisuals animation restored: {savedAnim}");
                    }
                }
                catch (Exception setEx)
                {
                    // The inner catch reports swap failures with the skeleton name. The outer one
                    // catches errors from the lookups above, so no exception escapes into the
                    // game's _Ready.
                    ModLogger.Warn($"[CustomSkeletonLoader] NCreatureVisuals error setting skeleton data for '{name}': {setEx.Message}");
                }
            }
            catch (Exception ex)
            {
                ModLogger.Warn($"[CustomSkeletonLoader] NCreatureVisuals patch error: {ex.Message}");
            }
        }
    }
}
