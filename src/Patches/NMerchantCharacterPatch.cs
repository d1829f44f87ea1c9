/*
 * Swaps in a custom Spine skeleton for the merchant character before the game's own _Ready runs.
 * The swap happens when the node's first child is a SpineSprite and a custom skeleton resource can
 * be built from that sprite's skeleton name. It then starts an animation right away and schedules
 * a looping "relaxed_loop" replay through the instance's PlayAnimation method. The prefix returns
 * true on every path, so the original _Ready always runs afterwards, even when an exception is
 * caught and logged.
 */
using System;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(NMerchantCharacter))]
    internal static class NMerchantCharacterPatch
    {
        [HarmonyPatch("_Ready")]
        [HarmonyPrefix]
        internal static bool Prefix(NMerchantCharacter __instance)
        {
            try
            {
                // Each early return of true leaves the character untouched and simply lets the
                // original _Ready proceed.
                if (__instance.GetChildCount() == 0) return true;
                Node child = __instance.GetChild(0);
                if (child == null || child.GetClass() != "SpineSprite") return true;

                string skeletonName = SpineHelper.GetSkeletonName(child);
                if (string.IsNullOrEmpty(skeletonName)) return true;

                MegaSkeletonDataResource skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(skeletonName);
                if (skelData == null) return true;

                ModLogger.Debug("[CustomSkeletonLoader] NMerchantCharacter intercepting: " + skeletonName);

                child.Call("set_skeleton_data_res", skelData.BoundObject);
                SpineHelper.PlayFirstAvailableAnimation(child, true);
                ModLogger.Debug("[CustomSkeletonLoader] NMerchantCharacter replaced and animation started: " + skeletonName);

                // The replay is scheduled only for a live node that is in the tree and not pending
                // deletion.
                if (GodotObject.IsInstanceValid(__instance) && __instance.IsInsideTree() && !__instance.IsQueuedForDeletion())
                {
                    // CallDeferred runs the delegate during idle processing, after the original
                    // _Ready has finished.
                    Callable.From(delegate
                    {
                        try
                        {
                            // This is checked again because the node can be freed or leave the
                            // tree between scheduling and execution.
                            if (GodotObject.IsInstanceValid(__instance) && __instance.IsInsideTree())
                            {
                                __instance.Call("PlayAnimation", "relaxed_loop", true);
                                ModLogger.Debug("[CustomSkeletonLoader] NMerchantCharacter: deferred animation replay completed");
                            }
                        }
                        catch (Exception deferredEx)
                        {
                            ModLogger.Warn("[CustomSkeletonLoader] NMerchantCharacter deferred animation error: " + deferredEx.Message);
                        }
                    }).CallDeferred();
                    ModLogger.Debug("[CustomSkeletonLoader] NMerchantCharacter animation replay scheduled");
                }
            }
            catch (Exception ex)
            {
                ModLogger.Warn("[CustomSkeletonLoader] NMerchantCharacter patch error: " + ex.Message);
            }
            return true;
        }
    }
}
