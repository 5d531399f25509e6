// Part of the media engine stand-in: reads a media file's own figures, as the engine's decoder
// would. TagLib reads the picture size and the duration; an MP4's frame rate, which TagLib does not
// give, is its video track's sample count over the track's duration (the mdhd and stts boxes). An
// FLV, which TagLib does not read, gives its figures in its first tag, the onMetaData script.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PlayerEngine
{
    public class MediaProbe
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Fps { get; private set; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public long Duration { get; private set; }

        /// <summary>
        /// The file's figures, or null when it is missing or is no media file that can be read.
        /// </summary>
        public static MediaProbe Read(string path)
        {
            try
            {
                if (Path.GetExtension(path).Equals(".flv", StringComparison.OrdinalIgnoreCase))
                {
                    return Flv(path);
                }
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    return new MediaProbe
                    {
                        Width = file.Properties.VideoWidth,
                        Height = file.Properties.VideoHeight,
                        Fps = file is TagLib.Mpeg4.File ? Mp4Fps(path) : 0,
                        Duration = (long)file.Properties.Duration.TotalMilliseconds
                    };
                }
            }
            catch (Exception e) when (e is TagLib.UnsupportedFormatException || e is TagLib.CorruptFileException || e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// An FLV: a 9-byte header and a 4-byte tag size, then the first tag's 11-byte header; a
        /// script tag (18) holds the string "onMetaData" and an array of named AMF0 values.
        /// </summary>
        private static MediaProbe Flv(string path)
        {
            byte[] data;
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] head = Read(stream, 0, 24);
                if (Encoding.ASCII.GetString(head, 0, 3) != "FLV" || head[13] != 18)
                {
                    return null;
                }
                data = Read(stream, 24, head[14] << 16 | head[15] << 8 | head[16]);
            }
            // After the name: an ECMA array (8, with a 4-byte count) or an object (3), then each
            // value's 2-byte name length, name and type: 0 a double, 1 a boolean, 2 a string.
            var numbers = new Dictionary<string, double>();
            int i = data[13] == 8 ? 18 : 14;
            while (i + 3 <= data.Length && BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i)) > 0)
            {
                int nameLength = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i));
                string name = Encoding.ASCII.GetString(data, i + 2, nameLength);
                i += 2 + nameLength;
                byte type = data[i++];
                if (type == 0)
                {
                    numbers[name] = BinaryPrimitives.ReadDoubleBigEndian(data.AsSpan(i));
                    i += 8;
                }
                else if (type == 1)
                {
                    i += 1;
                }
                else if (type == 2)
                {
                    i += 2 + BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i));
                }
                else
                {
                    break;
                }
            }
            return new MediaProbe
            {
                Width = (int)numbers.GetValueOrDefault("width"),
                Height = (int)numbers.GetValueOrDefault("height"),
                Fps = (int)Math.Round(numbers.GetValueOrDefault("framerate")),
                Duration = (long)(numbers.GetValueOrDefault("duration") * 1000)
            };
        }

        private static int Mp4Fps(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                foreach (Box trak in Boxes(stream, Child(stream, new Box { End = stream.Length }, "moov"), "trak"))
                {
                    Box mdia = Child(stream, trak, "mdia");
                    if (Encoding.ASCII.GetString(Read(stream, Child(stream, mdia, "hdlr").Start + 8, 4)) != "vide")
                    {
                        continue;
                    }
                    // mdhd: version, flags, then the times, 4 bytes each in version 0 and 8 in
                    // version 1, around the 4-byte time scale.
                    Box mdhd = Child(stream, mdia, "mdhd");
                    bool wide = Read(stream, mdhd.Start, 1)[0] == 1;
                    byte[] times = Read(stream, mdhd.Start + (wide ? 20 : 12), wide ? 12 : 8);
                    long timescale = BinaryPrimitives.ReadUInt32BigEndian(times);
                    long duration = wide ? BinaryPrimitives.ReadInt64BigEndian(times.AsSpan(4)) : BinaryPrimitives.ReadUInt32BigEndian(times.AsSpan(4));
                    // stts: version, flags, entry count, then a sample count and a delta each.
                    Box stts = Child(stream, Child(stream, Child(stream, mdia, "minf"), "stbl"), "stts");
                    long entries = BinaryPrimitives.ReadUInt32BigEndian(Read(stream, stts.Start + 4, 4));
                    byte[] table = Read(stream, stts.Start + 8, (int)entries * 8);
                    long frames = 0;
                    for (int i = 0; i < entries; i++)
                    {
                        frames += BinaryPrimitives.ReadUInt32BigEndian(table.AsSpan(i * 8));
                    }
                    return duration == 0 ? 0 : (int)Math.Round(frames * (double)timescale / duration);
                }
            }
            return 0;
        }

        /// <summary>
        /// A box's contents, from after its header to its end.
        /// </summary>
        private class Box
        {
            public string Type;
            public long Start;
            public long End;
        }

        private static IEnumerable<Box> Boxes(Stream stream, Box parent, string type)
        {
            long position = parent.Start;
            while (position + 8 <= parent.End)
            {
                byte[] header = Read(stream, position, 8);
                long size = BinaryPrimitives.ReadUInt32BigEndian(header);
                long start = position + 8;
                if (size == 1)
                {
                    size = BinaryPrimitives.ReadInt64BigEndian(Read(stream, start, 8));
                    start += 8;
                }
                else if (size == 0)
                {
                    size = parent.End - position;
                }
                if (size < start - position)
                {
                    yield break;
                }
                var box = new Box { Type = Encoding.ASCII.GetString(header, 4, 4), Start = start, End = Math.Min(position + size, parent.End) };
                if (box.Type == type)
                {
                    yield return box;
                }
                position += size;
            }
        }

        /// <summary>
        /// The first child box of that type; a missing one throws, as a file that can't be read.
        /// </summary>
        private static Box Child(Stream stream, Box parent, string type)
        {
            return Boxes(stream, parent, type).FirstOrDefault() ?? throw new TagLib.CorruptFileException("no " + type + " box");
        }

        private static byte[] Read(Stream stream, long position, int count)
        {
            var bytes = new byte[count];
            stream.Position = position;
            stream.ReadExactly(bytes);
            return bytes;
        }
    }
}
