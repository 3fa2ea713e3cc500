/*
 * Holds everything recorded for one temperature alarm: identifiers, alarm temperature limits,
 * times and flags, storage paths, infrared and visible-light bitmaps with their byte data and
 * temperature-point arrays, the visible-light alarm points, and the report's hottest and coldest
 * points. The image, byte-array and point-array setters ignore null, so once set those values
 * cannot be cleared through the property. The two time-stamp methods draw the current time onto
 * bitmaps already stored, so the matching bitmap must be assigned first, while NoCursorVLBmp
 * stamps the time as it is assigned. Alarm points and report points are copied into storage this
 * object owns rather than kept as the caller's references.
 */
using System;
using System.Drawing;
namespace ZENDENO.DataActivity
{
    public class AlarmData
    {
        private int _AlarmID;
        private string _AlarmGroupName;
        private int _DeviceID;
        private float _AlarmMaxTemper;
        private float _AlarmMinTemper;
        private int _MaxTPointX = 0;
        private int _MaxTPointY = 0;
        private int _AlarmFlag = 0;
        /// <summary>
        /// Public X coordinates of the alarm points, kept in step with _VLAlarmPoint by the
        /// VLAlarmPoint setter; the length is fixed at TemprDetecting._MAX_STACK_POINTS.
        /// </summary>
        public int[] _VLAlarmPointX = new int[TemprDetecting._MAX_STACK_POINTS];
        /// <summary>
        /// Y coordinates matching _VLAlarmPointX index by index, filled by the same setter.
        /// </summary>
        public int[] _VLAlarmPointY = new int[TemprDetecting._MAX_STACK_POINTS];
        private DateTime _AlarmTime;
        private DateTime _HandleTime;
        private int _HandleFlag;
        private string _StorePath;
        private string _RecordStorePath;
        //匹配数据
        private Measure _Measure;
        // 热成像相关数据
        private Bitmap _IRBmp;
        private byte[] _IRByte;
        private TemprPoint[] _IRTemprPoints;
        private TemprPoint[] _IRTemprPoints_LT;
        /// <summary>
        /// Font for the time stamp on the infrared image, smaller than _VLFont, which both
        /// visible-light stamps use at size 30.
        /// </summary>
        private Font _IRFont = new Font("Arial", 8.9f);
        private Font _VLFont = new Font("Arial", 30);
        // 可见光相关数据
        private Bitmap _VLBmp;
        /// <summary>
        /// Fixed-capacity buffer: the VLAlarmPoint setter overwrites its elements in place and
        /// never replaces the array, so a caller holding the array from the getter sees later
        /// updates.
        /// </summary>
        private Point[] _VLAlarmPoint=new Point[TemprDetecting._MAX_STACK_POINTS];
        /// <summary>
        /// Nothing in this class changes this count; it stays 0 unless set from outside, and the
        /// VLAlarmPoint setter does not update it.
        /// </summary>
        public int VLAlarmPointNum = 0;
        private byte[] _VLByte;
        /// <summary>
        /// Visible-light bitmap that already carries the time stamp, because the NoCursorVLBmp
        /// setter draws it before storing.
        /// </summary>
        private Bitmap _NoCursorVLBmp;
        private TemprPoint[] _VLTemprPoints;
        private TemprPoint[] _VLTemprPoints_LT;
        /// <summary>
        /// 报警报表中指定显示最高点
        /// </summary>
        private TemprPoint _MaxTemprPoint = new TemprPoint();
        /// <summary>
        /// 报警报表中指定显示最低的点
        /// </summary>
        private TemprPoint _MinTemprPoint = new TemprPoint();
        #region 公共变量

