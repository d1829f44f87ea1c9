/*
 * Intercepts skeleton data resources at two points in asset loading and swaps in custom skeletons
 * built from the mod folder. Both prefixes turn the path into a name, record it in
 * SkeletonRegistry and ask SkeletonLoader for a replacement. When there is none, the game's own
 * resource stays.
 */
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using HarmonyLib;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(AssetLoadingSession))]
    internal static class AssetLoadingSessionAddToCachePatch
    {
        [HarmonyPatch("AddToCache")]
        [HarmonyPrefix]
        internal static void Prefix(ref Godot.Resource resource, string path)
        {
            if (resource == null) return;

            string resClass = resource.GetClass();
            if (resClass != "SpineSkeletonDataResource") return;

            string name = SkeletonLoader.ResolveNameFromPath(path);
            ModLogger.Debug($"[CustomSkeletonLoader] Session intercepting: {path} -> {name}");

            if (string.IsNullOrEmpty(name)) return;

            SkeletonRegistry.Record(name, path, resource);

            var skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(name);
            if (skelData == null) return;
            // Because resource is passed by ref, assigning it here makes the original AddToCache
            // store the custom resource under the game's path.
            resource = (Godot.Resource)skelData.BoundObject;
            ModLogger.Debug($"[CustomSkeletonLoader] Session replaced: {name}");
        }
    }

    [HarmonyPatch(typeof(AssetCache))]
    internal static class AssetCacheLoadAssetPatch
    {
        [HarmonyPatch("LoadAsset")]
        [HarmonyPrefix]
        internal static bool Prefix(string path, ref Godot.Resource __result)
        {
            // Any .tres path is tried, not only skeleton data, so a replacement happens whenever
            // the resolved name finds an atlas.
            if (!path.EndsWith(".tres", StringComparison.OrdinalIgnoreCase))
                return true;

            string name = SkeletonLoader.ResolveNameFromPath(path);
            ModLogger.Debug($"[CustomSkeletonLoader] Cache intercepting: {path} -> {name}");

            if (string.IsNullOrEmpty(name)) return true;

            SkeletonRegistry.Record(name, path);

            var skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(name);
            if (skelData == null) return true;

            __result = (Godot.Resource)skelData.BoundObject;
            ModLogger.Debug($"[CustomSkeletonLoader] Cache replaced: {name}");

            // Returning false skips the original LoadAsset, so the caller receives __result. Every
            // earlier return of true lets the game load the asset itself.
            return false;
        }
    }
}
