/*
 * Plain holder filled by ActorFileHeaderMap; HeaderLength is not read from the data but set to the
 * position just past the mapped fields.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.Dto
{
    public class ActorFileHeader
    {
        public int MagicFlag { get; set; }
        public short Reserved1 { get; set; }
        public short ArchiveType { get; set; }
        public int Reserved2 { get; set; }
        public int DictionaryOffset { get; set; }
        public int DictionaryOffsetRepeated { get; set; }
        public int FileLength { get; set; }
        public long HeaderLength { get; set; }
    }
}
