// Stand-in for the game's asset cache (sts2.dll). Not the game.
using Godot;

namespace MegaCrit.Sts2.Core.Assets
{
    public static class AssetCache
    {
        internal static readonly Dictionary<string, Resource> Cache = new();

        /// <summary>Loads through ResourceLoader and caches by path.</summary>
        public static Resource LoadAsset(string path)
        {
            if (!Cache.TryGetValue(path, out var resource) && ResourceLoader.Load<Resource>(path) is { } loaded)
                Cache[path] = resource = loaded;
            return resource!;
        }

        public static Resource? GetCached(string path) => Cache.GetValueOrDefault(path);
    }

    /// <summary>Loads a list of paths and caches each.</summary>
    public class AssetLoadingSession
    {
        private readonly IReadOnlyList<string> _paths;

        public AssetLoadingSession(IReadOnlyList<string> paths) => _paths = paths;

        public void LoadAll()
        {
            foreach (var path in _paths)
            {
                if (ResourceLoader.Load<Resource>(path) is { } resource)
                    AddToCache(resource, path);
            }
        }

        private void AddToCache(Resource resource, string path) => AssetCache.Cache[path] = resource;
    }
}
