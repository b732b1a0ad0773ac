using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using xTile;
using xTile.Layers;
using xTile.Tiles;
using Xunit;

// The game's and the loader's state is static, so tests that share it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForageAtTheFarm.Tests
{
    /// <summary>
    /// Plays the loader as the example does: one mod, whose Entry runs once, raised events, and a
    /// monitor that keeps the log lines.
    /// </summary>
    internal class Host : IMonitor
    {
        public static readonly string ModFolder = Path.Combine(Path.GetTempPath(), "FarmForagingTests-" + Guid.NewGuid());

        public static readonly List<string> Lines = new List<string>();

        static Host()
        {
            FarmForaging_Main mod = new FarmForaging_Main { Helper = new ModHelper(ModFolder), Monitor = new Host() };
            mod.Entry(mod.Helper);
        }

        public void Log(string message, LogLevel level)
        {
            Host.Lines.Add($"{level}: {message}");
        }

        /// <summary>
        /// Puts these locations in the game, in spring, with a farmer of level 0, no luck and the
        /// world ready.
        /// </summary>
        public static void Game(params GameLocation[] locations)
        {
            Game1.locations = new List<GameLocation>(locations);
            Game1.currentSeason = "spring";
            Game1.player = new Farmer();
            Game1.dailyLuck = 0;
            Game1.random = new Random(1);
            Context.IsWorldReady = true;
        }

        /// <summary>
        /// Writes the settings as the save's file (none where null), loads the save, and returns
        /// what the file holds afterwards.
        /// </summary>
        public static JObject Load(string save, object settings = null)
        {
            Directory.CreateDirectory(ModFolder);
            if (settings != null)
            {
                File.WriteAllText(ConfigPath(save), JsonConvert.SerializeObject(settings));
            }
            Lines.Clear();
            Constants.SaveFolderName = save;
            SaveEvents.InvokeAfterLoad();
            return JObject.Parse(File.ReadAllText(ConfigPath(save)));
        }

        public static string ConfigPath(string save)
        {
            return Path.Combine(ModFolder, $"config {save}.json");
        }

        /// <summary>
        /// A location whose "Back" tiles are all grass but tile 0,0, which suits no forage as on
        /// the game's maps, with empty "Buildings" and "AlwaysFront" layers.
        /// </summary>
        public static GameLocation Location(string name, int width, int height)
        {
            Map map = new Map();
            map.Layers.Add(new Layer("Back", width, height));
            map.Layers.Add(new Layer("Buildings", width, height));
            map.Layers.Add(new Layer("AlwaysFront", width, height));
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    map.Layers[0].Tiles[x, y] = new Tile(0);
                    map.Layers[0].Tiles[x, y].Properties["Type"] = x + y == 0 ? "Stone" : "Grass";
                }
            }
            return new GameLocation(name, map);
        }

        /// <summary>
        /// The tiles of the location's objects that the mod spawned.
        /// </summary>
        public static HashSet<Vector2> Spawned(GameLocation location)
        {
            HashSet<Vector2> tiles = new HashSet<Vector2>();
            foreach (KeyValuePair<Vector2, StardewValley.Object> pair in location.Objects)
            {
                if (pair.Value.IsSpawnedObject)
                {
                    tiles.Add(pair.Key);
                }
            }
            return tiles;
        }
    }
}
