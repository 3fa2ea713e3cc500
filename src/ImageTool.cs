/*
 * Static GDI+ and WPF helpers for showing camera images with temperature overlays. They convert
 * between Bitmap, encoded bytes, raw 24bpp buffers, WPF BitmapSource and Emgu CV images, and they
 * shrink images in three ways. They also draw crosshairs, region frames and temperature labels
 * onto a caller's Graphics. The four label methods share one lock. Each one measures the text with
 * the given Graphics, fills a box behind it with one brush, writes the text with another, and
 * moves the box so it stays inside a given width. Win32 imports free the HBITMAPs made during
 * conversion and capture a window into a Bitmap.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Everything here is static, so the fonts, brushes and pens below are shared by every caller
    /// and thread. A caller that disposes one of them affects all later drawing that uses it.
    /// </summary>
    public static class ImageTool
    {
        /// <summary>
        /// Arial fonts from 9 to 36 points, created once when the class is first used and then
        /// reused by every call.
        /// </summary>
        public static Font Font9 = new Font("Arial", 9);
        public static Font Font12 = new Font("Arial", 12);
        public static Font Font14 = new Font("Arial", 14);
        public static Font Font16 = new Font("Arial", 16);
        public static Font Font18 = new Font("Arial", 18);
        public static Font Font20 = new Font("Arial", 20);
        public static Font Font24 = new Font("Arial", 24);
        public static Font Font28 = new Font("Arial", 28);
        public static Font Font36 = new Font("Arial", 36);

        /// <summary>
        /// Fill brushes at alpha 200 of 255, about 78% opaque, so the image shows faintly through a
        /// filled label box. BrushCY uses alpha 150, about 59%.
        /// </summary>
        public static SolidBrush BrushW = new SolidBrush(Color.FromArgb(200, Color.White));
        public static SolidBrush BrushG = new SolidBrush(Color.FromArgb(200, Color.Green));
        public static SolidBrush BrushR = new SolidBrush(Color.FromArgb(200, Color.Red));
        public static SolidBrush BrushB = new SolidBrush(Color.FromArgb(200, Color.Blue));
        /// <summary>
        /// BrushY paints OrangeRed. BrushW and BrushWF start out identical, but only BrushWF is
        /// replaced by TemperCursorAlpha.
        /// </summary>
        public static SolidBrush BrushY = new SolidBrush(Color.FromArgb(200, Color.OrangeRed));
        public static SolidBrush BrushWF = new SolidBrush(Color.FromArgb(200, Color.White));
        public static SolidBrush BrushBL = new SolidBrush(Color.FromArgb(200, Color.Black));
        public static SolidBrush BrushCY = new SolidBrush(Color.FromArgb(150, Color.Cyan));

        /// <summary>
        /// Write-only. Each set builds new BrushY, BrushWF and BrushB objects with the given alpha
        /// and the same colors. Code that already holds an old brush object keeps drawing with the
        /// old alpha. A value outside 0 to 255 makes Color.FromArgb throw before any brush is
        /// replaced.
        /// </summary>
        public static int TemperCursorAlpha
        {
            set
            {
                BrushY = new SolidBrush(Color.FromArgb(value, Color.OrangeRed));
                BrushWF = new SolidBrush(Color.FromArgb(value, Color.White));
                BrushB = new SolidBrush(Color.FromArgb(value, Color.Blue));
            }
        }

        /// <summary>
        /// Pens are 2 or 4 pixels wide, except PenL at 1 pixel. PenY draws OrangeRed. The PenVL
        /// pens are 4-pixel red, cyan, blue, green and white pens.
        /// </summary>
        public static Pen PenW = new Pen(Color.White, 2);
        public static Pen PenG = new Pen(Color.Green, 2);
        public static Pen PenY = new Pen(Color.OrangeRed, 4);
        public static Pen PenR = new Pen(Color.Red, 2);
        public static Pen PenB = new Pen(Color.Blue, 4);
        public static Pen PenL = new Pen(Color.Lime, 1);
        public static Pen PenCY = new Pen(Color.Cyan, 2);
        public static Pen PenVLR = new Pen(Color.Red, 4);
        public static Pen PenVLCY = new Pen(Color.Cyan, 4);
        public static Pen PenVLB = new Pen(Color.Blue, 4);
        public static Pen PenVLG = new Pen(Color.Green, 4);
        public static Pen PenVLW = new Pen(Color.White, 4);
        public static int CursorW = 10;
        /// <summary>
        /// Abort delegate handed to Image.GetThumbnailImage, which requires one. It is built once
        /// and reused for every thumbnail.
        /// </summary>
        private static Image.GetThumbnailImageAbort _GetThumbnailImageAbort = new Image.GetThumbnailImageAbort(GetThumbnailImageAbortCallBack);

        /// <summary>
        /// Sequential layout keeps the four fields in Win32 RECT order, so GetClientRect can fill
        /// the struct through its out parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public uint Left;   // x position of upper-left corner
            public uint Top;    // y position of upper-left corner
            public uint Right;   // x position of lower-right corner
            public uint Bottom;   //  y position of lower-right corner
        }
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hwnd, out RECT lpRect); //得到Panel控件设备环境的矩形大小,检测图像显示panel的大小

        /// <summary>
        /// DeleteObject frees the HBITMAPs created by GetHbitmap in the BitmapSource conversions,
        /// as well as the bitmap made in GetImageFromWindow.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// PrintWindow asks the window to paint itself into the memory DC. GetImageFromWindow
        /// passes flag 0.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int PrintWindow(IntPtr hWnd, IntPtr hmemdc, int flag);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hscrdc, int width, int height);//兼容位图函数

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hscrdc);//设备环境函数

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hmemdc, IntPtr hbitmap);//位图句柄函数

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hObject);//指定窗口（指定设备）的环境函数

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hscrdc);//删除设备环境函数

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Returns true on every call. It only supplies the delegate that Image.GetThumbnailImage
        /// requires.
        /// </summary>
        private static bool GetThumbnailImageAbortCallBack()
        {
            return true;
        }

        /// <summary>
        /// 横向显示两个图片
        /// </summary>
        /// <param name="_Bmp1"></param>
        /// <param name="_Bmp2"></param>
        /// <param name="_ImageWidth"></param>
        /// <param name="_ImageHeight"></param>
        /// <returns></returns>
        public static Bitmap MergeImage(Bitmap _Bmp1, Bitmap _Bmp2, int _ImageWidth, int _ImageHeight)
        {
            // If either source is null, the method returns null before anything is allocated.
            if (_Bmp1 == null || _Bmp2 == null) return null;

            // Canvas for two tiles side by side. With 320x240 tiles the result is 640x240, and the
            // second tile starts at x = 320. The two-argument Bitmap constructor gives 32bpp ARGB.
            Bitmap _MergeBitmap = new Bitmap(_ImageWidth * 2, _ImageHeight);
            Graphics _MergeGraphics = Graphics.FromImage(_MergeBitmap);
            try
            {
                // Each tile is scaled to exactly _ImageWidth by _ImageHeight, whatever the
                // source's aspect ratio. The tile is disposed as soon as it has been drawn.
                using (Bitmap _Thumb1 = GetThumbnailImage(_Bmp1, _ImageWidth, _ImageHeight))
                    _MergeGraphics.DrawImage(_Thumb1, new Point(0, 0));
                using (Bitmap _Thumb2 = GetThumbnailImage(_Bmp2, _ImageWidth, _ImageHeight))
                    _MergeGraphics.DrawImage(_Thumb2, new Point(_ImageWidth, 0));
                _MergeGraphics.Dispose();
            }
            catch (SystemException)
            {
                // Any SystemException while scaling or drawing drops the merged bitmap and returns
                // null.
                return null;
            }

            return _MergeBitmap;
        }

        /// <summary>
        /// 将Bitmap转成指定长宽
        /// 图片转换为bmp-BitmapSource
        /// </summary>
        /// <param name="_SrcBmp"></param>
        /// <param name="_DstWidth"></param>
        /// <param name="_DstHeight"></param>
        /// <returns></returns>
        public static Bitmap GetThumbnailImage(Bitmap _SrcBmp, int _DstWidth, int _DstHeight)
        {
            // GDI+ scales to exactly the requested size. The cast is needed because
            // Image.GetThumbnailImage is typed to return Image. The caller owns the new bitmap.
            return (Bitmap)_SrcBmp.GetThumbnailImage(_DstWidth, _DstHeight, _GetThumbnailImageAbort, IntPtr.Zero);
        }


      
       /// <summary>
       /// Lock shared by GetBitmapSource and ToBitmapSource, so only one thread at a time creates
       /// and converts an HBITMAP in either method.
       /// </summary>
       private static object pictool = new object();
        /// <summary>
        /// Converts a GDI+ Bitmap into a WPF BitmapSource through a temporary HBITMAP. Null input,
        /// or any exception during conversion, gives null.
        /// </summary>
        public static BitmapSource GetBitmapSource(Bitmap _Bitmap)
        {
            if (_Bitmap == null) return null;
            BitmapSource _BitmapSource = null;
            IntPtr _hBitmap = IntPtr.Zero;
            lock (pictool)
            {
                try
                {
                    Console.WriteLine("_hBitmap = _Bitmap.GetHbitmap()");
                    // GetHbitmap creates a GDI object that garbage collection does not reclaim.
                    // The finally block deletes it whether or not the conversion succeeds.
                    _hBitmap = _Bitmap.GetHbitmap();
                    Console.WriteLine("System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap");
                    // Int32Rect.Empty takes the whole bitmap, and FromEmptyOptions keeps its size
                    // unchanged.
                    _BitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(_hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("GetBitmapSource " + ex.ToString());
                    _BitmapSource = null;
                }
                finally
                {
                    // If GetHbitmap threw, _hBitmap is still IntPtr.Zero when this call runs.
                    DeleteObject(_hBitmap);
                }
            }
            if (_BitmapSource != null)
            {
                Console.WriteLine("_BitmapSource.Clone()");
                // The clone is made after the lock is released, and the clone is what the method
                // returns instead of the converted source.
                return _BitmapSource.Clone();
            }
            else
            {
                return _BitmapSource;
            }
        }

        /// <summary>
        /// 图片深拷贝：复制像素数据到新的Bitmap
        /// </summary>
        /// <param name="bitmap">原始实例化的Bitmap</param>
        /// <returns>new Bitmap</returns>
        public static Bitmap DeepCopyBitmap(Bitmap bitmap)
        {
            try
            {
                // Clones the full rectangle in the source's own pixel format. Any exception,
                // including the NullReferenceException from a null bitmap, is written to the
                // console and gives null.
                return bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmap.PixelFormat);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// 为了使用 IMG<BGR, byte> 此类对象调用方法
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap source)
        {
            // Extension form of GetBitmapSource that follows the same HBITMAP route under the same
            // lock. It returns the converted source itself without cloning, and it catches only
            // SystemException.
            if (source == null) return null;
            BitmapSource _BitmapSource = null;
            IntPtr _hBitmap = IntPtr.Zero;
            lock (pictool)
            {
                try
                {
                    if (source != null) _hBitmap = source.GetHbitmap();

                    // A zero handle skips the conversion, so the result stays null.
                    if (_hBitmap != IntPtr.Zero)
                        _BitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                _hBitmap,
                             IntPtr.Zero,
                             Int32Rect.Empty,
                             BitmapSizeOptions.FromEmptyOptions());
                }
                catch (SystemException e)
                {
                    Console.WriteLine("ToBitmapSource " + e.ToString());
                    _BitmapSource = null;
                }
                finally
                {
                    // The handle is deleted only when one was made, because it can stay at
                    // IntPtr.Zero.
                    if (_hBitmap != IntPtr.Zero) DeleteObject(_hBitmap);
                }
            }
            return _BitmapSource;
        }

        /// <summary>
        /// 检测图像界面，默认角落显示的温度值信息
        /// 在g上，以指定的笔刷款色，字体，字符串及显示位置,在图像的矩形中心显示
        /// </summary>
        /// <param name="g"></param>
        /// <param name="bb"></param>
        /// <param name="bf"></param>
        /// <param name="f"></param>
        /// <param name="s"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="islowTempre"></param>
        /// <returns></returns>
        private static object imagetoolobjlock = new object();
        /// <summary>
        /// Writes s with its top-left corner at (x, y) over a filled box the size of the measured
        /// text. A label equal to "0.0℃" is skipped unless islowTempre is true. Graphics objects
        /// are not thread-safe, and imagetoolobjlock serializes all four label methods.
        /// </summary>
        public static void DrawTemprInfo(Graphics g, Brush bb, Brush bf, Font f, string s, float x, float y, bool islowTempre = false)
        {
            if (g == null) return;

            // Every return path below has a matching Monitor.Exit. A return added without one
            // would leave the lock held and block all later label drawing.
            Monitor.Enter(imagetoolobjlock);
            if (s == "0.0℃" && !islowTempre)
            {
                Monitor.Exit(imagetoolobjlock);
                return;
            }

            if (g != null)
            {
                try
                {
                    // Both sizes are truncated to whole pixels, so a 47.8-pixel-wide string gets a
                    // 47-pixel box.
                    int W = (int)g.MeasureString(s, f).Width;
                    int H = (int)g.MeasureString(s, f).Height;
                    g.FillRectangle(bb, x, y, W, H);
                    g.DrawString(s, f, bf, x, y);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            Monitor.Exit(imagetoolobjlock);
        }

        /// <summary>
        /// 画十字光标
        /// </summary>
        /// <param name="g"></param>
        /// <param name="p"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="s"></param>
        public static void DrawCursor(Graphics g, Pen p, float x, float y, float s)
        {
            // No lock is taken here. Each arm reaches s pixels from the center. For x = 100, y =
            // 50, s = 10, the horizontal line runs from 90 to 110 and the vertical line from 40 to
            // 60.
            if (g == null) return;

            g.DrawLine(p, x - s, y, x + s, y);
            g.DrawLine(p, x, y - s, x, y + s);
        }

        #region 检测图片界面温度感兴趣区显示方式
        /// <summary>
        /// 感兴趣区的测温框和温度默认值一起在图片中上部显示：感兴趣区圆框
        /// 在图像的矩形中心显示温度，带十字光标
        /// </summary>
        /// <param name="g"></param>
        /// <param name="bb"></param>
        /// <param name="bf"></param>
        /// <param name="p"></param>
        /// <param name="f"></param>
        /// <param name="s"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="c"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="islowTempre"></param>
        public static void DrawTemprInfoAndCursor(Graphics g, Brush bb, Brush bf, Pen p, Font f, string s, float x, float y, float c, float width, float height, bool islowTempre = false)
        {
            // Draws a crosshair at (x, y) with the measured label next to it. The label's side is
            // chosen from the top edge and from width. The "0.0℃" skip rule matches DrawTemprInfo.
            if (g == null) return;

            Monitor.Enter(imagetoolobjlock);
            if (s == "0.0℃" && !islowTempre)
            {
                Monitor.Exit(imagetoolobjlock);
                return;
            }
            int W = (int)g.MeasureString(s, f).Width;
            int H = (int)g.MeasureString(s, f).Height;
            // d leaves a 2-pixel hole at the center, and each arm runs from d to r pixels out.
            // With c = 20, the right arm spans x + 2 to x + 20.
            int d = 2; //准星内孔半径
            int r = (int)c; //准星半径,半宽 c 是图像尺寸的函数
            if (g != null)
            {
                try
                {
                    g.DrawLine(p, x + d, y, x + r, y);//右
                    g.DrawLine(p, x - d, y, x - r, y);//左
                    g.DrawLine(p, x, y + d, x, y + r);//下
                    g.DrawLine(p, x, y - d, x, y - r);//上

                    // The top test uses half of c. With c = 20 and y = 5, 5 - 10 is below 0, so
                    // the label goes below the crosshair at y + 10. Otherwise the label's bottom
                    // edge sits c/2 above the center, at y - H - c/2.
                    if (y - c / 2 < 0)
                    {//上边界
                        // If text starting at the crosshair would pass width, the box ends at x
                        // instead, so it starts at x - W.
                        if (x + W > width)
                        {//右边界
                            g.FillRectangle(bb, x - W, y + c / 2, W, H);//底部右对齐
                            g.DrawString(s, f, bf, x - W, y + c / 2);
                        }
                        else
                        {
                            // W / 8 is integer division, so a 64-pixel label starts 8 pixels right
                            // of the center.
                            g.FillRectangle(bb, x + (W / 8), y + c / 2, W, H);//底部左略偏移
                            g.DrawString(s, f, bf, x + (W / 8), y + c / 2);
                        }
                    }
                    else
                    {
                        if (x + W > width)
                        {//右边界
                            g.FillRectangle(bb, x - W, y - H - c / 2, W, H);//底部右对齐
                            g.DrawString(s, f, bf, x - W, y - H - c / 2);
                        }
                        else
                        {//正常状态
                            g.FillRectangle(bb, x + (W / 8), y - H - c / 2, W, H);//底部左略偏移
                            g.DrawString(s, f, bf, x + (W / 8), y - H - c / 2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            Monitor.Exit(imagetoolobjlock);
        }

        /// <summary>
        /// 在测温感兴趣区的角落显示测温图片的温度信息（测温矩形框之上,显示温度文字的方式）
        /// 图片的4个角落显示温度文字的颜色和字体，
        /// </summary>
        /// <param name="g"></param>
        /// <param name="bb">感兴趣区彩色矩形框边框颜色</param>
        /// <param name="bf">感兴趣区温度文字显示颜色</param>
        /// <param name="p"></param>用于绘制十字光标的颜色
        /// <param name="f">温度文字字体大小</param>
        /// <param name="s">温度值</param>
        /// <param name="rx">测温感兴趣区中心矩形坐标位</param>
        /// <param name="ry"></param>
        /// <param name="rw"> 测温感兴趣矩形的宽度</param>
        /// <param name="rh">测温感兴趣矩形的高度</param>
        /// <param name="rc">测温感兴趣矩形的中心矩形</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="islowTempre"></param>
        public static void DrawTemprInfoAndRegc(Graphics g, Brush bb, Brush bf, Pen p, Font f, string s, int rx, int ry, int rw, int rh, Pen rc, float width, float height, bool islowTempre = false)
        {
            // Draws the rectangle rx, ry, rw, rh with pen rc and centers the label above it. The
            // label is pulled back inside width at the right, or moved beside the rectangle when
            // there is no room above. If rx or ry is negative, nothing is drawn.
            if (g == null) return;

            Monitor.Enter(imagetoolobjlock);
            if (s == "0.0℃" && !islowTempre)
            {
                Monitor.Exit(imagetoolobjlock);
                return;
            }
            int W = (int)g.MeasureString(s, f).Width;
            int H = (int)g.MeasureString(s, f).Height;

            // Both halves use integer division, and the label keeps a 2-pixel gap above the
            // rectangle. For rx = 100, rw = 60, W = 40, x = 110. For ry = 50, H = 16, y = 32.
            float x = rx + (rw / 2) - (W / 2);
            float y = ry - 2 - H;

            // Wf is computed before x is clamped to 0, so the right-edge test uses the unclamped
            // start.
            float Wf = x + W;//测温字体显示的终点横坐标

            if (g != null)
            {
                try
                {
                    // Clamping y to 0 makes the y > 0 test fail, which sends the label beside the
                    // rectangle. For ry = 10 and H = 16, y is -8 and becomes 0.
                    if (y < 0) y = 0;
                    if (x < 0) x = 0;

                    // A negative ry or rx releases the lock and returns before the rectangle is
                    // drawn.
                    if (ry < 0)
                    {//图片已经完全移出了 上边界，移动后ry向上为负数
                        Monitor.Exit(imagetoolobjlock);
                        return;
                    }
                    if (rx < 0)
                    {//图片已经完全移出了 左边                        
                        Monitor.Exit(imagetoolobjlock);
                        return;
                    }

                    //显示图片的矩形区域
                    Rectangle r = new Rectangle();
                    r.X = rx;
                    r.Y = ry;
                    r.Width = rw;
                    r.Height = rh;
                    g.DrawRectangle(rc, r);//环境中心 大矩形花线框

                    if (y > 0)
                    {//正常在图像居中的显示 Rect 感兴趣显示区的温度值
                        // A label that would end past width is right-aligned to width. With width
                        // = 400 and W = 40, it is drawn at x = 360.
                        if (Wf <= width)
                        {//右边界没有溢出,正常
                            g.FillRectangle(bb, x, y, W, H);
                            g.DrawString(s, f, bf, x, y);
                        }
                        else
                        {//右边界溢出
                            g.FillRectangle(bb, width - W, y, W, H);
                            g.DrawString(s, f, bf, width - W, y);
                        }
                    }
                    else
                    {//图片正在 移出了 上边界
                     //检测界面在图片的左右两边显示测温值
                        if (rx + rw + 2 < width)
                        {//已经移出了上边，显示了带一部分测温矩形，在矩形的右边显示测温字体
                            // Next to the rectangle and level with its top. The label goes 2
                            // pixels right of the right edge if that start is left of width.
                            // Otherwise it goes 2 pixels left of rx.
                            g.FillRectangle(bb, rx + rw + 2, ry, W, H);
                            g.DrawString(s, f, bf, rx + rw + 2, ry);
                        }
                        else
                        {//已经移出了上边，显示了带一部分测温矩形，在矩形的左边显示测温字体
                            g.FillRectangle(bb, rx - W - 2, ry, W, H);
                            g.DrawString(s, f, bf, rx - W - 2, ry);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            Monitor.Exit(imagetoolobjlock);
        }


        /// <summary>
        /// Draws only the corners of rect. Each corner gets a horizontal arm a quarter of the width
        /// long and a vertical arm a quarter of the height long. An 80x40 rectangle gets 20- and
        /// 10-pixel arms. Float math keeps odd sizes exact: 30 / 4 = 7.5.
        /// </summary>
        public static void DrawRectangle(Graphics g, Pen p, Rectangle rect)
        {
            float recx = rect.Left;
            float recy = rect.Top;
            float recw = rect.Width;
            float rech = rect.Height;

            g.DrawLine(p, recx - 0, recy - 0, recx - 0, recy + rech / 4);//左上竖
            g.DrawLine(p, recx - 0, recy - 0, recx + recw / 4, recy - 0);//左上横
            g.DrawLine(p, recx + recw, recy - 0, recx + recw * 3 / 4, recy - 0);//右上横
            g.DrawLine(p, recx + recw, recy - 0, recx + recw, recy + rech / 4);//右上竖

            g.DrawLine(p, recx - 0, recy + rech, recx - 0, recy + rech * 3 / 4);//左下竖
            g.DrawLine(p, recx - 0, recy + rech, recx + recw / 4, recy + rech);//左下横
            g.DrawLine(p, recx + recw, recy + rech, recx + recw * 3 / 4, recy + rech);//右下横
            g.DrawLine(p, recx + recw, recy + rech, recx + recw, recy + rech * 3 / 4);//右下竖
        }

        /// <summary>
        /// Draws the same eight corner arms, in the same order, as DrawRectangle.
        /// DrawTemprInfoAndRegc_gaungxin calls this one.
        /// </summary>
        public static void DrawRectangle_guangxin(Graphics g, Pen p, Rectangle rect)
        {
            float recx = rect.Left;
            float recy = rect.Top;
            float recw = rect.Width;
            float rech = rect.Height;

            g.DrawLine(p, recx - 0, recy - 0, recx - 0, recy + rech / 4);//左上竖
            g.DrawLine(p, recx - 0, recy - 0, recx + recw / 4, recy - 0);//左上横

            g.DrawLine(p, recx + recw, recy - 0, recx + recw * 3 / 4, recy - 0);//右上横
            g.DrawLine(p, recx + recw, recy - 0, recx + recw, recy + rech / 4);//右上竖

            g.DrawLine(p, recx - 0, recy + rech, recx - 0, recy + rech * 3 / 4);//左下竖
            g.DrawLine(p, recx - 0, recy + rech, recx + recw / 4, recy + rech);//左下横

            g.DrawLine(p, recx + recw, recy + rech, recx + recw * 3 / 4, recy + rech);//右下横
            g.DrawLine(p, recx + recw, recy + rech, recx + recw, recy + rech * 3 / 4);//右下竖
        }

        /// <summary>
        /// Follows DrawTemprInfoAndRegc step by step, with two differences. The region is drawn as
        /// corner brackets, and the label's y is ry + rw + 2 + H.
        /// </summary>
        public static void DrawTemprInfoAndRegc_gaungxin(Graphics g, Brush bb, Brush bf, Pen p, Font f, string s, int rx, int ry, int rw, int rh, Pen rc, float width, float height, bool islowTempre = false)
        {
            if (g == null) return;

            Monitor.Enter(imagetoolobjlock);
            if (s == "0.0℃" && !islowTempre)
            {
                Monitor.Exit(imagetoolobjlock);
                return;
            }
            int W = (int)g.MeasureString(s, f).Width;
            int H = (int)g.MeasureString(s, f).Height;

            float x = rx + (rw / 2) - (W / 2);
            // For ry = 50, rw = 60 and H = 16, y = 128. Since ry has to be non-negative to get
            // past the checks, any non-negative rw makes y positive, and the y > 0 branch is
            // taken.
            float y = ry + rw + 2 + H;

            float Wf = x + W;//测温字体显示的终点横坐标

            if (g != null)
            {
                try
                {
                    if (y < 0) y = 0;
                    if (x < 0) x = 0;

                    if (ry < 0)
                    {//图片已经完全移出了 上边界，移动后ry向上为负数
                        Monitor.Exit(imagetoolobjlock);
                        return;
                    }
                    if (rx < 0)
                    {//图片已经完全移出了 左边                        
                        Monitor.Exit(imagetoolobjlock);
                        return;
                    }

                    //显示图片的矩形区域
                    Rectangle r = new Rectangle();
                    r.X = rx;
                    r.Y = ry;
                    r.Width = rw;
                    r.Height = rh;

                    DrawRectangle_guangxin(g, rc, r);//环境中心 大矩形花线框

                    if (y > 0)
                    {//正常在图像居中的显示 Rect 感兴趣显示区的温度值
                        if (Wf <= width)
                        {//右边界没有溢出,正常


                            g.FillRectangle(bb, x, y, W, H);
                            g.DrawString(s, f, bf, x, y);
                        }
                        else
                        {//右边界溢出
                            g.FillRectangle(bb, width - W, y, W, H);
                            g.DrawString(s, f, bf, width - W, y);
                        }
                    }
                    else
                    {//图片正在 移出了 上边界
                     //检测界面在图片的左右两边显示测温值
                        if (rx + rw + 2 < width)
                        {//已经移出了上边，显示了带一部分测温矩形，在矩形的右边显示测温字体
                            g.FillRectangle(bb, rx + rw + 2, ry, W, H);
                            g.DrawString(s, f, bf, rx + rw + 2, ry);
                        }
                        else
                        {//已经移出了上边，显示了带一部分测温矩形，在矩形的左边显示测温字体
                            g.FillRectangle(bb, rx - W - 2, ry, W, H);
                            g.DrawString(s, f, bf, rx - W - 2, ry);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            Monitor.Exit(imagetoolobjlock);
        }
        #endregion

        /// <summary>
        /// Byte[] 转成 BitmapImage
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            // Decodes encoded image bytes in any format WPF's decoders read into a frozen
            // BitmapImage. Null, empty or undecodable input gives null.
            System.Windows.Media.Imaging.BitmapImage bmp = null;
            try
            {
                bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // With OnLoad, EndInit reads the whole stream at once, so the image no longer
                // depends on ms afterwards.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                System.IO.MemoryStream ms = new System.IO.MemoryStream(byteArray);
                bmp.StreamSource = ms;
                bmp.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                bmp.Freeze();
            }
            catch { bmp = null; }

            return bmp;
        }

        /// <summary>
        /// 21.9.24 彩色图像转灰度
        /// 灰度图像转换机制是比较复杂的，bitmap类的getPixel函数无法进行灰度转换，
        /// 只能转换为标准的彩色图像24bpr图像，其他有四种像素格式。
        /// 一个方面是灰度图像只需要8位灰度信息，
        /// 另一方面灰度图像还需要256个颜色表
        /// </summary>
        /// <param name="srcBitmap"></param>
        /// <returns></returns>
        public static Bitmap RGB2Gray(Bitmap srcBitmap)
        {
            // Returns a new bitmap in which each pixel's three color bytes hold a single luminance
            // value. The source pixels are not changed. Rows are addressed through Stride, because
            // each row can end in padding bytes.
            int rgb,grayscale,x,y;
            int width = srcBitmap.Width;
            int height = srcBitmap.Height;
            
            Rectangle rect = new Rectangle(0, 0, width, height);
            // Locking as Format24bppRgb makes GDI+ present 3 bytes per pixel in blue, green, red
            // order, whatever the bitmap's own format.
            BitmapData srcData = srcBitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // The clone provides an output of matching size, and its bytes are overwritten below.
            Bitmap grayMap = (Bitmap)srcBitmap.Clone();
            BitmapData grayData = grayMap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            IntPtr ptrSrc = srcData.Scan0;
            IntPtr ptrGray = grayData.Scan0;
            int ndSrc = srcData.Stride * height;
            byte[] srcValues = new byte[ndSrc];
            int ndGray = grayData.Stride * height;
            byte[] grayValues = new byte[ndGray];
            Marshal.Copy(ptrSrc, srcValues, 0, ndSrc);
            Marshal.Copy(ptrGray, grayValues, 0, ndGray);
            
            for ( y = 0; y < height; y++)
            {
                for ( x = 0; x < width; x++)
                {
                    // Offset 3x is blue, +1 is green, +2 is red. Red 200, green 100 and blue 50
                    // give 59.8 + 58.7 + 5.7 = 124.2, which is stored as 124. The weights sum to
                    // 1, so the result never exceeds 255.
                    rgb = 3 * x;
                    //灰度转换公式是，g=r*0.299 +  g*0.587  + b*0.114，相应的地址按照xy的方法计算，最后取值为char8位。
                    grayscale = (byte)(srcValues[y * srcData.Stride + rgb + 2] * 0.299 + srcValues[y*srcData.Stride+rgb + 1] * 0.587 +
                        srcValues[y*srcData.Stride+rgb] * 0.114);
                    // The grey value goes into all three bytes of the pixel. The result is a 24bpp
                    // bitmap and not an 8-bit indexed one.
                    grayValues[y*grayData.Stride+rgb] = grayValues[y*grayData.Stride+rgb+1] = grayValues[y*grayData.Stride+rgb+2] = (byte)grayscale;//这一步相当于把 grayValues 中的数据变成灰度了
                }
            }
            // The new bytes go back into the clone's locked buffer, and UnlockBits commits them to
            // the returned bitmap.
            Marshal.Copy(grayValues, 0, ptrGray, ndGray);
            srcBitmap.UnlockBits(srcData);
            grayMap.UnlockBits(grayData);
            
            return grayMap;
        }

        /// <summary>
        /// Static buffer for the IntPtr overload of RGB24Byte, shared by all callers. It is
        /// reallocated only when the image's byte count changes.
        /// </summary>
        static byte[] srcValues = null;//参数设置成成员变量
        /// <summary>
        /// Copies the 24bpp pixel bytes, row padding included, into the static buffer and then to
        /// data_24. data_24 must hold at least Stride * height bytes. The returned array is the
        /// shared buffer, so the next call overwrites it.
        /// </summary>
        public static byte[] RGB24Byte(Bitmap srcBitmap, ref IntPtr data_24)
        {
            if (srcBitmap == null) return null;
            int width = srcBitmap.Width;
            int height = srcBitmap.Height;
            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData srcData = srcBitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            IntPtr ptrSrc = srcData.Scan0;
            // Stride already includes row padding. A 5-pixel row has 15 bytes of pixels but a
            // stride of 16, so a 5x2 image needs 32 bytes.
            int ndSrc = srcData.Stride * height;
            if ((srcValues == null) || (srcValues.Length != ndSrc)) srcValues = new byte[ndSrc];

            Marshal.Copy(ptrSrc, srcValues, 0, ndSrc);

            Marshal.Copy(srcValues, 0, data_24, ndSrc);

            srcBitmap.UnlockBits(srcData);

            return srcValues;
        }

        /// <summary>
        /// Same copy into a caller-supplied array. imgdata24 is replaced only when it is null or
        /// its length differs from Stride * height, so reusing one array each frame avoids new
        /// allocations.
        /// </summary>
        public static byte[] RGB24Byte(Bitmap srcBitmap, ref byte[] imgdata24)
        {
            int width = srcBitmap.Width;
            int height = srcBitmap.Height;
            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData srcData = srcBitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            IntPtr ptrSrc = srcData.Scan0;
            int ndSrc = srcData.Stride * height;
            if ((imgdata24 == null) || (imgdata24.Length != ndSrc)) imgdata24 = new byte[ndSrc];

            Marshal.Copy(ptrSrc, imgdata24, 0, ndSrc);

            srcBitmap.UnlockBits(srcData);
            return imgdata24;
        }

        /// <summary>
        /// 根据像素格式拿到一个像素的字节数
        /// </summary>
        /// <param name="px"></param>
        /// <returns></returns>
        private static byte BytesPerPixel(PixelFormat px)
        {
            // Byte sizes for the listed 16- and 32-bit formats and for Format24bppRgb. Every other
            // format, including the indexed ones, gives 0.
            switch (px)
            {
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                    return 2;
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return 3;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return 4;
                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
                case System.Drawing.Imaging.PixelFormat.Format16bppArgb1555:
                    return 2;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                    return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// 更低层的获取图截图，修改成只适合于 _DstWidth _DstHeight 较小时的情况截图
        /// </summary>
        /// <param name="img"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        unsafe public static Bitmap ThumbnailLow(Bitmap img, Size sz)
        {
            // Shrinks the image by copying chosen source pixels directly, without filtering or
            // blending. A null image or an empty size gives null.
            if (img == null || sz.IsEmpty) return null;

            // Each dimension is capped at the source size, so the method only shrinks or keeps the
            // size.
            if (sz.Width > img.Width) sz = new Size(img.Width, sz.Height);
            if (sz.Height > img.Height) sz = new Size(sz.Width, img.Height);

            PixelFormat originalFormat = img.PixelFormat;
            // The output is Format32bppArgb for every input format.
            PixelFormat outputFormat = PixelFormat.Format32bppArgb;
            if (originalFormat == PixelFormat.Format32bppArgb
                || originalFormat == PixelFormat.Format32bppPArgb
                || originalFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb)
                outputFormat = PixelFormat.Format32bppArgb;
            byte originalPixelSize = BytesPerPixel(originalFormat);
            byte outputPixelSize = BytesPerPixel(outputFormat);

            // 新建缩略图
            Bitmap ret = new Bitmap(sz.Width, sz.Height, outputFormat);

            // 锁定相关图片的位图数据
            BitmapData sourceData = img.LockBits(
                new Rectangle(0, 0, img.Width, img.Height),
                ImageLockMode.ReadWrite, originalFormat);
            BitmapData targetData = ret.LockBits(
                new Rectangle(0, 0, sz.Width, sz.Height),
                ImageLockMode.ReadWrite, outputFormat);

            // 设置宽度比和高度比
            float widthRatio = (float)img.Width / sz.Width;
            // The ratios are source pixels per output pixel. Going from 640 to 160 wide gives 4,
            // so columns 0, 4, 8 and so on are copied. A ratio of 4.8 picks columns 0, 5, 10, 15,
            // because each copy happens at the first x that reaches the running pointer.
            float heightRatio = (float)img.Height / sz.Height;
            float heightPointer = 0;
            float widthPointer = 0;

            // For 2-byte formats only bytes 0 and 1 are copied, so byte 2 is not touched.
            bool bitsPerPixelIn16 = (originalPixelSize == 2 || outputPixelSize == 2);

            byte* tempSource = (byte*)sourceData.Scan0;
            byte* tempTarget = (byte*)targetData.Scan0;

            // 得到图片宽度方向上的两个起始位
            int sourceWidthStep = sourceData.Stride - sourceData.Width * originalPixelSize;
            // These steps are the padding bytes at the end of each row. Adding them after a row
            // moves a pointer to the first pixel of the next row.
            int targetWidthStep = targetData.Stride - targetData.Width * outputPixelSize;
            int sourceHeight = sourceData.Height;
            int sourceWidth = sourceData.Width;
            for (int y = 0; y < sourceHeight; y++)
            {
                // A source row is copied only once y reaches heightPointer, a threshold that grows
                // by heightRatio after each copied row.
                bool transfer = (y >= heightPointer);
                widthPointer = 0;
                for (int x = 0; x < sourceWidth; x++)
                {
                    if (transfer && x >= widthPointer)
                    {
                        // 当两个高度与宽度指针满足一定条件后转移数据
                        tempTarget[0] = tempSource[0];
                        tempTarget[1] = tempSource[1];
                        if (!bitsPerPixelIn16)
                            tempTarget[2] = tempSource[2];
                        // The output is 32bpp ARGB: an alpha source keeps its alpha, any other is
                        // opaque.
                        if (outputPixelSize == 4)
                            tempTarget[3] = originalFormat == PixelFormat.Format32bppArgb ? tempSource[3] : (byte)255;

                        // 16位（包括 565和555）的像素宽度为2，32位（24位真彩色）的像素宽度为3
                        tempTarget = tempTarget + outputPixelSize;

                        // 增加缩略比率宽度
                        widthPointer += widthRatio;
                    }

                    // 增加像素，位图中的像素宽度可能是2,3,4 不同格式而不同
                    tempSource += originalPixelSize;
                }
                // The target pointer moves on only after a copied row, so skipped source rows
                // leave it where it is.
                if (transfer)
                {// 增添宽度
                    tempTarget += targetWidthStep;
                    heightPointer += heightRatio;
                }

                tempSource += sourceWidthStep;
            }

            // unlock文件
            img.UnlockBits(sourceData);
            ret.UnlockBits(targetData);

            return ret;
        }

      

        /// <summary>
        /// 将图像转换成字节数组
        /// </summary>
        /// <param name="image">图像</param>
        /// <returns>存储图像的字节数组变量</returns>
        public static byte[] ConvertBmpImageToArray(Image image, ImageFormat imgF)
        {
            // Encodes image in format imgF and returns the bytes. A null image gives null, and any
            // exception from Save reaches the caller.
            if (image == null) return null;

            MemoryStream ms = null;
            try
            {
                // ToArray returns a new array, so the bytes stay valid after the stream is
                // disposed.
                using (ms = new MemoryStream())
                {
                    image.Save(ms, imgF);
                    return ms.ToArray();
                }
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// 将字节数组变量转换成图像
        /// </summary>
        /// <param name="frameData">图像的字节数组变量</param>
        /// <returns>具体图像</returns>
        public static Bitmap GetBitmap(byte[] frameData)
        {
            // GDI+ needs the source stream open for the whole life of a bitmap made from it.
            // Copying into a second Bitmap removes that tie, so ms can be closed. Undecodable
            // bytes raise ArgumentException, which is rethrown.
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream(frameData);
                using (Bitmap decoded = new Bitmap(ms))
                    return new Bitmap(decoded);
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// 从内存流创建图像，失败时返回 null
        /// </summary>
        /// <param name="frameMs"></param>
        /// <returns></returns>
        public static Bitmap GetBitmap(MemoryStream frameMs)
        {
            // The Bitmap is built straight from frameMs, so the caller must keep that stream open
            // while the bitmap is in use. Any failure gives null.
            try
            {
                return new Bitmap(frameMs);
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// 用EmguCV方式缩略图
        /// </summary>
        /// <param name="InitBmp"></param>
        /// <param name="ThumbnailWidth"></param>
        /// <param name="ThumbnailHeight"></param>
        /// <returns></returns>
        static private object emguobj = new object();
        /// <summary>
        /// Converts the bitmap to an Emgu CV Rgba image and resizes it with bicubic interpolation
        /// to exactly the given size, whatever the aspect ratio. The intermediate image is
        /// disposed, and the caller owns the returned one. A SystemException gives null.
        /// </summary>
        static public Image<Rgba, byte> GetThumbnailImageWithEmguCV(Bitmap InitBmp, int ThumbnailWidth, int ThumbnailHeight)
        {
            Image<Rgba, byte> rgb = null;
            Image<Rgba, byte> rgb2 = null;
            // emguobj allows only one conversion and resize at a time across threads.
            lock (emguobj)
            {
                try
                {
                    // 实例化原始图像 直接用 byteImg - bitmap 通道顺序不一样
                    rgb = new Image<Rgba, byte>(InitBmp);
                    // 缩略图片（固定创建大小和位置）
                    rgb2 = rgb.Resize(ThumbnailWidth, ThumbnailHeight, Inter.Cubic);
                    rgb.Dispose();
                }
                catch (SystemException)
                {
                    return null;
                }
            }
            return rgb2;
        }

        /// <summary>
        /// Fits InitBmp inside a ThumbnailWidth by ThumbnailHeight canvas, keeping the aspect ratio
        /// and centering the image along the axis that has room left over.
        /// </summary>
        static public Bitmap GetThumbnailImage(Bitmap InitBmp, int ThumbnailWidth, int ThumbnailHeight, PixelFormat pixelFormat)
        {
            if (InitBmp == null) return null;

            int InitBmp_width = InitBmp.Width;
            int InitBmp_height = InitBmp.Height;

            int srcx = 0;//640  显示部分的原图坐标 显示部分的起始坐标，中心显示，均等给左右
            int srcy = 0;//480
            int srcw = 0;//340
            int srch = 0;//340

            float scale = 0.0f;//缩图比例
            float wscale = 0.0f;//缩略比例
            float hscale = 0.0f;//

            wscale = (float)ThumbnailWidth / InitBmp_width;
            hscale = (float)ThumbnailHeight / InitBmp_height;

            // The smaller scale wins, so the whole image fits. For 640x480 into 340x340, wscale is
            // 0.53125 and hscale is about 0.708. The image is drawn at 340x255, and srcy = (340 -
            // 255) / 2 = 42 leaves bands above and below. Equal ratios take the else branch with
            // no offset.
            if (hscale < wscale)
            {
                scale = hscale;//高度变化率小于宽度的情况下
                /*原始图片宽度 减去扩展图片宽度大的图片初始位置计算 */
                srcx = (int)((ThumbnailWidth - InitBmp_width * scale) / 2);//缩图的起始横坐标
            }
            else
            {
                scale = wscale;
                srcy = (int)((ThumbnailHeight - InitBmp_height * scale) / 2);
            }

            srcw = (int)(InitBmp_width * scale);
            srch = (int)(InitBmp_height * scale);

            Bitmap Thumbnail_Bmp = new Bitmap(ThumbnailWidth, ThumbnailHeight, pixelFormat);
            Thumbnail_Bmp.SetResolution(InitBmp.HorizontalResolution, InitBmp.VerticalResolution);

            Graphics g = Graphics.FromImage(Thumbnail_Bmp);
            // The canvas starts cleared to Color.Transparent, and the bands keep that clear color.
            g.Clear(Color.Transparent);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;//内插模式
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            try
            {
                g.DrawImage(InitBmp, new Rectangle(srcx, srcy, srcw, srch), new Rectangle(0, 0, InitBmp_width, InitBmp_height), GraphicsUnit.Pixel);
            }
            catch (SystemException)
            {
                // A failed draw prints only an empty line. The thumbnail is still returned,
                // showing just its cleared background.
                Console.WriteLine();
            }
            g.Dispose();
            return Thumbnail_Bmp;
        }

        /// <summary>
        /// 利用GDI绘制的pixels24bpp数据，pixels像素格式必须是8位标准的
        /// 将图像转换成bmp图像，pixels像素格式必须是8位标准的 bmp b文件压缩
        /// </summary>
        /// <param name="pixels24bpp"></param>
        /// <param name="W"></param>
        /// <param name="H"></param>
        public static byte[] ConvertBytesToBmpBytes(byte[] pixels24bpp, int W, int H)
        {
            // 传入像素数组时 锁定图像数据 
            GCHandle h = System.Runtime.InteropServices.GCHandle.Alloc(pixels24bpp, System.Runtime.InteropServices.GCHandleType.Pinned);
            // Row length rounded up to a multiple of 4 bytes. For W = 5, 4 * ((120 + 31) / 32) =
            // 16 bytes. pixels24bpp must hold r * H bytes in that layout, in blue, green, red
            // order.
            int r = 4 * ((24 * W + 31) / 32);
            // 核心代码 转换为图像
            Bitmap image = new Bitmap(W, H, r, PixelFormat.Format24bppRgb, h.AddrOfPinnedObject());
            // 利用流的方式存储为BMP图像
            MemoryStream stream = new MemoryStream();
            // Save writes a complete BMP file, headers included, into the stream. The pin is freed
            // only after this line, because the Bitmap reads pixels straight from the pinned
            // array.
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            h.Free();
            return stream.ToArray();
        }

        //位图转换法获取窗口程序图像
        public static Bitmap GetImageFromWindow(IntPtr hWnd, int width, int height)
        {
            // device context for window
            IntPtr hscrdc = GetWindowDC(hWnd);
            // bitmap handle
            IntPtr hbitmap = CreateCompatibleBitmap(hscrdc, width, height);
            // memory device context for window
            IntPtr hmemdc = CreateCompatibleDC(hscrdc);
            // select bitmap handle into device context
            SelectObject(hmemdc, hbitmap);

            // call to entire window
            PrintWindow(hWnd, hmemdc, 0);

            // get image from bitmap handle
            Bitmap image = Image.FromHbitmap(hbitmap);
            // Image.FromHbitmap makes its own GDI+ bitmap from the handle, so the window DC and
            // the GDI bitmap can be released here while the returned Bitmap stays usable; hscrdc
            // comes from GetWindowDC, so it is released, not deleted.
            ReleaseDC(hWnd, hscrdc);
            // delete memory device context, which releases the bitmap selected into it
            DeleteDC(hmemdc);
            // delete bitmap handle
            DeleteObject(hbitmap);
            // The returned bitmap is width by height pixels, and the caller is responsible for
            // disposing it.
            return image;
        }

    }

}
