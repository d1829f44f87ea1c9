/*
 * Reads from and drives Spine nodes for the patches. A skeleton name comes from the resource path
 * of the node's skeleton_data_res, with the _skel_data suffix removed. Each internal method
 * catches its own errors, so callers get an empty string, null or no action instead of an
 * exception. The animation helpers wrap the node in MegaSprite and act on track 0 by default.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

namespace CustomSkeletonLoader
{
    internal static class SpineHelper
    {
        internal static string GetSkeletonName(GodotObject? spineObj)
        {
            if (spineObj == null) return "";
            try
            {
                Godot.Variant skelData = spineObj.Get("skeleton_data_res");
                return ExtractNameFromSkeletonData(skelData);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Node derives from GodotObject, so a Node argument binds to this overload. Both overloads
        /// read the same property in the same way.
        /// </summary>
        internal static string GetSkeletonName(Godot.Node? node)
        {
            if (node == null) return "";
            try
            {
                Godot.Variant skelData = node.Get("skeleton_data_res");
                return ExtractNameFromSkeletonData(skelData);
            }
            catch
            {
                return "";
            }
        }

        internal static string? GetCurrentAnimationName(GodotObject? spineObj, int track = 0)
        {
            try
            {
                var spineSprite = new MegaSprite(spineObj);
                var animState = spineSprite.GetAnimationState();
                var currentEntry = animState?.GetCurrent(track);
                // Returns null when the track has no current entry or the entry has no animation,
                // for example on a sprite with nothing playing.
                return currentEntry?.GetAnimation()?.GetName();
            }
            catch (Exception ex)
            {
                ModLogger.Debug($"[CustomSkeletonLoader] Failed to get animation name: {ex.Message}");
                return null;
            }
        }


        internal static void SetAnimation(GodotObject? spineObj, string animName, bool loop = true, int track = 0)
        {
            if (spineObj == null || string.IsNullOrEmpty(animName)) return;
            try
            {
                var spineSprite = new MegaSprite(spineObj);
                var skelData = spineSprite.GetSkeleton()?.GetData();
                // If the skeleton data cannot be read, the existence check is skipped and the
                // animation is set anyway. A name missing from data that is present is skipped
                // with a warning.
                if (skelData != null)
                {
                    var anim = skelData.FindAnimation(animName);
                    if (anim == null)
                    {
                        ModLogger.Warn($"[CustomSkeletonLoader] Animation '{animName}' not found in new skeleton. Skipping.");
                        return;
                    }
                }
                var animState = spineSprite.GetAnimationState();
                animState?.SetAnimation(animName, loop, track);
            }
            catch (Exception ex)
            {
                ModLogger.Debug($"[CustomSkeletonLoader] Failed to set animation: {ex.Message}");
            }
        }

        internal static void PlayFirstAvailableAnimation(Godot.Node spineNode, bool loop = true)
        {
            try
            {
                var spineSprite = new MegaSprite(spineNode);
                var skelData = spineSprite.GetSkeleton()?.GetData();
                var animations = skelData?.GetAnimations();
                // The first entry of the skeleton's animation list is used. With no skeleton data
                // or an empty list, nothing is played.
                if (animations != null && animations.Count > 0)
                {
                    var firstAnim = new MegaAnimation(animations[0]);
                    string animName = firstAnim.GetName();
                    var animState = spineSprite.GetAnimationState();
                    animState?.SetAnimation(animName, loop, 0);
                    ModLogger.Debug($"[CustomSkeletonLoader] Playing first available animation: {animName}");
                }
            }
            catch (Exception ex)
            {
                ModLogger.Debug($"[CustomSkeletonLoader] Failed to play first animation: {ex.Message}");
            }
        }

        private static string ExtractNameFromSkeletonData(Godot.Variant skelData)
        {
            var skelDataObj = skelData.AsGodotObject();
            if (skelDataObj == null) return "";
            var resPath = skelDataObj.Get("resource_path").AsString();
            if (!string.IsNullOrEmpty(resPath))
            {
                var baseName = Path.GetFileNameWithoutExtension(resPath);
                if (baseName.EndsWith("_skel_data", StringComparison.OrdinalIgnoreCase))
                    baseName = baseName[..^"_skel_data".Length];
                return baseName;
            }
            return "";
        }
    }
}
