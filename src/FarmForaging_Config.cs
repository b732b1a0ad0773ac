/*
 * Defines the settings read from and written to a per-save JSON file: the item ID lists for each
 * season, the accepted soil types, the include and exclude tile rectangles for each location name,
 * and the numbers that set how many spawn attempts happen each day and how likely each one is to
 * succeed.
 */
namespace ForageAtTheFarm
{
    using System.Collections.Generic;

    class FarmForaging_Config
    {
        public int[] springForage = new int[] { 16, 18, 20, 22 };
        public int[] summerForage = new int[] { 396, 398, 402 };
        public int[] fallForage = new int[] { 404, 406, 408, 410 };
        public int[] winterForage = new int[] { 414, 418, 283 };

        public string[] soilTypes = new string[] { "Grass", };

        /// <summary>
        /// Each string is an inclusive tile rectangle "x1,y1/x2,y2". For example, "3,7/76,61"
        /// covers x from 3 to 76 and y from 7 to 61. An empty list for a location means the whole
        /// map is used.
        /// </summary>
        public Dictionary<string, List<string>> areasToInclude { get; set; } =
            new Dictionary<string, List<string>> { {"Farm", new List<string> { "3,7/76,61"} } };

        public Dictionary<string, List<string>> areasToExclude { get; set; } =
            new Dictionary<string, List<string>> { { "Farm", new List<string> { "71,13/72,13", "62,10/66,10", "63,17/65,17", "68,15/68,16", } } };

        public double baseNum { get; set; } = 1;

        public double bonusPerSkillLevel { get; set; } = 0.05;

        public double chance { get; set; } = 0.75;

        public bool verbose { get; set; } = false;
    }
}