        /// <summary>
        /// Like the other scalar properties here, the setter returns early when the value is
        /// unchanged, which gives the same result as assigning it; no other work runs on a change.
        /// </summary>
        public int AlarmID //报警ID
        {
            get { return _AlarmID; }
            set
            {
                if (value == this._AlarmID) return;
                this._AlarmID = value;
            }
        }
        public string AlarmGroupName //报警组名
        {
            get { return _AlarmGroupName; }
            set
            {
                if (this._AlarmGroupName == value) return;
                this._AlarmGroupName = value;
            }
        }
        public int DeviceID //设备ID
        {
            get { return _DeviceID; }
            set
            {
                if (value == this._DeviceID) return;
                this._DeviceID = value;
            }
        }
        public float AlarmMaxTemper //报警最高温
        {
            get { return _AlarmMaxTemper; }
            set
            {
                if (value == this._AlarmMaxTemper) return;
                this._AlarmMaxTemper = value;
            }
        }
        public float AlarmMinTemper //报警最低温
        {
            get { return _AlarmMinTemper; }
            set
            {
                if (value == this._AlarmMinTemper) return;
                this._AlarmMinTemper = value;
            }
        }
        public int MaxTPointX //最高温点的X坐标（报表报警用）
        {
            get { return _MaxTPointX; }
            set
            {
                if (value == this._MaxTPointX) return;
                this._MaxTPointX = value;
            }
        }
        public int MaxTPointY //最高温点的Y坐标（报表报警用）
        {
            get { return _MaxTPointY; }
            set
            {
                if (value == this._MaxTPointY) return;
                this._MaxTPointY = value;
            }
        }
        public int AlarmFlag // （报表报警用）
        {
            get { return _AlarmFlag; }
            set
            {
                if (value == this._AlarmFlag) return;
                this._AlarmFlag = value;
            }
        }
        public DateTime AlarmTime //报警时间
        {
            get { return _AlarmTime; }
            set
            {
                if (value == this._AlarmTime) return;
                this._AlarmTime = value;
            }
        }
        public DateTime HandleTime //处理时间（报表报警用）
        {
            get { return _HandleTime; }
            set
            {
                if (value == this._HandleTime) return;
                this._HandleTime = value;
            }
        }
        public int HandleFlag //处理标志位（报表报警用）
        {
            get { return _HandleFlag; }
            set
            {
                if (value == this._HandleFlag) return;
                this._HandleFlag = value;
            }
        }

        public string StorePath //分析报警的图片保存地址
        {
            get { return _StorePath; }
            set
            {
                if (value == this._StorePath) return;
                this._StorePath = value;
            }
        }
        public string RecordStorePath //存储录象的地址
        {
            get { return _RecordStorePath; }
            set
            {
                if (value == this._RecordStorePath) return;
                this._RecordStorePath = value;
            }
        }

