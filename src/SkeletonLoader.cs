/*
 * Finds custom Spine files in the mod's ReplaceResources folder and builds skeleton data resources
 * from them by name. On first use, the static setup fixes the folder paths and indexes every
 * .atlas file by lowercased base name. A lookup lowercases the name and checks the cache of built
 * resources. On a miss it picks an atlas through a chain of name fallbacks, finds the .skel beside
 * it, and assembles the atlas, skeleton file and data resources through Godot's ClassDB. Only
 * successful builds are cached, so a name with no match is searched again on each request.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using System.Collections.Concurrent;

namespace CustomSkeletonLoader
{
    internal static class SkeletonLoader
    {
        private static readonly ConcurrentDictionary<string, MegaSkeletonDataResource?> _cache = new();
        /// <summary>
        /// Maps a lowercased atlas base name to its full file path. ScanAvailableAtlases fills it
        /// once, and it is only read afterwards.
        /// </summary>
        private static readonly Dictionary<string, string> _atlasPathCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Static field initializers run in order before the static constructor body, so
        /// SkeletonsPath and ReplaceRootPath are already set when the scan reads them.
        /// </summary>
        internal static readonly string SkeletonsPath = ResolveSkeletonsPath();
        internal static readonly string ReplaceRootPath = Path.Combine(SkeletonsPath, "ReplaceResources") + Path.DirectorySeparatorChar;
        static SkeletonLoader()
        {
            RefreshConfigCache();
            ScanAvailableAtlases();
        }

        internal static void RefreshConfigCache()
        { }

        private static string ResolveSkeletonsPath()
        {
            // Uses the directory of the mod's DLL, with a trailing separator. When no directory
            // can be read from the assembly location, it falls back to mods/CustomSkeletonLoader
            // under the working directory.
            var dllLocation = typeof(SkeletonLoader).Assembly.Location;
            var dllDir = Path.GetDirectoryName(dllLocation);
            if (!string.IsNullOrEmpty(dllDir))
            {
                ModLogger.Debug($"[CustomSkeletonLoader] Mod Directory: {dllDir}");
                return dllDir + Path.DirectorySeparatorChar;
            }

            ModLogger.Warn("[CustomSkeletonLoader] Could not get DLL directory, falling back to current dir");
            return Path.Combine(Directory.GetCurrentDirectory(), "mods", "CustomSkeletonLoader") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 启动时扫描 ReplaceRootPath 下的所有 .atlas 文件并建立缓存
        /// </summary>
        private static void ScanAvailableAtlases()
        {
            // Without this folder no atlas is indexed, so every later lookup returns null and the
            // game keeps its own skeletons.
            if (!Directory.Exists(ReplaceRootPath))
            {
                ModLogger.Warn($"[CustomSkeletonLoader] Replace directory not found: {ReplaceRootPath}");
                return;
            }

            try
            {
                // Subfolders are searched too. When two atlases share a base name in different
                // folders, the one enumerated last overwrites the earlier entry.
                var atlasFiles = Directory.GetFiles(ReplaceRootPath, "*.atlas", SearchOption.AllDirectories);
                foreach (var atlasFile in atlasFiles)
                {
                    var baseName = Path.GetFileNameWithoutExtension(atlasFile).ToLowerInvariant();
                    _atlasPathCache[baseName] = atlasFile;
                }
                ModLogger.Debug($"[CustomSkeletonLoader] Scanned {_atlasPathCache.Count} atlas files from {ReplaceRootPath}");
            }
            catch (Exception ex)
            {
                ModLogger.Warn($"[CustomSkeletonLoader] Error scanning atlas files: {ex.Message}");
            }
        }

        /// <summary>
        /// Resolve skeleton name from asset path
        /// 
        /// e.g. res://src/Core/Models/Characters/Hubris_Regent/Spine_resource/Hubris_Regent_skel_data.tres -> Hubris_Regent
        /// </summary>
        internal static string ResolveNameFromPath(string path)
        {
            // Besides stripping the _skel_data suffix, this maps merchant_hand and merchanthand,
            // in any case, to merchanthand. Other names keep their case, which GetSkeleton later
            // lowercases.
            var baseName = Path.GetFileNameWithoutExtension(path);
            if (baseName.EndsWith("_skel_data", StringComparison.OrdinalIgnoreCase))
                baseName = baseName[..^"_skel_data".Length];
            if (baseName.Equals("merchant_hand", StringComparison.OrdinalIgnoreCase) ||
                baseName.Equals("merchanthand", StringComparison.OrdinalIgnoreCase))
                return "merchanthand";
            return baseName;
        }

        internal static MegaSkeletonDataResource? TryBuildMegaSkeletonDataResource(string name)
        {
            return GetSkeleton(name);
        }

        internal static MegaSkeletonDataResource? GetSkeleton(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // Lowercasing makes the cache and all atlas lookups case-insensitive, e.g.
            // Hubris_Regent becomes hubris_regent.
            var key = name.ToLowerInvariant();

            if (_cache.TryGetValue(key, out var cached) && cached != null)
                return cached;

            // A null result is not cached, so a missing or broken skeleton is searched for and
            // rebuilt on every request. If two callers build the same name at once, TryAdd keeps
            // the first, and the second caller still returns its own new resource.
            var result = LoadSkeleton(key);
            if (result != null)
            {
                _cache.TryAdd(key, result);
            }

            return result;
        }

        private static MegaSkeletonDataResource? LoadSkeleton(string name)
        {
            ModLogger.Debug($"[CustomSkeletonLoader] Building resource for: {name}");

            string? atlasFile = FindAtlasFromCache(name);
            if (atlasFile == null)
            {
                ModLogger.Debug($"[CustomSkeletonLoader] No atlas found for: {name}");
                return null;
            }

            // The .skel is searched beside the atlas using the atlas file's own base name, which
            // may differ from the requested name after the fallbacks.
            var atlasBaseName = Path.GetFileNameWithoutExtension(atlasFile);
            var atlasDir = Path.GetDirectoryName(atlasFile);
            var directory = atlasDir ?? ReplaceRootPath;

            var skelFile = FindSkeletonFile(directory, atlasBaseName);
            if (skelFile == null)
            {
                ModLogger.Debug($"[CustomSkeletonLoader] No skel file found for: {atlasBaseName}");
                return null;
            }

            ModLogger.Debug($"[CustomSkeletonLoader] Matched: {name} -> atlas={atlasFile}, skel={skelFile}");
            return BuildSkeletonDataResource(name, atlasFile, skelFile);
        }

        /// <summary>
        /// Search atlas cache with fallback strategies:
        /// 1. Exact match with requested name
        /// 2. Remove underscore match
        /// 3. Extract character name and find matching atlas
        /// </summary>
        private static string? FindAtlasFromCache(string name)
        {
            // Example: lusty_crimson_merchant misses the exact key and the underscore-free key
            // lustycrimsonmerchant. Strategy 3 then extracts lusty_crimson and tries
            // lusty_crimson_shop before lusty_crimson.
            string lowerName = name.ToLowerInvariant();

            // Strategy 1: Exact match
            if (_atlasPathCache.TryGetValue(lowerName, out var exactMatch))
                return exactMatch;

            // Strategy 2: Remove underscore match
            string normalizedName = lowerName.Replace("_", "");
            if (_atlasPathCache.TryGetValue(normalizedName, out var normalizedMatch))
            {
                ModLogger.Debug($"[CustomSkeletonLoader] Fallback match (underscore removed): {name} -> {normalizedName}");
                return normalizedMatch;
            }

            // Strategy 3: Extract character name and find related atlas
            string? characterName = ExtractCharacterName(lowerName);
            // ExtractCharacterName returns an empty string when no pattern fits, and this check
            // treats that as no match.
            if (!string.IsNullOrEmpty(characterName))
            {
                if (_atlasPathCache.TryGetValue($"{characterName}_shop", out var shopMatch))
                    return shopMatch;
                if (_atlasPathCache.TryGetValue(characterName, out var charMatch))
                    return charMatch;
            }

            return null;
        }

        /// <summary>
        /// Find skeleton file along with atlas (in the same directory or matched by base names)
        /// </summary>
        private static string? FindSkeletonFile(string directory, string baseName)
        {
            // Direct match
            var skelPath = Path.Combine(directory, baseName + ".skel");
            if (File.Exists(skelPath)) 
                return skelPath;

            // Fallback: remove _shop suffix
            if (baseName.EndsWith("_shop", StringComparison.OrdinalIgnoreCase))
            {
                // Lets a shop atlas reuse the main skeleton: foo_shop.atlas pairs with foo.skel in
                // the same folder when foo_shop.skel is absent.
                var alternateName = baseName[..^"_shop".Length];
                var alternatePath = Path.Combine(directory, alternateName + ".skel");
                if (File.Exists(alternatePath))
                    return alternatePath;
            }

            return null;
        }

        /// <summary>
        /// Extract character name from various naming patterns:
        /// 
        /// - "characterselect_lustycrimson" -> "lustycrimson"
        /// 
        /// - "lustycrimson_merchant" -> "lustycrimson"
        /// 
        /// - "lustycrimson_merchanthand" -> "lustycrimson"
        /// 
        /// - "merchant_hand" -> "merchanthand"
        /// </summary>
        private static string? ExtractCharacterName(string lowerName)
        {
            // The checks run in a fixed order: a characterselect_ prefix, then a _merchant suffix,
            // then any _merchant inside the name. So lustycrimson_merchant is cut at its suffix,
            // and lustycrimson_merchanthand is cut at the inner match.
            if (lowerName.StartsWith("characterselect_"))
                return lowerName["characterselect_".Length..];

            if (lowerName.EndsWith("_merchant"))
                return lowerName[..^"_merchant".Length];

            int merchantIndex = lowerName.IndexOf("_merchant");
            // Index 0 is excluded, so a name beginning with _merchant does not yield an empty
            // character name.
            if (merchantIndex > 0)
                return lowerName[..merchantIndex]; // "lustycrimson_merchanthand" -> "lustycrimson"

            if (lowerName == "merchant_hand")
                return "merchanthand";

            return string.Empty;
        }

        private static MegaSkeletonDataResource? BuildSkeletonDataResource(string name, string atlasPath, string skelPath)
        {
            // The locals start null so the finally block can call free on whichever objects were
            // created before a failure.
            GodotObject? atlasResource = null;
            GodotObject? skelFileResource = null;
            GodotObject? skelData = null;
            try
            {
                // 创建并加载 atlas 资源
                atlasResource = Godot.ClassDB.Instantiate("SpineAtlasResource").AsGodotObject();
                if (atlasResource == null)
                {
                    ModLogger.Error($"[CustomSkeletonLoader] Failed to instantiate SpineAtlasResource");
                    return null;
                }

                // Call returns a Variant holding the error code, so it is converted to int and
                // then to Godot.Error before the comparison with Ok.
                var atlasError = (Godot.Error)(int)atlasResource.Call("load_from_atlas_file", atlasPath);
                if (atlasError != Godot.Error.Ok)
                {
                    ModLogger.Warn($"[CustomSkeletonLoader] Failed to load atlas for {name}: {atlasError}");
                    return null;
                }

                // 创建并加载 skeleton 资源
                skelFileResource = Godot.ClassDB.Instantiate("SpineSkeletonFileResource").AsGodotObject();
                if (skelFileResource == null)
                {
                    ModLogger.Error($"[CustomSkeletonLoader] Failed to instantiate SpineSkeletonFileResource");
                    return null;
                }

                var skelError = (Godot.Error)(int)skelFileResource.Call("load_from_file", skelPath);
                if (skelError != Godot.Error.Ok)
                {
                    ModLogger.Warn($"[CustomSkeletonLoader] Failed to load skeleton for {name}: {skelError}");
                    return null;
                }

                // 组装最终资源
                skelData = Godot.ClassDB.Instantiate("SpineSkeletonDataResource").AsGodotObject();
                if (skelData == null)
                {
                    ModLogger.Error($"[CustomSkeletonLoader] Failed to instantiate SpineSkeletonDataResource");
                    return null;
                }

                // The data resource links the atlas and skeleton file resources by property name.
                // Both must load without error before they are attached here.
                skelData.Set("atlas_res", atlasResource);
                skelData.Set("skeleton_file_res", skelFileResource);

                ModLogger.Debug($"[CustomSkeletonLoader] Successfully loaded custom skeleton for '{name}'");
                
                var result = new MegaSkeletonDataResource(skelData);
                // Clearing the locals after wrapping hands the objects to the returned resource,
                // so the finally block frees nothing on success.
                atlasResource = null;
                skelFileResource = null;
                skelData = null;
                return result;
            }
            catch (Exception ex)
            {
                ModLogger.Warn($"[CustomSkeletonLoader] Exception loading '{name}': {ex.Message}");
                return null;
            }
            finally
            {
                // Errors during cleanup are caught and only logged, so they cannot replace the
                // null or resource already being returned.
                try 
                { 
                    atlasResource?.Call("free");
                    skelFileResource?.Call("free");
                    skelData?.Call("free");
                }
                catch (Exception ex) { ModLogger.Debug($"[CustomSkeletonLoader] Resource cleanup warning: {ex.Message}"); }
            }
        }

    }
}
