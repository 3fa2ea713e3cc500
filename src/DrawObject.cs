/*
 * Paints measurement overlays onto a Bitmap in place: crosshairs, temperature or pointer-text
 * labels on filled boxes, and face rectangles. The constructor fixes font size, pen width and
 * crosshair geometry from the video type (VL or IR), and every Drawing overload branches on that
 * same type to choose label offsets. Each call opens a Graphics on the bitmap, builds pens and
 * brushes from the colours of the point being drawn, draws, then disposes them. Label placement
 * follows one shared rule: flip the label to the left near the right edge and below the point near
 * the top edge. The instance fields ptDraw, drawRect, rectangle and the three colours are scratch
 * values overwritten by every call, so they carry nothing from one call to the next.
 */
using ZENDENO.DataProvider;
using System;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using WPoint = System.Windows.Point;
using XPoint = System.Drawing.Point;
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Description:图像处理静态类
    /// </summary>    
    public class DrawObject: IDrawObject
    {
        /// <summary>
        /// Static GDI+ objects are created once and shared by every instance; this class never
        /// disposes them. Font32 sizes the face-box label whatever the video type.
        /// </summary>
        public static Font Font12 = new Font("Arial", 12);
        public static Font Font14 = new Font("Arial", 14);
        public static Font Font16 = new Font("Arial", 16);
        public static Font Font32 = new Font("Arial", 32);
        /// <summary>
        /// An alpha of 200 out of 255 makes BrushW and BrushWF partly see-through white, while the
        /// other brushes are fully opaque.
        /// </summary>
        public static SolidBrush BrushW = new SolidBrush(Color.FromArgb(200, Color.White));
        public static SolidBrush BrushG = new SolidBrush(Color.FromArgb(255, Color.Green));
        public static SolidBrush BrushR = new SolidBrush(Color.FromArgb(255, Color.Red));
        public static SolidBrush BrushB = new SolidBrush(Color.FromArgb(255, Color.Blue));
        public static SolidBrush BrushY = new SolidBrush(Color.FromArgb(255, Color.OrangeRed));
        public static SolidBrush BrushWF = new SolidBrush(Color.FromArgb(200, Color.White));
        public static SolidBrush BrushBL = new SolidBrush(Color.FromArgb(255, Color.Black));
        /// <summary>
        /// PenW is 2 px wide, PenL 1 px, and the coloured pens 4 px.
        /// </summary>
        public static Pen PenW = new Pen(Color.White, 2);
        public static Pen PenG = new Pen(Color.Green, 4);
        public static Pen PenY = new Pen(Color.OrangeRed, 4);
        public static Pen PenR = new Pen(Color.Red, 4);
        public static Pen PenB = new Pen(Color.Blue, 4);
        public static Pen PenL = new Pen(Color.Lime, 1);
        #region attribute
        /// <summary>
        /// Set once in the constructor and read by every Drawing overload to pick between the VL
        /// layout (15 px label gap, edge test that uses StaticVaries.VLShowWidth) and the IR layout
        /// (4 px gap, plain bitmap edge).
        /// </summary>
        private VideoType _VideoType;
        /// <summary>
        /// Set only by the constructor: 32 pt for VL, 9 pt for IR. For any other VideoType it stays
        /// null and the three sizes below stay 0.
        /// </summary>
        private Font _Font;
        private float _PenSize;
        /// <summary>
        /// Distance from the centre to where each crosshair arm starts, leaving an empty gap of
        /// twice this value around the marked point.
        /// </summary>
        private int _CrossCenterOffset;
        /// <summary>
        /// Distance from the centre to where each crosshair arm ends, so an arm is _CrossLength
        /// minus _CrossCenterOffset pixels long.
        /// </summary>
        private int _CrossLength;
        /// <summary>
        /// Scratch rectangle reused for the face box in the overload that takes isVL.
        /// </summary>
        private System.Drawing.Rectangle rectangle = new Rectangle();
        /// <summary>
        /// Scratch rectangle that receives the label box, so DrawString centres the text in exactly
        /// the area FillRectangle painted.
        /// </summary>
        private System.Drawing.RectangleF drawRect = new RectangleF();
        /// <summary>
        /// Integer copy of the point being drawn; every overload overwrites it before use.
        /// </summary>
        private XPoint ptDraw = new XPoint();
        /// <summary>
        /// The label background, text and crosshair colours of the current point, copied from a
        /// TemprPoint or set to fixed values for pointer text.
        /// </summary>
        private Color cTemperature;
        private Color cFont;
        private Color cCross;
        /// <summary>
        /// Configured in the constructor to centre text both ways inside drawRect.
        /// </summary>
        private StringFormat stringFormat = new StringFormat();
        #endregion
        /// <summary>
        /// 引入DLL库中的DeleteObject方法，该方法在gdi32.dll中
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        protected static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// 构建图像处理算法函数库
        /// </summary>
        /// <param name="type"></param>
        public DrawObject(VideoType type)
        {
            // The type is stored first because the branches below and all drawing calls compare
            // against it.
            this._VideoType = type;
            if (VideoType.VL == _VideoType)
            {
                // VL example: arms run from 6 to 36 px from the centre, drawn 5 px wide, so a 12
                // px hole is left at the point and the whole cross spans 72 px.
                _Font = new Font("Arial", 32);
                _PenSize = 5;
                _CrossCenterOffset = 6;
                _CrossLength = 36;
            }
            else if (_VideoType == VideoType.IR)
            {
                // IR example: arms run from 2 to 12 px from the centre with a 3 px pen, giving a 4
                // px hole and a 24 px span, scaled for the smaller text.
                _Font = new Font("Arial", 9);
                _PenSize = 3;
                _CrossCenterOffset = 2;
                _CrossLength = 12;
            }
            // Both alignments are centred so a string drawn into a rectangle measured from that
            // same string sits in the middle of its background box.
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
        }
        /// <summary>
        /// 矩形框
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="rect"></param>
        public void DrawingRect(Bitmap bmp, System.Drawing.Rectangle rect)
        {
            // A null bitmap is ignored rather than thrown on.
            if (null == bmp)
                return;
            // The outline is drawn by ImageTool.DrawRectangle with ImageTool.PenR; the Graphics is
            // disposed right after, and the bitmap stays owned by the caller.
            Graphics graphics = Graphics.FromImage(bmp);
            ImageTool.DrawRectangle(graphics, ImageTool.PenR, rect);
            graphics.Dispose();
        }
        /// <summary>
        /// 自定义绘图
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="mousestr"></param>
        /// <param name="pt"></param>
        public void Drawing(Bitmap bmp, string mousestr, XPoint pt)
        {
            // Draws free text next to a point, such as a pointer readout, on a white box with
            // black text. No point is skipped for negative coordinates here.
            if (null == bmp)
            {
                return;
            }
            Graphics graphics = Graphics.FromImage(bmp);
            // An empty string draws nothing; the Graphics is still created and disposed below.
            if (mousestr != "")
            {
                ptDraw.X = pt.X;
                ptDraw.Y = pt.Y;

                // Fixed colours are used here instead of per-point colours: white box, black text,
                // white crosshair.
                cTemperature = Color.White;
                #region Color
                cFont = Color.Black;
                cCross = Color.White;
                #endregion
                SolidBrush BrushTemperature = new SolidBrush(cTemperature);
                SolidBrush BrushFont = new SolidBrush(cFont);
                // The measured size of the string becomes the exact size of the background box and
                // of drawRect; the text stays inside the box because stringFormat centres it.
                float fWidth = graphics.MeasureString(mousestr, _Font).Width;
                float fHeight = graphics.MeasureString(mousestr, _Font).Height;
                // Only the VL branch draws a crosshair at the pointer. The IR branch draws the
                // label alone.
                if (VideoType.VL == _VideoType)
                {
                    Pen CrossPen = new Pen(cCross, _PenSize);
                    graphics.DrawLine(CrossPen, ptDraw.X + _CrossCenterOffset, ptDraw.Y, ptDraw.X + _CrossLength, ptDraw.Y);
                    graphics.DrawLine(CrossPen, ptDraw.X - _CrossCenterOffset, ptDraw.Y, ptDraw.X - _CrossLength, ptDraw.Y);
                    graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y + _CrossCenterOffset, ptDraw.X, ptDraw.Y + _CrossLength);
                    graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y - _CrossCenterOffset, ptDraw.X, ptDraw.Y - _CrossLength);
                    CrossPen.Dispose();
                    // Right-edge test for VL: the label flips to the left when the room to the
                    // right of the point is less than the label width, plus 15 px, plus half of
                    // the width by which the bitmap exceeds VLShowWidth. Example: with a bitmap
                    // 1920 wide and VLShowWidth 1280 the extra term is 320; for fWidth 100 the
                    // limit is 435, so X = 1500 (420 px left) flips left and X = 1400 (520 px)
                    // does not.
                    if (bmp.Width - ptDraw.X < fWidth + 15 + (bmp.Width - StaticVaries.VLShowWidth) / 2)
                    {
                        // Top-edge test: when the label would not fit above the point with its 15
                        // px gap, it goes below instead. Example: fHeight 50 gives a limit of 65,
                        // so Y = 40 puts the box top at 55, while Y = 200 puts it at 200 − 65 =
                        // 135.
                        if (ptDraw.Y < (15 + fHeight))
                        {
                            // Left-and-below case: the box's right edge ends 15 px left of the
                            // point and its top starts 15 px below it.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y + 15, fWidth, fHeight);
                            /*开新矩形*/
                            drawRect.X = ptDraw.X - 15 - fWidth;
                            drawRect.Y = ptDraw.Y + 15;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            // Left-and-above case: the box's bottom edge sits 15 px above the
                            // point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X - 15 - fWidth;
                            drawRect.Y = ptDraw.Y - (15 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                    else
                    {
                        if (ptDraw.Y < (15 + fHeight))
                        {
                            // Right-and-below case: the box starts 15 px to the right of and 15 px
                            // below the point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y + 15, fWidth, fHeight);
                            drawRect.X = ptDraw.X + 15;
                            drawRect.Y = ptDraw.Y + 15;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            // Right-and-above case: the box starts 15 px to the right and ends 15
                            // px above the point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X + 15;
                            drawRect.Y = ptDraw.Y - (15 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                }
                else if (_VideoType == VideoType.IR)
                {
                    // IR edge test uses only the bitmap width with a 4 px gap. Example: width 384
                    // and fWidth 40 flip the label left once X is above 340, since 384 − 341 = 43
                    // < 44.
                    if (bmp.Width - ptDraw.X < fWidth + 4)
                    {
                        // Same top-edge rule with a 4 px gap: below the point when Y < 4 +
                        // fHeight, otherwise above it.
                        if (ptDraw.Y < 4 + fHeight)
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y + 4, fWidth, fHeight);
                            /*开新矩形*/
                            drawRect.X = ptDraw.X - 4 - fWidth;
                            drawRect.Y = ptDraw.Y + 4;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X - 4 - fWidth;
                            drawRect.Y = ptDraw.Y - (4 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                    else
                    {
                        if (ptDraw.Y < 4 + fHeight)
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y + 4, fWidth, fHeight);
                            drawRect.X = ptDraw.X + 4;
                            drawRect.Y = ptDraw.Y + 4;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X + 4;
                            drawRect.Y = ptDraw.Y - (4 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                }
                // The per-call brushes are released here. The static brushes and pens are not
                // touched.
                BrushTemperature.Dispose();
                BrushFont.Dispose();
            }
            graphics.Dispose();

        }
        /// <summary>
        /// 自定义绘图
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="tps"></param>
        /// <param name="isVL"></param>
        public void Drawing(Bitmap bmp, TemprPoint[] tps, bool isVL)
        {
            // Draws the face rectangle and temperature label for the first TemprPoint only. Later
            // array entries are ignored, and a null or empty array or a null bitmap returns at
            // once.
            if (null == bmp || null == tps || tps.Length == 0)
                return;
            Graphics graphics = Graphics.FromImage(bmp);
            #region 绘制人脸框
            ptDraw.X = tps[0].Pt.X;
            ptDraw.Y = tps[0].Pt.Y;
            // A negative coordinate on the first point ends the call; the Graphics is disposed
            // here because the cleanup at the end of the method is skipped by this return.
            if (ptDraw.X < 0 || ptDraw.Y < 0) { graphics.Dispose(); return; }
            cTemperature = tps[0].TemperatureColor;
            cFont = tps[0].FontColor;
            cCross = tps[0].CrossColor;
            Pen CrossPen = new Pen(cCross, _PenSize);
            SolidBrush BrushFont = new SolidBrush(cFont);
            SolidBrush CrossW = new SolidBrush(cCross);
            // The temperature is formatted with one decimal and a ℃ suffix, e.g. 36.5 becomes
            // "36.5℃" and 37 becomes "37.0℃".
            string sTemperature = string.Format("{0}℃", tps[0].Temperature.ToString("F1"));
            // The label is measured with the static 32 pt font, not _Font, so its size does not
            // change with the video type here.
            float fWidth = graphics.MeasureString(sTemperature, Font32).Width;
            float fHeight = graphics.MeasureString(sTemperature, Font32).Height;
            // Only a RectFlag of 1 draws anything; otherwise the pen and brushes are created and
            // disposed with no drawing.
            if (tps[0].RectFlag == 1)
            {
                int liWidth = 0;
                int liHeight = 0;
                try
                {
                    // The box is 10 px larger than the reported face in both directions.
                    liWidth = tps[0].FaceWidth + 10;
                    liHeight = tps[0].FaceHeight + 10;
                    // Centres the label over the box. liWidth / 2 is integer division. Example:
                    // FaceWidth 101 gives liWidth 111 and 55; with fWidth 120 and X 200 the label
                    // starts at 200 + 55 − 60 = 195.
                    float fXAlignCenter = ptDraw.X + liWidth / 2 - fWidth / 2;//坐标居中
                    // The top of a label placed 5 px above the box.
                    float yPoint = ptDraw.Y - 5 - fHeight;
                    #region 绘制方框
                    // The box is anchored at the point, which is taken as its top-left corner and
                    // not its centre.
                    rectangle.X = ptDraw.X;
                    rectangle.Y = ptDraw.Y;
                    rectangle.Width = liWidth;
                    rectangle.Height = liHeight;
                    // The face box is drawn with CrossPen, i.e. in the point's CrossColor at
                    // _PenSize width.
                    graphics.DrawRectangle(CrossPen, rectangle);
                    #endregion
                    #region 绘制温度文字
                    // A point with X or Y equal to 0 still gets its box but no label, since this
                    // test is strict.
                    if (ptDraw.X > 0 && ptDraw.Y > 0)
                    {
                        // Room above: yPoint > 0 means the whole label fits above the box.
                        // Example: fHeight 48 and Y 60 give 60 − 5 − 48 = 7, so it fits; Y 50
                        // gives −3 and the label moves beside the box.
                        if (yPoint > 0)
                        {
                            // This overflow test uses the box's left edge plus the label width and
                            // not the centred position. When it fails, the label is pinned so its
                            // right edge meets VLShowWidth.
                            if (ptDraw.X + fWidth <= StaticVaries.VLShowWidth)
                            {
                                // Colours are swapped compared with the other overloads: the label
                                // background uses FontColor and the text uses CrossColor, so the
                                // text matches the box outline.
                                graphics.FillRectangle(BrushFont, fXAlignCenter, yPoint, fWidth, fHeight);
                                graphics.DrawString(sTemperature, Font32, CrossW, fXAlignCenter, yPoint);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushFont, StaticVaries.VLShowWidth - fWidth, yPoint, fWidth, fHeight);
                                graphics.DrawString(sTemperature, Font32, CrossW, StaticVaries.VLShowWidth - fWidth, yPoint);
                            }

                        }
                        else
                        {
                            // With no room above, the label goes 2 px to the right of the box,
                            // level with its top, provided that start point is left of
                            // VLShowWidth.
                            if (ptDraw.X + liWidth + 2 < StaticVaries.VLShowWidth)
                            {
                                graphics.FillRectangle(BrushFont, ptDraw.X + liWidth + 2, ptDraw.Y, fWidth, fHeight);
                                graphics.DrawString(sTemperature, Font32, CrossW, ptDraw.X + liWidth + 2, ptDraw.Y);
                            }
                            else
                            {
                                // Otherwise the label is placed against the left side of the box,
                                // ending exactly at the point's X.
                                graphics.FillRectangle(BrushFont, ptDraw.X - fWidth, ptDraw.Y, fWidth, fHeight);
                                graphics.DrawString(sTemperature, Font32, CrossW, ptDraw.X - fWidth, ptDraw.Y);
                            }
                        }
                    }

                    #endregion

                }
                catch (Exception e)
                {
                    // Any exception from the drawing calls is written to the console and
                    // swallowed, so the cleanup below still runs and the caller sees no error.
                    Console.WriteLine("人脸方框绘制失败，原因{0}", e.ToString());
                }
            }

            #endregion
            // Cleanup runs on every path that got past the early return, including when RectFlag
            // is not 1.
            CrossPen.Dispose();
            BrushFont.Dispose();
            CrossW.Dispose();
            graphics.Dispose();
        }
        /// <summary>
        /// 自定义绘
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="tps"></param>
        public void Drawing(Bitmap bmp, TemprPoint[] tps)
        {
            // Draws a crosshair and a temperature label for every TemprPoint, each in its own
            // colours, using the same edge rules as the pointer-text overload.
            if (null == bmp || null == tps || tps.Length == 0)
                return;
            Graphics graphics = Graphics.FromImage(bmp);
            // Graphics.FromImage throws instead of returning null, so this block runs whenever the
            // call gets this far.
            if (graphics != null)
            {
                #region 绘制点
                for (int i = 0; i < tps.Length; i++)
                {
                    ptDraw.X = tps[i].Pt.X;
                    ptDraw.Y = tps[i].Pt.Y;
                    #region
                    // Points with a negative X or Y are skipped one by one without stopping the
                    // loop.
                    if (ptDraw.X < 0 || ptDraw.Y < 0) continue;
                    cTemperature = tps[i].TemperatureColor;
                    cFont = tps[i].FontColor;
                    cCross = tps[i].CrossColor;
                    // A new pen and two brushes are made for each point, since colours can differ
                    // between points; each is disposed before the next one is made.
                    Pen CrossPen = new Pen(cCross, _PenSize);
                    SolidBrush BrushTemperature = new SolidBrush(cTemperature);
                    SolidBrush BrushFont = new SolidBrush(cFont);
                    #region 十字
                    // Both VL and IR get a crosshair in this overload; the four arms are drawn
                    // right, left, down and up from the centre.
                    graphics.DrawLine(CrossPen, ptDraw.X + _CrossCenterOffset, ptDraw.Y, ptDraw.X + _CrossLength, ptDraw.Y);
                    graphics.DrawLine(CrossPen, ptDraw.X - _CrossCenterOffset, ptDraw.Y, ptDraw.X - _CrossLength, ptDraw.Y);
                    graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y + _CrossCenterOffset, ptDraw.X, ptDraw.Y + _CrossLength);
                    graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y - _CrossCenterOffset, ptDraw.X, ptDraw.Y - _CrossLength);
                    CrossPen.Dispose();
                    #endregion
                    // Same "F1℃" formatting as the face label, but measured with the instance
                    // font, so IR labels are small and VL labels are large.
                    string sTemperature = string.Format("{0}℃", tps[i].Temperature.ToString("F1"));
                    float fWidth = graphics.MeasureString(sTemperature, _Font).Width;
                    float fHeight = graphics.MeasureString(sTemperature, _Font).Height;
                    if (VideoType.VL == _VideoType)
                    {
                        // VL placement as in the pointer-text overload: flip left near the right
                        // edge, allowing for half the margin outside VLShowWidth.
                        if (bmp.Width - ptDraw.X < fWidth + 15 + (bmp.Width - StaticVaries.VLShowWidth) / 2)
                        {
                            // Below the point when fewer than 15 + fHeight pixels remain above it,
                            // otherwise above.
                            if (ptDraw.Y < 15 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y + 15, fWidth, fHeight);
                                /*开新矩形*/
                                drawRect.X = ptDraw.X - 15 - fWidth;
                                drawRect.Y = ptDraw.Y + 15;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X - 15 - fWidth;
                                drawRect.Y = ptDraw.Y - (15 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                        else
                        {
                            if (ptDraw.Y < 15 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y + 15, fWidth, fHeight);
                                drawRect.X = ptDraw.X + 15;
                                drawRect.Y = ptDraw.Y + 15;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X + 15;
                                drawRect.Y = ptDraw.Y - (15 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                    }
                    else if (_VideoType == VideoType.IR)
                    {
                        // IR placement compares against the full bitmap width with a 4 px gap.
                        if (bmp.Width - ptDraw.X < fWidth + 4)
                        {
                            if (ptDraw.Y < 4 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y + 4, fWidth, fHeight);
                                /*开新矩形*/
                                drawRect.X = ptDraw.X - 4 - fWidth;
                                drawRect.Y = ptDraw.Y + 4;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X - 4 - fWidth;
                                drawRect.Y = ptDraw.Y - (4 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                        else
                        {
                            if (ptDraw.Y < 4 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y + 4, fWidth, fHeight);
                                drawRect.X = ptDraw.X + 4;
                                drawRect.Y = ptDraw.Y + 4;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X + 4;
                                drawRect.Y = ptDraw.Y - (4 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                    }
                    // Per-point brushes are released at the end of each loop pass.
                    BrushTemperature.Dispose();
                    BrushFont.Dispose();
                    #endregion
                }
                #endregion
                // The Graphics is disposed only after the loop has finished with every point.
                graphics.Dispose();
            }
        }
        /// <summary>
        /// 自定义绘图
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="tps"></param>
        public void Drawing(Bitmap bmp, TemprPoint[] tps, string mousestr, XPoint pt)
        {
            // Combines the per-point loop with a pointer-text label in one Graphics session.
            // Unlike the overload above, no point is skipped for negative coordinates, and a null
            // or empty tps array stops the pointer text from being drawn too.
            if (null == bmp || null == tps || tps.Length == 0)
                return;
            Graphics graphics = Graphics.FromImage(bmp);
            if (graphics != null)
            {
                #region 绘制点
                for (int i = 0; i < tps.Length; i++)
                {
                    ptDraw.X = tps[i].Pt.X;
                    ptDraw.Y = tps[i].Pt.Y;
                    #region 绘制文字
                    // Each point's colours replace whatever the previous pass left in these shared
                    // fields.
                    cTemperature = tps[i].TemperatureColor;
                    cFont = tps[i].FontColor;
                    cCross = tps[i].CrossColor;
                    Pen CrossPen = new Pen(cCross, _PenSize);
                    SolidBrush BrushTemperature = new SolidBrush(cTemperature);
                    SolidBrush BrushFont = new SolidBrush(cFont);
                    #region 十字
                    // The crosshair is drawn for every point, whatever its video type.
                    graphics.DrawLine(CrossPen, ptDraw.X + _CrossCenterOffset, ptDraw.Y, ptDraw.X + _CrossLength, ptDraw.Y);
                    graphics.DrawLine(CrossPen, ptDraw.X - _CrossCenterOffset, ptDraw.Y, ptDraw.X - _CrossLength, ptDraw.Y);
                    graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y + _CrossCenterOffset, ptDraw.X, ptDraw.Y + _CrossLength);
                    graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y - _CrossCenterOffset, ptDraw.X, ptDraw.Y - _CrossLength);
                    CrossPen.Dispose();
                    #endregion
                    // Temperatures use one decimal and a ℃ suffix, the same as the other per-point
                    // overloads.
                    string sTemperature = string.Format("{0}℃", tps[i].Temperature.ToString("F1"));
                    float fWidth = graphics.MeasureString(sTemperature, _Font).Width;
                    float fHeight = graphics.MeasureString(sTemperature, _Font).Height;
                    if (VideoType.VL == _VideoType)
                    {
                        // Right-edge flip for VL, using the same threshold formula as the other
                        // overloads.
                        if (bmp.Width - ptDraw.X < fWidth + 15 + (bmp.Width - StaticVaries.VLShowWidth) / 2)
                        {
                            if (ptDraw.Y < 15 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y + 15, fWidth, fHeight);
                                /*开新矩形*/
                                drawRect.X = ptDraw.X - 15 - fWidth;
                                drawRect.Y = ptDraw.Y + 15;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X - 15 - fWidth;
                                drawRect.Y = ptDraw.Y - (15 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                        else
                        {
                            if (ptDraw.Y < 15 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y + 15, fWidth, fHeight);
                                drawRect.X = ptDraw.X + 15;
                                drawRect.Y = ptDraw.Y + 15;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X + 15;
                                drawRect.Y = ptDraw.Y - (15 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                    }
                    else if (_VideoType == VideoType.IR)
                    {
                        // IR edge test with the 4 px gap, based only on the bitmap width.
                        if (bmp.Width - ptDraw.X < fWidth + 4)
                        {
                            if (ptDraw.Y < 4 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y + 4, fWidth, fHeight);
                                /*开新矩形*/
                                drawRect.X = ptDraw.X - 4 - fWidth;
                                drawRect.Y = ptDraw.Y + 4;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X - 4 - fWidth;
                                drawRect.Y = ptDraw.Y - (4 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                        else
                        {
                            if (ptDraw.Y < 4 + fHeight)
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y + 4, fWidth, fHeight);
                                drawRect.X = ptDraw.X + 4;
                                drawRect.Y = ptDraw.Y + 4;
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                            else
                            {
                                graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                                drawRect.X = ptDraw.X + 4;
                                drawRect.Y = ptDraw.Y - (4 + fHeight);
                                drawRect.Width = fWidth;
                                drawRect.Height = fHeight;
                                graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                            }
                        }
                    }
                    // Brushes for this point are released before the next pass makes new ones.
                    BrushTemperature.Dispose();
                    BrushFont.Dispose();
                    #endregion
                }
                #endregion
            }
            #region 自定义绘图
            // The pointer text is drawn after all points, so where they overlap it lies on top. An
            // empty string skips it.
            if (mousestr != "")
            {
                ptDraw.X = pt.X;
                ptDraw.Y = pt.Y;
                // Fixed white box and black text for the pointer label. The pointer gets no
                // crosshair in this overload.
                cTemperature = Color.White;
                cFont = Color.Black;
                cCross = Color.Green;
                SolidBrush BrushTemperature = new SolidBrush(cTemperature);
                SolidBrush BrushFont = new SolidBrush(cFont);
                // The pointer label is measured with the instance font, the same as the
                // temperature labels, so both use one text size.
                float fWidth = graphics.MeasureString(mousestr, _Font).Width;
                float fHeight = graphics.MeasureString(mousestr, _Font).Height;
                if (VideoType.VL == _VideoType)
                {
                    // The same four-way placement rule as for temperature labels, applied to the
                    // pointer position.
                    if (bmp.Width - ptDraw.X < fWidth + 15 + (bmp.Width - StaticVaries.VLShowWidth) / 2)
                    {
                        if (ptDraw.Y < 15 + fHeight)
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y + 15, fWidth, fHeight);
                            /*开新矩形*/
                            drawRect.X = ptDraw.X - 15 - fWidth;
                            drawRect.Y = ptDraw.Y + 15;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X - 15 - fWidth;
                            drawRect.Y = ptDraw.Y - (15 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                    else
                    {
                        if (ptDraw.Y < 15 + fHeight)
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y + 15, fWidth, fHeight);
                            drawRect.X = ptDraw.X + 15;
                            drawRect.Y = ptDraw.Y + 15;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X + 15;
                            drawRect.Y = ptDraw.Y - (15 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                }
                else if (_VideoType == VideoType.IR)
                {
                    // IR pointer label placement with the 4 px gap.
                    if (bmp.Width - ptDraw.X < fWidth + 4)
                    {
                        if (ptDraw.Y < 4 + fHeight)
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y + 4, fWidth, fHeight);
                            /*开新矩形*/
                            drawRect.X = ptDraw.X - 4 - fWidth;
                            drawRect.Y = ptDraw.Y + 4;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X - 4 - fWidth;
                            drawRect.Y = ptDraw.Y - (4 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                    else
                    {
                        if (ptDraw.Y < 4 + fHeight)
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y + 4, fWidth, fHeight);
                            drawRect.X = ptDraw.X + 4;
                            drawRect.Y = ptDraw.Y + 4;
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            drawRect.X = ptDraw.X + 4;
                            drawRect.Y = ptDraw.Y - (4 + fHeight);
                            drawRect.Width = fWidth;
                            drawRect.Height = fHeight;
                            graphics.DrawString(mousestr, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                }
                // Pointer-text brushes are released before the Graphics is disposed.
                BrushTemperature.Dispose();
                BrushFont.Dispose();
            }
            #endregion
            // A single Graphics serves both the loop and the pointer text and is disposed once
            // here.
            graphics.Dispose();
        }
        /// <summary>
        /// 自定义绘图
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="tps"></param>
        public void Drawing(Bitmap bmp, WPoint point, float maxT)
        {
            // Marks one point, usually a maximum temperature, given in WPF coordinates, with a
            // white crosshair and a label showing maxT.
            if (null == bmp)
                return;
            Graphics graphics = Graphics.FromImage(bmp);
            if (graphics != null)
            {
                #region 绘制点

                // The double coordinates are truncated toward zero by the int cast, e.g. 12.9
                // becomes 12 and −0.5 becomes 0. No negative-coordinate check follows.
                ptDraw.X = (int)point.X;
                ptDraw.Y = (int)point.Y;

                // Fixed colours, as for the pointer text: a white crosshair and box, black text.
                cTemperature = Color.White;
                cFont = Color.Black;
                cCross = Color.White;
                Pen CrossPen = new Pen(cCross, _PenSize);
                SolidBrush BrushTemperature = new SolidBrush(cTemperature);
                SolidBrush BrushFont = new SolidBrush(cFont);
                // The crosshair is drawn for both VL and IR.
                graphics.DrawLine(CrossPen, ptDraw.X + _CrossCenterOffset, ptDraw.Y, ptDraw.X + _CrossLength, ptDraw.Y);
                graphics.DrawLine(CrossPen, ptDraw.X - _CrossCenterOffset, ptDraw.Y, ptDraw.X - _CrossLength, ptDraw.Y);
                graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y + _CrossCenterOffset, ptDraw.X, ptDraw.Y + _CrossLength);
                graphics.DrawLine(CrossPen, ptDraw.X, ptDraw.Y - _CrossCenterOffset, ptDraw.X, ptDraw.Y - _CrossLength);
                // maxT is formatted with the default float format and not "F1", so 36.5 becomes
                // "36.5℃" but 37 becomes "37℃", and the text follows the current culture's decimal
                // separator.
                string sTemperature = string.Format("{0}℃", maxT);
                float fWidth = graphics.MeasureString(sTemperature, _Font).Width;
                float fHeight = graphics.MeasureString(sTemperature, _Font).Height;
                if (VideoType.VL == _VideoType)
                {
                    // The same VL right-edge flip rule as the other overloads.
                    if (bmp.Width - ptDraw.X < fWidth + 15 + (bmp.Width - StaticVaries.VLShowWidth) / 2)
                    {
                        if (ptDraw.Y < 15 + fHeight)
                        {
                            // Left-and-below case: the box's right edge is 15 px left of the point
                            // and its top 15 px below.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y + 15, fWidth, fHeight);
                            /*开新矩形*/
                            RectangleF drawRect = new RectangleF(ptDraw.X - 15 - fWidth, ptDraw.Y + 15, fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            // Left-and-above case: the box ends 15 px above the point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 15 - fWidth, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            RectangleF drawRect = new RectangleF(ptDraw.X - 15 - fWidth, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                    else
                    {
                        if (ptDraw.Y < 15 + fHeight)
                        {
                            // Right-and-below case, offset 15 px in both directions.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y + 15, fWidth, fHeight);
                            RectangleF drawRect = new RectangleF(ptDraw.X + 15, ptDraw.Y + 15, fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            // Right-and-above case: 15 px to the right, ending 15 px above the
                            // point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 15, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            RectangleF drawRect = new RectangleF(ptDraw.X + 15, ptDraw.Y - (15 + fHeight), fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                }
                else if (_VideoType == VideoType.IR)
                {
                    // IR right-edge test with the 4 px gap.
                    if (bmp.Width - ptDraw.X < fWidth + 4)
                    {
                        // IR top-edge test: below the point when fewer than 4 + fHeight pixels
                        // remain above it.
                        if (ptDraw.Y < 4 + fHeight)
                        {
                            // Left-and-below IR case: the box's right edge ends 4 px left of the
                            // point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y + 4, fWidth, fHeight);
                            /*开新矩形*/
                                                
                            RectangleF drawRect = new RectangleF(ptDraw.X - 4 - fWidth, ptDraw.Y + 4, fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            // Left-and-above IR case: the box ends 4 px above and 4 px left of the
                            // point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X - 4 - fWidth, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            RectangleF drawRect = new RectangleF(ptDraw.X - 4 - fWidth, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                    else
                    {
                        if (ptDraw.Y < 4 + fHeight)
                        {
                            // Right-and-below IR case, offset 4 px in both directions.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y + 4, fWidth, fHeight);
                            RectangleF drawRect = new RectangleF(ptDraw.X + 4, ptDraw.Y + 4, fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                        else
                        {
                            // Right-and-above IR case: 4 px to the right, ending 4 px above the
                            // point.
                            graphics.FillRectangle(BrushTemperature, ptDraw.X + 4, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            RectangleF drawRect = new RectangleF(ptDraw.X + 4, ptDraw.Y - (4 + fHeight), fWidth, fHeight);
                            graphics.DrawString(sTemperature, _Font, BrushFont, drawRect, stringFormat);
                        }
                    }
                }
                #endregion
                // The pen and brushes are disposed inside the block where they were created, and
                // then the Graphics after it.
                CrossPen.Dispose();
                BrushTemperature.Dispose();
                BrushFont.Dispose();
            }
            graphics.Dispose();
        }

    }
}