        #endregion
        #region 匹配数据
        /// <summary>
        /// Unlike the image setters, this one has no null check, so assigning null clears the match
        /// data.
        /// </summary>
        public Measure Measure { get { return this._Measure; } set { this._Measure = value; } }
        #endregion
        #region 温度总貌数据
        /// <summary>
        /// 在可见光图像上添加时间文字信息
        /// </summary>
        public void VLBmpOsdTime()
        {
            // Without a stored visible-light bitmap there is nothing to stamp, so the call does
            // nothing.
            if (_VLBmp == null) return;
            Graphics gp = null;
            try
            {
                // Graphics.FromImage draws straight onto the stored bitmap, so the stamp changes
                // the image that VLBmp returns.
                gp = Graphics.FromImage(_VLBmp);
            }
            catch (System.SystemException)
            {
                System.Console.WriteLine();
                // After a SystemException a garbage collection is forced and creation is tried
                // once more; if that second call throws, the exception leaves this method
                // uncaught.
                GC.Collect();
                gp = Graphics.FromImage(_VLBmp);

            }

            // The text is the current time as eight date digits, a space and HH:mm:ss, drawn in
            // red with its top-left at (20, 30); calling the method twice draws a second stamp
            // over the first.
            gp.DrawString(DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), _VLFont, Brushes.Red, 20, 30);
            gp.Dispose();
        }
        /// <summary>
        /// 在热成像图像左上角添加时间文字信息
        /// </summary>
        public void IRBmpOsdTime()
        {
            // Same steps as VLBmpOsdTime, but on the infrared bitmap with the smaller font.
            if (_IRBmp == null) return;
            Graphics gp = null;
            try
            {
                gp = Graphics.FromImage(_IRBmp);
            }
            catch (System.SystemException)
            {
                System.Console.WriteLine();
                GC.Collect();
                gp = Graphics.FromImage(_IRBmp);

            }
            // Placed at (10, 10), nearer the corner than the visible-light stamp at (20, 30).
            gp.DrawString(DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), _IRFont, Brushes.Red, 10, 10);
            gp.Dispose();
        }
        public Bitmap IRBmp
        {
            get
            {
                return _IRBmp;
            }
            set
            {
                // A null assignment is ignored and the previous bitmap stays stored; the same rule
                // holds for the other image and array setters below.
                if (value == null) return;
                _IRBmp = value;
            }
        }
        public byte[] IRByte
        {
            get
            {
                return _IRByte;
            }
            set
            {
                if (value == null) return;
                _IRByte = value;
            }
        }
        public TemprPoint[] IRTemprPoints
        {
            get
            {
                return _IRTemprPoints;
            }
            set
            {
                if (value == null) return;
                _IRTemprPoints = value;
            }
        }
        public TemprPoint[] IRTemprPoints_LT
        {
            get
            {
                return _IRTemprPoints_LT;
            }
            set
            {
                if (value == null) return;
                _IRTemprPoints_LT = value;
            }
        }
        #endregion
        #region 图像数据报警图片数据
        public Bitmap VLBmp
        {
            get
            {
                return _VLBmp;
            }
            set
            {
                if (value == null) return;
                _VLBmp = value;
            }
        }
        public Point[] VLAlarmPoint
        {
            get
            {
                return _VLAlarmPoint;
            }
            set
            {
                if (value == null) return;
                // Copies only as many points as both arrays hold: a 3-point value overwrites
                // elements 0 to 2 and leaves the rest as they were, and points past the capacity
                // are dropped.
                for (int i = 0; i < _VLAlarmPoint.Length && i < value.Length; i++)
                {
                    _VLAlarmPoint[i].X = value[i].X;
                    _VLAlarmPoint[i].Y = value[i].Y;
                    // The separate X and Y arrays get the same coordinates, so all three buffers
                    // agree at every index written.
                    _VLAlarmPointX[i] = value[i].X;
                    _VLAlarmPointY[i] = value[i].Y;

                }
            }
        }
        public byte[] VLByte
        {
            get
            {
                return _VLByte;
            }
            set
            {
                if (value == null) return;
                _VLByte = value;
            }
        }
        public Bitmap NoCursorVLBmp
        {
            get
            {
                return _NoCursorVLBmp;
            }
            set
            {
                // A null value is ignored, so no stamp is drawn and the stored bitmap is kept.
                if (value == null) return;               
                //加时间文字
                Graphics gp = null;
                try
                {
                    // The stamp is drawn on the caller's bitmap itself, not on a copy, so the
                    // caller's image also carries the time text.
                    gp = Graphics.FromImage(value);
                }
                catch (System.SystemException)
                {
                    System.Console.WriteLine();
                    GC.Collect();
                    // Same single retry after a forced garbage collection as in VLBmpOsdTime.
                    gp = Graphics.FromImage(value);

                }
                // Same text, font and position as VLBmpOsdTime, but drawn only once, at the moment
                // of assignment; reading the property does not draw again.
                gp.DrawString(DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), _VLFont, Brushes.Red, 20, 30);
                gp.Dispose();
                
                // Stored after stamping, so the kept bitmap holds the time text.
                _NoCursorVLBmp = value;
                
            }
        }
        public TemprPoint[] VLTemprPoints
        {
            get
            {
                return _VLTemprPoints;
            }
            set
            {
                if (value == null) return;
                _VLTemprPoints = value;
            }
        }
        public TemprPoint[] VLTemprPoints_LT
        {
            get
            {
                return _VLTemprPoints_LT;
            }
            set
            {
                if(value ==null) return;
                _VLTemprPoints_LT = value;
            }
        }
        #endregion
        #region 报表报警数据

        /// <summary>
        /// The setter writes each listed field of the incoming point into _MaxTemprPoint instead of
        /// assigning the incoming object; any field not listed keeps its earlier value.
        /// </summary>
        public TemprPoint MaxTemprPoint
        {
            get
            {
                return _MaxTemprPoint;
            }
            set
            {
                // The values are copied field by field into the stored point.
                _MaxTemprPoint.Pt.X = value.Pt.X;
                _MaxTemprPoint.Pt.Y = value.Pt.Y;
                _MaxTemprPoint.Temperature = value.Temperature;
                _MaxTemprPoint.ADValue = value.ADValue;
                _MaxTemprPoint.TemperatureColor = value.TemperatureColor;
                _MaxTemprPoint.CrossColor = value.CrossColor;
                _MaxTemprPoint.FontColor = value.FontColor;
                _MaxTemprPoint.FaceWidth = value.FaceWidth;
                _MaxTemprPoint.FaceHeight = value.FaceHeight;
                _MaxTemprPoint.RectFlag = value.RectFlag;
                _MaxTemprPoint.AlarmFlag = value.AlarmFlag;
            }
        }

        /// <summary>
        /// Counterpart of MaxTemprPoint for the report's coldest point; both setters copy the same
        /// eleven values.
        /// </summary>
        public TemprPoint MinTemprPoint
        {
            get
            {
                return _MinTemprPoint;
            }
            set
            {
                // The values are copied as in MaxTemprPoint.
                _MinTemprPoint.Pt.X = value.Pt.X;
                _MinTemprPoint.Pt.Y = value.Pt.Y;
                _MinTemprPoint.Temperature = value.Temperature;
                _MinTemprPoint.ADValue = value.ADValue;
                _MinTemprPoint.TemperatureColor = value.TemperatureColor;
                _MinTemprPoint.CrossColor = value.CrossColor;
                _MinTemprPoint.FontColor = value.FontColor;
                _MinTemprPoint.FaceWidth = value.FaceWidth;
                _MinTemprPoint.FaceHeight = value.FaceHeight;
                _MinTemprPoint.RectFlag = value.RectFlag;
                _MinTemprPoint.AlarmFlag = value.AlarmFlag;
            }
        }
        #endregion

    }
}
