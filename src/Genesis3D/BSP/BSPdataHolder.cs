/*
 * Holds the parsed contents of a BSP level as one list per section. Structured entries go into
 * typed lists, and sections kept as raw bytes go into byte lists. The type has no logic of its
 * own: the constructor creates every list empty and marks the type Unknown. Whatever fills it can
 * therefore Add straight away, and readers see empty lists rather than null for sections never
 * filled.
 */
using System;
using System.Collections.Generic;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP
{
    public class BSPdataHolder
    {
        /// <summary>
        /// This is a public field, not a property, and it stays Unknown until something assigns it.
        /// </summary>
        public GBSP.BSPtype BSPtype;
        public List<GBSP.Header> Headers { get; set; }
        public List<GBSP.Model> Models { get; set; }
        public List<GBSP.Node> Nodes { get; set; }
        public List<GBSP.BNode> BNodes { get; set; }
        public List<GBSP.Leaf> Leafs { get; set; }
        public List<GBSP.Cluster> Clusters { get; set; }
        public List<GBSP.Area> Areas { get; set; }
        public List<GBSP.AreaPortal> AreaPortals { get; set; }
        public List<GBSP.Portal> Portals { get; set; }
        public List<GBSP.Plane> Planes { get; set; }
        
        public List<GBSP.Face> Faces { get; set; }
        /// <summary>
        /// LeafFaces and VertIndexs hold plain integers, not structures.
        /// </summary>
        public List<Int32> LeafFaces { get; set; }
        public List<GBSP.LeafSide> LeafSides { get; set; }
        public List<GBSP.geVec3d> Verts { get; set; }
        public List<int> VertIndexs { get; set; }
        public List<GBSP.geVec3d> RGBverts { get; set; }
        public List<GBSP.TexInfo> TexInfos { get; set; }
        public List<GBSP.Texture> Textures { get; set; }
        /// <summary>
        /// These byte lists store section contents as raw bytes, with no per-entry structure.
        /// </summary>
        public List<byte> TexData { get; set; }
        public List<byte> EntityData { get; set; }
        public List<byte> LightData { get; set; }
        public List<byte> VisData { get; set; }
        public List<GBSP.SkyData> SkyData { get; set; }
        public List<GBSP.DRV_Palette> Palette { get; set; }
        public List<byte> Beziers { get; set; }
        public List<byte> Motion { get; set; }

        /// <summary>
        /// The lists have public setters, so a caller can still replace any of them, including with
        /// null, after construction.
        /// </summary>
        public BSPdataHolder()
        {
            BSPtype = GBSP.BSPtype.Unknown;
            Headers = new List<GBSP.Header>();
            Models = new List<GBSP.Model>();
            Nodes = new List<GBSP.Node>();
            BNodes = new List<GBSP.BNode>();
            Leafs = new List<GBSP.Leaf>();
            Clusters = new List<GBSP.Cluster>();
            Areas = new List <GBSP.Area> ();
            AreaPortals = new List <GBSP.AreaPortal> ();
            Portals = new List <GBSP.Portal> ();
            Planes = new List <GBSP.Plane>();
            Faces = new List <GBSP.Face>();
            LeafFaces = new List <Int32> ();
            LeafSides = new List <GBSP.LeafSide> ();
            Verts = new List <GBSP.geVec3d> ();
            VertIndexs = new List <int>();
            RGBverts = new List <GBSP.geVec3d>();
            TexInfos = new List <GBSP.TexInfo> ();
            Textures = new List <GBSP.Texture> ();
            TexData = new List <byte> ();
            EntityData = new List <byte>();
            LightData = new List <byte>();
            VisData = new List <byte> ();
            SkyData = new List <GBSP.SkyData>();
            Palette = new List <GBSP.DRV_Palette>();
            Beziers = new List <byte>();
            Motion = new List <byte>();
        }
        

    }
}
