// Small replacement for Emgu.CV (not served by the package registry here): an image built from
// a Bitmap that resizes for real, bicubic for Inter.Cubic. Only what ImageTool calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Emgu.CV.Structure
{
    /// <summary>
    /// Colour type: four channels in the order red, green, blue, alpha.
    /// </summary>
    public struct Rgba
    {
    }
}

namespace Emgu.CV.CvEnum
{
    public enum Inter
    {
        /// <summary>
        /// Cubic is 0 and the only member here, unlike Emgu.CV, where Nearest is 0, Linear is 1 and
        /// Cubic is 2.
        /// </summary>
        Cubic,
    }
}

namespace Emgu.CV
{
    using Emgu.CV.CvEnum;

    /// <summary>
    /// An image of 8-bit channels; Data is [row, column, channel].
    /// </summary>
    public class Image<TColor, TDepth> : IDisposable where TColor : struct where TDepth : struct
    {
        private const int Channels = 4;
        private byte[,,] _Data;

        public TDepth[,,] Data
        {
            // This cast works only when TDepth is byte; any other depth throws
            // InvalidCastException here, unlike Emgu.CV.
            get { return (TDepth[,,])(object)_Data; }
        }

        private Image(byte[,,] data)
        {
            _Data = data;
        }

        public Image(Bitmap bmp)
        {
            int width = bmp.Width, height = bmp.Height;
            _Data = new byte[height, width, Channels];
            BitmapData bmData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] row = new byte[width * 4];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(bmData.Scan0 + y * bmData.Stride, row, 0, row.Length);
                for (int x = 0; x < width; x++)
                {
                    // Bitmap memory is B, G, R, A.
                    _Data[y, x, 0] = row[x * 4 + 2];
                    _Data[y, x, 1] = row[x * 4 + 1];
                    _Data[y, x, 2] = row[x * 4];
                    _Data[y, x, 3] = row[x * 4 + 3];
                }
            }
            bmp.UnlockBits(bmData);
        }

        /// <summary>
        /// Bicubic resize (cubic convolution, a = -0.5, edges clamped).
        /// </summary>
        public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType)
        {
            // interpolationType is ignored, so every call gives the bicubic result with a = -0.5.
            // Emgu.CV honours the mode, and OpenCV's bicubic uses -0.75.
            int srcHeight = _Data.GetLength(0), srcWidth = _Data.GetLength(1);
            byte[,,] dst = new byte[height, width, Channels];
            double scaleX = (double)srcWidth / width, scaleY = (double)srcHeight / height;
            double[] wx = new double[4], wy = new double[4];
            for (int y = 0; y < height; y++)
            {
                double sy = (y + 0.5) * scaleY - 0.5;
                int y0 = (int)Math.Floor(sy);
                Weights(sy - y0, wy);
                for (int x = 0; x < width; x++)
                {
                    double sx = (x + 0.5) * scaleX - 0.5;
                    int x0 = (int)Math.Floor(sx);
                    Weights(sx - x0, wx);
                    for (int c = 0; c < Channels; c++)
                    {
                        double sum = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            int yy = Clamp(y0 - 1 + j, srcHeight);
                            for (int i = 0; i < 4; i++)
                                sum += wy[j] * wx[i] * _Data[yy, Clamp(x0 - 1 + i, srcWidth), c];
                        }
                        dst[y, x, c] = (byte)Math.Max(0, Math.Min(255, Math.Round(sum)));
                    }
                }
            }
            return new Image<TColor, TDepth>(dst);
        }

        private static void Weights(double t, double[] w)
        {
            for (int i = 0; i < 4; i++)
            {
                double d = Math.Abs(t - (i - 1));
                w[i] = d <= 1 ? (1.5 * d - 2.5) * d * d + 1
                     : d < 2 ? ((-0.5 * d + 2.5) * d - 4) * d + 2
                     : 0;
            }
        }

        private static int Clamp(int v, int size)
        {
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public void Dispose()
        {
            _Data = null;
        }
    }
}
