/*
 * Replaces the skeleton of the Spine node that owns an auto-player. When the parent's skeleton
 * name has a custom match, the swap and the start of the first animation are queued as a deferred
 * call, and the original _Ready is skipped. Otherwise, or on error, the game's _Ready runs as
 * usual.
 */
using MegaCrit.Sts2.Core.Nodes.Animation;
using HarmonyLib;
using Godot;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(NSpineAutoPlayer))]
    internal static class NSpineAutoPlayerPatch
    {
        [HarmonyPatch("_Ready")]
        [HarmonyPrefix]
        internal static bool Prefix(NSpineAutoPlayer __instance)
        {
            try
            {
                var parent = __instance.GetParent();
                // A parent outside the scene tree is left to the original _Ready, as is one whose
                // name has no custom match.
                if (parent == null || !parent.IsInsideTree())
                {
                    return true;
                }
                var name = SpineHelper.GetSkeletonName(parent);
                if (string.IsNullOrEmpty(name))
                {
                    return true;
                }
                var skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(name);
                if (skelData == null)
                {
                    return true;
                }
                ModLogger.Debug($"[CustomSkeletonLoader] NSpineAutoPlayer: scheduling deferred replacement for {name}");
                Callable.From(() =>
                {
                    try
                    {
                        // By the time the deferred call runs, the parent may have been freed,
                        // removed from the tree or queued for deletion, so each of these is
                        // rechecked before the parent is touched.
                        if (GodotObject.IsInstanceValid(parent) && parent.IsInsideTree() && !parent.IsQueuedForDeletion())
                        {
                            parent.Call("set_skeleton_data_res", skelData.BoundObject);
                            SpineHelper.PlayFirstAvailableAnimation(parent);
                            ModLogger.Debug($"[CustomSkeletonLoader] NSpineAutoPlayer: deferred skeleton replacement + animation started for {name}");
                        }
                        else
                        {
                            ModLogger.Debug($"[CustomSkeletonLoader] NSpineAutoPlayer: skipped deferred call, node no longer valid for {name}");
                        }
                    }
                    catch (Exception deferredEx)
                    {
                        ModLogger.Warn($"[CustomSkeletonLoader] NSpineAutoPlayer deferred call error: {deferredEx.Message}");
                    }
                }).CallDeferred();
                ModLogger.Debug($"[CustomSkeletonLoader] NSpineAutoPlayer: skeleton replacement scheduled for {name}");
                // Returning false means the auto-player's own _Ready never runs for this node, so
                // the deferred call is what starts an animation.
                return false;
            }
            catch (Exception ex)
            {
                ModLogger.Warn($"[CustomSkeletonLoader] NSpineAutoPlayer prefix error: {ex.Message}");
                return true;
            }
        }
    }
}
