/*
 * Builds an MP4 byte array from nested boxes. Each box is a 4-byte big-endian size, a 4-character
 * type and its body. The track's sample table describes one chunk of one-byte frames, and that
 * chunk's offset is filled in last, once the sizes of ftyp and moov are known.
 */
using System.Linq;
using System.Text;

namespace CaltaTo.Tests
{
    /// <summary>A minimal MP4 with one video track.</summary>
    internal static class TestMedia
    {
        /// <summary>An MP4 of width x height, frames frames at fps (one mdat byte each), lasting frames * 1000 / fps ms.</summary>
        public static byte[] Mp4(int width, int height, int fps, int frames)
        {
            // For example, 30 frames at 25 fps last 30 * 1000 / 25 = 1200 ms. The multiplication
            // uses long.
            long duration = frames * 1000L / fps;
            byte[] matrix = Concat(Int(0x10000), Int(0), Int(0), Int(0), Int(0x10000), Int(0), Int(0), Int(0), Int(0x40000000));
            byte[] stbl = Box("stbl",
                Box("stsd", Int(0), Int(1), Box("avc1", new byte[6], Short(1), new byte[16], Short(width), Short(height),
                    Int(0x480000), Int(0x480000), Int(0), Short(1), new byte[32], Short(0x18), Short(0xffff))),
                Box("stts", Int(0), Int(1), Int(frames), Int(512)),
                Box("stsc", Int(0), Int(1), Int(1), Int(frames), Int(1)),
                Box("stsz", Int(0), Int(1), Int(frames)),
                Box("stco", Int(0), Int(1), Int(0)));
            // The movie and track durations use a 1000-per-second timescale. The media timescale
            // is fps * 512 and each sample lasts 512 units, so 30 frames at 25 fps give 15360 /
            // 12800 = 1.2 s, the same as the movie.
            byte[] moov = Box("moov",
                Box("mvhd", new byte[12], Int(1000), Int(duration), Int(0x10000), Short(0x100), new byte[10], matrix, new byte[24], Int(2)),
                Box("trak",
                    Box("tkhd", Int(3), new byte[8], Int(1), Int(0), Int(duration), new byte[16], matrix, Int(width << 16), Int(height << 16)),
                    Box("mdia",
                        Box("mdhd", new byte[12], Int(fps * 512), Int(frames * 512L), Short(0x55c4), Short(0)),
                        Box("hdlr", new byte[8], Ascii("vide"), new byte[13]),
                        Box("minf", Box("vmhd", Int(1), new byte[8]), Box("dinf", Box("dref", Int(0), Int(1), Box("url ", Int(1)))), stbl))));
            byte[] ftyp = Box("ftyp", Ascii("isom"), Int(0x200), Ascii("isomiso2avc1mp41"));
            // stco, the last box in moov, points the one chunk of samples at mdat's contents.
            Int(ftyp.Length + moov.Length + 8).CopyTo(moov, moov.Length - 4);
            return Concat(ftyp, moov, Box("mdat", new byte[frames]));
        }

        private static byte[] Box(string type, params byte[][] parts)
        {
            byte[] body = Concat(parts);
            // The size counts the 8 header bytes too, so a box with an empty body is 8 bytes long.
            return Concat(Int(8 + body.Length), Ascii(type), body);
        }

        private static byte[] Int(long value)
        {
            // Big-endian. Only the low 32 bits of the value are written.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] Short(int value)
        {
            // Big-endian. Only the low 16 bits are written.
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
