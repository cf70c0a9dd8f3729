// The initial fill of the buildings layer from the ConfigCustom XML: the buildings a new map starts with.
using System.Collections;
using System.Security;
using UnityEngine;

namespace ConfigCustomModel
{
    /*
     * <doc><InitialTilesFill><tile><building v="..."/><x v="0"/><y v="0"/></tile>...</InitialTilesFill></doc>
     * Constructing it places every listed building that is known to the config and not yet on the map at that point.
     */
    public class InitialTilesFill
    {
        /// <summary>
        /// Absolute path of the element whose tile children are read.
        /// </summary>
        static readonly string rootXPath = "/doc/InitialTilesFill";

        public class Entry
        {
            public string Building { get {return building.Value;} }
            public float X { get {return x.Value;} }
            public float Y { get {return y.Value;} }

            /// <summary>
            /// Each path is read relative to one tile node, following the layout in the comment
            /// above the class.
            /// </summary>
            protected XmlEntryRt<string> building = new XmlEntryRt<string>("building/v", string.Empty);
            protected XmlEntryRt<float> x = new XmlEntryRt<float>("x/v", 0f);
            protected XmlEntryRt<float> y = new XmlEntryRt<float>("y/v", 0f);

            public Entry(SecurityElement node)
            {
                building.FillFromNode(node);
                x.FillFromNode(node);
                y.FillFromNode(node);
            }
        }

        /// <summary>
        /// All the work happens in this constructor, and the object keeps no state. A missing asset
        /// is logged, while a missing root or tile list ends quietly; in each case the map stays as
        /// it is.
        /// </summary>
        public InitialTilesFill(string assetName)
        {
            TextAsset asset = ALNOMEX.AssetBundleLoader.LoadTextAsset(assetName);
            if (asset == null)
            {
                ALNOMEX.Log.Warning("InitialTilesFill: no asset " + assetName);
                return;
            }
            SecurityElement root = Mono.Xml.SecurityElementXPath.SelectSingleNode(Mono.Xml.SecurityParser.LoadAndGetXml(asset.text), rootXPath);
            if (root == null)
                return;
            ArrayList nodes = Mono.Xml.SecurityElementXPath.SelectNodes(root, "tile");
            if (nodes == null)
                return;
            // Tiles are placed in document order and each on its own, so an unknown building skips
            // only its own tile.
            foreach (SecurityElement node in nodes)
                Place(new Entry(node));
        }

        static void Place(Entry e)
        {
            DataCore dataCore = DataCore.Instance;
            TileLayerBuildings layer = Render.Getlayer_Buildings();
            Vector2 pos = new Vector2(e.X, e.Y);
            // The same building already stands at the same position, so reading the fill again
            // adds no duplicate. Unity's Vector2 == compares within a small tolerance.
            if (layer.FindFirstTile<ITileBuilding>(t => t.Name == e.Building && t.Position == pos) != null)
                return;

            ITileBuilding tile;
            // Special buildings come from their own factory and need no config record; every other
            // name must be in the parsed building config.
            if (TileSpecialBuilding.IsSpecial(e.Building))
                tile = TileSpecialBuilding.Factory.Create(e.Building, pos);
            else
            {
                BuildingData data;
                if (!dataCore.buildData.TryGetValue(e.Building, out data))
                {
                    ALNOMEX.Log.Warning("InitialTilesFill: unknown building " + e.Building);
                    return;
                }
                tile = TileBuilding.Factory.Create(e.Building, pos, data);
            }
            // The tile is prepared before it joins the render layer and the model.
            tile.PostLoad();
            layer.AddTile(tile);
            // With initial set to true, the building is written into the cell fill but its name
            // stays on the new-buildings list, which a player's placement would clear.
            dataCore.AddTile(tile, true);
        }
    }
}
