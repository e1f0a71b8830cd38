/*
 * Decodes the entity block of a BSPdataHolder into an EntityDataHolder. The block is an Int32
 * section count, then for each section an Int32 pair count followed by length-prefixed key and
 * value byte strings.
 */
using System.IO;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.Entities
{
    public static class EntityReader
    {
        #region Methods

        public static EntityDataHolder ParseEntityData(this BSPdataHolder bspData)
        {
            int count;
            int bufferLength;
            string key;
            string value;
            var binaryReader = new BinaryReader(new MemoryStream(bspData.EntityData.ToArray()));
            var data = new EntityDataHolder();

            // BinaryReader reads little-endian; truncated data ends in an EndOfStreamException
            // from ReadInt32.
            count = binaryReader.ReadInt32();

            for (var i = 0; i < count; i++)
            {
                var itemCount = binaryReader.ReadInt32();
                for (var j = 0; j < itemCount; j++)
                {
                    bufferLength = binaryReader.ReadInt32();
                    key = Utils.ToString(binaryReader.ReadBytes(bufferLength));
                    bufferLength = binaryReader.ReadInt32();
                    value = Utils.ToString(binaryReader.ReadBytes(bufferLength));
                    // The loop index, not any value stored in the data, becomes the section
                    // number.
                    data.Add(i, key, value);
                }
            }
            return data;
        }
        #endregion Methods
    }
}
