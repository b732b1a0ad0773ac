// The start: does the mod loader's part on the stand-in game, then prints where forage lies.
// Usage: dotnet run --project example -- MODFOLDER [SAVE] [SEASON]
namespace ForageAtTheFarm.Example
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using StardewModdingAPI;
    using StardewModdingAPI.Events;
    using StardewValley;
    using StardewValley.TerrainFeatures;
    using xTile;
    using xTile.Layers;
    using xTile.Tiles;

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: dotnet run --project example -- MODFOLDER [SAVE] [SEASON]");
                return;
            }
            Game1.locations = new List<GameLocation> { BuildFarm(), new GameLocation("Forest", BuildMap(30, 20, (x, y) => "Grass")) };
            Game1.currentSeason = args.Length > 2 ? args[2] : "spring";
            Game1.player = new Farmer { ForagingLevel = 5 };
            Game1.dailyLuck = 0.05;
            Game1.random = new Random();
            Constants.SaveFolderName = args.Length > 1 ? args[1] : "Example_1";
            Context.IsWorldReady = true;

            FarmForaging_Main mod = new FarmForaging_Main { Helper = new ModHelper(args[0]), Monitor = new ConsoleMonitor() };
            mod.Entry(mod.Helper);
            SaveEvents.InvokeAfterLoad();
            TimeEvents.InvokeAfterDayStarted();

            foreach (GameLocation location in Game1.locations)
            {
                Console.WriteLine($"{location.Name}: {location.Objects.Count} objects");
                foreach (KeyValuePair<Vector2, StardewValley.Object> pair in location.Objects)
                {
                    Console.WriteLine($"  {pair.Value.Name} at {pair.Key.X},{pair.Key.Y}");
                }
            }
        }

        /// <summary>
        /// A farm of 80 x 65 tiles: grass inside a border that suits no forage, a diggable dirt
        /// patch, a pond, a house, a fence row, some grass and one object.
        /// </summary>
        private static GameLocation BuildFarm()
        {
            Map map = BuildMap(80, 65, (x, y) =>
                x == 0 || y == 0 || x == 79 || y == 64 ? null
                : x >= 10 && x < 20 && y >= 10 && y < 20 ? "Dirt"
                : x >= 40 && x < 50 && y >= 40 && y < 48 ? "Water"
                : "Grass");
            // Dirt is diggable, and the pond's tiles are water.
            foreach (Tile tile in map.GetLayer("Back").Tiles)
            {
                if (tile.Properties.TryGetValue("Type", out string type) && type != "Grass")
                {
                    tile.Properties[type == "Dirt" ? "Diggable" : "Water"] = "T";
                }
            }
            for (int x = 58; x < 67; x++)
            {
                for (int y = 11; y < 17; y++)
                {
                    map.GetLayer("Buildings").Tiles[x, y] = new Tile(1);
                }
            }
            for (int x = 20; x < 36; x++)
            {
                map.GetLayer("AlwaysFront").Tiles[x, 30] = new Tile(2);
            }

            GameLocation farm = new GameLocation("Farm", map);
            for (int x = 25; x < 30; x++)
            {
                farm.terrainFeatures[new Vector2(x, 25)] = new Grass();
            }
            farm.Objects[new Vector2(30, 20)] = new StardewValley.Object(388, 1);
            return farm;
        }

        /// <summary>
        /// A map whose "Back" tiles have the Type that typeAt gives (none where it gives null), with
        /// empty "Buildings" and "AlwaysFront" layers.
        /// </summary>
        private static Map BuildMap(int width, int height, Func<int, int, string> typeAt)
        {
            Map map = new Map();
            Layer back = new Layer("Back", width, height);
            map.Layers.Add(back);
            map.Layers.Add(new Layer("Buildings", width, height));
            map.Layers.Add(new Layer("AlwaysFront", width, height));
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    back.Tiles[x, y] = new Tile(0);
                    string type = typeAt(x, y);
                    if (type != null)
                    {
                        back.Tiles[x, y].Properties["Type"] = type;
                    }
                }
            }
            return map;
        }
    }
}
