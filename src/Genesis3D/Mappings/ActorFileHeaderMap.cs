/*
 * Lays out the actor file header's fields in order. Each Map call's result is added to a running
 * index, so the fields are read back to back from startIndex. The index after the last field is
 * stored in HeaderLength and also returned.
 */
using System.Linq.Expressions;
using Ixsarix.Pegasus.Media.Genesis3D.Dto;
using uneX.Hurricane.InterOp.Marshalling;

namespace Ixsarix.Pegasus.Media.Genesis3D.Mappings
{
    public class ActorFileHeaderMap: MarshalMap<ActorFileHeader>
    {
        public override long Configure(ActorFileHeader instance, int length, long startIndex, MarshallingOperation unMap)
        {
            var index = startIndex;
            index += Map(x => x.MagicFlag, index);
            index += Map(x => x.Reserved1, index);
            index += Map(x => x.ArchiveType, index);
            index += Map(x => x.Reserved2, index);
            index += Map(x => x.DictionaryOffset, index);
            index += Map(x => x.DictionaryOffsetRepeated, index);
            index += Map(x => x.FileLength, index);
            instance.HeaderLength = index;
            return index;
        }
    }
}
