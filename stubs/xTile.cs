// Stand-in for the game's map library (xTile), which can't be had here: a map of named layers of
// tiles, each tile with an index and string properties; only what the mod, the stand-in game, the
// example and the tests use.
namespace xTile
{
    using System.Collections.Generic;
    using System.Linq;
    using xTile.Layers;

    /// <summary>
    /// A map: its layers, the first of which sets the map's size.
    /// </summary>
    public class Map
    {
        public List<Layer> Layers { get; } = new List<Layer>();

        /// <summary>
        /// The layer with this id, or null.
        /// </summary>
        public Layer GetLayer(string id)
        {
            return this.Layers.FirstOrDefault(layer => layer.Id == id);
        }
    }
}

namespace xTile.Layers
{
    using xTile.Tiles;

    /// <summary>
    /// A grid of tiles; a place without a tile holds null.
    /// </summary>
    public class Layer
    {
        public Layer(string id, int layerWidth, int layerHeight)
        {
            this.Id = id;
            this.LayerWidth = layerWidth;
            this.LayerHeight = layerHeight;
            this.Tiles = new Tile[layerWidth, layerHeight];
        }

        public string Id { get; }

        public int LayerWidth { get; }

        public int LayerHeight { get; }

        public Tile[,] Tiles { get; }

        /// <summary>
        /// The tile at x, y, or null where there is none or the place is off the layer.
        /// </summary>
        public Tile GetTile(int x, int y)
        {
            if (x < 0 || y < 0 || x >= this.LayerWidth || y >= this.LayerHeight)
            {
                return null;
            }
            return this.Tiles[x, y];
        }
    }
}

namespace xTile.Tiles
{
    using System.Collections.Generic;

    /// <summary>
    /// A tile: the index of its picture and its properties.
    /// </summary>
    public class Tile
    {
        public Tile(int tileIndex)
        {
            this.TileIndex = tileIndex;
        }

        public int TileIndex { get; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}

namespace xTile.Dimensions
{
    /// <summary>
    /// A place on a map, in tiles.
    /// </summary>
    public struct Location
    {
        public Location(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }

    /// <summary>
    /// The part of the map on screen; the game hands it on, and nothing here reads it.
    /// </summary>
    public struct Rectangle
    {
    }
}
