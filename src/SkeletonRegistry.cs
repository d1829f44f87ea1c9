/*
 * Keeps a case-insensitive record of each skeleton name seen by the asset loading patches, with
 * the path it came from and when it was first seen.
 */
using System.Collections.Concurrent;

namespace CustomSkeletonLoader
{
    internal static class SkeletonRegistry
    {
        internal class SkeletonInfo
        {
            public string Name { get; set; } = string.Empty;
            public string TresPath { get; set; } = string.Empty;
            /// <summary>
            /// Set from DateTime.Now, so it holds local time.
            /// </summary>
            public DateTime InterceptTime { get; set; }
        }

        private static readonly ConcurrentDictionary<string, SkeletonInfo> _registry = new(StringComparer.OrdinalIgnoreCase);
        internal static readonly string ExportRootPath = Path.Combine(SkeletonLoader.SkeletonsPath, "Spine_resource");

        internal static void Record(string name, string tresPath, Godot.Resource? resourceObj = null)
        {
            if (string.IsNullOrEmpty(name))
                return;

            var info = new SkeletonInfo
            {
                Name = name,
                TresPath = tresPath,
                InterceptTime = DateTime.Now
            };

            // The update delegate returns the existing entry, so only the first record per name is
            // kept, and later paths and times for that name are dropped.
            _registry.AddOrUpdate(name, info, (_, existing) => existing);
        }

        internal static IEnumerable<SkeletonInfo> GetAll() => _registry.Values;

        internal static int Count => _registry.Count;

        internal static void Clear() => _registry.Clear();
    }
}
