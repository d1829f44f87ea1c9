using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Godot;
using ModConfig;

namespace CustomSkeletonLoader;

internal static class ModConfigIntegration
{
    /// <summary>
    /// Used as the ModConfig mod id, the display name and the English label, so changing it also
    /// changes the id that stored settings are read back under.
    /// </summary>
    private const string ModId = "CustomSkeletonLoader";

    /// <summary>
    /// Entry keys shared by Register (through the Create*Entry helpers) and by IsDebugLogEnabled; a
    /// key read here must match the key registered or GetValue will not find it.
    /// </summary>
    internal const string KeyEnableDebugLogs = "enable_debug_logs";
    internal const string KeyExportSkeletons  = "export_skeletons";

    // volatile 防止并发读到半污化状态
    private static volatile bool _isExporting = false;
    /// <summary>
    /// Counts ExportPngFromSpatlas calls in the current export and is reset at its start; only
    /// calls 1 to 5 print the step-by-step PNG trace, so a run of 150 skeletons logs detail for the
    /// first five only.
    /// </summary>
    private static int _pngCallCount = 0;
    private static Dictionary<string, string> _pckFileCache;

    /// <summary>
    /// Reads the stored bool for the debug-log entry; any exception, such as ModConfig not being
    /// loaded or the key not being registered, yields true, matching the entry's DefaultValue.
    /// </summary>
    internal static bool IsDebugLogEnabled()
    {
        try 
        {
            return ModConfigApi.GetValue<bool>(ModId, KeyEnableDebugLogs);
        }
        catch 
        {
            // ModConfig 未加载时默认启用调试日志
            return true;
        }
    }

    /// <summary>
    /// Registers one ModConfig page with the debug toggle and the export button; a failure is
    /// logged and swallowed, so the mod keeps running without a settings page.
    /// </summary>
    internal static void Register()
    {
        try
        {
            ModConfig.ModConfigApi.Register(
                modId: ModId,
                displayName: ModId,
                labels: new Dictionary<string, string>
                {
                    ["en"] = ModId,
                    ["zhs"] = "自定义骨骼加载器",
                },
                entries: new[]
                {
                    CreateDebugLogEntry(),
                    CreateExportButtonEntry(),
                });

            GD.Print("[CustomSkeletonLoader] ModConfig registered successfully");
        }
        catch (Exception ex)
        {
            GD.PrintErr($"[CustomSkeletonLoader] Failed to register ModConfig: {ex}");
        }
    }

