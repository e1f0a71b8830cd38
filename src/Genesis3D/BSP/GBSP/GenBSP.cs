/*
 * Defines the fixed binary layouts marshalled from BSP chunks: the chunk header, the file header
 * with its embedded creation time, and texture mapping info. The structs have no explicit layout
 * attribute, so Marshal uses sequential field order, and the ByValArray attributes fix each
 * array's length so every struct has a constant marshalled size.
 */
using System;
using System.Runtime.InteropServices;
using Ixsarix.Pegasus.Media.Annotations;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    /// <summary>
    /// The 12-byte header in front of each chunk: type code, bytes per element, and element count.
    /// </summary>
    public struct Chunk 
    {
        public int Type;
        public int Size;
        public int Elements;
        public override string ToString()
        {
            return "Type "+Type.ToString()+" TypeName "+GetChunkType().ToString()+" Size in bytes "+Size.ToString()+" Elements "+Elements.ToString();
        }

        /// <summary>
        /// Any integer is cast unchecked, so unknown codes give unnamed enum values that the reader
        /// logs and skips.
        /// </summary>
        public ChunkType GetChunkType()
        {
            return (ChunkType) Type;
        }
    }

    /// <summary>
    /// Eight 16-bit fields, 16 bytes in total, read directly from the header.
    /// </summary>
    public struct SYSTEMTIME
    {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;

        /// <summary>
        /// Drops milliseconds and the day of week. DateTime throws ArgumentOutOfRangeException when
        /// a stored field is out of range, such as month 0.
        /// </summary>
        public DateTime GetDateTime()
        {
            return new DateTime(wYear,wMonth,wDay,wHour,wMinute,wSecond);
        }
    }

    public struct Header:IDebugStruct
    {
        /// <summary>
        /// The tag is exactly 5 bytes when marshalled, so Version starts after alignment padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] TAG;
        public int Version;
        public SYSTEMTIME BSPTime;

        public override string ToString()
        {
            return FullVersion;
        }

        /// <summary>
        /// Used for Header's ToString, which the reader logs because Header implements
        /// IDebugStruct.
        /// </summary>
        [UsedImplicitly]
        public string FullVersion
        {
            get
            {
                return "Version " + Version.ToString() + " Created "+BSPTime.GetDateTime().ToShortDateString()+" "+BSPTime.GetDateTime().ToShortTimeString();
            }
        }
    }

    /// <summary>
    /// Two vectors, two shifts and two scales are fixed-length arrays so the struct keeps a
    /// constant marshalled size.
    /// </summary>
    public struct TexInfo
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public geVec3d[] Vecs;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] Shift;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] DrawScale;
        public TexInfoFlags Flags;
        public float FaceLight;
        public float ReflectiveScale;
        public float Alpha;
        public float MipMapBias;
        public Int32 Texture;
        public override string ToString()
        {
            return "TexInfo>"+ "Texture "+Texture+" Flags: "+Flags+" Scale: H"+DrawScale[0]+" W "+DrawScale[1]+"Shift: H "+Shift[0]+" W "+Shift[1];
        }
    }
}
