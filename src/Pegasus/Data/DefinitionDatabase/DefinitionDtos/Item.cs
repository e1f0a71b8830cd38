namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    /// <summary>
    /// BitmapNumber selects a TextureSetting by Identifier; SizeX and SizeY count 32-pixel tiles.
    /// </summary>
    public class Item
    {
        public int Identifier { get; set; }
        public int BitmapNumber { get; set; }
        public int BitmapIndex { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
    }
}