    /// <summary>
    /// Runs last in an export, after MergeSharedSkeletons, over each top-level folder under
    /// exportDir. For each folder with at least one PNG and at most one .atlas it writes a
    /// "unified" subfolder in which the atlas and .skel are renamed to the base name of the first
    /// listed PNG, together with the PNGs the atlas refers to. Any exception stops the whole pass
    /// and only its message is logged.
    /// </summary>
    private static void CreateUnifiedCopy(string exportDir)
    {
        try
        {
            int dirCount = 0;
            int fileCount = 0;

            foreach (string dir in Directory.GetDirectories(exportDir))
            {
                string dirName = Path.GetFileName(dir);
                if (dirName.Equals("unified", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string[] pngFiles = Directory.GetFiles(dir, "*.png");
                // Folders without a PNG are skipped entirely, so a skeleton whose page export
                // failed gets no unified copy even if its .atlas and .skel are present.
                if (pngFiles.Length == 0)
                {
                    continue;
                }

                // The first PNG name returned by GetFiles becomes the shared base name; with pages
                // "boss.png" and "boss_2.png" and "boss.png" listed first, the copies are named
                // boss.atlas and boss.skel.
                string baseName = Path.GetFileNameWithoutExtension(pngFiles[0]);
                string unifiedDir = Path.Combine(dir, "unified");

                // 从 atlas 引用中收集 PNG 名
                HashSet<string> atlasPngNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Collects page names from every .atlas in the folder before the multi-atlas check
                // below, so a folder with two atlases is still read here and then skipped.
                foreach (string atlasFile in Directory.GetFiles(dir, "*.atlas"))
                {
                    string atlasContent = File.ReadAllText(atlasFile);
                    List<string> pngNames = ExtractPngNamesFromAtlas(atlasContent);
                    foreach (string name in pngNames)
                        atlasPngNames.Add(name);
                }

                // 兜底：如果没有 atlas 引用，使用实际 PNG 文件名
                if (atlasPngNames.Count == 0)
                {
                    // If no atlas lists a page, every PNG in the folder is treated as referenced,
                    // so all of them are copied into unified/.
                    foreach (string pngFile in pngFiles)
                        atlasPngNames.Add(Path.GetFileName(pngFile));
                }

                // 创建 unified copy
                int dirFileCount = 0;
                string[] atlasFiles = Directory.GetFiles(dir, "*.atlas");
                // A folder with two or more atlases cannot map to one base name and is skipped
                // before unified/ is created; it also adds nothing to the logged counts.
                if (atlasFiles.Length > 1)
                {
                    GD.Print($"[CustomSkeletonLoader] Skip: {dirName} has {atlasFiles.Length} atlas files, skipping unified/");
                    continue;
                }
                Directory.CreateDirectory(unifiedDir);

                foreach (string atlasFile in atlasFiles)
                {
                    // The atlas copy takes the PNG base name, not the atlas's own name, so a
                    // loader can find atlas, skel and page under one name.
                    string unifiedAtlas = Path.Combine(unifiedDir, baseName + ".atlas");
                    File.Copy(atlasFile, unifiedAtlas, overwrite: true);
                    // Rewrites only the copy in unified/; the atlas beside it stays as exported.
                    UpdateAtlasPngReferences(unifiedAtlas, atlasPngNames);
                    dirFileCount++;
                }

                foreach (string skelFile in Directory.GetFiles(dir, "*.skel"))
                {
                    // Every .skel in the folder is written to the same unified name with overwrite
                    // on, so when several exist the one copied last is what remains.
                    string unifiedSkel = Path.Combine(unifiedDir, baseName + ".skel");
                    File.Copy(skelFile, unifiedSkel, overwrite: true);
                    dirFileCount++;
                }

                // Only names that exist as files in the skeleton folder are copied; a page named
                // in the atlas but never exported is left out without a message.
                foreach (string pngName in atlasPngNames)
                {
                    string srcPng = Path.Combine(dir, pngName);
                    if (File.Exists(srcPng))
                    {
                        File.Copy(srcPng, Path.Combine(unifiedDir, pngName), overwrite: true);
                        dirFileCount++;
                    }
                }

                dirCount++;
                fileCount += dirFileCount;
            }

            GD.Print($"[CustomSkeletonLoader] Unified copy: {fileCount} files in {dirCount} skeleton dirs (embedded unified/)");
        }
        catch (Exception ex)
        {
            GD.PrintErr("[CustomSkeletonLoader] Unified copy error: " + ex.Message);
        }
    }

    /// <summary>
    /// Rewrites the atlas in place line by line. A line whose trimmed text ends in ".png" and is
    /// one of validPngNames is written back trimmed, which also drops a trailing '\r' from CRLF
    /// files; every other line, including unknown .png lines, is written back unchanged. Errors are
    /// logged and leave the file as it was.
    /// </summary>
    private static void UpdateAtlasPngReferences(string atlasPath, HashSet<string> validPngNames)
    {
        try
        {
            string content = File.ReadAllText(atlasPath);
            // Splitting on '\n' alone keeps any '\r' at the end of each part, and the join below
            // restores the same '\n' separators, so lines that are not changed keep their original
            // endings.
            string[] lines = content.Split('\n');
            List<string> newLines = new List<string>();

            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                if (trimmed.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    newLines.Add(validPngNames.Contains(trimmed) ? trimmed : line);
                }
                else
                {
                    newLines.Add(line);
                }
            }

            File.WriteAllText(atlasPath, string.Join("\n", newLines));
        }
        catch (Exception ex)
        {
            GD.PrintErr("[CustomSkeletonLoader] Failed to update atlas references for " + atlasPath + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Matches "image_file:" followed by a name ending in ".png" on one line; "." does not cross a
    /// newline and the greedy ".+" stops at the last ".png" on that line, so "image_file: hero.png"
    /// captures "hero.png".
    /// </summary>
    private static readonly Regex AtlasImagePattern = new Regex(
        @"image_file:\s*(.+\.png)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Holds what TresFileParser.Parse pulled out of one skeleton .tres. Strings start empty rather
    /// than null, so callers can test them with IsNullOrEmpty.
    /// </summary>
    internal class ParsedSkeletonData
    {
        public string TresPath { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string AtlasPath { get; set; } = string.Empty;
        public string SkelPath { get; set; } = string.Empty;
        public string AtlasUid { get; set; } = string.Empty;
        public string SkelUid { get; set; } = string.Empty;
        /// <summary>
        /// Both resource paths are required; a .tres that names only an atlas or only a skel is
        /// counted as skipped by ExportAllSkeletons.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(AtlasPath) && !string.IsNullOrEmpty(SkelPath);
    }

    internal static class TresFileParser
    {
        /// <summary>
        /// Matches one [ext_resource ...] header of type SpineAtlasResource with uid before path;
        /// "[^\]]*" keeps the match inside that one bracket, so a header that lists path before uid
        /// does not match.
        /// </summary>
        private static readonly Regex AtlasPattern = new Regex(
            @"\[ext_resource\s+type=""SpineAtlasResource""[^\]]*uid=""(uid://[^""]+)""[^\]]*path=""(res://[^""]+\.atlas)""",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex SkelPattern = new Regex(
            @"\[ext_resource\s+type=""SpineSkeletonFileResource""[^\]]*uid=""(uid://[^""]+)""[^\]]*path=""(res://[^""]+\.skel)""",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        internal static ParsedSkeletonData Parse(string tresPath, string content)
        {
            var result = new ParsedSkeletonData { TresPath = tresPath };

            var atlasMatch = AtlasPattern.Match(content);
            if (atlasMatch.Success)
            {
                result.AtlasUid = atlasMatch.Groups[1].Value;
                result.AtlasPath = atlasMatch.Groups[2].Value;
            }

            var skelMatch = SkelPattern.Match(content);
            if (skelMatch.Success)
            {
                result.SkelUid = skelMatch.Groups[1].Value;
                result.SkelPath = skelMatch.Groups[2].Value;
            }

            // Name comes from the atlas file, not from the .tres, and it later serves as the
            // duplicate key and the output folder name.
            if (!string.IsNullOrEmpty(result.AtlasPath))
                result.Name = Path.GetFileNameWithoutExtension(result.AtlasPath);

            return result;
        }
    }

    /// <summary>
    /// Started by the config button. For each hard-coded .tres path it loads the bytes, parses them
    /// and exports the skeleton once per atlas name, counting ok, fail and skip; then it merges
    /// identical skeletons and builds the unified copies. An exception on one entry is logged and
    /// counted as a fail without stopping the loop. The finally block always drops the file cache
    /// and clears the busy flag, even when the loop or the later passes throw.
    /// </summary>
    internal static void ExportAllSkeletons()
    {
        // A second call while an export is running logs and returns at once without touching
        // shared state.
        if (_isExporting)
        {
            GD.Print("[CustomSkeletonLoader] Export already in progress, skipping...");
            return;
        }

        _isExporting = true;
        try
        {
            GD.Print("[CustomSkeletonLoader] Starting skeleton export (runtime PCK read)...");
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            // Resetting here means each export prints the detailed PNG trace again for its first
            // five skeletons.
            _pngCallCount = 0; // 每次调用清零计数器

            // All output goes under this root, which is created if needed; existing folders from
            // an earlier export are reused and files in them are overwritten.
            string exportRoot = SkeletonRegistry.ExportRootPath;
            Directory.CreateDirectory(exportRoot);

            // ---- 策略：直接使用硬编码的 .tres 路径列表 ----
            string[] tresPaths = GetKnownSkeletonTresPaths();
            GD.Print($"[CustomSkeletonLoader] Known skeleton .tres count: {tresPaths.Length}");

            int successCount = 0;
            int failCount = 0;
            int skippedCount = 0;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int idx = 0; idx < tresPaths.Length; idx++)
            {
                string tresPath = tresPaths[idx];
                try
                {
                    byte[] bytes = LoadResBytes(tresPath);
                    // A .tres that cannot be read by any of LoadResBytes' methods, or reads as
                    // empty, counts as a fail, not a skip.
                    if (bytes == null || bytes.Length == 0)
                    {
                        failCount++;
                        continue;
                    }

                    string content = System.Text.Encoding.UTF8.GetString(bytes);
                    var parsed = TresFileParser.Parse(tresPath, content);

                    if (!parsed.IsValid)
                    {
                        skippedCount++;
                        continue;
                    }

                    // Duplicates are detected by atlas name, ignoring letter case, so two .tres
                    // files that point at the same atlas export it once and the second counts as
                    // skipped.
                    if (seen.Contains(parsed.Name))
                    {
                        skippedCount++;
                        continue;
                    }
                    seen.Add(parsed.Name);

                    // ExportFromPck reports success if the atlas or the skel was copied; missing
                    // PNG pages do not make it fail.
                    if (ExportFromPck(parsed, exportRoot))
                        successCount++;
                    else
                        failCount++;
                }
                catch (Exception ex)
                {
                    GD.PrintErr($"[CustomSkeletonLoader] Error processing {tresPath}:\n{ex}");
                    failCount++;
                }
                finally
                {
                    // Logs progress every 25 entries and once more after the last entry, also after
                    // an entry that was skipped or failed. With 150 paths, lines appear at 25, 50 … 150.
                    if ((idx + 1) % 25 == 0 || idx + 1 == tresPaths.Length)
                        GD.Print($"[CustomSkeletonLoader] Progress: {idx + 1}/{tresPaths.Length} (ok={successCount} fail={failCount} skip={skippedCount})");
                }
            }

            sw.Stop();

            GD.Print($"[CustomSkeletonLoader] ═════ EXPORT COMPLETE ═════");
            GD.Print($"[CustomSkeletonLoader] Total .tres      : {tresPaths.Length}");
            GD.Print($"[CustomSkeletonLoader] Success           : {successCount}");
            GD.Print($"[CustomSkeletonLoader] Failed             : {failCount}");
            GD.Print($"[CustomSkeletonLoader] Skipped(dup/invalid): {skippedCount}");
            GD.Print($"[CustomSkeletonLoader] Time elapsed       : {sw.Elapsed.TotalSeconds:F2}s");
            GD.Print($"[CustomSkeletonLoader] Output directory   : {exportRoot}");

            // 合并相同 .skel 的角色目录为 shared 目录
            MergeSharedSkeletons(exportRoot);

            // 创建 unified copy（扁平化的统一访问路径）
            CreateUnifiedCopy(exportRoot);
        }
        finally
        {
            // Clearing the cache makes the next export rescan the imported folder, so files that
            // changed between exports are seen.
            _pckFileCache = null; // 清理缓存
            _isExporting = false;
        }
    }

    /// <summary>
    /// 合并使用相同 .skel 文件的角色目录为 shared 目录
    /// </summary>
    private static void MergeSharedSkeletons(string exportDir)
    {
        // Groups top-level skeleton folders by the MD5 of each .skel's bytes; MD5 serves only as a
        // content fingerprint. The first folder seen with a given hash keeps it, and each later
        // folder with the same hash moves its files into that first folder, skipping any name
        // already present there, then is deleted once it is empty. Any exception stops the whole
        // pass and only its message is logged.
        try
        {
            // 计算每个目录的 .skel MD5 指纹
            var skelFingerprints = new Dictionary<string, string>(); // hash -> target folder
            
            string[] dirs = Directory.GetDirectories(exportDir);
            foreach (string dir in dirs)
            {
                string[] skelFiles = Directory.GetFiles(dir, "*.skel");
                foreach (string skelFile in skelFiles)
                {
                    // A new MD5 instance is created and disposed for each .skel file.
                    using var md5 = System.Security.Cryptography.MD5.Create();
                    byte[] hash = md5.ComputeHash(File.ReadAllBytes(skelFile));
                    string hashStr = Convert.ToHexString(hash);
                    
                    // The folder holding the first occurrence of a fingerprint becomes the merge
                    // target for later folders with the same bytes, so the surviving name depends
                    // on the order GetDirectories returns.
                    if (!skelFingerprints.ContainsKey(hashStr))
                    {
                        skelFingerprints[hashStr] = dir; // 记录首个目录
                    }
                    else
                    {
                        // 当前目录的 .skel 与已有目录相同，合并到已有目录
                        string target = skelFingerprints[hashStr];
                        foreach (string f in Directory.GetFiles(dir))
                        {
                            string dest = Path.Combine(target, Path.GetFileName(f));
                            // An existing file with the same name in the target is kept and the
                            // source file is left behind, which also keeps the source folder from
                            // being deleted.
                            if (!File.Exists(dest)) File.Move(f, dest);
                        }
                        // 目录为空时删除
                        if (Directory.GetFiles(dir).Length == 0)
                            Directory.Delete(dir);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            GD.PrintErr($"[CustomSkeletonLoader] Merge error: {ex.Message}");
        }
    }

    /// <summary>
    /// The full list of skeleton .tres resources that an export tries; ExportAllSkeletons reads
    /// nothing outside this list, so a skeleton missing from it is never exported.
    /// </summary>
    private static string[] GetKnownSkeletonTresPaths()
    {
        return new[]
        {
            "res://animations/backgrounds/ceremonial_beast/bg_ceremonial_beast_bottom_skel_data.tres",
            "res://animations/backgrounds/ceremonial_beast/bg_ceremonial_beast_top_skel_data.tres",
            "res://animations/backgrounds/fake_merchant_room/hand/fake_merchant_hand_skel_data.tres",
            "res://animations/backgrounds/mainmenu/bottom/main_menu_bottom_skel_data.tres",
            "res://animations/backgrounds/mainmenu/logo/main_menu_logo_skel_data.tres",
            "res://animations/backgrounds/mainmenu/top/main_menu_top_skel_data.tres",
            "res://animations/backgrounds/merchant_room/hand/merchant_hand_skel_data.tres",
            "res://animations/backgrounds/tezcatara/tezcatara_skel_data_resource.tres",
            "res://animations/backgrounds/treasure_room/chest_room_act_1_skel_data.tres",
            "res://animations/backgrounds/treasure_room/chest_room_act_2_skel_data.tres",
            "res://animations/backgrounds/treasure_room/chest_room_act_3_skel_data.tres",
            "res://animations/character_select/defect/characterselect_defect_skel_data.tres",
            "res://animations/character_select/ironclad/characterselect_ironclad_skel_data.tres",
            "res://animations/character_select/necrobinder/characterselect_necrobinder_skel_data.tres",
            "res://animations/character_select/regent/characterselect_regent_skel_data.tres",
            "res://animations/character_select/silent/characterselect_silent_skel_data.tres",
            "res://animations/characters/defect/defect_skel_data.tres",
            "res://animations/characters/ironclad/ironclad_skel_data.tres",
            "res://animations/characters/necrobinder/necrobinder_skel_data.tres",
            "res://animations/characters/regent/regent_skel_data.tres",
            "res://animations/characters/regent/regent_weapon_skel_data.tres",
            "res://animations/characters/silent/silent_skel_data.tres",
            "res://animations/map/ceremonial_beast_boss/ceremonial_beast_boss_node_skel_data.tres",
            "res://animations/map/queen_boss/queen_boss_node_skel_data.tres",
            "res://animations/map/the_insatiable_boss/the_insatiable_boss_node_skel_data.tres",
            "res://animations/merchant/defect/defect_merchant_skel_data.tres",
            "res://animations/merchant/ironclad/ironclad_merchant_skel_data.tres",
            "res://animations/merchant/necrobinder/necrobinder_merchant_skel_data.tres",
            "res://animations/merchant/regent/regent_merchant_skel_data.tres",
            "res://animations/merchant/silent/silent_merchant_skel_data.tres",
            "res://animations/monsters/amalgam/amalgam_skel_data.tres",
            "res://animations/monsters/architect/architect_skel_data.tres",
            "res://animations/monsters/assassin_ruby_raider/assassin_ruby_raider_skel_data.tres",
            "res://animations/monsters/axe_ruby_raider/axe_ruby_raider_skel_data.tres",
            "res://animations/monsters/axebot/axebot_skel_data.tres",
            "res://animations/monsters/battleworn_dummy/battleworn_dummy_skel_data.tres",
            "res://animations/monsters/bowlbug/bowlbug_skel_data.tres",
            "res://animations/monsters/brute_ruby_raider/brute_ruby_raider_skel_data.tres",
            "res://animations/monsters/byrdonis/byrdonis_skel_data.tres",
            "res://animations/monsters/byrdpip/byrdpip_skel_data.tres",
            "res://animations/monsters/ceremonial_beast/ceremonial_beast_skel_data.tres",
            "res://animations/monsters/chomper/chomper_skel_data.tres",
            "res://animations/monsters/corpse_slug/corpse_slug_skel_data.tres",
            "res://animations/monsters/crossbow_ruby_raider/crossbow_ruby_raider_skel_data.tres",
            "res://animations/monsters/cubex_construct/cubex_construct_skel_data.tres",
            "res://animations/monsters/cultists/cultists_skel_data.tres",
            "res://animations/monsters/decimillipede/decimillipede_back_skel_data.tres",
            "res://animations/monsters/decimillipede/decimillipede_front_skel_data.tres",
            "res://animations/monsters/decimillipede/decimillipede_middle_skel_data.tres",
            "res://animations/monsters/decimillipede/rockstone_skel_data.tres",
            "res://animations/monsters/devoted_sculptor/devoted_sculptor_skel_data.tres",
            "res://animations/monsters/entomancer/entomancer_skel_data.tres",
            "res://animations/monsters/exoskeleton/exoskeleton_skel_data.tres",
            "res://animations/monsters/eye_with_teeth/eye_with_teeth_skel_data.tres",
            "res://animations/monsters/fabricator/fabricator_skel_data.tres",
            "res://animations/monsters/fat_gremlin/fat_gremlin_skel_data.tres",
            "res://animations/monsters/flail_knight/flail_knight_skel_data.tres",
            "res://animations/monsters/flying_mushrooms/flying_mushrooms_skel_data.tres",
            "res://animations/monsters/fogmog/fogmog_skel_data.tres",
            "res://animations/monsters/fossil_stalker/fossil_stalker_skel_data.tres",
            "res://animations/monsters/frog_knight/frog_knight_skel_data.tres",
            "res://animations/monsters/fuzzy_wurm_crawler/fuzzy_wurm_crawler_skel_data.tres",
            "res://animations/monsters/gas_bomb/gas_bomb_skel_data.tres",
            "res://animations/monsters/gremlin_merc/gremlin_merc_skel_data.tres",
            "res://animations/monsters/guardbot/guardbot_skel_data.tres",
            "res://animations/monsters/haunted_ship/haunted_ship_skel_data.tres",
            "res://animations/monsters/hunter_killer/hunter_killer_skel_data.tres",
            "res://animations/monsters/infested_guardian/infested_guardian_skel_data.tres",
            "res://animations/monsters/infested_prism/infested_prism_skel_data.tres",
            "res://animations/monsters/infested_purifier/infested_purifier_skel_data.tres",
            "res://animations/monsters/inklet/inklet_skeleton_data.tres",
            "res://animations/monsters/kaiser_crab/kaiser_crab_skeleton_data.tres",
            "res://animations/monsters/kin_follower/kin_follower_skel_data.tres",
            "res://animations/monsters/kin_priest/kin_priest_skel_data.tres",
            "res://animations/monsters/knowledge_demon/knowledge_demon_skel_data.tres",
            "res://animations/monsters/lagavulin_matriarch/lagavulin_matriarch_skel_data.tres",
            "res://animations/monsters/leaf_slime_m/leaf_slime_m_skel_data.tres",
            "res://animations/monsters/leaf_slime_s/leaf_slime_s_skel_data.tres",
            "res://animations/monsters/living_shield/living_shield_skel_data.tres",
            "res://animations/monsters/living_smog/living_smog_skel_data.tres",
            "res://animations/monsters/louse_progenitor/louse_progenitor_skel_data.tres",
            "res://animations/monsters/magi_knight/magi_knight_skel_data.tres",
            "res://animations/monsters/mawler/mawler_skel_data.tres",
            "res://animations/monsters/mecha_knight/mecha_knight_skel_data.tres",
            "res://animations/monsters/myte/myte_skel_data.tres",
            "res://animations/monsters/nibbit/nibbit_skel_data.tres",
            "res://animations/monsters/noisebot/noisebot_skel_data.tres",
            "res://animations/monsters/orb_head/orb_head_skel_data.tres",
            "res://animations/monsters/osty/osty_skel_data.tres",
            "res://animations/monsters/ovicopter/ovicopter_skel_data.tres",
            "res://animations/monsters/owl_magistrate/owl_magistrate_skel_data.tres",
            "res://animations/monsters/paels_legion/paels_legion_skel_data.tres",
            "res://animations/monsters/parafright/parafright_skel_data.tres",
            "res://animations/monsters/phantasmal_gardener/phantasmal_gardener_skel_data.tres",
            "res://animations/monsters/phrog_parasite/phrog_parasite_skel_data.tres",
            "res://animations/monsters/punch_construct/punch_construct_skel_data.tres",
            "res://animations/monsters/queen/queen_skel_data.tres",
            "res://animations/monsters/scroll_of_biting/scroll_of_biting_skel_data.tres",
            "res://animations/monsters/seapunk/seapunk_skel_data.tres",
            "res://animations/monsters/sewer_clam/sewer_clam_skel_data.tres",
            "res://animations/monsters/shrinker_beetle/shrinker_beetle_skel_data.tres",
            "res://animations/monsters/slimed_berserker/slimed_berserker_skel_data.tres",
            "res://animations/monsters/slithering_strangler/slithering_strangler_skel_data.tres",
            "res://animations/monsters/sludge_spinner/sludge_spinner_skel_data.tres",
            "res://animations/monsters/slumbering_beetle/slumbering_beetle_skel_data.tres",
            "res://animations/monsters/snapping_jaxfruit/snapping_jaxfruit_skel_data.tres",
            "res://animations/monsters/sneaky_gremlin/sneaky_gremlin_skel_data.tres",
            "res://animations/monsters/soul_fysh/soul_fysh_skel_data.tres",
            "res://animations/monsters/soul_nexus/soulnexus_skel_data.tres",
            "res://animations/monsters/spectral_knight/spectral_knight_skel_data.tres",
            "res://animations/monsters/spiny_toad/spiny_toad_skel_data.tres",
            "res://animations/monsters/terror_eel/terror_eel_skel_data.tres",
            "res://animations/monsters/test_subject/test_subject_skel_data.tres",
            "res://animations/monsters/the_forgotten/the_forgotten_skel_data.tres",
            "res://animations/monsters/the_insatiable/the_insatiable_skel_data.tres",
            "res://animations/monsters/the_lost/the_lost_skel_data.tres",
            "res://animations/monsters/the_obscura/the_obscura_skel_data.tres",
            "res://animations/monsters/thieving_hopper/thieving_hopper_skel_data.tres",
            "res://animations/monsters/toadpole/toadpole_skel_data.tres",
            "res://animations/monsters/tough_egg/tough_egg_skel_data.tres",
            "res://animations/monsters/tunneler/tunneler_skel_data.tres",
            "res://animations/monsters/turret_operator/turret_operator_skel_data.tres",
            "res://animations/monsters/twig_slime_m/twig_slime_m_skel_data.tres",
            "res://animations/monsters/twig_slime_s/twig_slime_s_skel_data.tres",
            "res://animations/monsters/two_tailed_rat/two_tailed_rat_skel_data.tres",
            "res://animations/monsters/vantom/vantom_skel_data.tres",
            "res://animations/monsters/vine_shambler/vine_shambler_skel_data.tres",
            "res://animations/monsters/waterfall_giant/waterfall_giant_skeleton_data.tres",
            "res://animations/monsters/wriggler/wriggler_skel_data.tres",
            "res://animations/monsters/zapbot/zapbot_skel_data.tres",
            "res://animations/rest_site/defect/rest_site_defect_skel_data.tres",
            "res://animations/rest_site/ironclad/rest_site_ironclad_skel_data.tres",
            "res://animations/rest_site/necrobinder/rest_site_necrobinder_skel_data.tres",
            "res://animations/rest_site/necrobinder/rest_site_osty_skel_data.tres",
            "res://animations/rest_site/regent/rest_site_regent_skel_data.tres",
            "res://animations/rest_site/silent/rest_site_silent_skel_data.tres",
            "res://animations/ui/combat/orbs/dark_orb_skel_data.tres",
            "res://animations/ui/combat/orbs/frost_orb_skel_data.tres",
            "res://animations/ui/combat/orbs/glass_orb_skel_data.tres",
            "res://animations/ui/combat/orbs/lightning_orb_skel_data.tres",
            "res://animations/ui/combat/orbs/plasma_orb_skel_data.tres",
            "res://animations/logo/logo_megacrit_animate_skel_data.tres",
            "res://animations/vfx/vfx_kaiser_crab_boss_explosion/infested_boss_explosion_skel_data.tres",
            "res://animations/vfx/vfx_laser/laser_skel_data.tres",
            "res://animations/vfx/vfx_mecha_knight_shield/mecha_knight_shield_skel_data.tres",
            "res://animations/vfx/vfx_scratch/vfx_scratch_skel_data.tres",
            "res://animations/vfx/vfx_sovereign_blade/sovereign_blade_skel_data.tres",
            "res://animations/vfx/vfx_vine_shamber_vines/vine_shambler_vines_back_skel_data.tres",
            "res://animations/vfx/vfx_vine_shamber_vines/vine_shambler_vines_skel_data.tres",
            "res://animations/monsters/bygone_effigy/bygone_effigy_skel.tres",
            "res://animations/monsters/stabbot/stabbot_spine_data.tres",
            "res://animations/monsters/tracker_ruby_raider/tracker_ruby_raider.tres",
        };
    }

    /// <summary>
    /// Exports one parsed skeleton into exportDir/Name. It copies the atlas as Name.spatlas, saves
    /// its pages as PNGs, converts it to Name.atlas, then copies the skel as Name.spskel and
    /// renames it to Name.skel. Returns true if at least one of the two copies succeeded; any
    /// exception is logged and returns false.
    /// </summary>
    private static bool ExportFromPck(ParsedSkeletonData parsed, string exportDir)
    {
        try
        {
            // 创建以骨骼名命名的子目录，确保所有文件同名
            string targetDir = Path.Combine(exportDir, parsed.Name);
            Directory.CreateDirectory(targetDir);

            bool anyCopied = false;

            // ---- 复制 .atlas ----
            string atlasSpatlas = Path.Combine(targetDir, parsed.Name + ".spatlas");
            // The path built just above must match what FindAndCopy writes: it names the file
            // after the atlas file name without extension plus ".spatlas", which equals
            // parsed.Name because Name is derived from the same atlas path.
            bool atlasCopied = FindAndCopy(parsed.AtlasPath, targetDir, ".spatlas");
            if (atlasCopied)
            {
                anyCopied = true;
                // Prints the counter value from before ExportPngFromSpatlas increments it, so
                // entry lines appear for counter values 0 to 5.
                if (_pngCallCount <= 5) GD.Print($"[CustomSkeletonLoader] [PNG-ENTRY-{_pngCallCount}] Calling ExportPngFromSpatlas for {parsed.Name}, exists={File.Exists(atlasSpatlas)}");
                // PNG export must run before ConvertSpatlasToAtlas, because that step deletes the
                // .spatlas file this call reads the page names from.
                ExportPngFromSpatlas(atlasSpatlas, targetDir);
                ConvertSpatlasToAtlas(targetDir);
            }

            // ---- 复制 .skel ----
            bool skelCopied = FindAndCopy(parsed.SkelPath, targetDir, ".spskel");
            // The skel step runs even when the atlas copy failed, so a folder can end up with only
            // a .skel and still count as a success.
            if (skelCopied)
            {
                anyCopied = true;
                ConvertSpskelToSkel(targetDir);
            }

            return anyCopied;
        }
        catch (Exception ex)
        {
            GD.PrintErr($"[CustomSkeletonLoader] Failed to export '{parsed.Name}': {ex}");
            return false;
        }
    }

    /// <summary>
    /// Turns each .spatlas in the folder into a plain .atlas of the same base name by cutting out
    /// the value of its "atlas_data" field. A file without that field or without a closing quote is
    /// deleted with no .atlas written; errors are logged as warnings and stop the remaining files.
    /// </summary>
    private static void ConvertSpatlasToAtlas(string targetDir)
    {
        try
        {
            foreach (string atlasFile in Directory.GetFiles(targetDir, "*.spatlas"))
            {
                string content = File.ReadAllText(atlasFile);
                // The search is plain text, not a JSON parse, so it depends on the key being
                // written exactly as "atlas_data":" with no space after the colon.
                int dataStart = content.IndexOf("\"atlas_data\":\"");
                if (dataStart < 0)
                {
                    File.Delete(atlasFile);
                    continue;
                }

                // 14 is the length of the search text "atlas_data":" including both quotes and the
                // colon, so dataStart now points at the first character of the value.
                dataStart += 14;
                // The value ends at the next "," sequence, which assumes another field follows; if
                // none does, the closing "} is tried instead.
                int dataEnd = content.IndexOf("\",\"", dataStart);
                if (dataEnd < 0)
                    dataEnd = content.IndexOf("\"}", dataStart);
                if (dataEnd < 0)
                {
                    File.Delete(atlasFile);
                    continue;
                }

                string atlasText = content.Substring(dataStart, dataEnd - dataStart);
                // Only literal backslash-n pairs become newlines; any other escape sequence in the
                // value is written to the .atlas as it stands.
                atlasText = atlasText.Replace("\\n", "\n");

                string atlasPath = Path.Combine(targetDir, Path.GetFileNameWithoutExtension(atlasFile) + ".atlas");
                File.WriteAllText(atlasPath, atlasText);
                // The .spatlas is removed only after the .atlas is written, so a write failure
                // leaves it in place.
                File.Delete(atlasFile);
            }
        }
        catch (Exception ex)
        {
            GD.Print("[CustomSkeletonLoader][WARN] Failed to convert spatlas to atlas: " + ex.Message);
        }
    }

    /// <summary>
    /// Renames each .spskel to .skel by copying and then deleting the source; the bytes are not
    /// changed.
    /// </summary>
    private static void ConvertSpskelToSkel(string targetDir)
    {
        try
        {
            foreach (string spskelFile in Directory.GetFiles(targetDir, "*.spskel"))
            {
                string skelFile = Path.Combine(targetDir, Path.GetFileNameWithoutExtension(spskelFile) + ".skel");
                File.Copy(spskelFile, skelFile, overwrite: true);
                File.Delete(spskelFile);
            }
        }
        catch (Exception ex)
        {
            GD.Print("[CustomSkeletonLoader][WARN] Failed to convert spskel to skel: " + ex.Message);
        }
    }

    /// <summary>
    /// 从 .atlas 文本中提取引用的 PNG 文件名
    /// </summary>
    private static List<string> ExtractPngNamesFromAtlas(string atlasContent)
    {
        // Collects page names from atlas text in two passes into one case-insensitive set, so a
        // name found by both passes, or listed twice, appears once. Null or empty text gives an
        // empty list.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(atlasContent))
            return names.ToList();

        // 1. 尝试匹配 image_file: 格式
        var matches = AtlasImagePattern.Matches(atlasContent);
        // The first pass catches pages written as "image_file: name.png".
        foreach (Match match in matches)
        {
            if (match.Groups.Count > 1)
                names.Add(match.Groups[1].Value.Trim());
        }

        // 2. 扫描所有行，提取以 .png 结尾的行
        var lines = atlasContent.Split('\n');
        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();
            // The second pass takes bare page-name lines. A line with a colon is excluded, so
            // "image_file: a.png" is left to the first pass and a property such as
            // "size:8192,4096" is never taken; a page file name that itself contains a colon would
            // be missed.
            if (line.EndsWith(".png", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(line) && !line.Contains(':'))
            {
                // 过滤掉 atlas 内部属性（如 size:8192,4096）
                // 引擎 atlas 内部属性格式：key: value (含冒号+空格)
                names.Add(line);
            }
        }

        return names.ToList();
    }

    /// <summary>
    /// Reads the page names from an exported .spatlas and writes each page to targetDir as a PNG
    /// decoded from the game's imported texture. Names are resolved through _pckFileCache, each
    /// texture is loaded with ResourceLoader, and its Image is saved with SavePng. A missing page
    /// is counted and the loop continues; detail is printed only for the first five calls of an
    /// export.
    /// </summary>
    private static void ExportPngFromSpatlas(string spatlasPath, string targetDir)
    {
        // Incremented first, so the first call of an export runs with a count of 1 and calls 1 to
        // 5 log.
        _pngCallCount++;
        bool isFirst = _pngCallCount <= 5;
        
        if (isFirst)
            GD.Print($"[CustomSkeletonLoader] [PNG-START-{_pngCallCount}] path={spatlasPath}");
        
        try
        {
            if (!File.Exists(spatlasPath))
            {
                if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-SKIP] file not found");
                return;
            }

            byte[] fileBytes = File.ReadAllBytes(spatlasPath);
            if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP1] ReadAllBytes OK, size={fileBytes.Length} bytes");

            // The same "atlas_data" slicing as ConvertSpatlasToAtlas, done on the bytes read here
            // because that method runs later and deletes the file.
            string content = System.Text.Encoding.UTF8.GetString(fileBytes);
            int dataStart = content.IndexOf("\"atlas_data\":\"");
            if (dataStart < 0)
            {
                if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP2-FAIL] no atlas_data field found");
                return;
            }

            dataStart += 14;
            int dataEnd = content.IndexOf("\",\"", dataStart);
            if (dataEnd < 0)
                dataEnd = content.IndexOf("\"}", dataStart);
            if (dataEnd < 0)
            {
                if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP2-FAIL] cannot find atlas_data end");
                return;
            }

            string atlasText = content.Substring(dataStart, dataEnd - dataStart);
            // Unescaping before extraction is needed because the page-name pass splits on real
            // newlines; without it the whole atlas would be one line.
            string unescaped = atlasText.Replace("\\n", "\n");

            // 统一解析：调用提取方法
            List<string> pngNames = ExtractPngNamesFromAtlas(unescaped);

            if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP2] extracted {pngNames.Count} PNG names: [{string.Join(", ", pngNames)}]");
            
            if (pngNames.Count == 0)
            {
                if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-SKIP] no valid png names found");
                return;
            }

            // ---- 核心：从预建缓存中O(1)查找 (不再每次重新扫描 PCK 目录树) ----
            if (_pckFileCache == null)
                _pckFileCache = BuildPckFileCache();
            
            // Still null here means BuildPckFileCache failed; it will be tried again on the next
            // lookup because null is what triggers a rebuild.
            if (_pckFileCache == null)
            {
                if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP3-FAIL] PCK cache is null");
                return;
            }

            int exported = 0;
            int failed = 0;

            foreach (string pngName in pngNames)
            {
                try
                {
                    // Keys are the names left after ScanImportedDir strips the last '-' suffix, so
                    // the page "hero.png" matches an imported file named "hero.png-<suffix>.ctex".
                    if (!_pckFileCache.TryGetValue(pngName, out string cachedPath))
                    {
                        if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP3] '{pngName}' NOT in PCK cache");
                        failed++;
                        continue;
                    }
                    if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP3] cache hit: {cachedPath}");

                    // CacheMode.Reuse returns the texture already loaded if the game holds it,
                    // instead of loading a second copy.
                    var loadedTexture = ResourceLoader.Load<CompressedTexture2D>(
                        cachedPath, null, ResourceLoader.CacheMode.Reuse);
                    if (loadedTexture == null)
                    {
                        if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP4] Load NULL for {pngName}");
                        failed++;
                        continue;
                    }

                    // GetImage decodes the compressed texture into an Image that SavePng can
                    // write.
                    var image = loadedTexture.GetImage();
                    if (image == null)
                    {
                        if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP5] GetImage NULL for {pngName}");
                        failed++;
                        continue;
                    }

                    // The page is saved under the exact name the atlas uses, so the exported
                    // .atlas can find it beside itself.
                    string outPath = Path.Combine(targetDir, pngName);
                    image.SavePng(outPath);
                    if (isFirst) GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-STEP6] SavePng OK: {outPath}");
                    exported++;
                }
                catch (Exception pngEx)
                {
                    if (isFirst) GD.PrintErr($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-ERR] Failed to export {pngName}: {pngEx.Message}");
                    failed++;
                }
            }

