/*
 * Checks how a save's config is loaded: a save with no file receives the default values, while a
 * save with its own file keeps that file's values as they are. Host.Game sets up Farm and Forest
 * locations, then Host.Load is called once without a user object and once with one.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ForageAtTheFarm.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewSaveGetsDefaultsFileAndExistingFileIsUsed()
        {
            Host.Game(Host.Location("Farm", 5, 5), Host.Location("Forest", 5, 5));

            // The file must be absent beforehand, so the load has to take the defaults path.
            Assert.False(File.Exists(Host.ConfigPath("StartNew")));
            JObject written = Host.Load("StartNew");
            Assert.Equal(1, (double)written["baseNum"]);
            Assert.Equal(0.75, (double)written["chance"]);
            Assert.Equal(new[] { 16, 18, 20, 22 }, written["springForage"].ToObject<int[]>());
            Assert.Equal("3,7/76,61", (string)written["areasToInclude"]["Farm"][0]);

            // The user's file replaces the defaults whole: Farm, removed from it, doesn't come back.
            JObject kept = Host.Load("StartOld", new { baseNum = 4, chance = 0.5, areasToInclude = new { Forest = new string[0] } });
            Assert.Equal(4, (double)kept["baseNum"]);
            Assert.Equal(0.5, (double)kept["chance"]);
            // Comparing the property names shows that Forest is the only area key.
            Assert.Equal(new[] { "Forest" }, ((JObject)kept["areasToInclude"]).Properties().Select(p => p.Name));
        }
    }
}
