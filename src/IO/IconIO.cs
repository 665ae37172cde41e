#pragma warning disable 1591

/*
        The format of the .ICO file is as follows:
 
        ICONDIR
 
        Icon Reserved. Must be 0
        Icon Type. 1 for icons
        Icon Count. Number of images in the file.
 
        Icon[]
        width
        height
        color count
        0
        planes
        bits per pixel
        byte count
        offset
 followed by icon image data:
 
        BITMAPINFOHEADER[]
 
        Variable sized Color/Pallete table
 
        XOR bitmap
        AND bitmap
*/
namespace Quarelix.Core.IO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Media.Imaging;
    using Quarelix.Core.Utils;

    /// <summary>
    /// Builds .ICO files from WPF or GDI+ images and reads the directory entries of existing .ICO
    /// files; all multi-byte fields are little-endian as written by BinaryWriter.
    /// </summary>
    public static class IconIO
    {
        private const int TYPE_ICON = 1;

        /// <summary>
        /// Returns null when src is neither a BitmapFrame nor a BitmapSource. For a BitmapFrame
        /// every frame of its decoder goes into the icon, not just the frame passed in; a frame
        /// made in code has no decoder and goes in alone.
        /// </summary>
        public static System.Drawing.Icon CreateIcon(System.Windows.Media.ImageSource src, Size? size = null)
        {
            List<BitmapSource> list = new List<BitmapSource>();
            if (src is System.Windows.Media.Imaging.BitmapFrame)
            {
                BitmapFrame frame = (BitmapFrame)src;
                foreach (BitmapFrame f in frame.Decoder == null ? new[] { frame } : (IList<BitmapFrame>)frame.Decoder.Frames)
                {
                    list.Add(f);
                }
            }
            else if (src is System.Windows.Media.Imaging.BitmapSource)
            {
                list.Add((BitmapSource)src);
            }
            else
            {
                return null;
            }
            // The stream is rewound before the Icon constructor reads it; without that the
            // constructor would start at the end of the written data. The stream is not disposed
            // here.
            MemoryStream stream = new MemoryStream();
            Write(list, stream);
            stream.Position = 0;
            // With a size, the Icon constructor picks the entry closest to that size from the
            // multi-image stream.
            Icon ico = size == null ? new Icon(stream) : new Icon(stream, size.Value);
            return ico;
        }

        /// <summary>
        /// When filterBPP is given, every item must be a BitmapFrame or the cast throws; frames
        /// whose thumbnail is null or has format "Default" are dropped, as are those whose
        /// thumbnail depth differs.
        /// </summary>
        public static void Write(List<BitmapSource> list, System.IO.Stream stream, int? filterBPP=null)
        {
            if (filterBPP != null)
            {
                List<BitmapSource> newList = new List<BitmapSource>();
                foreach (BitmapSource s in list)
                {
                    BitmapSource src = (System.Windows.Media.Imaging.BitmapSource)s;
                    BitmapFrame frame = (BitmapFrame)src;
                    if (frame.Thumbnail!=null && frame.Thumbnail.Format.ToString() != "Default" && frame.Thumbnail.Format.BitsPerPixel == filterBPP.Value)
                    {
                        newList.Add(src);
                    }
                }
                list = newList;
            }
            int count = list.Count; 
            Bitmap[] images = new Bitmap[count];
            BitmapPalette[] palettes = new BitmapPalette[count];
            int[] bppList = new int[count];
            // Depth falls back to 32 when the source format prints as "Default", and a frame
            // thumbnail's format and palette, when known, override the source's own.
            for (int i = 0; i < list.Count; i++)
            {
                BitmapSource src = list[i];
                // Pixels are always converted to 32bpp ARGB here, so palette lookups later run on
                // colors taken from this 32-bit copy.
                images[i] = ToBitmap(new FormatConvertedBitmap(src, System.Windows.Media.PixelFormats.Bgra32, null, 0));
                bppList[i] = 32;
                if (src.Format.ToString() != "Default")
                {
                    bppList[i] = src.Format.BitsPerPixel;
                }
                palettes[i] = src.Palette;
                if (src is System.Windows.Media.Imaging.BitmapFrame)
                {
                    BitmapFrame frame = (BitmapFrame)src;
                    if (frame.Thumbnail != null)
                    {
                        palettes[i] = frame.Thumbnail.Palette;

                        if (frame.Thumbnail.Format.ToString() != "Default")
                        {
                            bppList[i] = frame.Thumbnail.Format.BitsPerPixel;
                        }
                    }
                }
            }
            Write(images, bppList, palettes, stream);
            foreach (Bitmap image in images)
                image.Dispose();
        }

       /// <summary>
       /// Maps a GDI+ pixel format to the depth written in the icon entry; 4bpp indexed and any
       /// format not listed fall through to 32.
       /// </summary>
       private static int ToBPP(PixelFormat f)
       {
            //Specifies that the format is 16 bits per pixel; 5 bits each are used for the red, green, and blue components. The remaining bit is not used.
            if (f == PixelFormat.Format16bppRgb555) return 16;

            //Specifies that the format is 16 bits per pixel; 5 bits are used for the red component, 6 bits are used for the green component, and 5 bits are used for the blue component.
            if (f == PixelFormat.Format16bppRgb565) return 16;

            //Specifies that the format is 24 bits per pixel; 8 bits each are used for the red, green, and blue components.
            if (f == PixelFormat.Format24bppRgb) return 24;

            //Specifies that the format is 24 bits per pixel; 8 bits each are used for the red, green, and blue components.
            if (f == PixelFormat.Format24bppRgb) return 24;

            //Specifies that the format is 32 bits per pixel; 8 bits each are used for the red, green, and blue components. The remaining 8 bits are not used.
            if (f == PixelFormat.Format32bppRgb) return 32;

            //Specifies that the pixel data contains color-indexed values, which means the red, green, and blue components are specified by a color palette. The index is 1 bit deep, which means that the pixel can be either of two index values representing either black or white.
            if (f == PixelFormat.Format1bppIndexed) return 1;

            //Specifies that the pixel data contains color-indexed values, which means the red, green, and blue components are specified by a color palette. The index is 8 bits deep.
            if (f == PixelFormat.Format8bppIndexed) return 8;

            //Specifies that the format is 16 bits per pixel; 1 bit is used for the alpha component, and 5 bits each are used for the red, green, and blue components.
            if (f == PixelFormat.Format16bppArgb1555) return 16;

            //Specifies that the format is 32 bits per pixel; 8 bits each are used for the alpha, red, green, and blue components. The red, green, and blue components are premultiplied, according to the alpha component.
            if (f == PixelFormat.Format32bppPArgb) return 32;

            //Specifies that the format is 16 bits per pixel, grayscale.
            if (f == PixelFormat.Format16bppGrayScale) return 16;

            //Specifies that the format is 48 bits per pixel; 16 bits each are used for the red, green, and blue components.
            if (f == PixelFormat.Format48bppRgb) return 48;

            //Specifies that the format is 64 bits per pixel; 16 bits each are used for the alpha, red, green, and blue components. The red, green, and blue components are premultiplied, according to the alpha component.
            if (f == PixelFormat.Format64bppPArgb) return 64;

            //Reserved.
            if (f == PixelFormat.Canonical) return 32;

            //Specifies that the format is 32 bits per pixel; 8 bits each are used for the alpha, red, green, and blue components. The red, green, and blue components are not premultiplied.
            if (f == PixelFormat.Format32bppArgb) return 32;

            //Specifies that the format is 64 bits per pixel; 16 bits each are used for the alpha, red, green, and blue components. The red, green, and blue components are not premultiplied.
            if (f == PixelFormat.Format64bppArgb) return 64;

            return 32;
       }

        public static List<IconEntry> ReadIconEntries(FileInfo file)
        {
            using (System.IO.FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ReadIconEntries(fs);
            }
        }

        /// <summary>
        /// Reads only the 6-byte header and the 16-byte directory entries; image data is not read.
        /// Reserved and type are not checked, and a negative count yields an empty list.
        /// </summary>
        public static List<IconEntry> ReadIconEntries(System.IO.Stream stream)
        {
            List<IconEntry> list = new List<IconEntry>();
            BinaryReader reader = new BinaryReader(stream);
            short reserved = reader.ReadInt16();
            short type = reader.ReadInt16();
            short count = reader.ReadInt16();
            // Each entry is 1+1+1+1+2+2+4+4 = 16 bytes, read in the same field order
            // WriteIconEntry writes them.
            for (int i = 0; i < count; i++)
            {
                IconEntry entry = new IconEntry()
                {
                    Width = reader.ReadByte(),
                    Height = reader.ReadByte(),
                    ColorCount = reader.ReadByte(),
                    Reserved = reader.ReadByte(),
                    Planes = reader.ReadInt16(),
                    BitsPerPixel = reader.ReadInt16(),
                    Size = reader.ReadInt32(),
                    Offset = reader.ReadInt32()
                };
                list.Add(entry);
            }
            return list;
        }

        /// <summary>
        /// Width and Height of 0 mean 256 pixels in the file format.
        /// </summary>
        public class IconEntry
        {
            public byte Width;
            public byte Height;
            public byte ColorCount;
            public byte Reserved;
            public short Planes;
            public short BitsPerPixel;
            public int Size;
            public int Offset;
            public override string ToString()
            {
                return "" + Width + " x " + Height + " " + BitsPerPixel;
            }
        }

        /// <summary>
        /// The target bitmap must have the same stride layout CopyPixels expects; with the default
        /// 32bpp ARGB format, src must also be 4 bytes per pixel, or the copied bytes will not line
        /// up.
        /// </summary>
        public static System.Drawing.Bitmap ToBitmap(System.Windows.Media.Imaging.BitmapSource src, System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {
            // Create a Bitmap. 
            System.Drawing.Bitmap b = new System.Drawing.Bitmap(src.PixelWidth, src.PixelHeight, format);
            System.Drawing.Imaging.BitmapData data = b.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, b.Size), ImageLockMode.WriteOnly, format);
            // Int32Rect.Empty copies the whole source. The buffer size is Height * Stride of the
            // locked GDI+ bitmap.
            src.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            b.UnlockBits(data);
            return b;
        }

        private static void WriteFileHeader(int count, int type, System.IO.BinaryWriter writer)
        {
            writer.Write((short)0);
            writer.Write((short)type);
            writer.Write((short)count);
        }

        /// <summary>
        /// Writes one 16-byte directory entry and returns the byte size of that image's data, so
        /// the caller can compute the next image's offset.
        /// </summary>
        private static int WriteIconEntry(Bitmap img, int offset, BinaryWriter writer, int bpp, byte[] png)
        {
            int w = img.Width;
            int h = img.Height;

            // 1 byte (0-255) for icon width (values of 0 = 256 pixels)
            // 1 byte (0-255) for icon height (values of 0 = 256 pixels)
            // 1 byte color count (0 if >= 8bpp)
            writer.Write((byte)((w >= 256) ? 0 : w));
            // Example: a 256-pixel side is stored as 0, and so is any larger side.
            writer.Write((byte)((h >= 256) ? 0 : h));
            // Example: bpp 4 gives 16 colors; any depth above 8 gives 0.
            writer.Write((byte)((bpp > 8) ? 0 : (1 << bpp)));

            // 1 byte (reserved, should be 0)
            writer.Write((byte)0);
            
            // 2 bytes
            // in the CUR format, the first word is the horizontal coordinate for the hotspot of the image
            writer.Write((short)1);


            // 2 bytes
            // in the CUR format, the second word is the vertical coordinate for the hotspot of the image
            writer.Write((short)bpp);


            // 4 bytes
            int size = 0;
            // PNG entries store the PNG byte length. Bitmap entries store 40 header bytes plus the
            // palette, XOR rows and AND rows, and this must match what the second pass writes.
            if (png != null)
            {
                size += png.Length;
            }
            else
            {
                // Example for 16x16 at 32bpp: 40 + 0 + 64*16 + 4*16 = 1128 bytes.
                int colorTableSize = GetColorMapSize(bpp);
                int bmpSize = GetBitmapSize(w, h, bpp); //width * height * 4;
                int maskSize = GetBitmapSize(w, h, 1);  //width * height / 8;
                //size of InfoHeader + size of color table + size of XOR mask + size of AND mask
                size += 40 + colorTableSize + bmpSize + maskSize;
            }
            // size is 4 bytes, followed by a 4-byte offset from the start of the file.
            writer.Write(size);

            // 4 bytes
            writer.Write(offset);

            return size;
        }

        /// <summary>
        /// The 40-byte BITMAPINFOHEADER; height is doubled because the XOR and AND bitmaps are
        /// stacked in one image.
        /// </summary>
        private static void WriteInfoHeader(Bitmap img, BinaryWriter writer, int bpp)
        {
            writer.Write(40);   //Specifies the number of bytes required by the structure
            writer.Write(img.Width);
            writer.Write(img.Height * 2);
            writer.Write((short)1);
            writer.Write((short)bpp);
            writer.Write(0);    //No compression -> no need for the following:
            writer.Write(0);    //biSizeImage = 0
            writer.Write(0);    //biXPelsPerMeter = 0
            writer.Write(0);    //biYPelsPerMeter = 0
            writer.Write(0);    //biClrUsed = 0: The number of color indexes in the color table that are actually used by the bitmap.
            writer.Write(0);    //biClrImportant = 0: the number of color indexes that are required for displaying the bitmap. 
        }

        /// <summary>
        /// Writes palette entries in the B, G, R, reserved order. Exactly 2^bpp entries are written,
        /// as the size in the entry assumes; a shorter palette is padded with black.
        /// </summary>
        private static void WriteColorMap(BitmapPalette palette, BinaryWriter writer, int bpp)
        {
            for (int i = 0; i < 1 << bpp; i++)
            {
                System.Windows.Media.Color c = i < palette.Colors.Count ? palette.Colors[i] : new System.Windows.Media.Color();
                writer.Write(c.B);
                writer.Write(c.G);
                writer.Write(c.R);
                writer.Write((byte)0); //Reserved
            }
        }

        /// <summary>
        /// XOR bits
        /// The color bitmap
        /// </summary>
        private static void WriteXorBitmap(Bitmap img, BinaryWriter writer, BitmapPalette palette, int bpp)
        {
            // Write passes only the depths that ToWrittenBPP keeps, so one writer below always
            // matches the declared depth.
            if (bpp == 32)
                Write32(img, writer);
            else if (bpp == 24)
                Write24(img, writer);
            else if (bpp == 8)
                Write8(img, palette, writer);
            else if (bpp == 4)
                Write4(img, palette, writer);
            else if (bpp == 1)
                Write1(img, palette, writer);
        }

        /// <summary>
        /// AND bits
        /// Monochrome mask
        /// </summary>
        private static void WriteAndBitmap(Bitmap img, BinaryWriter writer, bool hasAlpha)
        {
            // Rows go bottom-up to match the XOR bitmap. Each row is padded to 4 bytes; example:
            // width 20 gives 3 bytes rounded up to 4.
            int w = img.Width;
            int h = img.Height;
            int bytesPerLine = GetBytesPerLine(w, 1);
            byte[] arr = new byte[bytesPerLine];

            // The row buffer is not cleared between rows, but each bit is either set or cleared,
            // so only padding bytes carry over and they stay zero.
            if (hasAlpha)
            {
                for (int i = h - 1; i >= 0; i--)
                {
                    for (int j = 0; j < w; j++)
                    {
                        int index = j / 8;
                        int bit = j % 8;
                        Color c = img.GetPixel(j, i);
                        int a = c.A & 0xFF;

                        //AND bit is 0 where the original image is opaque
                        int transparency = a == 0 ? 1 : 0;
                        arr[index] = SetBit(arr[index], bit, transparency);
                    }
                    writer.Write(arr);
                }
            }
            else
            {
                // Without alpha, every row is an all-zero, fully opaque mask.
                for (int i = h - 1; i >= 0; i--)
                    writer.Write(arr);
            }
        }

        /// <summary>
        /// 32-bit rows are always a multiple of 4 bytes, so no padding is needed. Rows are written
        /// bottom-up, as DIBs require.
        /// </summary>
        private static void Write32(Bitmap bitmap, BinaryWriter writer)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            for (int i = h - 1; i >= 0; i--)
            {
                for (int j = 0; j < w; j++)
                {
                    Color color = bitmap.GetPixel(j, i);
                    writer.Write(color.B);
                    writer.Write(color.G);
                    writer.Write(color.R);
                    writer.Write(color.A);
                }
            }
        }

        private static void Write24(Bitmap bitmap, BinaryWriter writer)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            int bytesPerLine = GetBytesPerLine(w, 24);
            for (int i = h - 1; i >= 0; i--)
            {
                for (int j = 0; j < w; j++)
                {
                    Color color = bitmap.GetPixel(j, i);
                    //A is ignored
                    writer.Write(color.B);
                    writer.Write(color.G);
                    writer.Write(color.R);
                }
                //Each scan line must be zero-padded to end on a 32-bit boundary.
                for (int j = w * 3; j < bytesPerLine; j++)
                {
                    writer.Write((byte)0);
                }
            }
        }

        /// <summary>
        /// Converts the BitmapPalette to a structure that provides indexed lookups for direct color to index mapping. 
        /// </summary>
        private static Hashtable ToHashtable(BitmapPalette palette)
        {
            Hashtable ret = new Hashtable();
            for (int i = 0; i < palette.Colors.Count; i++)
            {
                System.Windows.Media.Color c = palette.Colors[i];
                int index = ((c.R & 0xFF) << 16) | ((c.G & 0xFF) << 8) | (c.B & 0xFF);
                ret[index] = (byte)i;
            }
            return ret;
        }

        private static void Write8(Bitmap bitmap, BitmapPalette palette, BinaryWriter writer)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            Hashtable colorMap = ToHashtable(palette);
            int bytesPerLine = GetBytesPerLine(w, 8);
            for (int i = h - 1; i >= 0; i--)
            {
                for (int j = 0; j < w; j++)
                {
                    Color color = bitmap.GetPixel(j, i);
                    int index = ((color.R & 0xFF) << 16) | ((color.G & 0xFF) << 8) | (color.B & 0xFF);
                    // A pixel color missing from the palette makes the Hashtable return null, and
                    // the unboxing cast then throws.
                    byte b = (byte)colorMap[index];
                    writer.Write(b);
                }
                //Each scan line must be zero-padded to end on a 32-bit boundary.
                for (int j = w; j < bytesPerLine; j++)
                {
                    writer.Write((byte)0);
                }
            }
        }

        /// <summary>
        /// Two pixels per byte, with the first in the high nibble. Example: width 5 gives 3 bytes,
        /// rounded up to 4.
        /// </summary>
        private static void Write4(Bitmap bitmap, BitmapPalette palette, BinaryWriter writer)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            int bytesPerLine = GetBytesPerLine(w, 4);
            byte[] arr = new byte[bytesPerLine];
            Hashtable colorMap = ToHashtable(palette);
            for (int i = h - 1; i >= 0; i--)
            {
                int j = 0;
                // The buffer must be cleared for each row because SetNibble only ORs bits in.
                for (; j < bytesPerLine; j++)
                    arr[j] = 0;

                for (int k = 0; k < w; k++)
                {
                    int index = k / 2;
                    j = k % 2; //0 or 1
                    Color color = bitmap.GetPixel(k, i);
                    int c = ((color.R & 0xFF) << 16) | ((color.G & 0xFF) << 8) | (color.B & 0xFF);
                    int nibble = (byte)colorMap[c];
                    arr[index] = SetNibble(arr[index], j, nibble);
                }
                writer.Write(arr);
            }
        }

        /// <summary>
        /// Eight pixels per byte with the most significant bit first; a palette index above 1 still
        /// sets the bit, since only zero clears it.
        /// </summary>
        private static void Write1(Bitmap bitmap, BitmapPalette palette, BinaryWriter writer)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            int bytesPerLine = GetBytesPerLine(w, 1);
            Hashtable colorMap = ToHashtable(palette);
            byte[] arr = new byte[bytesPerLine];
            for (int i = h - 1; i >= 0; i--)
            {
                int j = 0;
                for (; j < bytesPerLine; j++)
                    arr[j] = 0;
                
                for (int k = 0; k < w; k++)
                {
                    int index = k / 8;
                    j = k % 8;
                    Color color = bitmap.GetPixel(k, i);
                    int c = ((color.R & 0xFF) << 16) | ((color.G & 0xFF) << 8) | (color.B & 0xFF);
                    int bit = (byte)colorMap[c];
                    arr[index] = SetBit(arr[index], j, bit);
                }
                writer.Write(arr);
            }
        }

        /// <summary>
        /// row length of pixel data (bytes) 
        /// </summary>
        private static int GetBytesPerLine(int width, int bpp)
        {
            // Rounds up to whole bytes before padding to 4, so a partial byte is kept. Example:
            // width 36 at 1bpp gives 5 bytes, padded to 8; width 9 at 4bpp gives 5, padded to 8.
            int length = (width * bpp + 7) / 8;
            if (length % 4 != 0)
            {
                length = (length / 4 + 1) * 4;
            }
            return length;
        }

        /// <summary>
        /// Depths that WriteXorBitmap has no writer for, such as 16, and indexed depths without a
        /// palette are written, and declared, as 32-bit pixels.
        /// </summary>
        private static int ToWrittenBPP(int bpp, BitmapPalette palette)
        {
            if (bpp == 24 || (palette != null && (bpp == 1 || bpp == 4 || bpp == 8)))
                return bpp;
            return 32;
        }

        private static int GetBitmapSize(int w, int h, int bpp)
        {
            int bytesPerLine = GetBytesPerLine(w, bpp);
            return bytesPerLine * h;
        }

        private static byte SetBit(byte bits, int index, int bit)
        {
            if (bit == 0)
            {
                // index 0 addresses the most significant bit.
                bits = (byte)(bits & (~(1 << (7 - index))));
            }
            else
            {
                bits = (byte)(bits | (1 << (7 - index)));
            }
            return bits;
        }

        /// <summary>
        /// highlow 0 fills the high nibble and 1 the low one; bits are only ORed in, so the target
        /// nibble must already be zero.
        /// </summary>
        private static byte SetNibble(byte nibbles, int highlow, int index)
        {
            return (byte)(nibbles | (index << ((1 - highlow) * 4)));
        }

        private static int GetColorMapSize(int bpp)
        {
            int lenColorMap = 0;
            // Depths of 8 and below get a full 2^bpp palette of 4 bytes per entry; example: 8bpp
            // gives 1024 bytes.
            if (bpp <= 8)
            {
                lenColorMap = (1 << bpp) * 4;
            }
            return lenColorMap;
        }

        /// <summary>
        /// Writes in two passes: all directory entries first, since each entry needs its image's
        /// offset, then the image data in the same order. bppList and palettes may be null; a null
        /// bppList takes the depth from the GDI+ pixel format.
        /// </summary>
        public static void Write(Bitmap[] images, int[] bppList, BitmapPalette[] palettes, System.IO.Stream stream)
        {
            int count = images.Length;
            // write to the stream              
            BinaryWriter writer = new BinaryWriter(stream);
            WriteFileHeader(count, TYPE_ICON, writer);

            // size of the header ^ image count * the stride of the entry structure ^
            int offset = 6 + count * 16;

            //get the image info
            byte[][] pngs = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                Bitmap img = images[i];
                // Images with a side of 256 or more are stored as PNG instead of a bitmap.
                if (images[i].Width >= 256 || images[i].Height >= 256)
                {
                    MemoryStream mStream = new MemoryStream();
                    images[i].Save(mStream, ImageFormat.Png);
                    pngs[i] = mStream.ToArray();
                }
                int bpp = ToWrittenBPP(bppList == null ? ToBPP(img.PixelFormat) : bppList[i], palettes == null ? null : palettes[i]);

                //size = size of InfoHeader + size of color table + size of XOR mask + size of AND mask
                offset += WriteIconEntry(img, offset, writer, bpp, pngs[i]);
            }

            for (int j = 0; j < count; j++)
            {
                if (pngs[j] != null)
                {
                    writer.Write(pngs[j]);
                }
                else
                {
                    Bitmap img = images[j];
                    int bpp = ToWrittenBPP(bppList == null ? ToBPP(img.PixelFormat) : bppList[j], palettes == null ? null : palettes[j]);
                    WriteInfoHeader(img, writer, bpp);
                    if (palettes != null && palettes[j] != null)
                    {
                        if (bpp <= 8)
                        {
                            WriteColorMap(palettes[j], writer, bpp);
                        }
                    }
                    // Alpha is always taken into account, so the AND mask comes from the pixel
                    // alpha values.
                    bool hasAlpha = true;
                    WriteXorBitmap(img, writer, palettes == null ? null : palettes[j], bpp);
                    WriteAndBitmap(img, writer, hasAlpha);
                }
            }
        }

        /// <summary>
        /// create a custom icon using the high resolution graphic input and the input dimensioned placed in the output array
        /// </summary>
        /// <param name="transparentColor">pixels with this RGB color become fully transparent in the output icons.</param>
        /// <param name="alpha">use 0 to 255 to define the alpha or opaqueness of the icon pixels. note that transparency is determined by "transparentColor" parameter.</param>
        public static void CreateIcon(string inputHighResFilename, string outputICOFilename, System.Windows.Media.Color transparentColor, byte alpha, int[] dimensions)
        {
            //get the high resolution image
            // Copied into a 32bpp ARGB bitmap, since SetPixel throws on indexed formats, and the
            // file is released at once.
            Bitmap highResImg;
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(inputHighResFilename))
                highResImg = new Bitmap(img);

            for (int y = 0; y < highResImg.Height; y++)
            {
                for (int x = 0; x < highResImg.Width; x++)
                {
                    System.Drawing.Color pixel = highResImg.GetPixel(x, y);
                    // Matching compares RGB only; every other pixel has its alpha replaced with
                    // the given alpha.
                    if (pixel.R == transparentColor.R && pixel.G == transparentColor.G && pixel.B == transparentColor.B)
                    {
                        highResImg.SetPixel(x, y, System.Drawing.Color.Transparent);
                    }
                    else
                    {
                        highResImg.SetPixel(x, y, System.Drawing.Color.FromArgb(alpha, pixel.R, pixel.G, pixel.B));
                    }
                }
            }

            // resize the high resolution image into multiple images
            List<Bitmap> images = new List<Bitmap>();
            foreach (int n in dimensions)
            {
                images.Add(ImageUtil.ResizeImage(highResImg, n, n));
            }

            // output the multiple images as an .ICO file     
            using (FileStream stream = System.IO.File.Create(outputICOFilename, 4096))
            {
                Quarelix.Core.IO.IconIO.Write(images.ToArray(), null, null, stream);
            }
            highResImg.Dispose();
            foreach (Bitmap image in images)
                image.Dispose();
        }
    }
}
