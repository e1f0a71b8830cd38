/*
 * Decodes an actor archive from a byte array entirely inside the constructors. Actor maps the
 * leading header and passes the offset after it to ActorFileTable. ActorFileTable maps a second
 * header, then walks records until it reaches a 0xFF byte. Every record and every nested item
 * becomes an ActorContent in one flat Entries list, with each parent ahead of its children.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Ixsarix.Pegasus.Genesis3d;
using Ixsarix.Pegasus.Media.Genesis3D.BSP;
using Ixsarix.Pegasus.Media.Genesis3D.Dto;
using Ixsarix.Pegasus.Media.Genesis3D.Mappings;
using uneX.Hurricane.InterOp.Marshalling;

namespace Ixsarix.Pegasus.Media.Genesis3D
{
    public class Actor
    {     
        public ActorFileTable FileTable { get; private set; }

        public Actor(byte[] data)
        {
            Initialize(data);
        }

        private void Initialize(byte[] data)
        {
            // HeaderLength is the position just after the mapped fields; because mapping starts at
            // 0, it is also the header's size.
            var actorFileHeader = Marshaller.GetInstance<ActorFileHeaderMap,ActorFileHeader>(data, 0);
            FileTable = new ActorFileTable(data, actorFileHeader.HeaderLength);

        }
    }

    public class ActorFileTable
    {
        public List<ActorContent> Entries { get; } = new List<ActorContent>();

        public ActorFileTable(byte[] data, long startPosition)
        {
            var actorFileTableHeader = Marshaller.GetInstance<ActorFileTableHeaderMap, ActorFileTableHeader>(data,startPosition);
            // Length holds the absolute position after the table header, so the record walk begins
            // there.
            ReadTable(data,actorFileTableHeader.Length);
        }

        private void ReadTable(byte[] data, long startPosition)
        {
            // Records stop at a single 0xFF byte; if no such byte appears, indexing runs past the
            // array and throws.
            while (data[startPosition] != 0xFF)
            {
                startPosition = ReadFile(Entries, data, startPosition);
            }
        }

        private long ReadFile(List<ActorContent> actorContent, byte[] data, long startPosition)
        {
            var mainContent = new ActorContent();
            // A record is laid out as an int, a description, another int, then sub-records up to a
            // 0xFF byte, after which 4 more bytes are skipped.
            var position = (int)startPosition;
            actorContent.Add(mainContent);

            mainContent.Reserved1 = BitConverter.ToInt32(data, position);
            position += 4;

            position = ReadDescription(data, position, mainContent);

            mainContent.Reserved2 = BitConverter.ToInt32(data, position);
            position += 4;
            
            while (data[position] != 0xFF)
            {
                position += 4;
                var isComplex = BitConverter.ToInt32(data, position);
                position+=4;

                // Kind 2 nests items until a 0xFF byte; the outer loop tests that same byte, so a
                // nested block also ends the record.
                if (isComplex == 2)
                {
                    position += 4*3;
                    while (data[position] != 0xFF)
                    {
                        var subContent = new ActorContent();
                        position += 4;
                        position = ReadDescription(data, position, subContent);
                        position += 4 * 3;
                        position = ReadOffsets(data, subContent, position);
                        position += 4 * 2;
                        actorContent.Add(subContent);
                    }
                }
                else
                {
                    // Each simple sub-record overwrites mainContent's Length and Offset, so only
                    // the last one read is kept.
                    position = ReadOffsets(data, mainContent, position);
                    position += 4;
                }
            }
            position += 4;

            return position;
        }

        private static int ReadOffsets(byte[] data, ActorContent content, int position)
        {
            content.Length = BitConverter.ToInt32(data, position);
            position += 4;
            content.Offset = BitConverter.ToInt32(data, position);
            position += 4;
            // This is the sum of the two fields: Length 100 and Offset 40 give 140.
            content.AbsoluteOffset = content.Length + content.Offset;
            return position;
        }

        private static int ReadDescription(byte[] data, int position, ActorContent content)
        {
            var lengthOfDescription = BitConverter.ToInt32(data, position);
            position += 4;

            // A length of 0 or less leaves Description null and consumes only the 4-byte prefix.
            if (lengthOfDescription > 0)
            {
                content.Description = Encoding.ASCII.GetString(data, position, lengthOfDescription);
                // The byte after the text is skipped too, so a 5-character description advances 4
                // + 5 + 1 = 10 bytes in all.
                position += lengthOfDescription+1;
            }
            return position;
        }
        
    }

    public class ActorContent
    {
        public string Description { get; set; }
        public int Length { get; set; }
        public int Offset { get; set; }
        public int AbsoluteOffset { get; set; }
        public int Reserved1 { get; set; }
        public int Reserved2 { get; set; }
    }
}