            if (isFirst)
                GD.Print($"[CustomSkeletonLoader] [PNG-{_pngCallCount}-DONE] total={pngNames.Count} success={exported} fail={failed}");
        }
        catch (Exception ex)
        {
            if (_pngCallCount <= 5)
                GD.PrintErr($"[CustomSkeletonLoader] [PNG-ERR-{_pngCallCount}] {ex}");
        }
    }

    /// <summary>
    /// 从 PCK 中查找资源文件并复制到目标目录
    /// </summary>
    private static bool FindAndCopy(string originalResPath, string targetDir, string ext)
    {
        // Builds the shared cache on first use. An empty cache is treated like a failed one:
        // nothing is copied and false is returned.
        if (_pckFileCache == null)
            _pckFileCache = BuildPckFileCache();
        if (_pckFileCache == null || _pckFileCache.Count == 0)
            return false;

        string originalName = Path.GetFileName(originalResPath);
        if (_pckFileCache.TryGetValue(originalName, out string resPath))
        {
            byte[] bytes = LoadResBytes(resPath);
            if (bytes != null && bytes.Length > 0)
            {
                // For "hero.atlas" and ext ".spatlas" the output is targetDir/hero.spatlas; any
                // existing file of that name is overwritten.
                string targetFileName = Path.GetFileNameWithoutExtension(originalName) + ext;
                string targetPath = Path.Combine(targetDir, targetFileName);
                File.WriteAllBytes(targetPath, bytes);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 将 .godot/imported/ 目录下所有 .spatlas/.spskel/.png 文件建立文件名→真实路径的映射
    /// 只执行一次，后续 O(1) 查找
    /// </summary>
    private static Dictionary<string, string> BuildPckFileCache()
    {
        GD.Print("[CustomSkeletonLoader] Building PCK file cache from res://.godot/imported/...");
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // The DirAccess handle is disposed when the scan returns.
            using (Godot.DirAccess da = Godot.DirAccess.Open("res://.godot/imported/"))
            {
                if (da == null)
                {
                    GD.PrintErr("[CustomSkeletonLoader] Cannot open res://.godot/imported/");
                    return null;
                }
                ScanImportedDir(da, "res://.godot/imported/", dict, 0);
            }
            GD.Print($"[CustomSkeletonLoader] PCK file cache built: {dict.Count} files");
            return dict;
        }
        catch (Exception ex)
        {
            GD.PrintErr($"[CustomSkeletonLoader] BuildPckFileCache error: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Lists one directory, recursing into subdirectories with their own DirAccess, since the
    /// current handle is still in the middle of its own listing. Files ending in .spatlas, .spskel,
    /// .png or .ctex are added under the name left after the last '-'. The extension test is
    /// case-sensitive, and the first path stored for a name is kept.
    /// </summary>
    private static void ScanImportedDir(Godot.DirAccess da, string currentDir, Dictionary<string, string> dict, int depth)
    {
        // The root is depth 0, so six levels (0 to 5) are scanned and anything deeper is ignored.
        if (depth > 5) return; // 防止无限递归
        da.ListDirBegin();
        string fileName = da.GetNext();
        while (!string.IsNullOrEmpty(fileName))
        {
            if (fileName == "." || fileName == "..")
            {
                fileName = da.GetNext();
                continue;
            }

            // Adds a separator only when needed, so the root passed with a trailing slash does not
            // produce "//".
            string fullPath = currentDir.EndsWith("/") ? currentDir + fileName : currentDir + "/" + fileName;

            if (da.CurrentIsDir())
            {
                using (Godot.DirAccess subDa = Godot.DirAccess.Open(fullPath))
                {
                    if (subDa != null) ScanImportedDir(subDa, fullPath, dict, depth + 1);
                }
            }
            else if (fileName.EndsWith(".spatlas") || fileName.EndsWith(".spskel") || fileName.EndsWith(".png") || fileName.EndsWith(".ctex"))
            {
                // .ctex 文件带数字后缀如 file.png-xxx.ctex，要去掉后缀
                string baseName = fileName.Contains('-') ? fileName.Substring(0, fileName.LastIndexOf('-')) : fileName;
                // Only the first path seen for a name is kept; for "hero.png-<suffix>.ctex" the
                // key is "hero.png", while a file with no '-' is stored under its full name.
                if (!dict.ContainsKey(baseName))
                    dict[baseName] = fullPath;
            }

            fileName = da.GetNext();
        }
        da.ListDirEnd();
    }

    /// <summary>
    /// 多种方式加载资源文件
    /// </summary>
    private static byte[] LoadResBytes(string resourcePath)
    {
        // 方法1：FileAccess.GetFileAsBytes (Godot 4.3+ 静态方法)
        try
        {
            // The first read method; an exception here is swallowed so the next method is tried,
            // while exceptions in the later methods reach the caller.
            byte[] bytes = Godot.FileAccess.GetFileAsBytes(resourcePath);
            if (bytes != null && bytes.Length > 0)
                return bytes;
        }
        catch { }

        // 方法2：FileAccess.Open + GetBuffer
        using (Godot.FileAccess fa = Godot.FileAccess.Open(resourcePath, Godot.FileAccess.ModeFlags.Read))
        {
            if (fa != null)
            {
                long length = (long)fa.GetLength();
                // Zero-length files and files too large for an int count are skipped, and the next
                // method is tried.
                if (length > 0 && length < int.MaxValue)
                    return fa.GetBuffer((int)length);
            }
        }

        // 方法3：globalize path + File.ReadAllBytes
        if (resourcePath.StartsWith("res://"))
        {
            string globalPath = Godot.ProjectSettings.GlobalizePath(resourcePath);
            if (File.Exists(globalPath))
                return File.ReadAllBytes(globalPath);
        }

        // 方法4：直接 File.ReadAllBytes
        if (File.Exists(resourcePath))
            return File.ReadAllBytes(resourcePath);

        // Null only when every method fails; methods 3 and 4 can return an empty array for an
        // empty file, which callers here treat the same as null.
        return null;
    }

    /// <summary>
    /// Defaults to true, the same value IsDebugLogEnabled returns when ModConfig cannot be read.
    /// </summary>
    private static ConfigEntry CreateDebugLogEntry() => new ConfigEntry
    {
        Key          = KeyEnableDebugLogs,
        Type         = ConfigType.Bool,
        DefaultValue = true,
        Label        = "Enable Debug Logs",
        Labels = new Dictionary<string, string>
        {
            ["en"]  = "Enable Debug Logs",
            ["zhs"] = "启用调试日志",
        },
        Description = "Output detailed debug information to the game log.",
        Descriptions = new Dictionary<string, string>
        {
            ["en"]  = "Output debug info.",
            ["zhs"] = "输出调试信息。",
        },
    };

    /// <summary>
    /// A button entry: OnChanged ignores the value it is given and starts a full export each time
    /// it fires, and the busy check in ExportAllSkeletons makes a press during a running export do
    /// nothing.
    /// </summary>
    private static ConfigEntry CreateExportButtonEntry() => new ConfigEntry
    {
        Key          = KeyExportSkeletons,
        Type         = ConfigType.Button,
        DefaultValue = false,
        Label        = "Export All Skeletons",
        Labels = new Dictionary<string, string>
        {
            ["en"]  = "Export All Skeletons",
            ["zhs"] = "导出所有骨骼",
        },
        Description = "Scans all Spine atlas/skel/png from game and exports them.",
        Descriptions = new Dictionary<string, string>
        {
            ["en"]  = "Exports all skeletons.",
            ["zhs"] = "导出全部骨骼。",
        },
        ButtonText  = "Export",
        ButtonTexts = new Dictionary<string, string>
        {
            ["en"]  = "Export",
            ["zhs"] = "导出",
        },
        OnChanged = _ => ExportAllSkeletons(),
    };
}
