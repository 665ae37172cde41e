/*
 * Writes an icon file header and directory by hand into a memory stream and checks that the reader
 * returns each entry's fields.
 */
using System.IO;
using Quarelix.Core.IO;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class IconIOTests
    {
        [Fact]
        public void ReadIconEntriesReadsTheDirectory()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Header: reserved 0, type 1 for an icon, then 2 entries.
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)2);
            // 16x16, 16 colours, 4 bpp; then 256x256 (stored as 0), 32 bpp.
            writer.Write(new byte[] { 16, 16, 16, 0 });
            // Planes, bits per pixel, image byte size and data offset follow. Offset 38 is the 6
            // byte header plus two 16 byte entries, and 334 is 38 + 296.
            writer.Write((short)1);
            writer.Write((short)4);
            writer.Write(296);
            writer.Write(38);
            writer.Write(new byte[] { 0, 0, 0, 0 });
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(5000);
            writer.Write(334);
            stream.Position = 0;

            var entries = IconIO.ReadIconEntries(stream);
            Assert.Equal(2, entries.Count);
            // ToString gives width, height and bits per pixel.
            Assert.Equal("16 x 16 4", entries[0].ToString());
            Assert.Equal(16, entries[0].ColorCount);
            Assert.Equal(296, entries[0].Size);
            Assert.Equal(38, entries[0].Offset);
            // A stored 0 is returned as is, not turned into 256.
            Assert.Equal(0, entries[1].Width);
            Assert.Equal(32, entries[1].BitsPerPixel);
            Assert.Equal(5000, entries[1].Size);
            Assert.Equal(334, entries[1].Offset);
        }
    }
}
