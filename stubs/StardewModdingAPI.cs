// Stand-in for the mod loader's API (SMAPI), which can't be had here: only the members that the
// mod, the example and the tests call. The host (the example program or a test) plays the loader.
namespace StardewModdingAPI
{
    using System;
    using System.IO;
    using Newtonsoft.Json;

    /// <summary>
    /// The base class of a mod; the host sets Helper and Monitor, then calls Entry.
    /// </summary>
    public abstract class Mod
    {
        public IModHelper Helper { get; set; }

        public IMonitor Monitor { get; set; }

        public abstract void Entry(IModHelper helper);
    }

    /// <summary>
    /// The mod's access to its folder and its JSON files; paths are relative to DirectoryPath.
    /// </summary>
    public interface IModHelper
    {
        string DirectoryPath { get; }

        /// <summary>
        /// The model held by the file, or null where the file is missing.
        /// </summary>
        TModel ReadJsonFile<TModel>(string path) where TModel : class;

        void WriteJsonFile<TModel>(string path, TModel model) where TModel : class;
    }

    /// <summary>
    /// A helper over a mod folder that reads and writes JSON with Newtonsoft.Json.
    /// </summary>
    public class ModHelper : IModHelper
    {
        /// <summary>
        /// What the file holds replaces the class's initial values, lists and dictionaries whole.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public ModHelper(string directoryPath)
        {
            this.DirectoryPath = directoryPath;
        }

        public string DirectoryPath { get; }

        public TModel ReadJsonFile<TModel>(string path) where TModel : class
        {
            string fullPath = Path.Combine(this.DirectoryPath, path);
            if (!File.Exists(fullPath))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<TModel>(File.ReadAllText(fullPath), Settings);
        }

        public void WriteJsonFile<TModel>(string path, TModel model) where TModel : class
        {
            string fullPath = Path.Combine(this.DirectoryPath, path);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fullPath)));
            File.WriteAllText(fullPath, JsonConvert.SerializeObject(model, Formatting.Indented));
        }
    }

    /// <summary>
    /// The levels of a log line.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
    }

    /// <summary>
    /// Writes the mod's log lines.
    /// </summary>
    public interface IMonitor
    {
        void Log(string message, LogLevel level);
    }

    /// <summary>
    /// A monitor that prints the level and the message to the console.
    /// </summary>
    public class ConsoleMonitor : IMonitor
    {
        public void Log(string message, LogLevel level)
        {
            Console.WriteLine($"[{level}] {message}");
        }
    }

    /// <summary>
    /// Facts of the loaded save, set by the host.
    /// </summary>
    public static class Constants
    {
        public static string SaveFolderName { get; set; }
    }

    /// <summary>
    /// The game's state as the loader sees it, set by the host.
    /// </summary>
    public static class Context
    {
        public static bool IsWorldReady { get; set; }
    }
}

namespace StardewModdingAPI.Events
{
    using System;

    /// <summary>
    /// Raised by the host once a save is loaded.
    /// </summary>
    public static class SaveEvents
    {
        public static event EventHandler AfterLoad;

        public static void InvokeAfterLoad()
        {
            AfterLoad?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raised by the host when a day starts.
    /// </summary>
    public static class TimeEvents
    {
        public static event EventHandler AfterDayStarted;

        public static void InvokeAfterDayStarted()
        {
            AfterDayStarted?.Invoke(null, EventArgs.Empty);
        }
    }
}
