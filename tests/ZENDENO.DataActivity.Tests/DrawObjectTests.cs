/*
 * Draws with the infrared DrawObject on a 200x150 black bitmap and checks single pixels. Point
 * builds a 37.5-degree TemprPoint with a lime cross, a white label and black text. The first test
 * covers label placement by position, a point off the bitmap, the red rectangle and the mouse
 * text. The second checks that the max-temperature overload draws a white cross and a white label
 * of its own.
 */
using System.Drawing;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class DrawObjectTests
    {
        static Bitmap Black()
        {
            Bitmap bmp = new Bitmap(200, 150);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.Black);
            return bmp;
        }

        static bool IsBlack(Color c)
        {
            return c.R == 0 && c.G == 0 && c.B == 0;
        }

        static TemprPoint Point(int x, int y)
        {
            TemprPoint tp = new TemprPoint();
            tp.Pt.X = x;
            tp.Pt.Y = y;
            tp.Temperature = 37.5f;
            tp.CrossColor = Color.Lime;
            tp.TemperatureColor = Color.White;
            tp.FontColor = Color.Black;
            return tp;
        }

        [Fact]
        public void IRPointsRectangleAndMouseTextAreDrawnWhereAsked()
        {
            IDrawObject draw = new DrawObject(VideoType.IR);
            Bitmap bmp = Black();

            // A point in the open gets its label up and right; one at the right edge gets it up and left.
            draw.Drawing(bmp, new[] { Point(50, 80), Point(195, 80), Point(-5, 20) });
            // Pixel (58,80), 8 to the right of the point at (50,80), lies on the lime cross;
            // (55,62), above and right of it, lies in the white label.
            Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(58, 80).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(55, 62).ToArgb());
            // For the point at x 195 the label is found at x 189, to the left of the point.
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(189, 62).ToArgb());
            // The point at x -5 lies off the bitmap; the pixel 10 to its right stays black, so
            // nothing is drawn inside for it.
            Assert.True(IsBlack(bmp.GetPixel(5, 20)));

            draw.DrawingRect(bmp, new Rectangle(10, 100, 40, 40));
            // Pixel (10,105) is on the left edge of the rectangle, which is drawn in red.
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 105).ToArgb());

            // Near the top the mouse text goes below the point.
            draw.Drawing(bmp, "36.8", new Point(100, 3));
            // The white text is found at y 9, below the point at y 3, and y 1 above it stays
            // black.
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(106, 9).ToArgb());
            Assert.True(IsBlack(bmp.GetPixel(106, 1)));
        }

        [Fact]
        public void MaxTemperatureIsDrawnInItsOwnColoursOnANewInstance()
        {
            Bitmap bmp = Black();
            // This overload takes a WPF System.Windows.Point rather than a TemprPoint.
            new DrawObject(VideoType.IR).Drawing(bmp, new System.Windows.Point(50, 80), 37.5f);
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(58, 80).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(55, 62).ToArgb());
        }
    }
}
