// Stand-in for the game's mod loading and log (sts2.dll). Not the game.
using System.Reflection;
using System.Text.Json;

namespace MegaCrit.Sts2.Core.Modding
{
    /// <summary>Names the static method that the game calls once a mod's DLL is loaded.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModInitializerAttribute : Attribute
    {
        public ModInitializerAttribute(string methodName) => MethodName = methodName;
        public string MethodName { get; }
    }

    public static class ModManager
    {
        /// <summary>
        /// Each folder of mods/ whose &lt;id&gt;.json has has_dll true gets &lt;id&gt;.dll loaded, and the
        /// method that its [ModInitializer] names is called.
        /// </summary>
        public static void LoadMods(string modsPath)
        {
            foreach (var manifestPath in Directory.GetDirectories(modsPath).SelectMany(d => Directory.GetFiles(d, "*.json")))
            {
                using var manifest = JsonDocument.Parse(File.ReadAllText(manifestPath));
                var id = manifest.RootElement.GetProperty("id").GetString();
                if (Path.GetFileNameWithoutExtension(manifestPath) != id ||
                    !manifest.RootElement.TryGetProperty("has_dll", out var hasDll) || !hasDll.GetBoolean())
                    continue;
                var assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(manifestPath)!, id + ".dll"));
                foreach (var type in assembly.GetTypes())
                {
                    if (type.GetCustomAttribute<ModInitializerAttribute>() is { } init)
                        type.GetMethod(init.MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
                }
                Logging.Log.Info($"Loaded mod: {id}");
            }
        }
    }
}

namespace MegaCrit.Sts2.Core.Logging
{
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine($"[INFO] {message}");
        public static void Warn(string message) => Console.WriteLine($"[WARN] {message}");
        public static void Error(string message) => Console.WriteLine($"[ERROR] {message}");
    }
}
