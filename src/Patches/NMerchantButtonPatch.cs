/*
 * Before the merchant button's _Ready runs, swaps the skeleton data on its %MerchantVisual node
 * for a custom one when a match exists.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using HarmonyLib;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(NMerchantButton))]
    internal static class NMerchantButtonPatch
    {
        [HarmonyPatch("_Ready")]
        [HarmonyPrefix]
        internal static bool Prefix(NMerchantButton __instance)
        {
            try
            {
                var spineNode = __instance.GetNodeOrNull<Godot.Node>("%MerchantVisual");
                if (spineNode == null) return true;

                var name = SpineHelper.GetSkeletonName(spineNode);
                if (string.IsNullOrEmpty(name)) return true;

                var skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(name);
                if (skelData == null) return true;

                ModLogger.Debug($"[CustomSkeletonLoader] NMerchantButton intercepting: {name}");

                // The node is driven through Godot's generic Call, passing the native object that
                // the built resource wraps.
                spineNode.Call("set_skeleton_data_res", skelData.BoundObject);
                ModLogger.Debug($"[CustomSkeletonLoader] NMerchantButton replaced: {name}");
            }
            catch (Exception ex)
            {
                ModLogger.Warn($"[CustomSkeletonLoader] NMerchantButton patch error: {ex.Message}");
            }
            // Always returns true, so the original _Ready runs afterwards. It runs on the replaced
            // data when the swap succeeded, and also after any caught error.
            return true;
        }

    }
}
