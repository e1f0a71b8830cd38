// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace uneX.Hurricane.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Reads a struct from its marshalled bytes.
        /// </summary>
        public static T ToStruct<T>(this byte[] data) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Writes a struct as its marshalled bytes, the layout ToStruct reads.
        /// </summary>
        public static byte[] ToBytes<T>(this T value) where T : struct
        {
            var data = new byte[Marshal.SizeOf<T>()];
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        public static byte[] Compress(this byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionLevel.Optimal))
                {
                    deflate.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(this byte[] data)
        {
            using (var input = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
