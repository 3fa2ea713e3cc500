using System.Drawing;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class ImageToolTests
    {
        [Fact]
        public void EmguThumbnailHasTheAskedSizeAndKeepsTheHalves()
        {
            Bitmap source = new Bitmap(40, 20);
            using (Graphics g = Graphics.FromImage(source))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
            }

            byte[,,] data = ImageTool.GetThumbnailImageWithEmguCV(source, 16, 8).Data;

            Assert.Equal(8, data.GetLength(0));
            Assert.Equal(16, data.GetLength(1));
            // Rgba order: the left half stays red, the right half blue.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { data[4, 2, 0], data[4, 2, 1], data[4, 2, 2], data[4, 2, 3] });
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, new[] { data[4, 13, 0], data[4, 13, 1], data[4, 13, 2], data[4, 13, 3] });
        }
    }
}
