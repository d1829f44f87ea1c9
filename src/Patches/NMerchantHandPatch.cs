/*
 * Replaces the Spine skeleton of the merchant hand's parent node after NMerchantHand's own _Ready
 * has run. It reads the skeleton name from the parent Node2D and builds a custom skeleton resource
 * from it. If that succeeds, the rest of the work is deferred to idle time. At that point it sets
 * the parent's skeleton data, then uses reflection on the private fields _animController and
 * _bone. It re-points _bone to the "rotate_me" bone of the new skeleton and sets track 0 to a
 * looping animation. The order matters: the bone lookup and animation setup run only after the
 * data swap. Every failure is logged as a warning and never rethrown.
 */
using System;
using System.Reflection;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;

namespace CustomSkeletonLoader.Patches
{
    [HarmonyPatch(typeof(NMerchantHand))]
    internal static class NMerchantHandPatch
    {
        [HarmonyPatch("_Ready")]
        [HarmonyPostfix]
        internal static void Postfix(NMerchantHand __instance)
        {
            try
            {
                Node2D parent = __instance.GetParent<Node2D>();
                if (parent == null)
                {
                    ModLogger.Debug("[CustomSkeletonLoader] NMerchantHand: parent is null");
                    return;
                }

                // The name comes from the parent, not the hand, because the parent is the node
                // whose skeleton data gets replaced.
                string skeletonName = SpineHelper.GetSkeletonName(parent);
                ModLogger.Debug("[CustomSkeletonLoader] NMerchantHand: parent type=" + parent.GetType().Name + ", skeleton name=" + skeletonName);
                if (string.IsNullOrEmpty(skeletonName))
                {
                    return;
                }

                // A null result means no custom skeleton exists for this name, and the hand keeps
                // the game's skeleton.
                MegaSkeletonDataResource skelData = SkeletonLoader.TryBuildMegaSkeletonDataResource(skeletonName);
                if (skelData == null)
                {
                    ModLogger.Debug("[CustomSkeletonLoader] NMerchantHand: no custom skeleton for " + skeletonName);
                    return;
                }

                ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] intercepting: " + skeletonName + ", scheduling deferred replacement");

                // The delegate captures parent, skelData and __instance, and uses them only when
                // the deferred call runs.
                Callable.From(delegate
                {
                    try
                    {
                        // 1. Basic Sanity Checks
                        if (!GodotObject.IsInstanceValid(parent) || !parent.IsInsideTree())
                        {
                            // The parent may have been freed or removed from the tree before the
                            // deferred call fires.
                            ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] parent no longer valid, skipping");
                            return;
                        }

                        // 2. Set the custom skeleton via C# Godot Bridge
                        parent.Call("set_skeleton_data_res", skelData.BoundObject);
                        ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] skeleton_data_res replaced");

                        // 3. Reflect and re-initialize internal logic fields
                        FieldInfo boneField = typeof(NMerchantHand).GetField("_bone",
                            BindingFlags.NonPublic | BindingFlags.Instance);
                        FieldInfo animField = typeof(NMerchantHand).GetField("_animController",
                            BindingFlags.NonPublic | BindingFlags.Instance);

                        // If either private field cannot be found by name, the method stops after
                        // the skeleton swap and leaves _bone as it was.
                        if (boneField == null || animField == null)
                        {
                            ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] reflection fields not found");
                            return;
                        }

                        // If the field holds no MegaSprite, the "as" cast yields null and both the
                        // bone and animation steps are skipped, yet completion is still logged
                        // below.
                        var animController = animField.GetValue(__instance) as MegaSprite;
                        if (animController != null)
                        {
                            MegaSkeleton skeleton = animController.GetSkeleton();
                            if (skeleton != null)
                            {
                                // Re-link the rotate_me bone
                                MegaBone bone = skeleton.FindBone("rotate_me");
                                if (bone != null)
                                {
                                    // Without this assignment _bone would keep the bone taken from
                                    // the skeleton that was just replaced; the lookup happens
                                    // after the data swap.
                                    boneField.SetValue(__instance, bone);
                                    ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] 'rotate_me' bone re-initialized");
                                }
                                else
                                {
                                    ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] 'rotate_me' not found in new skeleton");
                                }

                                // 4. Play the first animation of the new skeleton
                                MegaAnimationState animState = animController.GetAnimationState();
                                if (animState != null)
                                {
                                    var animations = skeleton?.GetData()?.GetAnimations();
                                    string targetAnim = "default";
                                    // For example, if the new skeleton's first animation is named
                                    // "idle", targetAnim becomes "idle". An empty or null list
                                    // keeps "default".
                                    if (animations != null && animations.Count > 0)
                                    {
                                        targetAnim = new MegaAnimation(animations[0]).GetName();
                                    }

                                    // This sets track 0 to loop, with the chosen name.
                                    animState.SetAnimation(targetAnim, true, 0);
                                    ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] animation set to '" + targetAnim + "'");
                                }
                            }
                        }

                        ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] deferred replacement complete");
                    }
                    catch (Exception ex)
                    {
                        ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] deferred error: " + ex.Message + "\n" + ex.StackTrace);
                    }
                }).CallDeferred();

                // This logs at scheduling time, before any of the deferred work has run.
                ModLogger.Warn("[CustomSkeletonLoader] [MerchantHand] deferred replacement scheduled for " + skeletonName);
            }
            catch (Exception ex)
            {
                // Errors from the synchronous part are logged with their stack trace, so the
                // hand's _Ready still completes from the game's point of view.
                ModLogger.Warn("[CustomSkeletonLoader] NMerchantHand patch error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}
