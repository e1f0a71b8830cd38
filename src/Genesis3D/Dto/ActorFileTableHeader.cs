/*
 * Plain holder filled by ActorFileTableHeaderMap; Length is not read from the data but set to the
 * absolute position after its fields.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.Dto
{
    public class ActorFileTableHeader
    {
        public int MagicFlag { get; set; }
        public int FileTableLength { get; set; }
        public int Reserved1 { get; set; }
        public int Reserved2 { get; set; }
        public byte[] Reserved3 { get; set; }
        public int Reserved4 { get; set; }
        public byte[] Reserved5 { get; set; }
        public long Length { get; set; }
    }
}
