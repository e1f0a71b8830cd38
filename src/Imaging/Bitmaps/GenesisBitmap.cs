/*
 * Converts between Genesis bitmap bytes and System.Drawing bitmaps. When decoding, the leading tag
 * is checked first. ReadHeaderAndData then parses the info lump, color key, palette and mip chunks
 * into a GeBitmapInfo, and sets the shared Width, Height and BitPerPixel. ConvertImageData uses
 * those values to expand mip 0 into packed BGR or BGRA bytes, which WPF encodes as a BMP for a new
 * Bitmap. Encoding copies locked pixel rows into a packed array and writes it after a fixed
 * header.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixsarix.Pegasus.Genesis3d;
using Ixsarix.Pegasus.Media.Imaging.Enums;
using Bitmap = System.Drawing.Bitmap;

namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public class GenesisBitmap : PegasusBitmapBase
    {
        public GenesisBitmap()
        {
            this.Type = PegasusBitmapType.Genesis;
        }
        public GenesisBitmap(Bitmap bitmap) : base(bitmap)
        {
            this.Type = PegasusBitmapType.Genesis;
        }
        /// <summary>
        /// Data shorter than the 4-byte tag makes ReadUInt32 throw. A wrong tag, an incomplete
        /// parse or missing mip 0 data all return null.
        /// </summary>
        protected override System.Drawing.Bitmap Decode(byte[] data)
        {
            using (var dataStream = new MemoryStream(data))
            using (var dataReader = new BinaryReader(dataStream))
            {
                if (dataReader.ReadUInt32() == Genesis3dConstants.GEBM_TAG)
                {
                    var curBitmapInfo = this.ReadHeaderAndData(dataReader);

                    // Completed is set only after the mip loop finishes, so every early return in
                    // ReadHeaderAndData ends up here as null.
                    if (curBitmapInfo.Completed && curBitmapInfo.Data != null)
                    {
                        // Only mip level 0 is converted; any other levels read into Data are
                        // ignored.
                        var pixels = ConvertImageData(curBitmapInfo, 0);
                        if (pixels.Length == 0)
                        {
                            return null;
                        }

                        Bitmap res;
                        using (var outStream = new MemoryStream())
                        {
                            var encoder = new BmpBitmapEncoder();
                            // This row stride matches the packing in ConvertImageData: 64 pixels
                            // at 32 bits give 64 × 4 = 256 bytes per row.
                            var source = BitmapSource.Create(Width, Height, 96, 96,
                                GetFormat(BitPerPixel),
                                null,
                                pixels,
                                Width * (BitPerPixel / 8));

                            source.Freeze();
                            encoder.Frames.Add(BitmapFrame.Create(source));
                            encoder.Save(outStream);
                            // GDI+ needs the stream behind a Bitmap to stay open for the Bitmap's
                            // lifetime. The Bitmap therefore gets its own copy that is never
                            // disposed, while outStream can be.
                            res = new Bitmap(new MemoryStream(outStream.ToArray()));
                        }
                        return res;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Maps a bit depth to a WPF pixel format and falls back to Indexed8 for any depth not
        /// listed; ReadHeaderAndData assigns only 24 or 32.
        /// </summary>
        private System.Windows.Media.PixelFormat GetFormat(int bitPerPixel)
        {
            switch (bitPerPixel)
            {
                case 8:
                    return PixelFormats.Indexed8;
                case 16:
                    return PixelFormats.Bgr565;
                case 24:
                    return PixelFormats.Bgr24;
                case 32:
                    return PixelFormats.Bgra32;
                default:
                    return PixelFormats.Indexed8;
            }
        }
        /// <summary>
        /// Expands one mip level into a packed array of width × height pixels, each BitPerPixel / 8
        /// bytes. It returns an empty array when the level, a pixel format or a palette entry is
        /// missing, and Decode treats that empty array as failure.
        /// </summary>
        private byte[] ConvertImageData(GeBitmapInfo curBitmapInfo, int mip)
        {
            if (curBitmapInfo.Data == null || !curBitmapInfo.Data.ContainsKey(mip))
            {
                return new byte[0];
            }

            var srcBytePerPel = 0;
            try
            {
                srcBytePerPel = Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Format].BytesPerPel;
            }
            catch (Exception)
            {
                return new byte[0];
            }
            var palBytePerPel = 0;

            // palBytePerPel is computed only for paletted images; otherwise it stays 0 and is
            // never used.
            if (curBitmapInfo.flags.HasFlag(GeInfoFlags.CreateWithPalette))
            {
                try
                {
                    palBytePerPel = Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Palette.Format].BytesPerPel;
                }
                catch (Exception)
                {
                    return new byte[0];
                }
            }

            var destinationBytesPerPixel = (BitPerPixel / 8);
            var bmpData = new byte[curBitmapInfo.Width * curBitmapInfo.Height * destinationBytesPerPixel];

            // The MemoryStream wraps bmpData itself, so writes fill the returned array. That
            // stream cannot grow, so writing past its size throws.
            var bitmapDataWriter = new BinaryWriter(new MemoryStream(bmpData));

            for (var y = 0; y < curBitmapInfo.Height; y++)
            {
                for (var x = 0; x < curBitmapInfo.Width; x++)
                {
                    if (curBitmapInfo.flags.HasFlag(GeInfoFlags.CreateWithPalette))
                    {
                        // A palette index is one byte read at x + y × Stride, and
                        // ReadHeaderAndData sets Stride equal to Width.
                        var palPos = curBitmapInfo.Data[mip][x + y * curBitmapInfo.Stride];
                        // Rejects any index whose entry runs past the palette bytes. For example,
                        // with 16 entries of 3 bytes (48 bytes), index 16 needs 17 × 3 = 51 bytes
                        // and fails.
                        if (curBitmapInfo.Palette.Data == null || (palPos + 1) * palBytePerPel > curBitmapInfo.Palette.Data.Length)
                        {
                            return new byte[0];
                        }
                        byte r, g, b, a;
                        Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Palette.Format].GetRgba(curBitmapInfo.Palette.Data, palPos * palBytePerPel, out r, out g, out b, out a);
                        
                        // Paletted pixels always write four bytes in B, G, R, A order, matching
                        // the 32 bits ReadHeaderAndData picks whenever a palette is flagged.
                        bitmapDataWriter.Write(b);
                        bitmapDataWriter.Write(g);
                        bitmapDataWriter.Write(r);
                        bitmapDataWriter.Write(a);
                    }else
                    {
                        var pixelPostition = x + y * curBitmapInfo.Stride;
                        byte r, g, b, a ;
                        Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Format].GetRgba(curBitmapInfo.Data[mip], pixelPostition * srcBytePerPel, out r, out g, out b, out a);

                        bitmapDataWriter.Write(b);
                        bitmapDataWriter.Write(g);
                        bitmapDataWriter.Write(r);

                        // Alpha is written only for a 32-bit destination, so 24-bit output stays
                        // at 3 bytes per pixel.
                        if (destinationBytesPerPixel>3)
                        {
                            bitmapDataWriter.Write(a);
                        }
                    }
                }
            }

            return bmpData;
        }
        
        /// <summary>
        /// Reads the info lump in stream order: flags, pixel format, mip byte, size, optional color
        /// key, optional palette, then mip chunks. Along the way it sets the shared Width, Height
        /// and BitPerPixel. When it meets an unsupported feature or data it cannot use, it returns
        /// early with Completed still false.
        /// </summary>
        private GeBitmapInfo ReadHeaderAndData(BinaryReader matReader)
        {
            var cur_tag = matReader.ReadByte();
            var curBitmapInfo = new GeBitmapInfo();
            
            // A different lump tag returns a blank info with Completed false, and nothing further
            // is read.
            if (cur_tag != (byte)GeLump.BitmapInfo)
                return curBitmapInfo;

            curBitmapInfo.flags = (GeInfoFlags) matReader.ReadByte();
            curBitmapInfo.Format = (GePixelFormat) matReader.ReadByte();

            var mipInfo = matReader.ReadByte();
            // Only the high nibble of the mip byte is used; it gives the highest mip index that
            // chunks may carry.
            curBitmapInfo.MaximumMip = (mipInfo >> 4) & 0x0F;

            // HasLogWidth is checked before Bytes and wins if both are set. Log sizes are
            // exponents: 0x76 gives width 1 << 7 = 128 and height 1 << 6 = 64.
            if (curBitmapInfo.flags.HasFlag(GeInfoFlags.HasLogWidth))
            {
                var logWH = matReader.ReadByte();

                var logWidth = (logWH >> 4) & 0x0F;
                var logHeight = (logWH >> 0) & 0x0F;

                curBitmapInfo.Width  = (1 << logWidth);
                curBitmapInfo.Height = (1 << logHeight);
            }
            else if (curBitmapInfo.flags.HasFlag(GeInfoFlags.Bytes))
            {
                var byteWidth = matReader.ReadByte();
                var byteHeight = matReader.ReadByte();
                curBitmapInfo.Width = byteWidth;
                curBitmapInfo.Height = byteHeight;
            }
            else
            {
                    // Signed 16-bit sizes can come out negative; the check below rejects those,
                    // and zero as well.
                    var width = matReader.ReadInt16();
                    var height = matReader.ReadInt16();
                    curBitmapInfo.Width = width;
                    curBitmapInfo.Height = height;
            }

            if (curBitmapInfo.Width <= 0 || curBitmapInfo.Height <= 0)
            {
                return curBitmapInfo;
            }

            // These base-class values size the BitmapSource in Decode and the packed array in
            // Encode.
            Width = curBitmapInfo.Width;
            Height = curBitmapInfo.Height;



            var bytePerPel = 0;
            try
            {
                bytePerPel = Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Format].BytesPerPel;

                // Pels are decoded to BGR, or to BGRA where they may carry alpha or a palette.
                BitPerPixel = bytePerPel == 3 && !curBitmapInfo.flags.HasFlag(GeInfoFlags.CreateWithPalette) ? 24 : 32;
            }
            catch (Exception)
            {
                // For an unknown format, bytePerPel stays 0 and BitPerPixel keeps its previous
                // value; every later lookup of the same format fails too.
                Console.WriteLine("Material : readInfo Pixel format not found");
            }

           
            if (curBitmapInfo.flags.HasFlag(GeInfoFlags.HasColorKey))
            {
                curBitmapInfo.HasColorKey = true;
                // HasColorKey is set before the bytes are checked, so it can be true on a result
                // that is not Completed.
                var colorKey = matReader.ReadBytes(bytePerPel);
                if (bytePerPel == 0 || colorKey.Length < bytePerPel)
                {
                    return curBitmapInfo;
                }
                byte r, g, b, a;
                // The key is stored in R, G, B, A order, unlike the B, G, R order of decoded
                // pixels.
                Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Format].GetRgba(colorKey,0, out r, out g, out b, out a);
                curBitmapInfo.ColorKey = new byte[4];
                curBitmapInfo.ColorKey[0] = r;
                curBitmapInfo.ColorKey[1] = g;
                curBitmapInfo.ColorKey[2] = b;
                curBitmapInfo.ColorKey[3] = a;
            }

            // Rows are taken as tightly packed, so every later offset uses Width as the stride.
            curBitmapInfo.Stride = curBitmapInfo.Width;

            if (curBitmapInfo.flags.HasFlag(GeInfoFlags.CreateWithPalette))
            {
                var infoPaletteFormat = matReader.ReadByte();
                // The low 5 bits give the palette format, and bit 0x20 means 256 entries; without
                // that bit, a count byte follows. For example, 0x23 is format 3 with 256 entries,
                // while 0x03 is format 3 with the count in the next byte.
                curBitmapInfo.Palette.Format = (GePixelFormat)(infoPaletteFormat & 0x1f);

                int count;
                if ((infoPaletteFormat & 0x20) != 0)
                {
                    // 256 Colors;
                    count = 256;
                }
                else
                {
                    count = matReader.ReadByte();
                }
                var bytePerPalPel = 0;
                try
                {
                    bytePerPalPel = Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Palette.Format].BytesPerPel;
                }
                catch (Exception)
                {
                    Console.WriteLine("Material : loadMaterial Pixel format not found");
                    return curBitmapInfo;
                }
                   
                curBitmapInfo.Palette.Size = count;
                curBitmapInfo.Palette.RefCount = 1;
                curBitmapInfo.Palette.LockCount = 0;
                curBitmapInfo.Palette.HasColorKey = false;
                // ReadBytes returns fewer bytes at the end of the stream; the range check in
                // ConvertImageData catches a short palette.
                curBitmapInfo.Palette.Data = matReader.ReadBytes(count * bytePerPalPel);
            }

            if (curBitmapInfo.Format == GePixelFormat.PAL_WAVELET)
            {
                // wavelet not supported jet;
                Console.WriteLine("Material : Wavelet not supported");
                return curBitmapInfo;
            }
            
            // Chunks are keyed by mip index, so a repeated index replaces the earlier data.
            var bitmapData = new System.Collections.Generic.Dictionary<int,byte[]>();
            
            while (matReader.BaseStream.Position < matReader.BaseStream.Length)
            {
                var binaryNextMInfo = matReader.ReadByte();
                // Each chunk starts with a byte whose low nibble is the mip index and whose high
                // nibble holds its GeMipFlags; for example, 0x31 is mip 1 with flag bits 3.
                var curMip = binaryNextMInfo & 0x0f;
                var curMipInfo = (GeMipFlags)((binaryNextMInfo >> 4) & 0x0f);

                // An index above MaximumMip ends the loop without failing, so the chunks read so
                // far still count as Completed.
                if (curMip>curBitmapInfo.MaximumMip)
                {
                    break;
                }

                if (curMipInfo.HasFlag(GeMipFlags.Compressed))
                {
                    // not supported jet
                    Console.WriteLine("Material : Compression not supported");
                    return curBitmapInfo;
                }

                var mipbpp = 0;

                try
                {
                    mipbpp = Genesis3dConstants.PixelFormatOperationsArrayDef[(int)curBitmapInfo.Format].BytesPerPel;
                }
                catch (Exception)
                {
                    return curBitmapInfo;
                }

                // Every level is sized with the full Stride and Height. The long product keeps the
                // size from overflowing int before it is checked against the remaining bytes.
                var length = (long)mipbpp * curBitmapInfo.Stride * curBitmapInfo.Height;
                if (length > matReader.BaseStream.Length - matReader.BaseStream.Position)
                {
                    return curBitmapInfo;
                }
                bitmapData[curMip] = matReader.ReadBytes((int)length);

                // The Paeth check comes after the read, so filtered data is consumed before the
                // parse is abandoned.
                if (curMipInfo.HasFlag(GeMipFlags.PaethFilter))
                {
                    Console.WriteLine("Material : Paeth filtered not supported");
                    return curBitmapInfo;
                }

                if (curMipInfo.HasFlag(GeMipFlags.Last))
                {
                    break;
                }
            }
            curBitmapInfo.Data = bitmapData;
            
        curBitmapInfo.Completed = true;
        return curBitmapInfo;
        }
        /// <summary>
        /// Copies the bitmap's pixels into a packed array of Width × Height × BitPerPixel / 8 bytes
        /// and appends it to a fixed header. The pixels are locked in the format GetPixelFormat
        /// gives for BitPerPixel. It returns null if the copy throws.
        /// </summary>
        protected unsafe override byte[] Encode(Bitmap bitmap, System.Drawing.Imaging.PixelFormat format)
        {
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, GetPixelFormat(BitPerPixel));

            var stride = bitmapData.Stride;

            var pOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = 8
            };

            var bytesPerPixel = BitPerPixel / 8;

            var sourcePtr = (byte*) bitmapData.Scan0;

            var destinationArray = new byte[Height * Width * bytesPerPixel];

            try
            {
                // Columns run in sequence and the rows of each column run in parallel. Each
                // iteration writes its own destination bytes, so iterations never overlap.
                for (var x = 0; x < Width; x++)
                {
                    Parallel.For(0, Height, pOptions, (y) =>
                    {
                        // Source rows use the locked stride, which may include padding, while
                        // destination rows are packed; at 24 bits and Width 3, a destination row
                        // is 9 bytes.
                        var index = x * bytesPerPixel + y * stride;
                        var destinationIndex = x * bytesPerPixel + y * Width * bytesPerPixel;

                        var b = sourcePtr[index];
                        var g = sourcePtr[index + 1];
                        var r = sourcePtr[index + 2];

                        destinationArray[destinationIndex] = b;
                        destinationArray[destinationIndex + 1] = g;
                        destinationArray[destinationIndex + 2] = r;

                        if (bytesPerPixel > 3)
                        {
                            destinationArray[destinationIndex + 3] = sourcePtr[index + 3];
                        }
                    });
                }
            }
            catch (Exception)
            {
                // Parallel.For wraps iteration failures in an AggregateException, which this catch
                // also takes; the bits are unlocked on both paths.
                bitmap.UnlockBits(bitmapData);
                return null;
            }

            bitmap.UnlockBits(bitmapData);

            using (var outStream = new MemoryStream())
            using (var writer = new BinaryWriter(outStream))
            {
                writer.Write(Genesis3dConstants.GEBM_TAG);                  //tag
                writer.Write(Genesis3dConstants.GEBM_VERSION);              //Version
                writer.Write((byte)0);                                      //Flags MipInfo -> no Palette for now
                writer.Write((byte)GePixelFormat.PAL_24BIT_BGR);            //PixelFormat
                writer.Write((byte)0);                                      //No Colorkey -> one byte

                // Sizes above 65535 wrap when cast to ushort.
                writer.Write((ushort)(Width));                              //Width Stride Height to ushort
                writer.Write((ushort)(Height));

                writer.Write((byte)0); //Mipinfo -> only one miplevel at the moment

                writer.Write(destinationArray);
                writer.Flush();
                return outStream.ToArray();
            }
        }      
    }
}
