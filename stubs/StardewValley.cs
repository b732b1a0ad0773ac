// Stand-in for the game (Stardew Valley), which can't be had here: its global state, which the host
// fills, locations over xTile maps, the items that the mod spawns and grass; only the members that
// the mod, the example and the tests call.
namespace StardewValley
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using StardewValley.TerrainFeatures;
    using xTile;
    using xTile.Tiles;

    /// <summary>
    /// The game's global state, set by the host.
    /// </summary>
    public static class Game1
    {
        public const int tileSize = 64;

        public static List<GameLocation> locations { get; set; } = new List<GameLocation>();

        public static string currentSeason { get; set; } = "spring";

        public static Farmer player { get; set; } = new Farmer();

        public static double dailyLuck { get; set; }

        public static Random random { get; set; } = new Random();

        public static xTile.Dimensions.Rectangle viewport { get; set; }

        /// <summary>
        /// The location with this name, or null where the game holds none.
        /// </summary>
        public static GameLocation getLocationFromName(string name)
        {
            return locations.Find(location => location.Name == name);
        }
    }

    /// <summary>
    /// The player.
    /// </summary>
    public class Farmer
    {
        public int ForagingLevel { get; set; }
    }

    /// <summary>
    /// A place of the game: its map, the objects on its tiles and the terrain features.
    /// </summary>
    public class GameLocation
    {
        public GameLocation(string name, Map map)
        {
            this.Name = name;
            this.Map = map;
        }

        public string Name { get; }

        public Map Map { get; }

        public Dictionary<Vector2, Object> Objects { get; } = new Dictionary<Vector2, Object>();

        public Dictionary<Vector2, TerrainFeature> terrainFeatures { get; } = new Dictionary<Vector2, TerrainFeature>();

        /// <summary>
        /// The value of the tile's property on that layer, or null where the layer, the tile or the
        /// property is missing.
        /// </summary>
        public string doesTileHaveProperty(int xTile, int yTile, string propertyName, string layerName)
        {
            Tile tile = this.Map.GetLayer(layerName)?.GetTile(xTile, yTile);
            if (tile == null || !tile.Properties.TryGetValue(propertyName, out string value))
            {
                return null;
            }
            return value;
        }

        public string doesTileHavePropertyNoNull(int xTile, int yTile, string propertyName, string layerName)
        {
            return this.doesTileHaveProperty(xTile, yTile, propertyName, layerName) ?? "";
        }

        public bool isTileOnMap(Vector2 position)
        {
            return position.X >= 0 && position.Y >= 0
                && position.X < this.Map.Layers[0].LayerWidth && position.Y < this.Map.Layers[0].LayerHeight;
        }

        /// <summary>
        /// True where an object or a terrain feature stands on the tile.
        /// </summary>
        public bool isTileOccupied(Vector2 tileLocation, string characterToIgnore)
        {
            return this.Objects.ContainsKey(tileLocation) || this.terrainFeatures.ContainsKey(tileLocation);
        }

        /// <summary>
        /// True where no tile of the "Buildings" layer is on the place.
        /// </summary>
        public bool isTilePassable(xTile.Dimensions.Location tileLocation, xTile.Dimensions.Rectangle viewport)
        {
            return this.getTileIndexAt(tileLocation.X, tileLocation.Y, "Buildings") == -1;
        }

        /// <summary>
        /// The index of the tile on that layer, or -1 where there is none.
        /// </summary>
        public int getTileIndexAt(int x, int y, string layer)
        {
            return this.Map.GetLayer(layer)?.GetTile(x, y)?.TileIndex ?? -1;
        }

        /// <summary>
        /// Puts the object on the tile under the pixel position where no object stands there.
        /// </summary>
        public bool dropObject(Object obj, Vector2 location, xTile.Dimensions.Rectangle viewport, bool initialPlacement, Farmer who)
        {
            Vector2 tile = new Vector2((int)(location.X / Game1.tileSize), (int)(location.Y / Game1.tileSize));
            return this.Objects.TryAdd(tile, obj);
        }
    }

    /// <summary>
    /// An item of the game, with its name and category from the game's item table.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// The game's facts for the items that the mod's defaults and corrections name.
        /// </summary>
        private static readonly Dictionary<int, (string Name, int Category)> Items = new Dictionary<int, (string, int)>
        {
            { 16, ("Wild Horseradish", -81) },
            { 18, ("Daffodil", -81) },
            { 20, ("Leek", -81) },
            { 22, ("Dandelion", -81) },
            { 283, ("Holly", -81) },
            { 404, ("Common Mushroom", -81) },
            { 408, ("Hazelnut", -81) },
            { 396, ("Spice Berry", -79) },
            { 398, ("Grape", -79) },
            { 406, ("Wild Plum", -79) },
            { 410, ("Blackberry", -79) },
            { 414, ("Crystal Fruit", -79) },
            { 402, ("Sweet Pea", -80) },
            { 418, ("Crocus", -80) },
            { 388, ("Wood", -16) },
        };

        public int category;

        public Object(int parentSheetIndex, int initialStack)
        {
            this.ParentSheetIndex = parentSheetIndex;
            (this.Name, this.category) = Items.TryGetValue(parentSheetIndex, out var item) ? item : ("Error Item", 0);
        }

        public Object(Vector2 tileLocation, int parentSheetIndex, string givenName, bool canBeSetDown, bool canBeGrabbed, bool isHoedirt, bool isSpawnedObject)
            : this(parentSheetIndex, 1)
        {
            this.Name = givenName ?? this.Name;
            this.IsSpawnedObject = isSpawnedObject;
        }

        public int ParentSheetIndex { get; }

        public string Name { get; }

        public bool IsSpawnedObject { get; }
    }
}

namespace StardewValley.TerrainFeatures
{
    /// <summary>
    /// What grows or lies on a tile.
    /// </summary>
    public abstract class TerrainFeature
    {
    }

    /// <summary>
    /// Grass on a tile.
    /// </summary>
    public class Grass : TerrainFeature
    {
    }
}
