/*
 * Checks ImageTool conversions on small two-colour bitmaps by sampling pixels away from the colour
 * seam: a byte round trip, a margin-preserving thumbnail, greyscale, a low-quality thumbnail,
 * side-by-side merging and an Emgu CV resize. TwoColours fills the left half with one colour and
 * the right half with another.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class ImageToolTests
    {
        static Bitmap TwoColours(int width, int height, Color left, Color right)
        {
            Bitmap bmp = new Bitmap(width, height);
            bmp.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(left);
                using (Brush brush = new SolidBrush(right))
                    g.FillRectangle(brush, width / 2, 0, width - width / 2, height);
            }
            return bmp;
        }

        [Fact]
        public void BitmapBytesRoundTrip()
        {
            Bitmap source = TwoColours(10, 6, Color.Red, Color.Blue);
            // PNG is lossless, so the exact colours must survive the trip through bytes.
            Bitmap back = ImageTool.GetBitmap(ImageTool.ConvertBmpImageToArray(source, ImageFormat.Png));
            Assert.Equal(new Size(10, 6), back.Size);
            Assert.Equal(Color.Red.ToArgb(), back.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), back.GetPixel(8, 4).ToArgb());
        }

        [Fact]
        public void ThumbnailKeepsTheAspectInsideMargins()
        {
            Bitmap thumb = ImageTool.GetThumbnailImage(TwoColours(40, 20, Color.Red, Color.Blue), 20, 20, PixelFormat.Format24bppRgb);
            Assert.Equal(new Size(20, 20), thumb.Size);
            // 40x20 scaled by 0.5 is drawn 20x10, 5 pixels down.
            Assert.Equal(Color.Black.ToArgb(), thumb.GetPixel(10, 2).ToArgb());
            // Left of centre is the red half and right of it the blue half, both inside the 20x10
            // area starting 5 pixels down.
            Assert.Equal(Color.Red.ToArgb(), thumb.GetPixel(3, 10).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), thumb.GetPixel(16, 10).ToArgb());
        }

        [Fact]
        public void GreyAndLowThumbnailKeepWholePixels()
        {
            // Grey 0.299 R + 0.587 G + 0.114 B in every byte of the pixel: red gives 76, blue 29.
            Bitmap grey = ImageTool.RGB2Gray(TwoColours(10, 4, Color.Red, Color.Blue));
            Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), grey.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.FromArgb(29, 29, 29).ToArgb(), grey.GetPixel(8, 2).ToArgb());

            // A 24-bit red 40x20 source is shrunk to 20x10, half size, and must stay exactly red.
            Bitmap source = new Bitmap(40, 20, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(source))
                g.Clear(Color.Red);
            Assert.Equal(Color.Red.ToArgb(), ImageTool.ThumbnailLow(source, new Size(20, 10)).GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void MergePutsTheImagesSideBySide()
        {
            // Each 8x8 image is scaled into its own 16x10 cell, left then right, giving a 32x10
            // result.
            Bitmap merged = ImageTool.MergeImage(TwoColours(8, 8, Color.Red, Color.Red), TwoColours(8, 8, Color.Blue, Color.Blue), 16, 10);
            Assert.Equal(new Size(32, 10), merged.Size);
            Assert.Equal(Color.Red.ToArgb(), merged.GetPixel(8, 5).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), merged.GetPixel(24, 5).ToArgb());
            // A null first image gives null instead of a merged bitmap.
            Assert.Null(ImageTool.MergeImage(null, merged, 16, 10));
        }

        [Fact]
        public void EmguThumbnailHasTheAskedSizeAndKeepsTheHalves()
        {
            Bitmap source = new Bitmap(40, 20);
            using (Graphics g = Graphics.FromImage(source))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
            }

            // Data is indexed [row, column, channel], so an 8-high, 16-wide result has 8 rows and
            // 16 columns.
            byte[,,] data = ImageTool.GetThumbnailImageWithEmguCV(source, 16, 8).Data;

            Assert.Equal(8, data.GetLength(0));
            Assert.Equal(16, data.GetLength(1));
            // Rgba order: the left half stays red, the right half blue.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { data[4, 2, 0], data[4, 2, 1], data[4, 2, 2], data[4, 2, 3] });
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, new[] { data[4, 13, 0], data[4, 13, 1], data[4, 13, 2], data[4, 13, 3] });
        }
    }
}
