/*
 * Spawns seasonal forage items on chosen tiles of named game locations at the start of each day.
 * After a save loads, initializeConfig reads a config file named after the save folder, creating
 * it first if it is missing. foolproofing then clamps the numbers, replaces unsupported soil types
 * and item IDs, marks unknown location names, fills locList and writes the file back. It reads
 * ModConfig, so it is subscribed after initializeConfig. Each day NewDayForageables works out an
 * attempt count, gets candidate tiles from formCoordinatesList and places items through
 * SpawnForageable. isTileSuitableForForage is the tile test used both when the list is built and
 * again before placing.
 */
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.TerrainFeatures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ForageAtTheFarm
{
    public class FarmForaging_Main : Mod
    {
        /// <summary>
        /// Holds the game names of the locations in areasToInclude that resolved when the save
        /// loaded. Only these locations get daily spawns, so a location listed only in
        /// areasToExclude gets none.
        /// </summary>
        List<string> locList = new List<string>();

        /// <summary>
        /// Stays null until a save loads, which is why every handler that reads it runs only after
        /// load.
        /// </summary>
        private FarmForaging_Config ModConfig;

        /// <summary>
        /// The path is relative to the mod folder and differs per save. For example, a save folder
        /// "Farm_123" gives "config Farm_123.json".
        /// </summary>
        private string configPath;

        public override void Entry(IModHelper helper)
        {
            SaveEvents.AfterLoad += this.initializeConfig;
            SaveEvents.AfterLoad += this.foolproofing;
            TimeEvents.AfterDayStarted += this.NewDayForageables;
        }

        /// <summary>
        /// If the file is missing, defaults are written to it first. Both paths then read the
        /// object back from the file, so ModConfig always reflects what is on disk.
        /// </summary>
        private void initializeConfig(object sender, EventArgs e)
        {
            this.configPath = "config " + Constants.SaveFolderName + ".json";
            string fullConfigPath = Path.Combine(this.Helper.DirectoryPath, configPath);
            if (!File.Exists(fullConfigPath))
            {
                this.Monitor.Log("Config file doesn't exist. New file will be created.", LogLevel.Warn);
                this.ModConfig = new FarmForaging_Config();
                this.Helper.WriteJsonFile(this.configPath, this.ModConfig);
            }
            this.ModConfig = this.Helper.ReadJsonFile<FarmForaging_Config>(this.configPath);
            this.Monitor.Log("Config: Initialized", LogLevel.Info);
        }

        /// <summary>
        /// Runs on every save load. Each out-of-range number is reset to its default: baseNum must
        /// lie in [1,10], bonusPerSkillLevel in (0,0.2] and chance in [0,1]. For example, baseNum
        /// 0.5 becomes 1. Every fix is made in place on ModConfig and saved by the write at the
        /// end.
        /// </summary>
        private void foolproofing(object sender, EventArgs e)
        {

            #region general

            if (this.ModConfig.baseNum < 1 || this.ModConfig.baseNum > 10)
            {
                this.ModConfig.baseNum = 1;
                this.Monitor.Log("'baseNum' reset to 1", LogLevel.Warn);
            }
            if (this.ModConfig.bonusPerSkillLevel <= 0 || this.ModConfig.bonusPerSkillLevel > 0.2)
            {
                this.ModConfig.bonusPerSkillLevel = 0.05;
                this.Monitor.Log("'bonusPerSkillLevel' reset to 0.05", LogLevel.Warn);
            }
            if (this.ModConfig.chance < 0 || this.ModConfig.chance > 1)
            {
                this.ModConfig.chance = 0.75;
                this.Monitor.Log("'chance' reset to 0.75", LogLevel.Warn);
            }

            #endregion general


            #region items


            // spawn tile and terrain

            for (int i = 0; i < this.ModConfig.soilTypes.Length; i++)
            {
                // Only these three names are recognised by isTileSuitableForForage. Any other
                // entry is overwritten with "Grass" in place, so duplicates of "Grass" can result.
                if (this.ModConfig.soilTypes[i] == "Dirt" || this.ModConfig.soilTypes[i] == "Grass" || this.ModConfig.soilTypes[i] == "Diggable")
                {
                    continue;
                }
                else
                {
                    string oldTerrain = this.ModConfig.soilTypes[i];
                    this.ModConfig.soilTypes[i] = "Grass";
                    this.Monitor.Log($"Soil type '{oldTerrain}' isn't supported and was reset to 'Grass'", LogLevel.Warn);
                }
            }

            // length of lists
            if (this.ModConfig.springForage.Length == 0)
            {
                // An empty list would make Random.Next return 0 in SpawnForageable, and indexing
                // element 0 of an empty array would throw. That is why each season keeps at least
                // one ID.
                this.ModConfig.springForage = new int[] { 16 };
                this.Monitor.Log("The length of spring forage-list is set to 1", LogLevel.Warn);
            }
            if (this.ModConfig.summerForage.Length == 0)
            {
                this.ModConfig.summerForage = new int[] { 396 };
                this.Monitor.Log("The length of summer forage-list is set to 1", LogLevel.Warn);
            }
            if (this.ModConfig.fallForage.Length == 0)
            {
                this.ModConfig.fallForage = new int[] { 404 };
                this.Monitor.Log("The length of fall forage-list is set to 1", LogLevel.Warn);
            }
            if (this.ModConfig.winterForage.Length == 0)
            {
                this.ModConfig.winterForage = new int[] { 414 };
                this.Monitor.Log("The length of winter forage-list is set to 1", LogLevel.Warn);
            }

            // item category
            // category = -75 for most crops and "honey", -79 for fruits that grow on trees besides: 613 Apple, 618 Orange
            // category = -80 for vegetables and 613 Apple, 618 Orange, -81 for flowers.
            for (int i = 0; i < this.ModConfig.springForage.Length; i++)
            {
                // A throwaway object is created only to read the category of the ID. Each rejected
                // ID is replaced in place by that season's fallback ID, and the fallback ID is not
                // checked again.
                StardewValley.Object item = new StardewValley.Object(this.ModConfig.springForage[i], 0);
                if (item.category != -75 && item.category != -79 && item.category != -80 &&
                    item.category != -81)
                {
                    string message = $"Item with ID {this.ModConfig.springForage[i]} in the Spring forage-list was replaced with Wild Horseradish";
                    this.Monitor.Log(message, LogLevel.Warn);
                    this.ModConfig.springForage[i] = 16;
                }
            }
            for (int i = 0; i < this.ModConfig.summerForage.Length; i++)
            {
                StardewValley.Object item = new StardewValley.Object(this.ModConfig.summerForage[i], 0);
                if (item.category != -75 && item.category != -79 && item.category != -80 &&
                    item.category != -81)
                {
                    string message = $"Item with ID {this.ModConfig.summerForage[i]} in the Summer forage-list was replaced with Spice Berry";
                    this.Monitor.Log(message, LogLevel.Warn);
                    this.ModConfig.summerForage[i] = 396;
                }
            }
            for (int i = 0; i < this.ModConfig.fallForage.Length; i++)
            {
                StardewValley.Object item = new StardewValley.Object(this.ModConfig.fallForage[i], 0);
                if (item.category != -75 && item.category != -79 && item.category != -80 &&
                    item.category != -81)
                {
                    string message = $"Item with ID {this.ModConfig.fallForage[i]} in the Fall forage-list was replaced with Common Mushroom";
                    this.Monitor.Log(message, LogLevel.Warn);
                    this.ModConfig.fallForage[i] = 404;
                }
            }
            for (int i = 0; i < this.ModConfig.winterForage.Length; i++)
            {
                StardewValley.Object item = new StardewValley.Object(this.ModConfig.winterForage[i], 0);
                if (item.category != -75 && item.category != -79 && item.category != -80 &&
                    item.category != -81)
                {
                    string message = $"Item with ID {this.ModConfig.winterForage[i]} in the Winter forage-list was replaced with Crystal Fruit";
                    this.Monitor.Log(message, LogLevel.Warn);
                    this.ModConfig.winterForage[i] = 414;
                }
            }
            #endregion items


            #region names of areas

            // An unresolved name gets the prefix "ERROR!" so that it stays visible in the saved
            // file. The Contains check stops the prefix from stacking on later loads, although
            // such keys still fail the lookup and log a warning each time.
            Dictionary<string, List<string>> newAreasToInclude = new Dictionary<string, List<string>>();
            bool newAreasToIncludeConfig = false;
            // foolproofing runs on every save load, so without this the names from an earlier load
            // would pile up.
            this.locList.Clear();
            foreach (KeyValuePair<string, List<string>> pair in this.ModConfig.areasToInclude)
            {
                GameLocation templocation = Game1.getLocationFromName(pair.Key);
                string nameOfLocation = pair.Key;
                List<string> coordinates = pair.Value;
                if (templocation == null)
                {
                    this.Monitor.Log($"Location name '{pair.Key}' is wrong!", LogLevel.Warn);
                    if (!nameOfLocation.Contains("ERROR!"))
                    {
                        nameOfLocation = "ERROR!" + pair.Key;
                        newAreasToIncludeConfig = true;
                    }
                }
                else
                {
                    locList.Add(templocation.Name);
                }
                newAreasToInclude.Add(nameOfLocation, coordinates);
            }
            // The dictionary is rebuilt only when some key was renamed. Keys can't be renamed in
            // place, so the entries are copied over with their coordinate lists unchanged.
            if (newAreasToIncludeConfig)
            {
                this.ModConfig.areasToInclude.Clear();
                foreach (KeyValuePair<string, List<string>> oldKeyValue in newAreasToInclude)
                {
                    this.ModConfig.areasToInclude.Add(oldKeyValue.Key, oldKeyValue.Value);
                }
            }

            // The exclude pass reuses the same scratch dictionary and flag. It renames bad keys
            // the same way but adds nothing to locList.
            newAreasToInclude.Clear();
            newAreasToIncludeConfig = false;
            foreach (KeyValuePair<string, List<string>> pair in this.ModConfig.areasToExclude)
            {
                GameLocation templocation = Game1.getLocationFromName(pair.Key);
                string nameOfLocation = pair.Key;
                List<string> coordinates = pair.Value;
                if (templocation == null)
                {
                    this.Monitor.Log($"Location name '{pair.Key}' is wrong!", LogLevel.Warn);
                    if (!nameOfLocation.Contains("ERROR!"))
                    {
                        nameOfLocation = "ERROR!" + pair.Key;
                        newAreasToIncludeConfig = true;
                    }
                }
                newAreasToInclude.Add(nameOfLocation, coordinates);
            }
            if (newAreasToIncludeConfig)
            {
                this.ModConfig.areasToExclude.Clear();
                foreach (KeyValuePair<string, List<string>> oldKeyValue in newAreasToInclude)
                {
                    this.ModConfig.areasToExclude.Add(oldKeyValue.Key, oldKeyValue.Value);
                }
            }


            #endregion names of areas

            // The corrected values and the "ERROR!" marks are saved, so the file shows what will
            // actually be used.
            this.Helper.WriteJsonFile(this.configPath, this.ModConfig);
        }

        /// <summary>
        /// The check on IsWorldReady guards the day event, because the handler also reads
        /// Game1.player and locations.
        /// </summary>
        private void NewDayForageables(object sender, EventArgs e)
        {
            // On new day or season
            if (StardewModdingAPI.Context.IsWorldReady)
            {
                string currentSeason = Game1.currentSeason;
                int PlayerFLevel = Game1.player.ForagingLevel;
                // Foraging level and daily luck scale the number of attempts. For example, with
                // baseNum 1, level 10, bonus 0.05 and luck 0.1, the result is ceil(1 × 1.5 × 1.3)
                // = ceil(1.95) = 2. At level 0 with luck 0 it is 1.
                double numOfItems = Math.Ceiling(this.ModConfig.baseNum * (1 + PlayerFLevel * this.ModConfig.bonusPerSkillLevel) * (1 + Game1.dailyLuck*3) );


                if (ModConfig.verbose)
                {
                    this.Monitor.Log($"Foraging locations: {this.locList.Count}", LogLevel.Debug);
                    foreach (string s in this.locList)
                    {
                        this.Monitor.Log($"{s}", LogLevel.Debug);
                    }
                }

                foreach (string s in this.locList)
                {
                    GameLocation loc = Game1.getLocationFromName(s);

                    List<Microsoft.Xna.Framework.Vector2> availableCoordinates = formCoordinatesList(loc);

                    if (ModConfig.verbose) this.Monitor.Log($"Number of items to try at {loc.Name}: {numOfItems}", LogLevel.Debug);
                    int totalSpawned = 0;

                    // The count is of attempts, not of spawns, and it is the same for every
                    // location. Random.Next(0,2) gives 0 or 1, so luck is added to the chance on
                    // about half of the attempts. For example, chance 0.75 with luck 0.05 tests
                    // against 0.75 or 0.8.
                    for (int i = 0; i < numOfItems; i++)
                    {
                        // checking chance
                        if (Game1.random.NextDouble() < this.ModConfig.chance + Game1.dailyLuck * Game1.random.Next(0,2) )
                        {
                            // Select a random position on the map
                            int coordNum = Game1.random.Next(0, availableCoordinates.Count);
                            // The index always falls in range because the list is never empty.
                            Microsoft.Xna.Framework.Vector2 selectedCoord = availableCoordinates[coordNum];
                            // A picked tile is removed so that later attempts today don't reuse
                            // it. The last entry is kept so that Random.Next still has a range of
                            // at least 1.
                            if(availableCoordinates.Count>1)
                            {
                                availableCoordinates.RemoveAt(coordNum);
                            }

                            // if coordinates are not suitable - change selectedCoord, but throw away after 10 tries
                            int ifCoordsUnsuitable = 0;
                            // The list was built before today's spawns, and it still holds the
                            // seed tile, so a pick is tested again. A failing pick is replaced, up
                            // to 10 times, while more than one entry remains.
                            while (!isTileSuitableForForage(loc, selectedCoord) && ifCoordsUnsuitable < 10 && availableCoordinates.Count>1)
                            {
                                ifCoordsUnsuitable = ifCoordsUnsuitable + 1;
                                coordNum = Game1.random.Next(0, availableCoordinates.Count);
                                selectedCoord = availableCoordinates[coordNum];
                                if (availableCoordinates.Count > 1)
                                {
                                    availableCoordinates.RemoveAt(coordNum);
                                }
                            }

                            // Spawn forageables
                            if ( isTileSuitableForForage(loc, selectedCoord)
                                && !loc.Objects.ContainsKey(selectedCoord))
                            {
                                // The loop can end on a tile that still fails, so the attempt is
                                // dropped unless the tile passes and holds no object. totalSpawned
                                // counts only the items actually placed.
                                SpawnForageable(currentSeason, loc, selectedCoord);
                                totalSpawned = totalSpawned + 1;
                            }
                        }
                    }
                    // This log is written at Debug on every day, whether or not verbose is set.
                    this.Monitor.Log($"Number of forageable items spawned at {loc.Name}: {totalSpawned}", LogLevel.Debug);
                }
            }
        }

        /// <summary>
        /// Builds a set of excluded tiles from the exclude rectangles, then collects the suitable
        /// tiles that are not excluded from the include rectangles. If the location's include list
        /// is empty, the whole map is scanned instead. A location missing from areasToInclude gets
        /// only the seed tile. Suitability is judged by the world as it is at the start of the day.
        /// </summary>
        private List<Microsoft.Xna.Framework.Vector2> formCoordinatesList(GameLocation loc)
        {
            // Starts with tile (-1,-1), off the map, so the list is never empty and Random.Next
            // always has a range; that tile never passes the test before spawning.
            List<Microsoft.Xna.Framework.Vector2> availableCoordinates = new List<Microsoft.Xna.Framework.Vector2> { new Vector2(-1, -1)};
            // Seeding with (0,0) means that tile is always excluded, even when no exclude
            // rectangles are given.
            List<Microsoft.Xna.Framework.Vector2> areasToExclude = new List<Microsoft.Xna.Framework.Vector2> { new Vector2(0, 0) };

            if (ModConfig.areasToExclude.ContainsKey(loc.Name) && ModConfig.areasToExclude[loc.Name].Count > 0)
            {
                if (ModConfig.verbose)
                {
                    this.Monitor.Log($"{ModConfig.areasToExclude[loc.Name].Count} areas to exclude at {loc.Name}", LogLevel.Debug);
                }
                // to exclude
                for (int z = 0; z < ModConfig.areasToExclude[loc.Name].Count; z++)
                {
                    // Splitting on both separators gives four numbers: "62,10/66,10" becomes
                    // [62,10,66,10], which yields 5 tiles. Text that isn't a number makes
                    // Int32.Parse throw. Fewer than four parts makes the indexing throw. A start
                    // greater than its end yields no tiles.
                    string[] dimensions = ModConfig.areasToExclude[loc.Name][z].Split(',', '/');
                    int x_start = Int32.Parse(dimensions[0]);
                    int y_start = Int32.Parse(dimensions[1]);
                    int x_end = Int32.Parse(dimensions[2]);
                    int y_end = Int32.Parse(dimensions[3]);

                    for (int x = x_start; x <= x_end; x++)
                    {
                        for (int y = y_start; y <= y_end; y++)
                        {
                            Vector2 tile = new Vector2(x, y);
                            // Overlapping exclude rectangles add each tile only once.
                            if (!areasToExclude.Contains(tile)) areasToExclude.Add(tile);
                        }
                    }
                }
            }

            // if including area from a list
            if (this.ModConfig.areasToInclude.ContainsKey(loc.Name))
            {
                if (ModConfig.areasToInclude[loc.Name].Count > 0)
                {
                    if (ModConfig.verbose)
                    {
                        this.Monitor.Log($"{ModConfig.areasToInclude[loc.Name].Count} areas to include at {loc.Name}", LogLevel.Debug);
                    }
                    for (int i = 0; i < ModConfig.areasToInclude[loc.Name].Count; i++)
                    {
                        string[] dimensions = ModConfig.areasToInclude[loc.Name][i].Split(',', '/');
                        int x_start = Int32.Parse(dimensions[0]);
                        int y_start = Int32.Parse(dimensions[1]);
                        int x_end = Int32.Parse(dimensions[2]);
                        int y_end = Int32.Parse(dimensions[3]);

                        for (int x = x_start; x <= x_end; x++)
                        {
                            for (int y = y_start; y <= y_end; y++)
                            {
                                Vector2 tile = new Vector2(x, y);
                                if (!areasToExclude.Contains(tile) && isTileSuitableForForage(loc, tile))
                                {
                                    // Nothing removes duplicates here. A tile covered by two
                                    // include rectangles is added twice, so it is twice as likely
                                    // to be picked.
                                    availableCoordinates.Add(tile);
                                }
                            }
                        }
                    }
                }
                // Spawn forageables everywhere
                else
                {
                    // only if areas to include weren't specified
                    if (ModConfig.verbose)
                    {
                        this.Monitor.Log($"Areas to include for {loc.Name} aren't specified. Including the whole map.", LogLevel.Debug);
                    }
                    // The size of the first map layer sets how far the scan reaches.
                    for (int x = 0; x < loc.Map.Layers[0].LayerWidth; x++)
                    {
                        for (int y = 0; y <= loc.Map.Layers[0].LayerHeight; y++)
                        {
                            Vector2 tile = new Vector2(x, y);
                            if (!areasToExclude.Contains(tile) && isTileSuitableForForage(loc, tile))
                            {
                                availableCoordinates.Add(tile);
                            }
                        }
                    }
                }
            }

            if (ModConfig.verbose)
            {
                // The counts include the seed tiles (-1,-1) and (0,0) of the two lists.
                this.Monitor.Log($"Number of 'spawnable' tiles at {loc.Name}: {availableCoordinates.Count} with {areasToExclude.Count} tiles excluded", LogLevel.Debug);
            }
            return availableCoordinates;
        }

        /// <summary>
        /// A tile passes only if three tests hold. First, its Back layer matches one of the
        /// configured soil types. Second, it is on the map, unoccupied, passable and not water, or
        /// it holds grass with no object. Third, it has no AlwaysFront tile.
        /// </summary>
        private bool isTileSuitableForForage(GameLocation loc, Microsoft.Xna.Framework.Vector2 tile)
        {
            string currentSeason = Game1.currentSeason;

            // it has to be soil
            bool soilCondition = false;
            for (int soiltype = 0; soiltype < this.ModConfig.soilTypes.Length; soiltype++)
            {
                // soil = normal grass tiles or dirt tiles
                bool typeCond1 = loc.doesTileHavePropertyNoNull((int)tile.X, (int)tile.Y, "Type", "Back").Equals(this.ModConfig.soilTypes[soiltype]);
                // In winter, any Diggable tile passes the soil test whatever soilTypes holds.
                // Outside winter, it passes only when "Diggable" is listed. For example, with
                // ["Grass"] in winter, a Diggable tile whose Type is "Dirt" passes.
                bool typeCond2 = loc.doesTileHaveProperty((int)tile.X, (int)tile.Y, "Diggable", "Back") != null;
                if (typeCond1 || ((this.ModConfig.soilTypes[soiltype] == "Diggable" || currentSeason == "winter")
                    & typeCond2))
                {
                    soilCondition = true;
                    break;
                }
            }
            if (soilCondition)
            {
                // no objects or terrain features
                bool emptinessCondition = loc.isTileOnMap(tile) && !loc.isTileOccupied(tile, "")
                && loc.isTilePassable(new xTile.Dimensions.Location((int)tile.X, (int)tile.Y), Game1.viewport)
                && loc.doesTileHaveProperty((int)tile.X, (int)tile.Y, "Water", "Back") == null;
                // grass without an object on it still counts as empty
                if (loc.terrainFeatures.ContainsKey(tile) &&
                    loc.terrainFeatures[tile] is Grass &&
                    !loc.Objects.ContainsKey(tile)) { emptinessCondition = true; }

                // no fences, tiles such as sign, etc. on a tile
                bool alwaysFrontCondition = loc.getTileIndexAt((int)tile.X, (int)tile.Y, "AlwaysFront") == -1;

                // soilCondition is always true in this branch, so the result comes from the other
                // two tests.
                return soilCondition && emptinessCondition && alwaysFrontCondition;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Grass is removed first because the suitability test accepts grass tiles. An ID is then
        /// picked at random from the current season's list and dropped at the tile's pixel
        /// position.
        /// </summary>
        private void SpawnForageable(string currentSeason, GameLocation loc, Microsoft.Xna.Framework.Vector2 position)
        {
            // Remove grass to place forageable
            if (loc.terrainFeatures.ContainsKey(position) &&
                    loc.terrainFeatures[position] is Grass)
            {
                // The grass is removed so that the item isn't dropped onto a grass feature. The
                // tile is left bare even if no item gets placed.
                loc.terrainFeatures.Remove(position);
            }

            // If the season name matches none of the four branches, this starting ID is used.
            int itemID = 792;   // placeholder

            if ( currentSeason == "spring" )
            {
                // Random.Next(n) returns 0 to n-1. foolproofing makes sure n is at least 1.
                int forageItemIDNum = Game1.random.Next(ModConfig.springForage.Length);
                itemID = ModConfig.springForage[forageItemIDNum];

            }
            else if ( currentSeason == "summer" )
            {
                int forageItemIDNum = Game1.random.Next(ModConfig.summerForage.Length);
                itemID = ModConfig.summerForage[forageItemIDNum];
            }
            else if ( currentSeason == "fall")
            {
                int forageItemIDNum = Game1.random.Next(ModConfig.fallForage.Length);
                itemID = ModConfig.fallForage[forageItemIDNum];
            }
            else if ( currentSeason == "winter")
            {
                int forageItemIDNum = Game1.random.Next(ModConfig.winterForage.Length);
                itemID = ModConfig.winterForage[forageItemIDNum];
            }
            
            
            // This object is used only for its Name in the verbose log. The placed item is a
            // separate object created in the call below.
            StardewValley.Object forageItem = new StardewValley.Object(itemID, 1);
            // Multiplying by the tile size turns the tile into a pixel position. With a tile size
            // of 64, tile (10,5) becomes (640,320).
            loc.dropObject(
                new StardewValley.Object(position, itemID, null, false, true, false, true),
                position * Game1.tileSize,
                Game1.viewport,
                true,
                null
                );

            if (ModConfig.verbose) this.Monitor.Log($"Spawned {forageItem.Name} at {loc.Name} at {position.X},{position.Y}", LogLevel.Debug);

        }

    }
}
