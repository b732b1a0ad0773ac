/*
 * Drives the forage spawner through the test host. Each test builds small grass maps, writes a
 * save's settings, raises the load and day-start events, and checks which tiles got spawned items.
 * Host.Game resets the season, farmer, luck and a random seeded with 1 before each scene.
 * Host.Load clears the log lines, so each check on Lines sees only that load's output and the day
 * after it. Items the mod spawned are told apart from items placed by the test through
 * IsSpawnedObject.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.TerrainFeatures;
using xTile.Tiles;
using Xunit;

namespace ForageAtTheFarm.Tests
{
    public class ForageTests
    {
        [Fact]
        public void EachLocationGetsTheTriesInSeasonItemsByChance()
        {
            GameLocation farm = Host.Location("Farm", 10, 10);
            GameLocation forest = Host.Location("Forest", 10, 10);
            // The area 1,1/8,8 covers 64 grass tiles on each 10 x 10 map.
            Host.Game(farm, forest);
            Game1.currentSeason = "summer";
            Game1.player.ForagingLevel = 10;
            Game1.dailyLuck = 0.1;
            var areas = new { Farm = new[] { "1,1/8,8" }, Forest = new[] { "1,1/8,8" } };

            // ceil(3 x (1 + 10 x 0.1) x (1 + 0.1 x 3)) = ceil(7.8) = 8 tries, each one passing.
            Host.Load("Count", new { baseNum = 3, bonusPerSkillLevel = 0.1, chance = 1, verbose = true, summerForage = new[] { 398, 402 }, areasToInclude = areas });
            TimeEvents.InvokeAfterDayStarted();
            foreach (GameLocation location in new[] { farm, forest })
            {
                Assert.Equal(8, location.Objects.Count);
                // Grape (398) and Sweet Pea (402) are the only summer items listed, so every
                // spawned item must be one of the two.
                Assert.All(location.Objects.Values, item => Assert.True(item.IsSpawnedObject && (item.ParentSheetIndex == 398 || item.ParentSheetIndex == 402)));
            }
            // With verbose on, one Spawned line is logged per item, 8 at each of the two
            // locations.
            Assert.Equal(16, Host.Lines.Count(line => line.StartsWith("Debug: Spawned ")));
            Assert.Contains("Debug: Number of items to try at Forest: 8", Host.Lines);

            // Load cleared Lines, so the checks below see only this second day. With chance 0, the
            // farm keeps its first day's 8 items and gains none.
            Game1.dailyLuck = 0;
            Host.Load("Count", new { chance = 0, areasToInclude = areas });
            TimeEvents.InvokeAfterDayStarted();
            Assert.Equal(8, farm.Objects.Count);
            Assert.Contains("Debug: Number of forageable items spawned at Farm: 0", Host.Lines);
            // Unlike the first day, no count of tries is logged on this day.
            Assert.DoesNotContain(Host.Lines, line => line.StartsWith("Debug: Number of items to try"));

            Host.Load("Count", new { chance = 1, areasToInclude = areas });
            // With the world not ready, the day start adds nothing, even though chance is 1.
            Context.IsWorldReady = false;
            TimeEvents.InvokeAfterDayStarted();
            Assert.Equal(8, farm.Objects.Count);
        }

        [Fact]
        public void ItemsLandInsideIncludedAndOutsideExcludedAreas()
        {
            GameLocation farm = Host.Location("Farm", 8, 8);
            GameLocation forest = Host.Location("Forest", 4, 4);
            Host.Game(farm, forest);
            // The Forest's empty include list stands for its whole 4 x 4 map, minus the excluded
            // column x = 3.
            Game1.player.ForagingLevel = 20;

            // 20 tries each fill every candidate tile.
            Host.Load("Areas", new
            {
                baseNum = 10,
                chance = 1,
                areasToInclude = new { Farm = new[] { "2,2/5,5" }, Forest = new string[0] },
                areasToExclude = new { Farm = new[] { "3,3/4,4" }, Forest = new[] { "3,0/3,3" } },
            });
            TimeEvents.InvokeAfterDayStarted();

            // The 16 tiles of 2..5 by 2..5, less the 4 tiles of 3..4 by 3..4, leave 12. Sorting by
            // x then y matches the order in which Tiles and Except yield them.
            Assert.Equal(Tiles(2, 5, 2, 5).Except(Tiles(3, 4, 3, 4)), Host.Spawned(farm).OrderBy(t => t.X).ThenBy(t => t.Y));
            // Columns 0 to 2 give 12 tiles, and Skip(1) drops 0,0, the Stone tile that
            // Host.Location makes, which leaves 11.
            Assert.Equal(Tiles(0, 2, 0, 3).Skip(1), Host.Spawned(forest).OrderBy(t => t.X).ThenBy(t => t.Y));
        }

        [Fact]
        public void OnlySuitableTilesGetItems()
        {
            GameLocation farm = Host.Location("Farm", 10, 3);
            Host.Game(farm);
            // Tiles 2 to 7 of row 1 each get one obstacle: plain dirt, an object, a building,
            // water, a front tile and grass.
            farm.Map.Layers[0].Tiles[2, 1].Properties["Type"] = "Dirt";
            farm.Objects[new Vector2(3, 1)] = new StardewValley.Object(388, 1);
            farm.Map.GetLayer("Buildings").Tiles[4, 1] = new Tile(1);
            farm.Map.Layers[0].Tiles[5, 1].Properties["Water"] = "T";
            farm.Map.GetLayer("AlwaysFront").Tiles[6, 1] = new Tile(2);
            farm.terrainFeatures[new Vector2(7, 1)] = new Grass();

            Host.Load("Tiles", new { baseNum = 10, chance = 1, areasToInclude = new { Farm = new[] { "1,1/8,1" } } });
            TimeEvents.InvokeAfterDayStarted();

            // Only tiles 1, 7 and 8 get items, so the grass at 7 does not block a spawn.
            Assert.Equal(new[] { new Vector2(1, 1), new Vector2(7, 1), new Vector2(8, 1) }, Host.Spawned(farm).OrderBy(t => t.X));
            // The Wood already standing at 3,1 is kept and not replaced.
            Assert.Equal("Wood", farm.Objects[new Vector2(3, 1)].Name);
            // The grass on tile 7 is removed when the item lands there.
            Assert.Empty(farm.terrainFeatures);
        }

        [Fact]
        public void DiggableTilesCountInWinterOrWhereListed()
        {
            // Tile 1 is grass, tile 2 diggable dirt and tile 3 plain dirt. In winter the diggable
            // tile counts even though only Grass is listed. Plain dirt counts in no case. In
            // spring, only the listed soil counts.
            var cases = new[] { ("winter", "Grass", new[] { 1, 2 }), ("spring", "Diggable", new[] { 2 }), ("spring", "Grass", new[] { 1 }) };
            foreach ((string season, string soil, int[] columns) in cases)
            {
                // A fresh farm and a fresh Host.Game for each case keep one case's items and
                // season from reaching the next.
                GameLocation farm = Host.Location("Farm", 5, 3);
                Host.Game(farm);
                Game1.currentSeason = season;
                farm.Map.Layers[0].Tiles[2, 1].Properties["Type"] = "Dirt";
                farm.Map.Layers[0].Tiles[2, 1].Properties["Diggable"] = "T";
                farm.Map.Layers[0].Tiles[3, 1].Properties["Type"] = "Dirt";

                Host.Load("Diggable", new { baseNum = 10, chance = 1, soilTypes = new[] { soil }, areasToInclude = new { Farm = new[] { "1,1/3,1" } } });
                TimeEvents.InvokeAfterDayStarted();

                Assert.Equal(columns.Select(x => new Vector2(x, 1)), Host.Spawned(farm).OrderBy(t => t.X));
            }
        }

        /// <summary>
        /// The tiles of a rectangle, corners inclusive, ordered by x then y.
        /// </summary>
        private static IEnumerable<Vector2> Tiles(int xStart, int xEnd, int yStart, int yEnd)
        {
            // Range takes a start and a count, so Tiles(0, 2, 0, 3) yields x 0..2 by y 0..3: 12
            // tiles, from 0,0 to 2,3.
            return from x in Enumerable.Range(xStart, xEnd - xStart + 1)
                   from y in Enumerable.Range(yStart, yEnd - yStart + 1)
                   select new Vector2(x, y);
        }
    }
}
