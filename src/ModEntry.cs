/*
 * Starts the mod through Init, which the ModInitializer attribute names. Config registration comes
 * first because every debug log line checks the config. Reading SkeletonsPath then runs
 * SkeletonLoader's static setup, which scans the atlas folder. Finally Harmony applies every patch
 * class in this assembly.
 */
namespace CustomSkeletonLoader
{
    [MegaCrit.Sts2.Core.Modding.ModInitializer("Init")]
    public static class ModEntry
    {
        private static HarmonyLib.Harmony? _harmony;
        public static void Init()
        {
            ModConfigIntegration.Register();
            ModLogger.Debug("[CustomSkeletonLoader] Initializing...");

            ModLogger.Debug($"[CustomSkeletonLoader] Skeletons path: {SkeletonLoader.SkeletonsPath}");

            // Initialize Harmony patches
            _harmony = new HarmonyLib.Harmony("com.valrilix.customskeletonloader");
            _harmony.PatchAll();
            var patchedMethods = _harmony.GetPatchedMethods();
            var count = 0;
            foreach (var m in patchedMethods)
            {
                count++;
                ModLogger.Debug($"[CustomSkeletonLoader] Patched: {m.DeclaringType?.Name}.{m.Name}");
            }
            // This uses Log.Info directly instead of ModLogger.Debug, so the patch count appears
            // even when debug logging is off.
            MegaCrit.Sts2.Core.Logging.Log.Info($"[CustomSkeletonLoader] Loaded successfully! {count} methods patched.");
        }
    }
}
