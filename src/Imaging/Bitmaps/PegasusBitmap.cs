/*
 * Reads and writes a raw-pixel container made of a four-byte tag, a marshalled PegasusBitmapHeader
 * and pixel bytes that may be compressed with the Compress and Decompress extensions. Decode
 * checks the tag, the declared content size and the dimensions before copying pixels into a GDI+
 * bitmap, and returns null when any of these checks fails. Encode does the reverse: it copies
 * pixels out of a locked bitmap into a tightly packed buffer, then writes tag, header and content
 * in that order. The Save overloads add a compression switch to the base class's Save.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.Imaging.Enums;
using uneX.Hurricane.Extensions;

namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public class PegasusBitmap : PegasusBitmapBase
    {
        /// <summary>
        /// BinaryReader and BinaryWriter read and write this Int32 in little-endian order, so
        /// Decode and Encode agree on its byte layout.
        /// </summary>
        public static int HEADER_TAG = 0x4D424750; // 'PGBM'

        public PegasusBitmap()
        {
            Type = PegasusBitmapType.Pegasus;
        }

        public PegasusBitmap(Bitmap bitmap) : base(bitmap)
        {
            Type = PegasusBitmapType.Pegasus;
        }
        
        protected override unsafe Bitmap Decode(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    // check file tag
                    var tag = reader.ReadInt32();
                    // A different tag means the data is not in this format, and Load then stores a
                    // null Bitmap.
                    if (tag != HEADER_TAG)
                        return null;

                    // get header
                    var headerBytes = new byte[Marshal.SizeOf<PegasusBitmapHeader>()];
                    reader.Read(headerBytes, 0, headerBytes.Length);
                    var header = headerBytes.ToStruct<PegasusBitmapHeader>();

                    // get content
                    if (header.Size < 0 || header.Size > stream.Length - stream.Position)
                        return null;
                    // The size check just above limits this allocation to the bytes actually left
                    // in the stream, so a corrupt header cannot request an array larger than the
                    // input.
                    var sourceBytes = new byte[header.Size];
                    reader.Read(sourceBytes, 0, sourceBytes.Length);

                    // uncompress content if needed
                    var content = header.Flags.HasFlag(ContentFlags.Compressed) ? sourceBytes.Decompress() : sourceBytes;

                    // check dimensions against content
                    if (header.Width <= 0 || header.Height <= 0 || content == null)
                        return null;
                    // The multiplication is done in long so large dimensions cannot overflow
                    // Int32. For example, 100 x 50 at 32-bit needs 100*50*4 = 20000 bytes, and
                    // shorter content returns null so the copy loop cannot index past the array.
                    // Any depth other than 32-bit is treated as 3 bytes per pixel.
                    var requiredLength = (long)header.Width * header.Height * (header.Depth == PixelDepth.PixelDepth_32Bit ? 4 : 3);
                    if (content.LongLength < requiredLength)
                        return null;

                    // create bitmap
                    var bitmap = new Bitmap(header.Width, header.Height);
                    var sourcePixelFormat = header.Depth == PixelDepth.PixelDepth_32Bit ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
                    var sourceBytesPerPixel = header.Depth == PixelDepth.PixelDepth_32Bit ? 4 : 3;
                    // Locking with the content's own format makes GDI+ hand out a buffer in that
                    // layout and convert it into the bitmap's 32bpp ARGB storage on UnlockBits.
                    var sourceBitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, sourcePixelFormat);
                    // GDI+ pads each row to a multiple of four bytes, while content rows are
                    // packed. So a 101-pixel 24-bit row takes 303 content bytes but 304 bitmap
                    // bytes, and each buffer needs its own stride.
                    var stride = sourceBitmapData.Stride;
                    var contentStride = header.Width * sourceBytesPerPixel;
                    // Rows are processed in parallel inside each column. Every (x, y) pair writes
                    // a different destination range, so the parallel iterations never write to the
                    // same bytes.
                    var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 8 };
                    var sourcePtr = (byte*)sourceBitmapData.Scan0;

                    // fill image with data
                    for (var x = 0; x < header.Width; x++)
                        Parallel.For(0, header.Height, parallelOptions, y =>
                        {
                            // Example for a 100-wide 24-bit image at pixel (2,1): contentPos = 2*3
                            // + 1*300 = 306, and pos = 6 + 1*stride.
                            var pos = x * sourceBytesPerPixel + y * stride;
                            var contentPos = x * sourceBytesPerPixel + y * contentStride;
                            if (header.Depth == PixelDepth.PixelDepth_32Bit)
                            {
                                // The bytes are copied unchanged in B, G, R (and A) order, which
                                // is the in-memory order GDI+ uses for these formats.
                                var B = content[contentPos];
                                var G = content[contentPos + 1];
                                var R = content[contentPos + 2];
                                var A = content[contentPos + 3];

                                sourcePtr[pos] = B;
                                sourcePtr[pos + 1] = G;
                                sourcePtr[pos + 2] = R;
                                sourcePtr[pos + 3] = A;
                            }
                            else
                            {
                                var B = content[contentPos];
                                var G = content[contentPos + 1];
                                var R = content[contentPos + 2];

                                sourcePtr[pos] = B;
                                sourcePtr[pos + 1] = G;
                                sourcePtr[pos + 2] = R;
                            }
                        });
                    // The bitmap must be unlocked before it is returned so that GDI+ commits the
                    // written pixels.
                    bitmap.UnlockBits(sourceBitmapData);

                    // success
                    return bitmap;
                }
            }
        }

        protected override byte[] Encode(Bitmap bitmap, PixelFormat format)
        {
            return Encode(bitmap, format, true);
        }

        /// <summary>
        /// The bytes per pixel come from the bitmap's actual pixel format. The loop bounds and the
        /// lock format come from Width, Height and BitPerPixel, which LoadProperties set, so those
        /// properties must describe this bitmap.
        /// </summary>
        protected unsafe byte[] Encode(Bitmap bitmap, PixelFormat format, bool useCompression)
        {
            var container = new PegasusBitmapContainer { Tag = HEADER_TAG };

            var sourceBytesPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
            // The buffer is packed with no row padding, which is the layout Decode reads with its
            // contentStride.
            var targetBytes = new byte[Height * Width * sourceBytesPerPixel];
            {
                // GetPixelFormat turns BitPerPixel into the lock format, for example 32 into
                // Format32bppArgb.
                var sourceBitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, GetPixelFormat(BitPerPixel));
                var stride = sourceBitmapData.Stride;
                var sourcePtr = (byte*)sourceBitmapData.Scan0;
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 8 };
                for (var x = 0; x < Width; x++)
                    Parallel.For(0, Height, parallelOptions, y =>
                    {

                    var pos = x * sourceBytesPerPixel + y * stride;
                    // Alpha defaults to opaque and is written only on the 4-byte path.
                    byte A = 255;
                    byte R;
                    byte G;
                    byte B;
                    if (sourceBytesPerPixel > 3)
                    {
                        B = sourcePtr[pos];
                        G = sourcePtr[pos + 1];
                        R = sourcePtr[pos + 2];
                        A = sourcePtr[pos + 3];
                    }
                    else
                    {
                        B = sourcePtr[pos];
                        G = sourcePtr[pos + 1];
                        R = sourcePtr[pos + 2];
                    }

                    // This is the same packed stride Decode uses. For a 100-wide 32-bit image,
                    // pixel (2,1) lands at 2*4 + 1*400 = 408.
                    var targetStride = Width * sourceBytesPerPixel;
                    var targetOffset = x * sourceBytesPerPixel + y * targetStride;                    
                    if (sourceBytesPerPixel > 3)
                    {
                        targetBytes[targetOffset] = B;
                        targetBytes[targetOffset + 1] = G;
                        targetBytes[targetOffset + 2] = R;
                        targetBytes[targetOffset + 3] = A;
                    }
                    else
                    {
                        targetBytes[targetOffset] = B;
                        targetBytes[targetOffset + 1] = G;
                        targetBytes[targetOffset + 2] = R;
                    }
                });
                bitmap.UnlockBits(sourceBitmapData);
            }

            // pegasus header
            var header = new PegasusBitmapHeader
            {
                Version = 1,
                Depth = sourceBytesPerPixel > 3 ? PixelDepth.PixelDepth_32Bit : PixelDepth.PixelDepth_24Bit,
                Flags = ContentFlags.Raw
            };

            // Compression runs after the raw buffer is filled, and Size records the compressed
            // length. Decode reads exactly that many bytes and decompresses only when the
            // Compressed flag is set.
            if (useCompression)
            {
                header.Flags |= ContentFlags.Compressed;
                targetBytes = targetBytes.Compress();
            }
            header.Height = bitmap.Height;
            header.Width = bitmap.Width;
            // The offset covers the 4-byte tag plus the marshalled header, which is where the
            // content starts in the output.
            header.Offset = 4 + Marshal.SizeOf<PegasusBitmapHeader>();            
            header.Size = targetBytes.Length;

            container.Content = targetBytes;
            container.Header = header.ToBytes();

            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    // Tag, header and content are written in the same order that Decode reads
                    // them.
                    writer.Write(container.Tag);
                    writer.Write(container.Header);
                    writer.Write(container.Content);
                }

                // MemoryStream.ToArray still works after the writer has closed the stream, which
                // is why it is called outside the writer's using block.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// These overloads route through the three-argument Encode. The file and
        /// virtual-file-system forms write the same bytes that this one returns.
        /// </summary>
        public byte[] Save(PixelFormat format = PixelFormat.Format24bppRgb, bool useCompression = true)
        {
            return Encode(Bitmap, format, useCompression);
        }

        public void Save(string fileName, bool useCompression = true)
        {
            File.WriteAllBytes(fileName, Save(PixelFormat.Format24bppRgb, useCompression));
        }

        public void Save(IVirtualFileSystem virtualFileSystem, string fileName, bool useCompression = true)
        {
            virtualFileSystem.Set(fileName, Save(PixelFormat.Format24bppRgb, useCompression));
        }
    }
}
