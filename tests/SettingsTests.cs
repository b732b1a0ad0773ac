/*
 * Checks how the mod treats each save's settings file. Host.Load writes the given settings as that
 * save's file, raises the load event and parses the file afterwards, so each test reads back what
 * the mod kept or corrected. Loading with no settings reuses the file already there. Warn lines in
 * Host.Lines show which corrections were logged.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using StardewModdingAPI.Events;
using StardewValley;
using Xunit;

namespace ForageAtTheFarm.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void EachSaveKeepsItsOwnFile()
        {
            Host.Game(Host.Location("Farm", 5, 5));

            // Each save has its own file named after SaveFolderName, so loading SaveB leaves
            // SaveA's baseNum as it was.
            Host.Load("SaveA", new { baseNum = 2 });
            Host.Load("SaveB", new { baseNum = 3 });

            // Loading with no settings reads each file back. The value is cast to double so the
            // comparison holds whether it is stored as an integer or a decimal.
            Assert.Equal(2, (double)Host.Load("SaveA")["baseNum"]);
            Assert.Equal(3, (double)Host.Load("SaveB")["baseNum"]);
        }

        /// <summary>
        /// The cases bound each number. baseNum is kept at 1 and 10 but reset at 0 and 10.5.
        /// bonusPerSkillLevel is kept at 0.01 and 0.2 but reset at 0 and 0.21. chance is kept at 0
        /// and 1 but reset at -0.01 and 1.01.
        /// </summary>
        [Theory]
        [InlineData(0, 0, -0.01, 1, 0.05, 0.75)]
        [InlineData(10.5, 0.21, 1.01, 1, 0.05, 0.75)]
        [InlineData(1, 0.2, 0, 1, 0.2, 0)]
        [InlineData(10, 0.01, 1, 10, 0.01, 1)]
        public void NumbersOutOfRangeAreReset(double baseNum, double bonus, double chance, double wantBase, double wantBonus, double wantChance)
        {
            Host.Game(Host.Location("Farm", 5, 5));

            JObject file = Host.Load("Numbers", new { baseNum, bonusPerSkillLevel = bonus, chance });

            Assert.Equal(wantBase, (double)file["baseNum"]);
            Assert.Equal(wantBonus, (double)file["bonusPerSkillLevel"]);
            Assert.Equal(wantChance, (double)file["chance"]);
            // A warning is expected exactly when the value was changed, and none otherwise.
            Assert.Equal(baseNum != wantBase, Host.Lines.Contains("Warn: 'baseNum' reset to 1"));
            Assert.Equal(bonus != wantBonus, Host.Lines.Contains("Warn: 'bonusPerSkillLevel' reset to 0.05"));
            Assert.Equal(chance != wantChance, Host.Lines.Contains("Warn: 'chance' reset to 0.75"));
        }

        [Fact]
        public void SoilTypesAndItemListsAreCorrected()
        {
            Host.Game(Host.Location("Farm", 5, 5));

            // Sand is no supported soil and becomes Grass. The empty spring and fall lists get 16
            // and 404. In summer, 388 (Wood, category -16) and 999 (not in the item table) both
            // become 396, while 398 and the winter 16 stay.
            JObject file = Host.Load("Lists", new
            {
                soilTypes = new[] { "Dirt", "Sand", "Diggable", "Grass" },
                springForage = new int[0],
                summerForage = new[] { 388, 999, 398 },
                fallForage = new int[0],
                winterForage = new[] { 16 },
            });

            Assert.Equal(new[] { "Dirt", "Grass", "Diggable", "Grass" }, file["soilTypes"].ToObject<string[]>());
            Assert.Equal(new[] { 16 }, file["springForage"].ToObject<int[]>());
            Assert.Equal(new[] { 396, 396, 398 }, file["summerForage"].ToObject<int[]>());
            Assert.Equal(new[] { 404 }, file["fallForage"].ToObject<int[]>());
            Assert.Equal(new[] { 16 }, file["winterForage"].ToObject<int[]>());
            Assert.Contains("Warn: Soil type 'Sand' isn't supported and was reset to 'Grass'", Host.Lines);
            Assert.Contains("Warn: Item with ID 999 in the Summer forage-list was replaced with Spice Berry", Host.Lines);
            // Five Warn lines, as many as the corrections: Sand, 388, 999 and the two empty lists.
            Assert.Equal(5, Host.Lines.Count(line => line.StartsWith("Warn:")));
        }

        [Fact]
        public void UnknownLocationNamesAreMarkedOnceAndNotForaged()
        {
            GameLocation farm = Host.Location("Farm", 5, 5);
            Host.Game(farm);
            // Town and Mine are not in Game1.locations, so their keys get the ERROR! prefix with
            // their lists kept, in the include and exclude areas alike.
            var settings = new
            {
                chance = 1,
                areasToInclude = new { Farm = new[] { "1,1/3,3" }, Town = new[] { "1,1/2,2" } },
                areasToExclude = new { Mine = new[] { "2,2/2,2" } },
            };

            JObject file = Host.Load("Names", settings);
            Assert.Equal(new[] { "1,1/3,3" }, file["areasToInclude"]["Farm"].ToObject<string[]>());
            Assert.Equal(new[] { "1,1/2,2" }, file["areasToInclude"]["ERROR!Town"].ToObject<string[]>());
            Assert.Equal(new[] { "2,2/2,2" }, file["areasToExclude"]["ERROR!Mine"].ToObject<string[]>());
            Assert.Contains("Warn: Location name 'Town' is wrong!", Host.Lines);

            // A location called Town appears, but the marked entry is left as it is and not foraged.
            GameLocation town = Host.Location("Town", 5, 5);
            Game1.locations.Add(town);
            // Town now exists, yet reloading leaves ERROR!Town as it is, neither renamed back nor
            // marked a second time.
            JObject again = Host.Load("Names");
            Assert.Equal(new[] { "Farm", "ERROR!Town" }, ((JObject)again["areasToInclude"]).Properties().Select(p => p.Name));
            TimeEvents.InvokeAfterDayStarted();
            Assert.NotEmpty(Host.Spawned(farm));
            // Only the farm is foraged, and the marked Town entry gives the town nothing.
            Assert.Empty(town.Objects);
        }

        [Fact]
        public void ReloadingKeepsNoEarlierLocations()
        {
            GameLocation farm = Host.Location("Farm", 8, 8);
            GameLocation forest = Host.Location("Forest", 8, 8);
            Host.Game(farm, forest);

            // The later save names only the Farm, so the earlier save's Forest entry must not
            // carry over.
            Host.Load("Earlier", new { chance = 1, areasToInclude = new { Farm = new string[0], Forest = new string[0] } });
            Host.Load("Later", new { baseNum = 3, chance = 1, areasToInclude = new { Farm = new string[0] } });
            // This load writes nothing and reads back the Later file as the mod left it.
            Host.Load("Later");
            TimeEvents.InvokeAfterDayStarted();

            // With level 0, no luck and chance 1, baseNum 3 gives three items on the farm.
            Assert.Equal(3, Host.Spawned(farm).Count);
            Assert.Empty(forest.Objects);
        }
    }
}
