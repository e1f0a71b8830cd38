/*
 * Reads and writes chunked Genesis3D BSP data, where each chunk is a 12-byte Chunk header (type,
 * element size, element count) followed by Size × Elements payload bytes, and an END chunk closes
 * the data. Reading makes two passes over one BinaryReader: ValidateChunkTypes walks the headers
 * and checks every payload fits the remaining data, then the stream is rewound to 0 and each
 * payload is marshalled into typed lists on a BSPdataHolder. Writing reverses this: TypeToBytes
 * and ListToBytes flatten each list, CreateChunktWithData prefixes a header, and SaveBSP writes
 * the buffer. Progress and size mismatches go through a Logging instance that only raises an
 * event.
 */
using Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ixsarix.Pegasus.Media.Annotations;
using static Ixsarix.Pegasus.Media.Genesis3D.BSP.Logging;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP
{
    public class BSPReader
    {
        /// <summary>
        /// Every read step reports through this instance, and ByteToType also sends debug output
        /// through it. Replacing it before a read redirects all of that output.
        /// </summary>
        public Logging Logger { get; set; }

        public BSPReader()
        {
            Logger = new Logging();
        }

        /// <summary>
        /// Opens the file read-only. The inner ReadBSP closes the reader and with it this stream,
        /// so the using block only disposes an already closed stream.
        /// </summary>
        public BSPdataHolder ReadBSP(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Logger.WriteInfo("Filename:"+filename);
                return this.ReadBSP(fs);
            }
        }

        /// <summary>
        /// The stream must be seekable and the BSP data must start at position 0, because the
        /// reader rewinds to 0 after the validation pass.
        /// </summary>
        public BSPdataHolder ReadBSP(FileStream fs)
        {
            BinaryReader br = new BinaryReader(fs);
            return this.ReadBSP(br);
        }

        /// <summary>
        /// Lets a BSP already held in memory go through the same two-pass read as a file.
        /// </summary>
        public BSPdataHolder ReadBSP(byte[] byteSteam)
        {
            MemoryStream ms = new MemoryStream(byteSteam);
            BinaryReader br = new BinaryReader(ms);
            return ReadBSP(br);
        }

        /// <summary>
        /// Validation runs first, so a bad chunk length throws InvalidDataException before any list
        /// is built and nothing is returned half-filled.
        /// </summary>
        public BSPdataHolder ReadBSP(BinaryReader reader)
        {
            Chunk chunkData;
            bool endOfData = false;
            ValidateChunkTypes(reader);
            // ValidateChunkTypes leaves the stream just past the END header, so the parse pass
            // must start again from the beginning.
            reader.BaseStream.Position = 0;
            BSPdataHolder data = new BSPdataHolder();
            while (!endOfData)
            {
                chunkData = this.ReadChunk(reader);
                Logger.WriteInfo(chunkData.ToString());
                // Each known chunk type replaces its list on the holder, so if a type appears
                // twice only the later chunk's elements are kept.
                switch (chunkData.GetChunkType())
                {
                    case ChunkType.GBSP_CHUNK_HEADER:
                        data.Headers=DataToList<Header>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_MODELS:
                        data.Models=DataToList<Model>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_NODES:
                        data.Nodes=DataToList<Node>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_BNODES:
                        data.BNodes=DataToList<BNode>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_LEAFS:
                        data.Leafs=DataToList<Leaf>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_CLUSTERS:
                        data.Clusters=DataToList<Cluster>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_AREAS:
                        data.Areas=DataToList<Area>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_AREA_PORTALS:
                        data.AreaPortals=DataToList<AreaPortal>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_PORTALS:
                        data.Portals=DataToList<Portal>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_PLANES:
                        data.Planes=DataToList<Plane>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_FACES:
                        data.Faces=DataToList<Face>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_LEAF_FACES:
                        // Leaf face indices are stored as plain 32-bit integers, one per element.
                        data.LeafFaces=DataToList<int>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_LEAF_SIDES:
                        data.LeafSides=DataToList<LeafSide>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_VERTS:
                        data.Verts=DataToList<geVec3d>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_VERT_INDEX:
                        data.VertIndexs=DataToList<int>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_RGB_VERTS:
                        data.RGBverts=DataToList<geVec3d>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_TEXINFO:
                        data.TexInfos=DataToList<TexInfo>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_TEXTURES:
                        data.Textures=DataToList<Texture>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_TEXDATA:
                        data.TexData=DataToList<byte>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_ENTDATA:
                        data.EntityData=DataToList<byte>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_LIGHTDATA:
                        data.LightData=DataToList<byte>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_VISDATA:
                        data.VisData=DataToList<byte>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_SKYDATA:
                        data.SkyData=DataToList<SkyData>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_PALETTES:
                        data.Palette=DataToList<DRV_Palette>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_BEZIER:
                        data.Beziers=DataToList<byte>(reader, chunkData);
                        // A bezier chunk is what marks the data as the KK variant; END only sets
                        // G3 when no chunk has set a type.
                        data.BSPtype = BSPtype.KK;
                        break;
                    case ChunkType.GBSP_CHUNK_MOTIONS:
                        data.Motion = DataToList<byte>(reader, chunkData);
                        break;
                    case ChunkType.GBSP_CHUNK_END:
                        // The END header carries no payload here, so nothing more is read and the
                        // loop stops.
                        endOfData = true;
                        if (data.BSPtype == BSPtype.Unknown)
                            data.BSPtype = BSPtype.G3;
                        break;
                    default:
                        Logger.WriteWarning("Type "+ chunkData.GetChunkType().ToString()+" Is not handled");
                        // Unknown chunk types are skipped by their declared payload length so the
                        // next header lines up. For example, Size 8 and Elements 10 skip 80 bytes.
                        reader.ReadBytes(chunkData.Size * chunkData.Elements);
                        break;
                }
            }
            // Closing the reader also closes the underlying stream, including one passed in by the
            // caller.
            reader.Close();
            Logger.WriteInfo("BSP type is "+data.BSPtype.ToString());
            return data;
        }

        #region write

        /// <summary>
        /// Builds one serialized chunk as a 12-byte header followed by the payload, deriving the
        /// element size from the payload length. For example, 3 elements in 36 bytes give Size 12;
        /// the END chunk, with 0 elements and no data, gets Size 0.
        /// </summary>
        private byte[] CreateChunktWithData(ChunkType chunkType, int elementCount, byte[] data)
        {
            Chunk chunk=new Chunk();
            chunk.Type = (int) chunkType;
            chunk.Elements = elementCount;
            // For texture data the payload is written as single bytes, so Elements becomes the
            // byte count rather than the given count.
            if (chunkType == ChunkType.GBSP_CHUNK_TEXDATA)
            {
                // The zero-count branches below give empty portal, bnode, area portal and bezier
                // chunks a fixed element size, because data.Length / elementCount would divide by
                // zero.
                chunk.Size = 1;
                chunk.Elements = data.Length;
            }
            else if (chunkType == ChunkType.GBSP_CHUNK_PORTALS && elementCount == 0)
                chunk.Size = 16;
            else if (chunkType == ChunkType.GBSP_CHUNK_BNODES && elementCount == 0)
                chunk.Size = 12;
            else if (chunkType == ChunkType.GBSP_CHUNK_AREA_PORTALS && elementCount == 0)
                chunk.Size = 8;
            else if (chunkType == ChunkType.GBSP_CHUNK_BEZIER && elementCount == 0)
                chunk.Size = 1;
            else if (data.Length == 0)
                chunk.Size = 0;
            else
                chunk.Size = data.Length / elementCount;
            // TypeToBytes marshals the header struct, so the three ints come before the payload in
            // that order.
            return TypeToBytes(chunk).Concat(data).ToArray();
        }

        /// <summary>
        /// Concatenates the marshalled bytes of every element in array order. An empty array gives
        /// an empty payload.
        /// </summary>
        protected byte[] ListToBytes<T>(T[] elements)
        {
            List<byte> vs = new List<byte>();
            foreach (T element in elements)
            {
                vs.AddRange(TypeToBytes(element));
            }
            return vs.ToArray();
        }

        /// <summary>
        /// Serializes every list as one chunk in a fixed order and closes with an END chunk. Each
        /// list on the holder must be non-null, since its Count is read.
        /// </summary>
        private byte[] WriteBSP(BSPdataHolder bspData)
        {
            List<Byte> bspBytes=new List<byte>();
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_HEADER, bspData.Headers.Count,
                ListToBytes(bspData.Headers.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_MODELS, bspData.Models.Count,
                ListToBytes(bspData.Models.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_NODES, bspData.Nodes.Count,
                ListToBytes(bspData.Nodes.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_PORTALS, bspData.Portals.Count,
                ListToBytes(bspData.Portals.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_BNODES, bspData.BNodes.Count,
                ListToBytes(bspData.BNodes.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_PLANES, bspData.Planes.Count,
                ListToBytes(bspData.Planes.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_FACES, bspData.Faces.Count,
                ListToBytes(bspData.Faces.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_AREAS, bspData.Areas.Count,
                ListToBytes(bspData.Areas.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_AREA_PORTALS, bspData.AreaPortals.Count,
                ListToBytes(bspData.AreaPortals.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_LEAF_FACES, bspData.LeafFaces.Count,
                ListToBytes(bspData.LeafFaces.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_LEAF_SIDES, bspData.LeafSides.Count,
                ListToBytes(bspData.LeafSides.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_VERTS, bspData.Verts.Count,
                ListToBytes(bspData.Verts.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_VERT_INDEX, bspData.VertIndexs.Count,
                ListToBytes(bspData.VertIndexs.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_RGB_VERTS, bspData.RGBverts.Count,
                ListToBytes(bspData.RGBverts.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_ENTDATA, bspData.EntityData.Count,
                ListToBytes(bspData.EntityData.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_TEXTURES, bspData.Textures.Count,
                ListToBytes(bspData.Textures.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_TEXINFO, bspData.TexInfos.Count,
                ListToBytes(bspData.TexInfos.ToArray())));
            // Texture data is a byte list, so CreateChunktWithData sets both the element count and
            // the total to its byte length with element size 1.
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_TEXDATA, bspData.TexData.Count,
                ListToBytes(bspData.TexData.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_LIGHTDATA, bspData.LightData.Count,
                ListToBytes(bspData.LightData.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_LEAFS, bspData.Leafs.Count,
                ListToBytes(bspData.Leafs.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_CLUSTERS, bspData.Clusters.Count,
                ListToBytes(bspData.Clusters.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_VISDATA, bspData.VisData.Count,
                ListToBytes(bspData.VisData.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_SKYDATA, bspData.SkyData.Count,
                ListToBytes(bspData.SkyData.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_PALETTES, bspData.Palette.Count,
                ListToBytes(bspData.Palette.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_MOTIONS, bspData.Motion.Count,
                ListToBytes(bspData.Motion.ToArray())));
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_BEZIER, bspData.Beziers.Count,
                ListToBytes(bspData.Beziers.ToArray())));
            // The END chunk has zero elements and no payload, so only its 12-byte header is
            // written.
            bspBytes.AddRange(CreateChunktWithData(ChunkType.GBSP_CHUNK_END, 0, new byte[]{}));
            return bspBytes.ToArray();
        }
        /// <summary>
        /// Returns false only when creating or writing the file fails. Serialization runs before
        /// the try, so errors while building the bytes propagate to the caller.
        /// </summary>
        public bool SaveBSP(string fileName,BSPdataHolder bspData)
        {
            byte[] data = WriteBSP(bspData);
            try
            {

                // File.Create overwrites any existing file at that path.
                using (BinaryWriter bw=new BinaryWriter(File.Create(fileName)))
                {
                    bw.Write(data);
                    bw.Flush();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Walks chunk headers without building anything, skipping each payload, until an END
        /// chunk. If the data ends first, ReadChunk throws EndOfStreamException from ByteToType.
        /// </summary>
        protected void ValidateChunkTypes(BinaryReader reader)
        {
            Chunk chunkData;
            Boolean endOfData = false;
            Logger.WriteInfo("Checking chunk data");
            while (!endOfData)
            {
                chunkData = this.ReadChunk(reader);
                if (chunkData.GetChunkType() == ChunkType.GBSP_CHUNK_END)
                    endOfData = true;
                else
                {
                    // The product is taken as a long so two large ints cannot overflow before the
                    // bounds check; 70000 × 70000 would overflow an int.
                    long chunkLength = (long) chunkData.Size * chunkData.Elements;
                    // Rejects negative sizes or counts, payloads too long for a single ReadBytes
                    // call, and payloads longer than the bytes left in the stream.
                    if (chunkData.Size < 0 || chunkData.Elements < 0 || chunkLength > int.MaxValue ||
                        chunkLength > reader.BaseStream.Length - reader.BaseStream.Position)
                        throw new InvalidDataException("Chunk " + chunkData.ToString() + " exceeds the end of the data");
                    // Reads and discards the payload so the stream ends up on the next chunk
                    // header.
                    reader.ReadBytes((int) chunkLength);
                }
            }
            Logger.WriteInfo("Finished checking chunk data");
        }

        /// <summary>
        /// A chunk header is read as a marshalled Chunk, three 32-bit ints.
        /// </summary>
        protected Chunk ReadChunk(BinaryReader reader)
        {
            return ByteToType<Chunk>(reader);
        }

        /// <summary>
        /// Reads exactly as many bytes as the marshalled size of T and converts them into a T
        /// through a pinned buffer.
        /// </summary>
        protected T ByteToType<T>(BinaryReader reader)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] buffer = reader.ReadBytes(size);
            // A short read means the stream ended inside a structure, so this throws instead of
            // marshalling a partly filled buffer.
            if (buffer.Length < size)
                throw new EndOfStreamException();
            // The buffer is pinned so its address stays fixed while PtrToStructure copies from it,
            // then the pin is released.
            GCHandle handler = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            T result = (T) Marshal.PtrToStructure(handler.AddrOfPinnedObject(), typeof(T));
            handler.Free();
            // Only structures that implement IDebugStruct, such as Header, have their text written
            // to the debug log.
            IDebugStruct outObject = result as IDebugStruct;
            if (outObject != null)
                Logger.WriteDebug(result.ToString());
            return result;
        }

        /// <summary>
        /// Marshals a structure or boxed primitive into a new byte array through a temporary
        /// unmanaged buffer of its marshalled size, then frees that buffer.
        /// </summary>
        protected byte[] TypeToBytes(object structure)
        {
            Int32 _iSize = Marshal.SizeOf(structure);
            Byte[] aBuffer = new byte[_iSize];
            IntPtr pBuf = Marshal.AllocHGlobal(_iSize);
            Marshal.StructureToPtr(structure, pBuf, false);
            Marshal.Copy(pBuf, aBuffer, 0, _iSize);
            Marshal.FreeHGlobal(pBuf);
            return aBuffer;
        }

        /// <summary>
        /// Reads one chunk element as T, then re-aligns the stream to the chunk's declared element
        /// size when it differs from the struct size.
        /// </summary>
        protected T ByteToType<T>(BinaryReader reader, Chunk chunkData)
        {
            int structureSize = Marshal.SizeOf(typeof (T));
            T result = ByteToType<T>(reader);
            if (structureSize != chunkData.Size)
            {
                Logger.WriteWarning("Struct size "+structureSize.ToString()+" does not much size in chunk data "+chunkData.Size.ToString());
                // Positive values skip bytes the struct does not use, negative ones step back. For
                // example, chunk Size 20 with a 16-byte struct seeks forward 4; chunk Size 12 with
                // a 16-byte struct seeks back 4.
                int residualByteCount = chunkData.Size - structureSize;
                // When the chunk element is smaller than the struct, the struct has already
                // consumed bytes of the next element, so the stream steps back to it.
                if (residualByteCount < 0)
                    Logger.WriteWarning("Data is bigger that struct size");
                reader.BaseStream.Seek(residualByteCount, SeekOrigin.Current);
            }
            return result;
        }

        /// <summary>
        /// Reads Elements items one after another. A chunk with zero elements gives an empty list.
        /// </summary>
        protected List<T> DataToList<T>(BinaryReader reader, Chunk chunkData)
        {
            List<T> result=new List<T>();
            for (int i = 0; i < chunkData.Elements; i++)
            {
                result.Add(ByteToType<T>(reader,chunkData));
            }
            return result;
        }
    }

    /// <summary>
    /// Turns log calls into events carrying a level and a prefixed message.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Subscribers receive every message. With none attached, messages are dropped.
        /// </summary>
        public event DebugInfo DebugInfoEvent;

        protected void WriteMessage(MessageType level, string message)
        {
            if (DebugInfoEvent != null)
                DebugInfoEvent(level, message);
        }

        public void WriteDebug(string message)
        {
            WriteMessage(MessageType.DEBUG, "DEBUG: " + message);
        }

        public void WriteWarning(string message)
        {
            WriteMessage(MessageType.WARNING, "WARNING: " + message);
        }

        public void WriteInfo(string message)
        {
            WriteMessage(MessageType.INFO, "INFO: " + message);
        }

        /// <summary>
        /// Raises the error event first, then throws, so a call to this never returns normally.
        /// </summary>
        public void WriteError(string message)
        {
            WriteMessage(MessageType.ERROR, "ERROR: " + message);
            throw new Exception(message);
        }

        /// <summary>
        /// Handler signature for DebugInfoEvent. The level is passed separately and is also written
        /// into the message text as a prefix.
        /// </summary>
        public delegate void DebugInfo(MessageType level, string info);
    }
}
