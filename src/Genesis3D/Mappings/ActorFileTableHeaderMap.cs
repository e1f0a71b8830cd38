/*
 * Lays out the actor file table header field by field from startIndex, adding each Map call's
 * result to a running index. The two byte-array fields get an explicit size of 9 and 12. The final
 * index is an absolute position, which is stored in Length and returned.
 */
using Ixsarix.Pegasus.Media.Genesis3D.Dto;
using uneX.Hurricane.InterOp.Marshalling;

namespace Ixsarix.Pegasus.Media.Genesis3D.Mappings
{
    public class ActorFileTableHeaderMap: MarshalMap<ActorFileTableHeader>
    {
        public override long Configure(ActorFileTableHeader instance, int length, long startIndex, MarshallingOperation unMap)
        {
            var index = startIndex;
            index += Map(x => x.MagicFlag, index);
            index += Map(x => x.FileTableLength, index);
            index += Map(x => x.Reserved1, index);
            index += Map(x => x.Reserved2, index);
            index += Map(x => x.Reserved3, index,9);
            index += Map(x => x.Reserved4, index);
            index += Map(x => x.Reserved5, index,12);
            instance.Length = index;
            return index;
        }
    }
}
