/*
 * Turns each infrared Y16 frame from one detector into temperatures, alarm regions and on-screen
 * cursors. ProcessFrame copies the detector's frame and derives a black-body offset: the set
 * black-body temperature minus the one measured at black_x/black_y. It then converts the alarm
 * thresholds into AD limits, flags pixels that fall in the high or low band while tracking the
 * hottest and coldest pixels and per-face maxima, grows the flagged pixels into connected regions,
 * and builds the TemprPoint cursors that FillBack, the UDP reports and other callers read.
 * Displayed temperatures go through ModifyTemperature (a table or a manual offset) and then get
 * tempreCorrect added, so the alarm setters map their thresholds back into the uncorrected scale.
 * The per-pixel flag arrays, the region arrays and the offset are shared between these steps, so
 * they must run in ProcessFrame's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static ZENDENO.DataActivity.IMeasureSDK;
using ZENDENO.DataProvider.AccessLayer.LocalConfig;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZENDENO.Serial;


namespace ZENDENO.DataActivity
{
    public class TemprDetecting
    {
        /// <summary>
        /// Native region growing, used only for the low-temperature regions. It takes the frame and
        /// the low-temperature flag buffer as raw pointers and returns the centroid, the extreme
        /// point, the pixel count and the AD sum through its ref arguments.
        /// </summary>
        [DllImport("GDMeasureSDK.dll", EntryPoint = "RegionGrow")]
        public static extern void RegionGrow(IntPtr pImage, [In, Out]ref PointEx ptSeed, [In, Out]ref PointEx ptCentroid,
                                      [In, Out]ref TemprPoint IrMaxTempInArea, [In, Out]ref int iAreaObjectNum, [In, Out]ref int iAreaSumAd,
				                      IntPtr pHighTempMark);

        /// <summary>
        /// Edge margins for every scan here. A pixel is used only when Y16Width - x &gt; 3 and
        /// Y16Height - y &gt; 2, so with a width of 384 the columns 381 to 383 are skipped, and the
        /// last two rows are skipped too.
        /// </summary>
        private const int _DIXWIDTH = 3;
        private const int _DIXHEIGHT = 2;
        /// <summary>
        /// Capacity of both region arrays and of VLAlarmPoint. The region scans stop adding once a
        /// count reaches it.
        /// </summary>
        public const short _MAX_STACK_POINTS = 100;
        /// <summary>
        /// Converts between AD and temperature. Several methods reassign its ADArray, so any
        /// frame-based lookup reads whichever frame was assigned most recently.
        /// </summary>
        Measure _IMeasure = new Measure();
        private IIRDetector _IRDetector;
        /// <summary>
        /// The eight neighbour offsets as {dx, dy}, going round the pixel from the upper-left.
        /// RegionGrowY16 uses them for 8-connected growth.
        /// </summary>
        private static int[][] DIR = new int[][]{ new int[]{-1,-1}, new int[]{0,-1},
                                            new int[]{1,-1}, new int[]{1,0},
                                            new int[]{1,1}, new int[]{0, 1},
                                            new int[]{-1, 1}, new int[]{-1, 0} };

        public bool balckbodyinitflag = true;

        #region 成员变量
        public Measure IMeasure
        {
            get { return _IMeasure; }
        }


        /// <summary>
        /// Regions found in the current frame, held in slots 0 to _HighTemprAreaNum - 1.
        /// GetFrameHighAlarmArea writes into the same array and counts them with
        /// _HighTemprAreaNumEX.
        /// </summary>
        private TemprLinkedArea[] _HighTLinkedArea = new TemprLinkedArea[_MAX_STACK_POINTS];
        /// <summary>
        /// Number of valid slots in _HighTemprAreaNum. It is reset to 0 at the start of each
        /// GetFrameAlarmArea pass, and SetTemperatureDetectingPoints can also set it to 1 or 0.
        /// </summary>
        public int _HighTemprAreaNum;  
        /// <summary>
        /// Per-pixel state, indexed y * Y16Width + x: 0 means outside the band, 1 means inside the
        /// high band, and 5 means already absorbed by a grown region. FillBack paints the values 2
        /// to 4.
        /// </summary>
        public byte[] _HighTFlagArray;         
        /// <summary>
        /// Low-temperature counterpart of _HighTLinkedArea, filled by the native RegionGrow path in
        /// GetFrameAlarmArea.
        /// </summary>
        private TemprLinkedArea[] _arrLowTemprArea = new TemprLinkedArea[_MAX_STACK_POINTS];
        public int _LowTAreaNum;
        public int _LowTemprAreaNum;
        /// <summary>
        /// Per-pixel low-band flags, with the same meaning as _HighTFlagArray. They are cleared
        /// every frame in GetMaxAndMinTemp.
        /// </summary>
        public byte[] _arrLowTemprFlag;
        /// <summary>
        /// Nonzero entries mark pixels that the max/min scan, the face scans and the alarm flagging
        /// all skip. A low region whose centroid lands on a pixel with value 1 is dropped.
        /// </summary>
        private byte[] _ShieldAreaFlagArray;
        private TemprTable _TTable;
        /// <summary>
        /// Compared by exact string in ModifyTemperature: "Auto" uses the table, "Manual" uses the
        /// manual offset, and any other value leaves temperatures unchanged.
        /// </summary>
        private String _ModifyType = "Auto";
        /// <summary>
        /// Thresholds come in pairs. The m_ field keeps the value as set and is what the getter
        /// returns. The underscore field is what detection compares against: it has tempreCorrect
        /// removed and, for the high set, is mapped back through the table as well.
        /// </summary>
        private float _AlarmLowTempr = 37.5f;
        private float m_AlarmLowTempr = 37.5f;
        private float _AlarmLowTempr_LT = 37.5f;
        private float m_AlarmLowTempr_LT = 37.5f;
        private float _AlarmTwoTempr;
        private float m_AlarmTwoTempr;
        private float _AlarmTwoTempr_LT;
        private float m_AlarmTwoTempr_LT;
        private float _AlarmThreeTempr;
        private float m_AlarmThreeTempr;
        private float _AlarmThreeTempr_LT;
        private float m_AlarmThreeTempr_LT;
        private float _AlarmHighTempr = 40.0f;
        private float m_AlarmHighTempr = 40.0f;
        private float _AlarmHighTempr_LT = 40.0f;
        private float m_AlarmHighTempr_LT = 40.0f;
        /// <summary>
        /// Alarm thresholds expressed in AD units. RefreshAlarmAD fills them each frame so that
        /// GetMaxAndMinTemp can flag pixels by comparing integers.
        /// </summary>
        private short _AlarmHighAD;
        private short _AlarmLowAD;
        private short _LowTemprAlarmHighAD;
        private short _LowTemprAlarmLowAD;
        /// <summary>
        /// Stable hottest and coldest pixels. GetMaxAndMinTemp replaces them only on every second
        /// frame, and their Temperature holds the converted value plus the offset, before table
        /// correction.
        /// </summary>
        private TemprPoint _MaxTemprPoint;        
        private TemprPoint _MinTemprPoint;
        /// <summary>
        /// Minimum pixel count a grown region needs before it is kept.
        /// </summary>
        private int _HighTemprRegionMinNum = 1;
        private int _LowTemprRegionMinNum = 0;
        private bool _IsOpenAlarm = false;
        private bool _IsOpenAlarm_LT = false;
        private bool _IsOpenFill = false;
        private bool _IsOpenFill_LT = false;
        private Color _Color1;
        private Color _Color1_LT;
        private Color _Color2;
        private Color _Color2_LT;
        private Color _Color3;
        private Color _Color3_LT;
        /// <summary>
        /// Maximum number of high-alarm cursors put into _TemprPoints.
        /// </summary>
        private int _AlarmTargetNum = 3;
        private int _AlarmTargetNum_LT = 3;
        /// <summary>
        /// Cursors rebuilt on every frame by SetTemperatureDetectingPoints. Each holds a position,
        /// an AD value, a corrected temperature, colours and an alarm flag.
        /// </summary>
        private TemprPoint[] _TemprPoints;
        private TemprPoint[] _TemprPoints_LT;
        /// <summary>
        /// Alpha used for the cursor's temperature colour. The setter caps it at 255.
        /// </summary>
        private int _TemprCursorAlpha = 80;
        private int _TemprCursorAlpha_LT = 80;
        /// <summary>
        /// Constant added after ModifyTemperature to every temperature this class reports. The
        /// alarm setters subtract it before mapping their thresholds.
        /// </summary>
        private float tempreCorrect = 0f;
        /// <summary>
        /// Channel for the status and alarm messages. It is only settable, and every send checks it
        /// for null.
        /// </summary>
        private UDPSerial _UDPBelrariaSerial;
        #endregion
        public float TempreCorrect
        {
            get
            {
                return tempreCorrect;
            }
            set
            {
                tempreCorrect = value;
            }
        }

        public UDPSerial UDPBelrariaSerial
        {
            set
            {
                _UDPBelrariaSerial = value;
            }
        }



        #region 成员属性
        /// <summary>
        /// The setter copies into the existing buffer rather than replacing it, copying up to the
        /// shorter length. Extra input is dropped, a short input leaves the tail unchanged, and
        /// null is ignored.
        /// </summary>
        public byte[] ShieldAreaFlagArray
        {
            get
            {
                return _ShieldAreaFlagArray;
            }
            set
            {
                if (value == null)
                    return;
                Byte[] srcArray = value;
                Array.Copy(srcArray, _ShieldAreaFlagArray, Math.Min(srcArray.Length, _ShieldAreaFlagArray.Length));
            }
        }
        /// <summary>
        /// Each read re-fetches the table from the device configuration and caches it in _TTable,
        /// which ModifyTemperature uses. A value set here lasts only until the next read.
        /// </summary>
        public TemprTable TTable
        {
            get
            {
                return _TTable = _IRDetector.device.LocalDeviceConfig.TemperTable;
            }
            set
            {
                _TTable = value;
            }
        }        
        public String ModifyType
        {
            get
            {
                return _ModifyType;
            }
            set
            {
                _ModifyType = value;
            }
        }
        public float AlarmLowTempr
        {
            get
            {
                return m_AlarmLowTempr;
            }
            set
            {
                // Keeps the displayed value, then finds the uncorrected threshold. For example,
                // with 37.5 set and a correction of 0.3, srcT is 37.2. The reverse table lookup
                // gives a start value, and the loop raises it in 0.1 steps until the forward
                // lookup reaches at least 37.2. A pixel at the threshold therefore never displays
                // below 37.5.
                m_AlarmLowTempr = value;
                float srcT = value - tempreCorrect;
                _AlarmLowTempr = ModifyTemperature(srcT, false);
                float forsrcT = ModifyTemperature(_AlarmLowTempr, true);
                while (forsrcT < srcT)
                {
                    _AlarmLowTempr += 0.1f;
                    forsrcT = ModifyTemperature(_AlarmLowTempr, true);
                }

            }
        }
        public float AlarmLowTempr_LT
        {
            get
            {
                return m_AlarmLowTempr_LT;
            }
            set
            {
                // The low-temperature thresholds skip the table mapping: only tempreCorrect is
                // removed. A value of 20.0 with a correction of 0.3 is stored as 19.7.
                m_AlarmLowTempr_LT = value;
                _AlarmLowTempr_LT = value - tempreCorrect;
            }
        }
        public float AlarmTwoTempr
        {
            get
            {
                return m_AlarmTwoTempr;
            }
            set
            {
                // Same mapping as AlarmLowTempr: remove the correction, look up in reverse, then
                // step up by 0.1 until the forward lookup reaches srcT.
                m_AlarmTwoTempr = value;
                float srcT = value - tempreCorrect;
                _AlarmTwoTempr = ModifyTemperature(srcT, false);
                float forsrcT = ModifyTemperature(_AlarmTwoTempr, true);
                while (forsrcT < srcT)
                {
                    _AlarmTwoTempr += 0.1f;
                    forsrcT = ModifyTemperature(_AlarmTwoTempr, true);
                }

            }
        }
        public float AlarmTwoTempr_LT
        {
            get
            {
                return m_AlarmTwoTempr_LT;
            }
            set
            {
                // Only the correction is removed, as for the other _LT thresholds.
                m_AlarmTwoTempr_LT = value;
                _AlarmTwoTempr_LT = value - tempreCorrect;
            }
        }
        public float AlarmThreeTempr
        {
            get
            {
                return m_AlarmThreeTempr;
            }
            set
            {
                // Same reverse mapping and 0.1 step-up as AlarmLowTempr.
                m_AlarmThreeTempr = value;
                float srcT = value - tempreCorrect;
                _AlarmThreeTempr = ModifyTemperature(srcT, false);
                float forsrcT = ModifyTemperature(_AlarmThreeTempr, true);
                while (forsrcT < srcT)
                {
                    _AlarmThreeTempr += 0.1f;
                    forsrcT = ModifyTemperature(_AlarmThreeTempr, true);
                }

            }
        }
        public float AlarmThreeTempr_LT
        {
            get
            {
                return m_AlarmThreeTempr_LT;
            }
            set
            {
                // Only the correction is removed.
                m_AlarmThreeTempr_LT = value;
                _AlarmThreeTempr_LT = value - tempreCorrect;
            }
        }
        public float AlarmHighTempr
        {
            get
            {
                return m_AlarmHighTempr;
            }
            set
            {
                // The upper bound of the high band, mapped like AlarmLowTempr. RefreshAlarmAD
                // turns it into _AlarmHighAD.
                m_AlarmHighTempr = value;
                float srcT = value - tempreCorrect;
                _AlarmHighTempr = ModifyTemperature(srcT, false);
                float forsrcT = ModifyTemperature(_AlarmHighTempr, true);
                while (forsrcT < srcT)
                {
                    _AlarmHighTempr += 0.1f;
                    forsrcT = ModifyTemperature(_AlarmHighTempr, true);
                }

            }
        }
        public float AlarmHighTempr_LT
        {
            get
            {
                return m_AlarmHighTempr_LT;
            }
            set
            {
                // The upper bound of the low band, with only the correction removed.
                m_AlarmHighTempr_LT = value;
                _AlarmHighTempr_LT = value - tempreCorrect;
            }
        }

        
        /// <summary>
        /// Bit field: 1 for a high alarm and 2 for a low alarm, so both give 3. In face mode a high
        /// alarm also counts when any pixel was flagged, even if no region was grown.
        /// </summary>
        public int AlarmFlag
        {
            get 
            {
                // The high test uses the device's _IsStartFace flag, while IsExistHighTemprArea
                // tests _IsStartIRFace.
                int alarmFlag = 0;
                if ((_HighTemprAreaNum > 0) || (_IRDetector.device._IsStartFace && isexistHighAlarmPoint))
                    alarmFlag += 1;
                if (_LowTemprAreaNum > 0)
                    alarmFlag += 2;
                return alarmFlag;            
            }
        }
        public TemprPoint MaxTemprPoint
        {
            get
            {
                return _MaxTemprPoint;
            }
            set
            {
                _MaxTemprPoint = value;
            }
        }
        public TemprPoint MinTemprPoint
        {
            get
            {
                return _MinTemprPoint;
            }
            set
            {
                _MinTemprPoint = value;
            }
        }
        public int HighTemprRegionMinNum
        {
            get
            {
                return _HighTemprRegionMinNum;
            }
            set
            {
                _HighTemprRegionMinNum = value;
            }
        }
        public int LowTemprRegionMinNum
        {
            get
            {
                return _LowTemprRegionMinNum;
            }
            set
            {
                _LowTemprRegionMinNum = value;
            }
        }
        public Color Color1
        {
            get
            {
                return _Color1;
            }
            set
            {
                _Color1 = value;
            }
        }
        public Color Color1_LT
        {
            get
            {
                return _Color1_LT;
            }
            set
            {
                _Color1_LT = value;
            }
        }
        public Color Color2
        {
            get
            {
                return _Color2;
            }
            set
            {
                _Color2 = value;
            }
        }
        public Color Color2_LT
        {
            get
            {
                return _Color2_LT;
            }
            set
            {
                _Color2_LT = value;
            }
        }
        public Color Color3
        {
            get
            {
                return _Color3;
            }
            set
            {
                _Color3 = value;
            }
        }
        public Color Color3_LT
        {
            get
            {
                return _Color3_LT;
            }
            set
            {
                _Color3_LT = value;
            }
        }
        public bool IsOpenAlarm
        {
            get
            {
                return _IsOpenAlarm;
            }
            set
            {
                _IsOpenAlarm = value;
            }
        }
        public bool IsOpenAlarm_LT
        {
            get
            {
                return _IsOpenAlarm_LT;
            }
            set
            {
                _IsOpenAlarm_LT = value;
            }
        }
        public bool IsOpenFill
        {
            get
            {
                return _IsOpenFill;
            }
            set
            {
                _IsOpenFill = value;
            }
        }
        public bool IsOpenFill_LT
        {
            get
            {
                return _IsOpenFill_LT;
            }
            set
            {
                _IsOpenFill_LT = value;
            }
        }
        /// <summary>
        /// True when regions exist, or when IR face mode is on and GetMaxAndMinTemp saw any pixel
        /// in the high band.
        /// </summary>
        public bool IsExistHighTemprArea
        {
            get
            {
                return (_HighTemprAreaNum > 0) || (_IRDetector.device._IsStartIRFace && isexistHighAlarmPoint);
            }
        }
        public bool IsExistLowTemprArea
        {
            get
            {
                return _LowTemprAreaNum > 0;
            }
        }
        public int AlarmTargetNum
        {
            get
            {
                return _AlarmTargetNum;
            }
            set
            {
                _AlarmTargetNum = value;
            }
        }
        public int AlarmTargetNum_LT
        {
            get
            {
                return _AlarmTargetNum_LT;
            }
            set
            {
                _AlarmTargetNum_LT = value;
            }
        }
        public int TemprCursorAlpha
        {
            get
            {
                return _TemprCursorAlpha;
            }
            set
            {
                // Only the upper bound is clamped. A negative value is stored as given.
                _TemprCursorAlpha = (value > 255) ? 255 : value;
            }
        }
        public int TemprCursorAlpha_LT
        {
            get
            {
                return _TemprCursorAlpha_LT;
            }
            set
            {
                _TemprCursorAlpha_LT = (value > 255) ? 255 : value;
            }
        }
        /// <summary>
        /// Replaced by a new array on every frame, so a caller holding an old reference keeps that
        /// frame's cursors.
        /// </summary>
        public TemprPoint[] TemprPoints
        {
            get
            {
                return _TemprPoints;
            }
            set
            {
                _TemprPoints = value;
            }
        }
        /// <summary>
        /// Read-only. CleanLowTemprDetectingPoints zeroes its entries in place instead of replacing
        /// it.
        /// </summary>
        public TemprPoint[] TemprPoints_LT
        {
            get
            {
                return _TemprPoints_LT;
            }
        }
        #endregion



        #region 构造函数
        /// <summary>
        /// With a null detector the constructor returns early and leaves the flag buffers null.
        /// Each buffer is sized ImgWidth * ImgHeight, one byte per pixel.
        /// </summary>
        public TemprDetecting(IIRDetector irDetector) 
        {
            if (irDetector == null)
                return;
            this._IRDetector = irDetector;
            this._TTable = irDetector.device.LocalDeviceConfig.TemperTable;
            this._HighTFlagArray = new byte[_IRDetector.ImgWidth*_IRDetector.ImgHeight];
            this._arrLowTemprFlag = new byte[_IRDetector.ImgWidth * _IRDetector.ImgHeight];
            this._ShieldAreaFlagArray = new byte[_IRDetector.ImgWidth * _IRDetector.ImgHeight];
        }
        #endregion

        /// <summary>
        /// 32767 means no black-body reading has been taken yet. setblackBodyY16Array checks for it
        /// before applying its 600-AD jump limit.
        /// </summary>
        public short blackBodyY16 = 32767;


        /// <summary>
        /// Pixel sampled as the black body. GetBlackTempreWithAFrameY16 sets it to the centre of
        /// the configured rectangle when both values are 0.
        /// </summary>
        public short black_x = 0;
        public short black_y = 0;
        /// <summary>
        /// Black-body temperature measured on the latest frame, from the 3x3 mean AD at
        /// black_x/black_y.
        /// </summary>
        public float blacktemp_fact = 0f;
        /// <summary>
        /// Counts consecutive frames in which the black-body reading moved by 0.2 or more.
        /// </summary>
        private int _BlackTErrorNum = 0;

        /// <summary>
        /// Reading from the previous frame. A value of 0 makes the next GetBlackTempre accept the
        /// new offset unconditionally.
        /// </summary>
        public float last_blacktemp_fact = 0f;
        /// <summary>
        /// Offset added to every converted temperature in this class: the set black-body
        /// temperature minus the measured one.
        /// </summary>
        public float blacktempdiff_fact = 0f;
        float blacktempdiff_fact1 = 0f;
        float blacktempdiff_fact2 = 0f;

        /// <summary>
        /// Counterpart of the offset for frames passed in directly, used only by
        /// GetRectAreaTempreWithAFrame.
        /// </summary>
        public float last_blacktemp_fact_WithAFRame = 0f;
        public float blacktempdiff_fact_WithAFRame = 0f;
        float blacktempdiff_fact1_WithAFRame = 0f;
        float blacktempdiff_fact2_WithAFRame = 0f;

        /// <summary>
        /// Black-body position seen on the previous call, used to detect a move. GetBlackTempre and
        /// GetBlackTempreWithAFrameY16 both update it.
        /// </summary>
        private int _black_x = 0;
        private int _black_y = 0;
        /// <summary>
        /// Scratch values filled by StartSave for the debug log line.
        /// </summary>
        Point point1 = new Point();
        Point point2 = new Point();
        Point point3 = new Point();       
        KeyValuePair<short, float> tmp1 = new KeyValuePair<short, float>(0, 0f);
        KeyValuePair<short, float> tmp2 = new KeyValuePair<short, float>(0, 0f);
        KeyValuePair<short, float> tmp3 = new KeyValuePair<short, float>(0, 0f);
        String str = null;
        String diretory = "";
        String path = "";
        /// <summary>
        /// Set true by StartSave. Until then, GetBlackTempre logs on every frame while debug-point
        /// mode is on.
        /// </summary>
        public bool isSave = false;
        /// <summary>
        /// Last filter index for which the device configuration was reloaded. -1 forces a check on
        /// the first frame.
        /// </summary>
        public int currentfilter = -1;
        /// <summary>
        /// Updates the black-body offset from the private frame copy. It returns true when the new
        /// offset was accepted and false when the reading jumped and the old offset was kept. In
        /// shutter mode the offset is 0.
        /// </summary>
        public bool GetBlackTempre()
        {

            if (_IMeasure.MeasureType == TMeasureType.MeasureThrShutter)
            {
                blacktempdiff_fact = 0f;
                return true;
            }
            bool isChangeandisBlackTemperOk = false;

            // A moved black-body point, or no previous reading, means the jump test below cannot
            // apply, so this frame's reading is accepted as it is.
            if (!(_black_x == black_x && _black_y == black_y) || last_blacktemp_fact == 0)
            {
                isChangeandisBlackTemperOk = true;
            }
            _black_x = black_x;
            _black_y = black_y;



            // The previous reading is saved before the new one is taken, so that the jump size can
            // be measured.
            last_blacktemp_fact = blacktemp_fact;

            
            // Uses the 3x3 mean from getAD, which damps single-pixel noise at the black-body
            // point.
            short blackAD = getAD(_MeasureData, black_x, black_y);
            blacktemp_fact = _IMeasure.ADValueToTempr(blackAD); //获取黑体ad值


            // Counts consecutive large moves. For example, changes of 0.3 and then 0.25 reach a
            // count of 2, but a change of 0.1 between them resets the count to 0.
            float blackTChange = blacktemp_fact - last_blacktemp_fact;
            if (Math.Abs(blackTChange) >= 0.2)
            {
                _BlackTErrorNum++;
            }
            else
            {
                _BlackTErrorNum = 0;
            }
            // After two large moves in a row, a #BLACKBODY notice tagged with this device's
            // channel is sent and the count starts again.
            if (_BlackTErrorNum >= 2 && _UDPBelrariaSerial != null)
            {
                string msg = "#BLACKBODY";
                msg += "#CHANNEL<" + _IRDetector.device.DevID;
                _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
                _BlackTErrorNum = 0;
            }

            // The difference between the two offsets equals the change in the measured reading.
            // With BlackBodyT at 35.0, last 34.6 and now 34.7, the offsets are 0.4 and 0.3 and
            // their difference is 0.1, so 0.3 is used. A jump to 36.0 gives 1.4 and is rejected.
            blacktempdiff_fact2 = IMeasure.BlackBodyT - last_blacktemp_fact;
            blacktempdiff_fact1 = IMeasure.BlackBodyT - blacktemp_fact;
            // A non-short-circuit OR, which has the same result here because both sides are plain
            // bools.
            if (Math.Abs(blacktempdiff_fact2 - blacktempdiff_fact1) < 1 | isChangeandisBlackTemperOk)
            {
                blacktempdiff_fact = blacktempdiff_fact1;
                // With debug-point mode on, a log line is written at most about once per second,
                // and on the first frame before isSave is set.
                if (_IRDetector.device.DebugPointModeIsOpen)
                {
                    if ((DateTime.Now - ceshirizhiTime).TotalSeconds >= 1 || !isSave)
                        StartSave();
                }


                return true;
            }
            else
            {
                if (_IRDetector.device.DebugPointModeIsOpen)
                {
                    if ((DateTime.Now - ceshirizhiTime).TotalSeconds >= 1 || !isSave)
                        StartSave();
                }
                return false;
            }


        }

        /// <summary>
        /// Computes blacktempdiff_fact_WithAFRame from a frame passed in, without touching the main
        /// offset or the jump counter. It returns false after computing it;
        /// ProcessFrameWithAFrameY16 ignores the return value.
        /// </summary>
        public bool GetBlackTempreWithAFrameY16(short[] y16)
        {
            if (y16 == null)
                return false;
            if (_IMeasure.MeasureType == TMeasureType.MeasureThrShutter)
            {
                blacktempdiff_fact_WithAFRame = 0f;
                return true;
            }

            bool isChangeandisBlackTemperOk = false;
            
            // A black-body position of (0,0) is treated as unset and is replaced by the centre of
            // the configured black-body rectangle.
            if (black_x == 0 && black_y == 0)
            {
                ImgRect blackRect = new ImgRect();
                blackRect.left = _IRDetector.device._LocalDevConfig.MeasurePara.BlackBody.Left;
                blackRect.top = _IRDetector.device._LocalDevConfig.MeasurePara.BlackBody.Top;
                blackRect.right = _IRDetector.device._LocalDevConfig.MeasurePara.BlackBody.Right;
                blackRect.bottom = _IRDetector.device._LocalDevConfig.MeasurePara.BlackBody.Bottom;
                if (_IRDetector != null)
                {
                    // Integer centre. For example, left 10 and right 21 give x = 15.
                    black_x = (short)((blackRect.left + blackRect.right) / 2);
                    black_y = (short)((blackRect.top + blackRect.bottom) / 2);
                    _IRDetector.TD.IMeasure.BlackBodyRectArea = blackRect;

                }
            }

            // Leaves _IMeasure reading this frame, which later lookups will use.
            _IMeasure.ADArray = y16;

            // Updates _black_x/_black_y, which GetBlackTempre also uses to detect a moved point.
            if (!(_black_x == black_x && _black_y == black_y) || last_blacktemp_fact == 0)
            {
                isChangeandisBlackTemperOk = true;
            }
            _black_x = black_x;
            _black_y = black_y;

                        
            short blackAD = getAD(y16, black_x, black_y);
            // A local variable that hides the field, so blacktemp_fact and last_blacktemp_fact
            // keep their values from the main path.
            float blacktemp_fact = _IMeasure.ADValueToTempr(blackAD); //获取黑体ad值

            blacktempdiff_fact_WithAFRame = IMeasure.BlackBodyT - blacktemp_fact;

            return false;
        }

        /// <summary>
        /// Returns the AD at (x, y), averaged with its eight neighbours when all of them exist. It
        /// returns 0 for a null frame or a point outside the Y16 size.
        /// </summary>
        private short getAD(short[] y16, int nHighX, int nHighY)
        {
            if (y16 == null || nHighX < 0 || nHighY < 0 || nHighX >= StaticVaries.Y16Width || nHighY >= StaticVaries.Y16Height)
            {
                return 0;
            }
            int mid_value = y16[nHighY * StaticVaries.Y16Width + nHighX];
            // Border pixels lack some neighbours, so they return their own value without
            // averaging.
            if (nHighX != 0 && nHighX != StaticVaries.Y16Width - 1 && nHighY != 0 && nHighY != StaticVaries.Y16Height - 1)
            {
                mid_value += y16[nHighY * StaticVaries.Y16Width + nHighX - 1] + y16[nHighY * StaticVaries.Y16Width + nHighX + 1];
                mid_value += y16[(nHighY - 1) * StaticVaries.Y16Width + nHighX] + y16[(nHighY - 1) * StaticVaries.Y16Width + nHighX - 1] + y16[(nHighY - 1) * StaticVaries.Y16Width + nHighX + 1];
                mid_value += y16[(nHighY + 1) * StaticVaries.Y16Width + nHighX] + y16[(nHighY + 1) * StaticVaries.Y16Width + nHighX - 1] + y16[(nHighY + 1) * StaticVaries.Y16Width + nHighX + 1];
                // The sum is kept in an int so nine shorts cannot overflow. Integer division
                // truncates: a centre of 1000 with eight neighbours of 1010 gives 9080 / 9 = 1008.
                return (short)(mid_value / 9);
            }

            return (short)mid_value;
        }

        /// <summary>
        /// Time of the last debug log write, which GetBlackTempre uses for its one-second spacing.
        /// </summary>
        DateTime ceshirizhiTime;

        StreamWriter _FS;
        /// <summary>
        /// Appends one tab-separated line: the time, then for each of the three configured debug
        /// points its position, corrected temperature and AD, then the black-body point, its
        /// measured and set temperatures, the offset, its AD and the environment temperature.
        /// </summary>
        public void StartSave()
        {
            ceshirizhiTime = DateTime.Now;
            isSave = true;
            // isSave was set just above, so this block runs on every call.
            if (isSave)
            {
                point1.X = _IRDetector.device.LocalDeviceConfig.TemprDebugPoint.Point1.X;
                point1.Y = _IRDetector.device.LocalDeviceConfig.TemprDebugPoint.Point1.Y;
                point2.X = _IRDetector.device.LocalDeviceConfig.TemprDebugPoint.Point2.X;
                point2.Y = _IRDetector.device.LocalDeviceConfig.TemprDebugPoint.Point2.Y;
                point3.X = _IRDetector.device.LocalDeviceConfig.TemprDebugPoint.Point3.X;
                point3.Y = _IRDetector.device.LocalDeviceConfig.TemprDebugPoint.Point3.Y;
                tmp1 = _IRDetector.TD.GetTemperature((short)point1.X, (short)point1.Y);
                tmp2 = _IRDetector.TD.GetTemperature((short)point2.X, (short)point2.Y);
                tmp3 = _IRDetector.TD.GetTemperature((short)point3.X, (short)point3.Y);

                String t1 = String.Format("{0}℃", tmp1.Value.ToString("F1"));
                String t2 = String.Format("{0}℃", tmp2.Value.ToString("F1"));
                String t3 = String.Format("{0}℃", tmp3.Value.ToString("F1"));
                String t4 = String.Format("{0}℃", _IRDetector.EnvironmentT.ToString("F1"));

                // The AD values are read from the detector's live frame with a fixed row width of
                // 384, not from the frame copy.
                String ad1 = String.Format("{0}", _IRDetector.MeasureData[point1.Y * 384 + point1.X].ToString("F1"));
                String ad2 = String.Format("{0}", _IRDetector.MeasureData[point2.Y * 384 + point2.X].ToString("F1"));
                String ad3 = String.Format("{0}", _IRDetector.MeasureData[point3.Y * 384 + point3.X].ToString("F1"));
                String ad4 = String.Format("{0}", _IRDetector.MeasureData[black_y * 384 + black_x].ToString("F1"));

                str = String.Format("{0}\t:({1}\t,{2}\t),{3}\t,{4}\t;({5},{6})\t,{7}\t,{8}\t;({9},{10})\t,{11}\t,{12}\t;({13},{14})\t,{15}℃\t,{16}℃\t,{17}\t,{18}\t;{19}\t;",
                (DateTime.Now).ToString(@"yyyy-MM-dd HHmmss"),
                point1.X, point1.Y, t1, ad1,
                 point2.X, point2.Y, t2, ad2,
                 point3.X, point3.Y, t3, ad3,
                 black_x, black_y, blacktemp_fact, IMeasure.BlackBodyT, blacktempdiff_fact, ad4, t4);
                // Each device ID has its own folder.
                if (_IRDetector.device.DevID == 1)
                {
                    diretory = @"E:\log\1";
                }
                else if (_IRDetector.device.DevID == 2)
                {
                    diretory = @"E:\log\2";
                }
                else
                {
                    diretory = @"E:\log\" + _IRDetector.device.DevID;
                }

                // The directory is created outside the try block, so a failure here reaches the
                // caller.
                if (!Directory.Exists(diretory))
                {
                    Directory.CreateDirectory(diretory);
                }
                // One file per device folder per day. The date in the name starts a new file each
                // day.
                path = string.Format(diretory + @"\{0}.txt", DateTime.Now.ToString(@"yyyy-MM-dd"));
                try
                {
                    // Opened in append mode. Disposal closes the file even though Close is also
                    // called.
                    using (_FS = new StreamWriter(path, true))
                    {
                        _FS.WriteLine(str);
                        _FS.Flush();
                        _FS.Close();
                    }
                    str = null;
                }
                catch (Exception ex)
                {
                    // Write failures are only printed, and str keeps the unwritten line.
                    System.Console.WriteLine(ex.ToString());
                }
            }

        }




        /// <summary>
        /// Points _IMeasure at the frame copy and records the black-body AD. Once a reading exists,
        /// a frame is taken only if the black-body AD moved by less than 600 from the stored value.
        /// </summary>
        private void setblackBodyY16Array(IIRDetector detector)
        {
            // The index uses a fixed row width of 384. An out-of-range index skips the black-body
            // checks and just assigns the frame.
            int index = (detector.TD.black_y * 384 + detector.TD.black_x);
            if (index >= _MeasureData.Length || index < 0)
            {
                detector.TD.IMeasure.ADArray = _MeasureData;
                return;
            }
            short cvalue = detector.MeasureData[detector.TD.black_y * 384 + detector.TD.black_x];
            // For example, stored 8000 and now 8500 gives a difference of -500, which is accepted
            // and stored. Now 8700 gives -700, so ADArray and the stored value stay unchanged.
            if (detector.TD.blackBodyY16 != 32767)
            {
                short MeasureDatatemp = (short)(detector.TD.blackBodyY16 - cvalue);
                if (Math.Abs(MeasureDatatemp) < 600)
                {
                    detector.TD.IMeasure.ADArray = _MeasureData;
                    detector.TD.blackBodyY16 = cvalue;
                }
            }
            else
            {
                detector.TD.IMeasure.ADArray = _MeasureData;
                detector.TD.blackBodyY16 = cvalue;
            }
        }

        /// <summary>
        /// Per-frame setup for frames passed in directly. It mirrors the first part of ProcessFrame
        /// but only refreshes the separate black-body offset.
        /// </summary>
        public void ProcessFrameWithAFrameY16(short[] y16)
        {
            if (_IRDetector == null || y16 == null || _IMeasure == null)
                return;

            // The device configuration is reloaded only when the filter changes to 1 or 2. Any
            // other value leaves currentfilter unchanged, so the comparison repeats on each frame.
            if (_IRDetector.CurrFilter != currentfilter)
            {
                if (_IRDetector.CurrFilter == 1 || _IRDetector.CurrFilter == 2)
                {
                    if (_IRDetector.device != null)
                    {
                        currentfilter = _IRDetector.CurrFilter;
                        _IRDetector.device.UpdateDeviceConfig();
                    }
                }
            }


            _IMeasure.ADArray = y16;
            if (TMeasureType.MeasureThrShutter == _IMeasure.MeasureType)
            {
                // The shutter temperature is kept in tenths. For example, 25.34 becomes 253, and
                // it is written only when it differs.
                if (_IMeasure.CurShutterBaseT != (short)(_IRDetector.ShutterT * 10))
                {
                    _IMeasure.CurShutterBaseT = (short)(_IRDetector.ShutterT * 10);
                }
            }
            // Must come after ADArray is set, because the conversion reads that frame.
            GetBlackTempreWithAFrameY16(y16);


        }

        /// <summary>
        /// Private copy of the detector frame, allocated once at the length of the first frame.
        /// </summary>
        private short[] _MeasureData = null;
        /// <summary>
        /// Lets RefreshAlarmAD skip frames until the conversion curve is loaded. After the first
        /// pass that check is not repeated.
        /// </summary>
        private bool IsFirst = true;
        #region 报警判断

        /// <summary>
        /// Main per-frame pipeline. Order matters: offset, then AD thresholds, then pixel flags and
        /// extremes, then regions, then cursors, then UDP replies. Each step reads what the
        /// previous one wrote.
        /// </summary>
        public void ProcessFrame()
        {
            if (_IRDetector == null || _IRDetector.MeasureData == null || _IMeasure == null)
                return;

            if (_IRDetector.CurrFilter != currentfilter)
            {
                if (_IRDetector.CurrFilter == 1 || _IRDetector.CurrFilter == 2)
                {
                    if (_IRDetector.device != null)
                    {
                        currentfilter = _IRDetector.CurrFilter;
                        _IRDetector.device.UpdateDeviceConfig();
                    }
                }
            }

            // Copying under the detector's lock gives every later step one consistent frame while
            // the detector writes the next one.
            if (_MeasureData == null)
                _MeasureData = new short[_IRDetector.MeasureData.Length];
            lock (_IRDetector.Y16FrameDataObj)
            {
                Array.Copy(_IRDetector.MeasureData, _MeasureData, _IRDetector.MeasureData.Length);
            }
            try
            {
                

                // The frame copy becomes the conversion source, which GetBlackTempre and
                // GetTemperature rely on.
                _IMeasure.ADArray = _MeasureData;
                if (TMeasureType.MeasureThrShutter == _IMeasure.MeasureType)
                {                   
                    if (_IMeasure.CurShutterBaseT != (short)(_IRDetector.ShutterT * 10))
                    {
                        _IMeasure.CurShutterBaseT = (short)(_IRDetector.ShutterT * 10);                        
                    }
                }
                // Must run before RefreshAlarmAD, which converts the thresholds using the offset
                // computed here.
                GetBlackTempre();
                // Converts the thresholds into AD limits, which GetMaxAndMinTemp compares against
                // each pixel.
                RefreshAlarmAD();
                try
                {
                    // The device's face detection runs only when a face correction pass is
                    // pending. GetMaxAndMinTemp clears that request at its end.
                    if (_IRDetector.device.isTempCorrectFace)
                        _IRDetector.device.FaceTempDetect();
                    // The inner catch keeps a failure here from skipping region growth and cursor
                    // building.
                    GetMaxAndMinTemp(_MeasureData);
                }
                catch (SystemException ue)
                {
                    System.Console.WriteLine(ue.ToString());
                }
             
                // Grows regions from the flags that GetMaxAndMinTemp has just written.
                GetFrameAlarmArea(_MeasureData);
                SetTemperatureDetectingPoints();
                // With the low alarm off, the low cursors are zeroed in place rather than rebuilt.
                if (IsOpenAlarm_LT)                  
                    SetLowTemprDetectingPoints();
                else
                    CleanLowTemprDetectingPoints();

            }
            catch (SystemException uu)
            {
               System.Console.WriteLine(uu.ToString());
            }
            
            // Outside the try block, so pending UDP requests are answered even when processing
            // failed.
            SendUDPBelrariaSerialCmd();
            
        }

        /// <summary>
        /// Returns the corrected temperature of the hottest unshielded, non-edge pixel inside the
        /// face, read from the detector's live frame. A hottest pixel at (0,0) cannot be told apart
        /// from no pixel found, and both return 0.
        /// </summary>
        public float GetRectAreaTempre(FaceRect faceRect)
        {
            if (_ShieldAreaFlagArray == null)
                return 0f;
           
            int x = 0;
            short highad = -32767;
            int iHighX = 0;
            int iHighY = 0;

            // The loop runs over the whole frame. isInFaceArea picks the pixels that count, and
            // strict > keeps the first of equal maxima in row order.
            for (int i = 0; i < _IRDetector.MeasureData.Length; i++)
            {
                if (_ShieldAreaFlagArray[i] == 0)
                {
                     int x1 = i % StaticVaries.Y16Width;
                     int y = i / StaticVaries.Y16Width;

                    if (!(StaticVaries.Y16Width - x1 <= _DIXWIDTH) && (StaticVaries.Y16Height - y > _DIXHEIGHT))
                    {
                        if (_IRDetector.device.isInFaceArea(x1, y, faceRect))
                        {
                            if (_IRDetector.MeasureData[i] > highad) 
                            {
                                highad = _IRDetector.MeasureData[i];
                                iHighX = x1;
                                iHighY = y;
                            }
                        }
                    }                     
                }
            }

            // GetTemperature applies the offset, the table and tempreCorrect, and re-checks the
            // bounds.
            if (iHighX != 0 || iHighY != 0)
                return GetTemperature((short)iHighX, (short)iHighY).Value;
            else
                return 0f;
        }

        /// <summary>
        /// Same search as the first overload, but it also reports the position, the smoothed AD and
        /// the temperature before table correction.
        /// </summary>
        public float GetRectAreaTempre(FaceRect faceRect,ref short highad,ref float fTempShell,ref int highx, ref int highy)
        {
            if (_ShieldAreaFlagArray == null)
                return 0f;

            short maxADValue = -32767;
            int iHighX = 0;
            int iHighY = 0;
            int x1 = 0;
            int y = 0;
            // The outputs are zeroed first, so a face with no pixels reports (0,0).
            highx = 0;
            highy = 0;

            

            for (int i = 0; i < _IRDetector.MeasureData.Length; i++)
            {
                if (_ShieldAreaFlagArray[i] == 0)
                {
                    x1 = i % StaticVaries.Y16Width;
                    y = i / StaticVaries.Y16Width;

                    if (!(StaticVaries.Y16Width - x1 <= _DIXWIDTH) && (StaticVaries.Y16Height - y > _DIXHEIGHT))
                    {
                        if (_IRDetector.device.isInFaceArea(x1, y, faceRect))
                        {
                            if (_IRDetector.MeasureData[i] > maxADValue)
                            {
                                maxADValue = _IRDetector.MeasureData[i];
                                highx = iHighX = x1;
                                highy = iHighY = y;
                            }
                        }
                    }
                }
            }
            #region bak

            // Reached only when the hottest pixel is not at (0,0).
            if (iHighX != 0 || iHighY != 0)
            {
                highx = iHighX;
                highy = iHighY;
                // highad is the 3x3 mean at the peak, while the temperature uses the raw peak AD.
                highad = getAD(_IRDetector.MeasureData, highx, highy);
                // fTempShell is the converted temperature plus the offset, before table correction
                // and tempreCorrect.
                float tempre = IMeasure.ADValueToTempr(maxADValue) + blacktempdiff_fact;
                fTempShell = tempre;
                // Same scale as GetTemperature: table or manual correction first, then
                // tempreCorrect.
                return ModifyTemperature(tempre, true) + tempreCorrect; ;
            }
            else
                return 0f;
            #endregion
        }

        /// <summary>
        /// Variant without position output. highad is the raw peak AD here, not the 3x3 mean.
        /// </summary>
        public float GetRectAreaTempre(FaceRect faceRect, ref short highad, ref float fTempShell)
        {
            if (_ShieldAreaFlagArray == null)
                return 0f;

            short maxADValue = -32767;
            int iHighX = 0;
            int iHighY = 0;
            int x1=0;
            int y=0;

            for (int i = 0; i < _IRDetector.MeasureData.Length; i++)
            {
                if (_ShieldAreaFlagArray[i] == 0)
                {
                    x1 = i % StaticVaries.Y16Width;
                    y = i / StaticVaries.Y16Width;

                    if (!(StaticVaries.Y16Width - x1 <= _DIXWIDTH) && (StaticVaries.Y16Height - y > _DIXHEIGHT))
                    {
                        if (_IRDetector.device.isInFaceArea(x1, y, faceRect))
                        {
                            if (_IRDetector.MeasureData[i] > maxADValue)
                            {
                                maxADValue = _IRDetector.MeasureData[i];
                                iHighX = x1;
                                iHighY = y;
                            }
                        }
                    }                    
                }
            }
            #region bak
            if (iHighX != 0 || iHighY != 0)
            {
                highad = maxADValue;
                // Reads through _IMeasure, so the result depends on whichever frame ADArray was
                // last set to. Only the offset is added.
                fTempShell = _IMeasure.GetTemperature((short)iHighX, (short)iHighY) + blacktempdiff_fact; 
                return GetTemperature((short)iHighX, (short)iHighY).Value;
            }
            else
                return 0f;
            #endregion
        }

        /// <summary>
        /// Finds the face's peak in a given frame. It uses the offset from
        /// GetBlackTempreWithAFrameY16 and ignores the shield mask.
        /// </summary>
        public float GetRectAreaTempreWithAFrame(short[] y16, FaceRect faceRect, ref short highad, ref float fTempShell, ref int highx, ref int highy)
        {
            if (_ShieldAreaFlagArray == null)
                return 0f;
            // Rejects frames shorter than the Y16 size, so the indexing below stays inside the
            // frame.
            if (y16 == null || y16.Length < StaticVaries.Y16Width * StaticVaries.Y16Height)
                return 0f;         

            short maxADValue = -32767;
            int iHighX = 0;
            int iHighY = 0;
            int x = 0;
            int y = 0;
                       
            for (int i = 0; i < y16.Length; i++)
            {                
                x = i % StaticVaries.Y16Width;
                y = i / StaticVaries.Y16Width;
                if (!(StaticVaries.Y16Width - x <= _DIXWIDTH) && (StaticVaries.Y16Height - y > _DIXHEIGHT))
                {
                    if (_IRDetector.device.isInFaceArea(x, y, faceRect))
                    {
                        if (y16[i] > maxADValue)
                        {
                            maxADValue = y16[i];
                            iHighX = x;
                            iHighY = y;
                        }
                    }
                }
            }
            if (iHighX != 0 || iHighY != 0)
            {
                // 3x3 mean at the peak, from the given frame.
                highad = getAD(y16, iHighX, iHighY);
                // Leaves _IMeasure reading this frame after the call.
                _IMeasure.ADArray = y16;
                float tempre = _IMeasure.ADValueToTempr(maxADValue) + blacktempdiff_fact_WithAFRame;
                fTempShell = tempre;
                highx = iHighX;
                highy = iHighY;
                return ModifyTemperature(tempre, true) + tempreCorrect; ;
            }
            else
                return 0f;
        }

        /// <summary>
        /// Converts the temperature thresholds into AD limits for pixel flagging. A pixel alarms
        /// when its converted temperature plus the offset lies in the band, so the offset is
        /// subtracted before converting.
        /// </summary>
        public void RefreshAlarmAD()
        {
            // Until the conversion curve exists, the method returns without converting. The first
            // pass that gets past this check turns it off for good.
            if (IsFirst)
            {
                if (_IMeasure == null || _IMeasure.CurveData == null)
                    return;
            }
            IsFirst = false;

            // For example, a low threshold of 37.0 with an offset of 0.4 uses the AD for 36.6.
            float deltaBlackBody = blacktempdiff_fact;
            _AlarmLowAD = _IMeasure.TempratureToAD((_AlarmLowTempr - deltaBlackBody));
            _AlarmHighAD = _IMeasure.TempratureToAD((_AlarmHighTempr - deltaBlackBody));

            // The low-band AD limits are refreshed only while the low alarm is on. Otherwise they
            // keep their last values.
            if (_IsOpenAlarm_LT)
            {
                
                _LowTemprAlarmHighAD = _IMeasure.TempratureToAD(_AlarmHighTempr_LT - deltaBlackBody);
                _LowTemprAlarmLowAD = _IMeasure.TempratureToAD(_AlarmLowTempr_LT - deltaBlackBody);              
            }
        }

        //更改为公有字段，使得只要进入到此方法，即可刷新测温参数
        public KeyValuePair<short, float> GetTemperature(short ptX, short ptY)
        {
            // Returns the AD and the corrected temperature at a point. Points outside the detector
            // image return (0, 0).
            if (_IRDetector == null || _IMeasure == null
                    || ptX < 0 || ptY < 0 || ptX >= _IRDetector.ImgWidth || ptY >= _IRDetector.ImgHeight
                    )
                return new KeyValuePair<short, float>(0, 0);

            // Switches the conversion source back to the private frame copy, which other methods
            // may have changed.
            _IMeasure.ADArray = _MeasureData;
            if (_IMeasure.ADArray == null)
            {
                return new KeyValuePair<short, float>(0, 0);
            }
            else
            {
                if (ptX < 0 || ptY < 0)
                {
                    return new KeyValuePair<short, float>(0, 0);
                }
                else
                {

                    // The offset is added before the table, because the table works on the
                    // black-body-corrected scale. For example, 36.2 measured with an offset of 0.3
                    // looks up 36.5, and tempreCorrect is added afterwards.
                    float TempFrom = _IMeasure.GetTemperature(ptX, ptY) + blacktempdiff_fact;
                    // The key comes from the detector's live frame, using ImgWidth as the row
                    // width.
                    return new KeyValuePair<short, float>(_IRDetector.MeasureData[ptY * _IRDetector.ImgWidth + ptX], ModifyTemperature(TempFrom, true) + tempreCorrect);
                }
            }
        }
        /// <summary>
        /// Rebuilds _TemprPoints for the current frame. With the alarm off it holds only the
        /// hottest pixel. With regions found it holds up to AlarmTargetNum region cursors.
        /// Otherwise it holds the hottest pixel, marked as alarming when it falls inside the band.
        /// </summary>
        private void SetTemperatureDetectingPoints()
        {
            // With the alarm off, the region count is also forced to 0, so AlarmFlag reports no
            // high alarm.
            if (!IsOpenAlarm)
            {
                _HighTemprAreaNum = 0;
                _TemprPoints = new TemprPoint[1];
                _TemprPoints[0].ADValue = _MaxTemprPoint.ADValue;
                _TemprPoints[0].Pt = _MaxTemprPoint.Pt;
                _TemprPoints[0].Temperature = ModifyTemperature(_MaxTemprPoint.Temperature, true) + tempreCorrect;
                _TemprPoints[0].TemperatureColor = Color.FromArgb(_TemprCursorAlpha, Color.Blue);
                _TemprPoints[0].CrossColor = System.Drawing.Color.Blue;
                _TemprPoints[0].FontColor = Color.White;
                _TemprPoints[0].AlarmFlag = 0;
                return;
            }
            // For example, 5 regions with a limit of 3 give three cursors, and 2 regions give two.
            if (_HighTemprAreaNum > 0)
            {
                int nNum = 0;
                if (_HighTemprAreaNum < _AlarmTargetNum)
                {
                    nNum = _HighTemprAreaNum;
                   
                }
                else
                    nNum = _AlarmTargetNum;
                _TemprPoints = new TemprPoint[nNum];
                for (int i = 0; i < _TemprPoints.Length; i++)
                {
                    // Cursors sit at the region centroids in the order of the sorted region array,
                    // and show the mean temperature, which GetFrameAlarmArea may have raised to
                    // the threshold.
                    _TemprPoints[i].Pt = _HighTLinkedArea[i].ptCentroidImg;
                    _TemprPoints[i].Temperature = ModifyTemperature(_HighTLinkedArea[i].MeanTemp, true) + tempreCorrect;
                    _TemprPoints[i].ADValue = _HighTLinkedArea[i].MeanAD;                  
                    _TemprPoints[i].TemperatureColor = Color.FromArgb(_TemprCursorAlpha, Color.Blue);
                    _TemprPoints[i].CrossColor = System.Drawing.Color.Blue;
                    _TemprPoints[i].FontColor = Color.White;
                    _TemprPoints[i].AlarmFlag = 1;
                }
            }
            else
            {
                // Without regions, the stable hottest pixel becomes the only cursor.
                _TemprPoints = new TemprPoint[1];
                _TemprPoints[0].ADValue = _MaxTemprPoint.ADValue;
                _TemprPoints[0].Pt = _MaxTemprPoint.Pt;
                _TemprPoints[0].Temperature = ModifyTemperature(_MaxTemprPoint.Temperature, true) + tempreCorrect;
                _TemprPoints[0].FontColor = Color.White;

                // Both values are on the uncorrected scale, with the bounds excluded. A hottest
                // pixel inside the band sets the count to 1, so AlarmFlag and IsExistHighTemprArea
                // report an alarm.
                if (_MaxTemprPoint.Temperature > _AlarmLowTempr &&
                        _MaxTemprPoint.Temperature < _AlarmHighTempr)
                {
                    _HighTemprAreaNum = 1;  
                    _TemprPoints[0].TemperatureColor = Color.FromArgb(_TemprCursorAlpha, Color.Blue);
                    _TemprPoints[0].CrossColor = System.Drawing.Color.Blue;
                    _TemprPoints[0].AlarmFlag = 1;
                }
                else
                {
                    _TemprPoints[0].TemperatureColor = Color.FromArgb(_TemprCursorAlpha, Color.Blue);
                    _TemprPoints[0].CrossColor = System.Drawing.Color.Blue;
                    _TemprPoints[0].AlarmFlag = 0;
                }
            }
        }
        /// <summary>
        /// Low-band counterpart of SetTemperatureDetectingPoints, working from _MinTemprPoint and
        /// _arrLowTemprArea with green cursors. ProcessFrame calls it only while the low alarm is
        /// on.
        /// </summary>
        private void SetLowTemprDetectingPoints()
        {
            if (!IsOpenAlarm_LT)
            {
                _LowTemprAreaNum = 0;
                _TemprPoints_LT = new TemprPoint[1];                
                _TemprPoints_LT[0].ADValue = _MinTemprPoint.ADValue;
                _TemprPoints_LT[0].Pt = _MinTemprPoint.Pt;
                _TemprPoints_LT[0].Temperature = ModifyTemperature(_MinTemprPoint.Temperature, true) + tempreCorrect;
                _TemprPoints_LT[0].TemperatureColor = Color.FromArgb(_TemprCursorAlpha_LT, Color.Green);
                _TemprPoints_LT[0].CrossColor = System.Drawing.Color.Green;
                _TemprPoints_LT[0].FontColor = Color.White;
                _TemprPoints_LT[0].AlarmFlag = 0;
                return;
            }
            // The number of cursors is the smaller of the region count and AlarmTargetNum_LT.
            if (_LowTemprAreaNum > 0)
            {
                int nNum = 0;
                if (_LowTemprAreaNum < _AlarmTargetNum_LT)
                {
                    nNum = _LowTemprAreaNum;                    
                }
                else
                    nNum = _AlarmTargetNum_LT;

                _TemprPoints_LT = new TemprPoint[nNum];
                for (int i = 0; i < _TemprPoints_LT.Length; i++)
                {
                    _TemprPoints_LT[i].Pt = _arrLowTemprArea[i].ptLowCentroidImg;
                    _TemprPoints_LT[i].Temperature = ModifyTemperature(_arrLowTemprArea[i].MeanTemp, true) + tempreCorrect;
                    _TemprPoints_LT[i].ADValue = _arrLowTemprArea[i].MeanAD;
                    _TemprPoints_LT[i].TemperatureColor = Color.FromArgb(_TemprCursorAlpha_LT, Color.Green);
                    _TemprPoints_LT[i].CrossColor = System.Drawing.Color.Green;
                    _TemprPoints_LT[i].FontColor = Color.White;
                    _TemprPoints_LT[i].AlarmFlag = 1;
                }
            }
            else
            {
                _TemprPoints_LT = new TemprPoint[1];
                _TemprPoints_LT[0].ADValue = _MinTemprPoint.ADValue;
                _TemprPoints_LT[0].Pt = _MinTemprPoint.Pt;
                _TemprPoints_LT[0].Temperature = ModifyTemperature(_MinTemprPoint.Temperature, true) + tempreCorrect;
                _TemprPoints_LT[0].FontColor = Color.White;

                // Here the bounds have only tempreCorrect removed. A coldest pixel strictly inside
                // them sets the low count to 1.
                if (_MinTemprPoint.Temperature > _AlarmLowTempr_LT &&
                        _MinTemprPoint.Temperature < _AlarmHighTempr_LT)
                {
                    _LowTemprAreaNum = 1;
                    _TemprPoints_LT[0].TemperatureColor = Color.FromArgb(_TemprCursorAlpha_LT, Color.Green);
                    _TemprPoints_LT[0].CrossColor = System.Drawing.Color.Green;
                    _TemprPoints_LT[0].AlarmFlag = 1;
                }
                else
                {
                    _TemprPoints_LT[0].TemperatureColor = Color.FromArgb(_TemprCursorAlpha_LT, Color.Green);
                    _TemprPoints_LT[0].CrossColor = System.Drawing.Color.Green;
                    _TemprPoints_LT[0].AlarmFlag = 0;
                }
            }
        }
        /// <summary>
        /// Zeroes every cursor but keeps the array length, so readers see default points instead of
        /// null.
        /// </summary>
        private void CleanLowTemprDetectingPoints()
        {
            if (_TemprPoints_LT != null && _TemprPoints_LT.Length != 0)
            {
                Array.Clear(_TemprPoints_LT, 0, _TemprPoints_LT.Length);
            }
        }

        /// <summary>
        /// Paints alarm pixels into the detector's bitmap in place. Flags 2, 3 and 4 pick the
        /// first, second or third colour of each band, and alpha is left untouched.
        /// </summary>
        public void FillBack()
        {
            if (_IRDetector.BmpFrameData == null)
                return;  
          
            Bitmap bit = _IRDetector.BmpFrameData;  
            int width = bit.Width;
            int height = bit.Height;

            Rectangle rect = new Rectangle(0, 0, width, height);
            rect.X = 0;
            rect.Y = 0;
            rect.Width = width;
            rect.Height = height;

            // Locked as 32-bit ARGB, so each pixel takes 4 bytes in B, G, R, A order within its
            // row.
            System.Drawing.Imaging.BitmapData bitmapData = bit.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr ptr = bitmapData.Scan0;
            Color color = Color.Empty;
            // The loop runs over Y16 coordinates and writes the bitmap pixel at the same (x, y).
            for (int i = 0; i < StaticVaries.Y16Width * StaticVaries.Y16Height; i++)
            {
                int nWidth = i % StaticVaries.Y16Width;
                int nHeight = i / StaticVaries.Y16Width;
                // Only the values 2 to 4 are painted. Flags 1 and 5 from detection are left as
                // they are.
                if (IsOpenAlarm && IsOpenFill)
                {
                    if (_HighTFlagArray[i] == 2)
                    {
                        color = _Color1;
                        unsafe
                        {
                            byte* pY16 = (byte*)ptr;
                            // The byte offset is row * Stride + 4 * column. For example, x = 10
                            // and y = 2 with a stride of 1536 give 3112 for blue.
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 0] = color.B;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 1] = color.G;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 2] = color.R;
                        }
                    }
                    else if (_HighTFlagArray[i] == 3)
                    {
                        color = _Color2;
                        unsafe
                        {
                            byte* pY16 = (byte*)ptr;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 0] = color.B;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 1] = color.G;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 2] = color.R;
                        }
                    }
                    else if (_HighTFlagArray[i] == 4)
                    {
                        color = _Color3;
                        unsafe
                        {
                            byte* pY16 = (byte*)ptr;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 0] = color.B;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 1] = color.G;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 2] = color.R;
                        }
                    }
                }

                // Runs after the high band, so a pixel flagged in both arrays ends up with the
                // low-band colour.
                if (IsOpenAlarm_LT && IsOpenFill_LT)
                {
                    if (_arrLowTemprFlag[i] == 2)
                    {
                        color = _Color1_LT;
                        unsafe
                        {
                            byte* pY16 = (byte*)ptr;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 0] = color.B;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 1] = color.G;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 2] = color.R;
                        }
                    }
                    else if (_arrLowTemprFlag[i] == 3)
                    {
                        color = _Color2_LT;
                        unsafe
                        {
                            byte* pY16 = (byte*)ptr;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 0] = color.B;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 1] = color.G;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 2] = color.R;
                        }
                    }
                    else if (_arrLowTemprFlag[i] == 4)
                    {
                        color = _Color3_LT;
                        unsafe
                        {
                            byte* pY16 = (byte*)ptr;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 0] = color.B;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 1] = color.G;
                            pY16[nHeight * bitmapData.Stride + 4 * nWidth + 2] = color.R;
                        }
                    }
                }
            }

            bit.UnlockBits(bitmapData);
        }
        /// <summary>
        /// Counts frames modulo 2 in GetMaxAndMinTemp, which refreshes the stable extremes only
        /// when it is 0.
        /// </summary>
        private Rectangle rectFillBack = new Rectangle(0, 0, 0, 0);
        private int interval = 0;


        #endregion

        /// <summary>
        /// Faces gathered by AddMeasureFaceRECT.
        /// </summary>
        public List<RECTTempr> FD_RectTempreList = new List<RECTTempr>();

        /// <summary>
        /// Faces measured in GetMaxAndMinTemp during a face correction pass. SetMeasureFaceRECT
        /// replaces it.
        /// </summary>
        public List<RECTTempr> TD_RectTempreList = new List<RECTTempr>();

        /// <summary>
        /// Rebuilt on each correction pass from the faces whose temperature lies outside the
        /// AlarmLowTempr–AlarmHighTempr band. It feeds the averaging.
        /// </summary>
        public List<RECTTempr> AlarmFaceRectTempreList = new List<RECTTempr>();
        /// <summary>
        /// 存储当前报警人脸参数
        /// </summary>
        public class RECTTempr : IComparable
        {
            /// <summary>
            /// Face rectangle in IR image coordinates, which isInFaceArea tests against.
            /// </summary>
            public FaceRect irface;
            public FaceRect vlface;
            /// <summary>
            /// Peak AD found in the face. It starts at -32767, and each correction pass resets it
            /// to short.MinValue.
            /// </summary>
            public short highAD;
            /// <summary>
            /// Corrected temperature at the peak pixel, as GetTemperature returns it.
            /// </summary>
            public float fHighTempre;
            public int nHighX;
            public int nHighY;
            /// <summary>
            /// True when fHighTempre lies inside the band [AlarmLowTempr, AlarmHighTempr].
            /// </summary>
            public bool isAlarmFlag;
            public RECTTempr()
            {
                highAD = -32767;
            }
            public RECTTempr(FaceRect irface, FaceRect vlface)
            {
                highAD = -32767;
                this.irface = irface;
                this.vlface = vlface;
            }


            /// <summary>
            /// Compares other to this, so List.Sort orders faces from the highest peak AD to the
            /// lowest.
            /// </summary>
            int IComparable.CompareTo(object obj)
            {
                RECTTempr other = (RECTTempr)obj;

                return other.highAD.CompareTo(this.highAD);
            }
        }


        /// <summary>
        /// Recreates the list if ClearRECTTempreture nulled it.
        /// </summary>
        public void AddMeasureFaceRECT(FaceRect irrect, FaceRect vlrect)
        {
            if (FD_RectTempreList == null)
                FD_RectTempreList = new List<RECTTempr>();
            RECTTempr item = new RECTTempr(irrect, vlrect);
            FD_RectTempreList.Add(item);
        }

        /// <summary>
        /// This copies the list, so ClearRECTTempreture and later additions through
        /// AddMeasureFaceRECT leave TD_RectTempreList alone. With no list it becomes empty.
        /// </summary>
        public void SetMeasureFaceRECT()
        {
            TD_RectTempreList = new List<RECTTempr>(FD_RectTempreList ?? new List<RECTTempr>());
        }
        /// <summary>
        /// Nulls the list after clearing it. The next AddMeasureFaceRECT starts a new one, and
        /// SetMeasureFaceRECT meanwhile yields an empty list.
        /// </summary>
        public void ClearRECTTempreture()
        {
            if (FD_RectTempreList == null)
                return;
            FD_RectTempreList.Clear();
            FD_RectTempreList = null;
        }

        /// <summary>
        /// Single pass over the frame that clears and refills both flag arrays, finds the hottest
        /// and coldest usable pixels, and tracks each face's peak during a correction pass. When
        /// faces were found, it then averages the face temperatures and queues the result for
        /// correction.
        /// </summary>
        private void GetMaxAndMinTemp(short[] pAdArray)
        {  
            TemprPoint maxTemprPoint = new TemprPoint();
            TemprPoint minTemprPoint = new TemprPoint();
            // Locals that hide the fields of the same name. The fields are assigned once at the
            // end, so readers never see a half-scanned frame.
            bool isexistHighAlarmPoint = false;
            bool isexistLowAlarmPoint = false;
            if (pAdArray == null)
                return;

            // Flags are cleared before the shield check, so a missing mask still leaves no stale
            // alarm pixels.
            Array.Clear(_HighTFlagArray, 0, _HighTFlagArray.Length);
            Array.Clear(_arrLowTemprFlag, 0, _arrLowTemprFlag.Length);
            // Extreme starting values, so the first usable pixel becomes both the maximum and the
            // minimum.
            maxTemprPoint.ADValue = short.MinValue;
            minTemprPoint.ADValue = short.MaxValue;

            // This early return also skips clearing isTempCorrectFace, so the correction request
            // stays pending.
            if (_ShieldAreaFlagArray == null)
                return;


            int i = 0;
            // The face peaks are reset here so this pass's scan starts from the lowest short
            // value.
            if (_IRDetector.device.isTempCorrectFace)
            {
                if (TD_RectTempreList.Count > 0)
                {
                    for (i = 0; i < TD_RectTempreList.Count; i++)
                    {
                        TD_RectTempreList[i].highAD = short.MinValue;                        
                    }
                }
            }
            for (int j = 0; j < pAdArray.Length; j++)
            {
                if (_ShieldAreaFlagArray[j] == 0)
                {
                    // Strict comparisons keep the first pixel in row order when several share the
                    // extreme value.
                    bool bigModify = pAdArray[j] > maxTemprPoint.ADValue;
                    bool smallModify = pAdArray[j] < minTemprPoint.ADValue;

                    int x = j % StaticVaries.Y16Width;
                     int y = j / StaticVaries.Y16Width;
                     // Pixels in the edge margins are left out of the extremes, the face peaks and
                     // the alarm flags.
                     if (!(StaticVaries.Y16Width - x <= _DIXWIDTH) && (StaticVaries.Y16Height - y > _DIXHEIGHT))
                     {
                         if (bigModify || smallModify)
                         {
                             if (bigModify)
                             {
                                 maxTemprPoint.ADValue = pAdArray[j];
                                 maxTemprPoint.Pt.X = x;
                                 maxTemprPoint.Pt.Y = y;
                             }
                             if (smallModify)
                             {

                                 minTemprPoint.ADValue = pAdArray[j];
                                 minTemprPoint.Pt.X = x;
                                 minTemprPoint.Pt.Y = y;
                             }
                         }
                         // For each pixel, every face is checked. The list holds class instances,
                         // so writing temp back is assigning the same object.
                         if (_IRDetector.device.isTempCorrectFace)
                         {
                             if (TD_RectTempreList != null)
                             {
                                 if (TD_RectTempreList.Count > 0)
                                 {
                                     try
                                     {
                                         for (i = 0; i < TD_RectTempreList.Count; i++)
                                         {
                                             RECTTempr temp = TD_RectTempreList[i];
                                             // Peaks are tracked per face. A pixel inside
                                             // overlapping faces updates each of them.
                                             if (_IRDetector.device.isInFaceArea(x, y, TD_RectTempreList[i].irface))
                                             {
                                                 if (pAdArray[j] > temp.highAD)
                                                 {
                                                     temp.highAD = pAdArray[j];
                                                     temp.nHighX = x;
                                                     temp.nHighY = y;
                                                     TD_RectTempreList[i] = temp;
                                                 }
                                             }
                                         }
                                     }
                                     catch (Exception es)
                                     {
                                         Console.WriteLine("{0}", es.ToString());

                                     }

                                 }
                             }
                         }
                         // A pixel can carry only one flag: a pixel in the high band is never also
                         // flagged low, because of the else-if.
                         if (IsOpenAlarm && (pAdArray[j] <= _AlarmHighAD && pAdArray[j] >= _AlarmLowAD))
                         {
                             _HighTFlagArray[j] = 1;
                             isexistHighAlarmPoint = true;
                         }
                         else if (IsOpenAlarm_LT && (pAdArray[j] <= _LowTemprAlarmHighAD && pAdArray[j] >= _LowTemprAlarmLowAD))
                         {
                             _arrLowTemprFlag[j] = 1;
                             isexistLowAlarmPoint = true;
                         }
                     }
                } 
            }
            // Extremes are converted on the same scale as the regions: AD converted, plus the
            // offset, with no table correction.
            maxTemprPoint.Temperature = _IMeasure.ADValueToTempr(maxTemprPoint.ADValue) + blacktempdiff_fact;
            minTemprPoint.Temperature = _IMeasure.ADValueToTempr(minTemprPoint.ADValue) + blacktempdiff_fact;

            if (interval == 0)//每隔2次刷新最大值和最小值，即测温逻辑用稳定的最大值和最小值，显示用实时最大值和最小值
            {
                _MaxTemprPoint = maxTemprPoint;
                _MinTemprPoint = minTemprPoint;
            }
            // interval cycles 0, 1, 0, 1, so the stable extremes change on frames 0, 2, 4 and so
            // on.
            interval++;
            if (interval == 2)
                interval = 0;


            // The presence flags feed AlarmFlag and IsExistHighTemprArea in face mode.
            this.isexistHighAlarmPoint = isexistHighAlarmPoint;
            this.isexistLowAlarmPoint = isexistLowAlarmPoint;
            // The averaging runs only in a correction pass and only when the face list exists.
            if (_IRDetector.device.isTempCorrectFace)
            {
                if (TD_RectTempreList != null)
                {
                    if (TD_RectTempreList.Count > 0)
                    {
                        // A frame with faces resets the no-face run and turns face detection back
                        // on.
                        _ZeroFaceNum = 0;
                        _IRDetector.device.isOpenFaceDetect = true;
                        AlarmFaceRectTempreList.Clear();
                        for (i = 0; i < TD_RectTempreList.Count; i++)
                        {
                            // Converts each face's peak through GetTemperature, which applies the
                            // offset, the table and tempreCorrect.
                            TD_RectTempreList[i].fHighTempre = GetTemperature((short)TD_RectTempreList[i].nHighX, (short)TD_RectTempreList[i].nHighY).Value;
                            // Faces inside the band are marked. Those outside it go into
                            // AlarmFaceRectTempreList for averaging.
                            if (TD_RectTempreList[i].fHighTempre >= AlarmLowTempr && TD_RectTempreList[i].fHighTempre <= AlarmHighTempr)
                            {
                                TD_RectTempreList[i].isAlarmFlag = true;

                            }
                            else
                            {
                                TD_RectTempreList[i].isAlarmFlag = false;
                                AlarmFaceRectTempreList.Add(TD_RectTempreList[i]);
                            }
                        }

                        int _RECTNum = AlarmFaceRectTempreList.Count;

                        if (_RECTNum > 0)
                        {
                            // Sorted from the highest peak AD to the lowest. With more than 3
                            // faces, the highest and lowest are dropped, so 5 faces leave 3.
                            AlarmFaceRectTempreList.Sort();
                            if (_RECTNum > 3)
                            {
                                AlarmFaceRectTempreList.RemoveAt(0);
                                AlarmFaceRectTempreList.RemoveAt(AlarmFaceRectTempreList.Count - 1);
                            }
                            // Counters restart for each pass. sum becomes the mean of the accepted
                            // faces.
                            _NormalNum = 0; _ErrorNum = 0;
                            sum = 0f;
                            for (i = 0; i < AlarmFaceRectTempreList.Count; i++)
                            {
                                // A face is accepted when its temperature is at least
                                // FaceCheckTMin and below FaceCheckTMax. Rejected faces count as
                                // errors only above 28.5.
                                if (AlarmFaceRectTempreList[i].fHighTempre < _IRDetector.device.FaceCheckTMax
                                    && AlarmFaceRectTempreList[i].fHighTempre >= _IRDetector.device.FaceCheckTMin)
                                {
                                    sum += AlarmFaceRectTempreList[i].fHighTempre;
                                    _NormalNum++;
                                }
                                else
                                {
                                    if (AlarmFaceRectTempreList[i].fHighTempre > 28.5)
                                        _ErrorNum++;
                                }
                            }
                            // With no accepted faces the mean is 0, which avoids a division by
                            // zero.
                            if (_NormalNum == 0)
                            { sum = 0; }
                            else
                            { sum = sum / _NormalNum; }

                            // Mostly errors block the update. For example, 0 normal and 3 errors
                            // give j1 = 2.4, and 3 > 2.4 counts an error tip. 1 normal and 1 error
                            // give 1.6, so the mean is recorded.
                            double j1 = (_NormalNum + _ErrorNum) * 0.8;

                            if (j1 > 1 && _ErrorNum > j1)
                            {
                                _ErrorTips++;
                            }
                            else if (_NormalNum > 0)
                            {
                                _ErrorTips = 0;
                                // The same tempMap field is filled and then added to both the list
                                // and the queue before the device starts its correction.
                                tempMap.actualTemp = sum;
                                tempMap.faceNum = _NormalNum;
                                TempMapList.Add(tempMap);
                                _TempMapQueue.Enqueue(tempMap);
                                _IRDetector.device.StartTempCorrect();
                            }
                            // The error tip count starts again once it reaches the device's
                            // FaceTempErrorPeriod.
                            if (_ErrorTips >= _IRDetector.device.FaceTempErrorPeriod)
                            {
                                _ErrorTips = 0;
                            }
                        }
                    }
                    else
                    {
                        // Counts correction passes that had an empty face list.
                        _ZeroFaceNum++;
                    }
                    // After exactly VideoCardCheckNum empty passes, the count resets and a prompt
                    // thread starts, unless one is still open.
                    if (_IRDetector.device.VideoCardCheckNum > 0 && _ZeroFaceNum == _IRDetector.device.VideoCardCheckNum)
                    {
                        _ZeroFaceNum = 0;
                        if (ZeroFaceError == null)
                        {
                            ZeroFaceError = new Thread(new ThreadStart(ZeroFaceErrorMeasgeShow));
                            ZeroFaceError.Start();
                        }
                    }
                }
            }
            // Clears the request, so the face pass runs once per request from the device.
            _IRDetector.device.isTempCorrectFace = false;

            
        }
        /// <summary>
        /// Accumulates every recorded face average.
        /// </summary>
        public List<TempMap> TempMapList = new List<TempMap>();
        /// <summary>
        /// Face averages waiting for the device's correction step.
        /// </summary>
        public Queue<TempMap> _TempMapQueue = new Queue<TempMap>(); 
        public TempMap tempMap = new TempMap();
        /// <summary>
        /// Counters for the face averaging. _ErrorTips and _ZeroFaceNum carry over between passes.
        /// </summary>
        private int _ErrorNum = 0, _NormalNum = 0, _ErrorTips = 0, _ZeroFaceNum=0;
        private float FaceTempre = 0;
        private float sum;

        #region 测温结果发送上位机
        /// <summary>
        /// Set from the last GetMaxAndMinTemp pass: true when any pixel fell in the high band.
        /// </summary>
        public bool isexistHighAlarmPoint=false;
        public bool isexistLowAlarmPoint = false;
        /// <summary>
        /// The running prompt thread, or null. Its thread method resets it to null when the box is
        /// closed.
        /// </summary>
        private Thread MeasureError = null;
        private int _UseTime = 0;
        /// <summary>
        /// The running no-face prompt thread, or null. It is reset when the prompt ends, so a later
        /// run can start a new one.
        /// </summary>
        private Thread ZeroFaceError = null;

        /// <summary>
        /// Answers one-shot requests that the device raises. Each flag is cleared before the reply
        /// is sent, so each request is answered once. All replies end with #CHANNEL&lt; and the
        /// device ID.
        /// </summary>
        private void SendUDPBelrariaSerialCmd()
        {
            if (_UDPBelrariaSerial != null)
            {
                if (_IRDetector.device.IsGetInfoBelraria)
                {
                    // The request is consumed even when no visible-light image is available, and
                    // in that case nothing is sent.
                    _IRDetector.device.IsGetInfoBelraria = false;

                    // Keeps references to the current visible and infrared bitmaps, which are
                    // saved as JPEG files at the device's configured paths.
                    _IRDetector.device.bitmapBelraria_VL = _IRDetector.device.VLCamera.BmpFrameData;
                    _IRDetector.device.bitmapBelraria_IR = _IRDetector.BmpFrameData;

                    if (_IRDetector.device.bitmapBelraria_VL != null)
                    {

                         float MaxTemprE = _TemprPoints[0].Temperature;

                        _IRDetector.device.bitmapBelraria_VL.Save(_IRDetector.device.PicPathBelraria_VL, System.Drawing.Imaging.ImageFormat.Jpeg);
                        _IRDetector.device.bitmapBelraria_IR.Save(_IRDetector.device.PicPathBelraria_IR, System.Drawing.Imaging.ImageFormat.Jpeg);


                        string msg = "#POSTINFO";
                        // Each high cursor is mapped to visible-light coordinates and appended as
                        // <H<temperature<x<y. For example, one cursor gives
                        // #POSTINFO<H<37.6<120<80.
                        if (TemprPoints != null && TemprPoints.Length > 0)
                        {
                            TemprPoint[] arr = _IRDetector.device.VLCamera.GetTransformVLCoordinate(TemprPoints);
                            for (int i = 0; i < arr.Length; i++)
                            {

                                 msg += "<H<" + arr[i].Temperature + "<" + arr[i].Pt.X + "<" + arr[i].Pt.Y;
                            }
                        }
                        // Low cursors are added as <L<… entries only when the low-temperature
                        // alarm is permitted in the configuration.
                        if (TemprPoints_LT != null && TemprPoints_LT.Length > 0 && _IRDetector.device.LocalDeviceConfig.AlarmPara_LT.Permit_LT.Alarm)
                        {
                            TemprPoint[] arr = _IRDetector.device.VLCamera.GetTransformVLCoordinate(TemprPoints_LT);
                            for (int i = 0; i < arr.Length; i++)
                            {
                                msg += "<L<" + arr[i].Temperature + "<" + arr[i].Pt.X + "<" + arr[i].Pt.Y;
                            }
                        }
                        // The paths of both saved pictures follow the cursor list.
                        msg += "<" + _IRDetector.device.PicPathBelraria_VL + "<" + _IRDetector.device.PicPathBelraria_IR;
                        msg += "#CHANNEL<" + _IRDetector.device.DevID;
                        _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
                    }
                }
            }

            // Reports 1 or 0 for the visible camera's running state and then the IR detector's:
            // #POSTWORKSTATUS<1<0 means visible running and IR stopped.
            if (_IRDetector.device.IsInquire_DeviceStatus && _UDPBelrariaSerial != null)
            {
                _IRDetector.device.IsInquire_DeviceStatus = false;
                
                int DevStatus = 0;
                int IR_IsRunning = 0;
                if (_IRDetector.device.VLCamera.IsRunning)
                {
                    DevStatus = 1;
                }
                else
                {
                    DevStatus = 0;
                }
                if (_IRDetector.IsRunning)
                {
                    IR_IsRunning = 1;
                }
                else
                {
                    IR_IsRunning = 0;
                }
                string msg = "#POSTWORKSTATUS" + "<" + DevStatus + "<" + IR_IsRunning;
                msg += "#CHANNEL<" + _IRDetector.device.DevID;
                _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
            }

            // Acknowledges a high-range setting with a fixed value of 1.
            if (_IRDetector.device.IsSetting_HighAlarmRange && _UDPBelrariaSerial != null)
            {
                _IRDetector.device.IsSetting_HighAlarmRange = false;

                string msg = "#POSTHIGHRANGE" + "<" + 1;
                msg += "#CHANNEL<" + _IRDetector.device.DevID;
                _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
            }

            // Acknowledges a low-range setting the same way.
            if (_IRDetector.device.IsSetting_lowAlarmRange && _UDPBelrariaSerial != null)
            {
                _IRDetector.device.IsSetting_lowAlarmRange = false;

                string msg = "#POSTLOWRANGE" + "<" + 1;
                msg += "#CHANNEL<" + _IRDetector.device.DevID;
                _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
            }

            // Reports work mode 1 when IsWorkMode is set and 2 otherwise.
            if (_IRDetector.device.Work_Mode_Flag && _UDPBelrariaSerial != null)
            {
                _IRDetector.device.Work_Mode_Flag = false;
                if (_IRDetector.device.IsWorkMode)
                {
                    string msg = "#POSTWORKMODE" + "<" + 1;
                    msg += "#CHANNEL<" + _IRDetector.device.DevID;
                    _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
                }
                else
                {
                    string msg = "#POSTWORKMODE" + "<" + 2;
                    msg += "#CHANNEL<" + _IRDetector.device.DevID;
                    _UDPBelrariaSerial.WriteData(Encoding.Default.GetBytes(msg));
                }
            }
        }
        #endregion

        #region 区域生长（从种子点开始向外搜索区域）
        /// <summary>
        /// Grows the 8-connected region around seed_point over pixels flagged 1, marks them 5, and
        /// returns the pixel count, the AD sum, the centroid and the extreme pixel. It returns
        /// false only when either array is smaller than the image size. The seed must lie inside
        /// the image.
        /// </summary>
        private bool RegionGrowY16(ref short[] pus_src, int nHeight, int nWidth,  
            ref PointEx seed_point, ref PointEx ptCentroid, ref TemprPoint IrTempInArea, ref int iAreaObjectNum, ref int iAreaSumAdref,ref byte[] flagArray,bool islowtemperatureflag = false)
        {            
            // Only the sizes are checked. The seed's coordinates are used as given.
            if (pus_src.Length < nHeight * nWidth || flagArray.Length < nHeight * nWidth)
                return false;
            // Per-call visited map, so a pixel is queued at most once even when it is reached from
            // several neighbours.
            byte[] areaPixType = new byte[nHeight * nWidth];
            Array.Clear(areaPixType, 0, nHeight * nWidth);

            PointEx point = new PointEx();
            int tmp_value = 0;
            int seed_PointValue = 0;
            short GrayValue = 0;
            int nIndexI = 0;
            int iValueSum = 0;
            short hightemperc = -32767;
            short lowtemperc = short.MaxValue;
            int maindot_x = 0;
            int maindot_y = 0;

            // A FIFO queue makes this a breadth-first fill. Its size is bounded by the number of
            // flagged pixels.
            Queue<PointEx> VectorSPoint = new Queue<PointEx>();
            VectorSPoint.Enqueue(seed_point);
            areaPixType[seed_point.Y * nWidth + seed_point.X] = 0xFF;
            seed_PointValue = pus_src[seed_point.Y * nWidth + seed_point.X];
            // The seed is the first extreme, so a lone pixel still gives its own value.
            hightemperc = lowtemperc = (short)seed_PointValue;
            maindot_x = seed_point.X;
            maindot_y = seed_point.Y;

            // Callers zero ptCentroid first. It gathers coordinate sums here and is divided at the
            // end.
            ptCentroid.X += seed_point.X;
            ptCentroid.Y += seed_point.Y;
            // The seed is counted without checking its flag, and its flag value is left unchanged.
            nIndexI = 1;
            GrayValue = pus_src[seed_point.Y * nWidth + seed_point.X];
            iValueSum = GrayValue;
            while (VectorSPoint.Count != 0)
            {
                seed_point = VectorSPoint.Dequeue();

                for (int i = 0; i < 8; i++)
                {
                    point.X = seed_point.X + DIR[i][0]; // get current X position
                    point.Y = seed_point.Y + DIR[i][1]; // get current Y position                    
                    // Neighbours outside the image are skipped, so border pixels grow only inward.
                    if (point.X >= 0 && point.Y >= 0 && point.X <= nWidth - 1 && point.Y <= nHeight - 1)
                    {                        
                        tmp_value = areaPixType[point.Y * nWidth + point.X]; // get Neighborghood Points Region Flag
                        if (tmp_value == 0x00)//0x00 表示该像素点还没处理
                        {
                            GrayValue = pus_src[point.Y * nWidth + point.X];// get Neighborghood Gray Value

                            // Only pixels flagged 1 join. Rewriting them to 5 lets the caller's
                            // scan skip them as seeds.
                            if (flagArray[point.Y * nWidth + point.X] == 1)
                            {
                                flagArray[point.Y * nWidth + point.X] = 5;                                
                                areaPixType[point.Y * nWidth + point.X] = 0xFF;
                                ptCentroid.X += point.X;
                                ptCentroid.Y += point.Y;
                                nIndexI += 1;
                                iValueSum += GrayValue;
                                if (!islowtemperatureflag)
                                {
                                    // For high regions the brightest AD is kept. A strict
                                    // comparison keeps the first pixel reached among equal values.
                                    if (hightemperc < GrayValue)
                                    {
                                        hightemperc = GrayValue;
                                        maindot_x = point.X;
                                        maindot_y = point.Y;
                                        IrTempInArea.ADValue = hightemperc;
                                        IrTempInArea.Pt.X = point.X;
                                        IrTempInArea.Pt.Y = point.Y;
                                    }
                                }
                                else
                                {
                                    // For low regions the darkest AD is kept instead.
                                    if (lowtemperc > GrayValue)
                                    {
                                        lowtemperc = GrayValue;
                                        maindot_x = point.X;
                                        maindot_y = point.Y;
                                        IrTempInArea.ADValue = lowtemperc;
                                        IrTempInArea.Pt.X = point.X;
                                        IrTempInArea.Pt.Y = point.Y;
                                    }
                                }
                                VectorSPoint.Enqueue(point);
                            }
                        }
                    }
                }
            }

            iAreaSumAdref = iValueSum;

            //上面循环结果存储在areaPixType中，为0xFF的点的连通域为种子点区域
            //处理 ptCentroid 重心像素点和区域极值点 IrTempInArea
            iAreaObjectNum = nIndexI;
            // Rounded mean. For example, pixels (10,10), (11,10) and (11,11) give x = 32/3 + 0.5 →
            // 11 and y = 31/3 + 0.5 → 10.
            ptCentroid.X = (int)(ptCentroid.X * 1.0 / nIndexI + 0.5);
            ptCentroid.Y = (int)(ptCentroid.Y * 1.0 / nIndexI + 0.5);
            if (!islowtemperatureflag)
                IrTempInArea.ADValue = hightemperc;
            else
                IrTempInArea.ADValue = lowtemperc;

            // A region that never grew beyond its seed reports the seed as its extreme.
            IrTempInArea.Pt.X = maindot_x;
            IrTempInArea.Pt.Y = maindot_y;
            return true;
        }
        #endregion

        #region 线程执行函数
        /// <summary>
        /// Runs on its own thread, so MessageBox.Show blocks only that thread. The box asks the
        /// user to check the black-body position and restart.
        /// </summary>
        private void MeasureErrorMeasgeShow()
        {
            MsgBoxHelper.IntelligentClose("测温异常提醒");

            string tips = String.Format("设备测温异常，请检查黑体位置，重启设备");
            MessageBox.Show(tips, "测温异常提醒", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // Clearing the field allows a later prompt to start.
            MeasureError = null;
        }

        /// <summary>
        /// Asks whether nobody passed within the configured number of minutes. Face detection is
        /// switched off while the box is open.
        /// </summary>
        private void ZeroFaceErrorMeasgeShow()
        {
            MsgBoxHelper.IntelligentClose("检测人脸功能");
            _IRDetector.device.isOpenFaceDetect = false;
            string tips = String.Format("当前{0}分钟内是否未存在人员通过", _IRDetector.device.VideoCardCheckPeriod);
            // A Yes answer keeps face detection off. A No answer turns it back on and shows a
            // second box about the black-body position.
            if (MessageBox.Show(tips, "检测人脸功能", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                _IRDetector.device.isOpenFaceDetect = false;
            }
            else
            {
                _IRDetector.device.isOpenFaceDetect = true;
                MsgBoxHelper.IntelligentClose("黑体位置检查提醒");
                string tips1 = String.Format("请检查黑体位置是否设置正确");
                MessageBox.Show(tips1, "黑体位置检查提醒");
            }
            // Resets the field so the next run of empty frames can start a new prompt.
            ZeroFaceError = null;
        }


        #endregion

        /// <summary>
        /// Rewrites every pixel of the last grown regions, those flagged 5, to the given value 2, 3
        /// or 4, which FillBack then paints.
        /// </summary>
        private void SetAlarmAreaFlag(byte flag)
        {              
            for (int i = 0; i < StaticVaries.Y16Height; i++)
            {
                for (int j = 0; j < StaticVaries.Y16Width; j++)
                {
                    int index = i * StaticVaries.Y16Width + j;
                    if (_HighTFlagArray[index] == 5)
                        _HighTFlagArray[index] = flag; 
                }
            }
        }

        /// <summary>
        /// Low-band counterpart, working on _arrLowTemprFlag.
        /// </summary>
        private void SetLowTempreAlarmAreaFlag(byte flag)
        {
            for (int i = 0; i < StaticVaries.Y16Height; i++)
            {
                for (int j = 0; j < StaticVaries.Y16Width; j++)
                {
                    int index = i * StaticVaries.Y16Width + j;
                    if (_arrLowTemprFlag[index] == 5)
                        _arrLowTemprFlag[index] = flag; 
                }
            }
        }


        /// <summary>
        /// Returns the point unchanged.
        /// </summary>
        private PointEx transPoint(PointEx pt)
        {

            return pt;
        }

        /// <summary>
        /// Scratch values shared by GetFrameAlarmArea and GetFrameHighAlarmArea. Each region resets
        /// them before growing.
        /// </summary>
        PointEx ptSeed = new PointEx();
        private PointEx ptCentroid = new PointEx();
        private TemprPoint tpMaxTempr = new TemprPoint();
        PointEx ptLowCentroid = new PointEx();
        TemprPoint tpMinTempr = new TemprPoint();        
        /// <summary>
        /// Scans the flag arrays in row order and grows each flagged pixel into a region. It keeps
        /// regions whose extreme temperature lies in the band, that are large enough, and that are
        /// not within 20 pixels of a region already kept. Kept regions go into the region arrays
        /// and are then sorted.
        /// </summary>
        private void GetFrameAlarmArea(short[] pAdArray)
        {
            // The counts are reset before the early returns, so with both alarms off no regions
            // are reported.
            _HighTemprAreaNum = 0;
            _LowTemprAreaNum = 0;
            int j = 0;
            if (_IRDetector == null)
                    return;
            if (!IsOpenAlarm && !IsOpenAlarm_LT)
            {
                return;
            }
            if (IsOpenAlarm || IsOpenAlarm_LT)
            {
                for (int y = 0; y < StaticVaries.Y16Height; y++)
                {
                    for (int x = 0; x < StaticVaries.Y16Width; x++)
                    {
                        int index = y * StaticVaries.Y16Width + x;
                        // Pixels with neither flag, and pixels already absorbed into a region (5),
                        // are skipped as seeds.
                        if ((_HighTFlagArray[index] == 0 && _arrLowTemprFlag[index] == 0)
                            || _HighTFlagArray[index] == 5 || _arrLowTemprFlag[index] == 5)
                            continue;
                        // High regions are grown here only when face mode is off. In face mode
                        // their flags stay 1 for GetFrameHighAlarmArea.
                        bool isHighAlarm = (IsOpenAlarm && _HighTFlagArray[index] == 1) && !(_IRDetector.device._IsStartFace);
                        bool isLowAlarm = IsOpenAlarm_LT && _arrLowTemprFlag[index] == 1;
                        if (isHighAlarm || isLowAlarm)
                        {
                            if (isHighAlarm && !_IRDetector.device._IsStartFace)
                            {
                                ptSeed.X = x;
                                ptSeed.Y = y;                                
                                ptCentroid.Y = ptCentroid.X = 0;
                                tpMaxTempr.Pt.X = tpMaxTempr.Pt.Y = tpMaxTempr.ADValue = 0;
                                int iAreaNum = 0;
                                int iAreaAdsum = 0;
                                // Marks the region's pixels 5, so later seeds in the scan skip the
                                // whole region.
                                bool isSuccess = RegionGrowY16(ref pAdArray, StaticVaries.Y16Height, StaticVaries.Y16Width,
                                    ref ptSeed, ref ptCentroid, ref tpMaxTempr, ref iAreaNum, ref iAreaAdsum, ref _HighTFlagArray);
                                if (!isSuccess)
                                    continue;

                                // Counts grown regions. From the 41st on, each grow is followed by
                                // a break that leaves only the x loop, so every later row stops at
                                // its first high seed.
                                j++;
                                if (j > 40)
                                    break;
                                // The band is tested with the region's peak AD, converted on the
                                // uncorrected scale.
                                float tempre1 = IMeasure.ADValueToTempr(tpMaxTempr.ADValue) + blacktempdiff_fact;
                                if (tempre1 < _AlarmLowTempr || tempre1 > _AlarmHighTempr)
                                    continue;
                                bool isSuccessRegion = true;
                                // A local that hides the field and holds the slot to write into.
                                // It stays 0 when the region is too small.
                                int _HighTemprAreaNum = 0;
                                if (iAreaNum < _HighTemprRegionMinNum)
                                    isSuccessRegion = false;
                                if (isSuccessRegion)
                                {
                                    _HighTemprAreaNum = this._HighTemprAreaNum;
                                }
                                // A full array also breaks only the current row.
                                if (_HighTemprAreaNum >= _MAX_STACK_POINTS)
                                    break;
                                if (isSuccessRegion)
                                {
                                    int m = 0;
                                    // Manhattan de-duplication. For example, a stored centroid at
                                    // (100,50) rejects (110,58) because 10 + 8 = 18 is under 20,
                                    // but keeps (112,60) at a distance of 22.
                                    for (; m < _HighTemprAreaNum; m++)
                                    {
                                        if (Math.Abs(ptCentroid.X - _HighTLinkedArea[m].ptCentroidImg.X) + Math.Abs(ptCentroid.Y - _HighTLinkedArea[m].ptCentroidImg.Y) < 20)
                                        {
                                            break;
                                        }
                                    }
                                    if (m >= _HighTemprAreaNum)
                                    {                                                                                        
                                        _HighTLinkedArea[_HighTemprAreaNum].ptMaxTempImg.X = tpMaxTempr.Pt.X;
                                        _HighTLinkedArea[_HighTemprAreaNum].ptMaxTempImg.Y = tpMaxTempr.Pt.Y;
                                        _HighTLinkedArea[_HighTemprAreaNum].iAreaPiexNum = iAreaNum;
                                        _HighTLinkedArea[_HighTemprAreaNum].MaxTemp = _IMeasure.ADValueToTempr(tpMaxTempr.ADValue) + blacktempdiff_fact;
                                        _HighTLinkedArea[_HighTemprAreaNum].ptCentroidImg.X = ptCentroid.X;
                                        _HighTLinkedArea[_HighTemprAreaNum].ptCentroidImg.Y = ptCentroid.Y;
                                        // Rounded mean AD of the region, from the AD sum and pixel
                                        // count that the grow returned.
                                        _HighTLinkedArea[_HighTemprAreaNum].MeanAD = (short)(iAreaAdsum * 1.0 / iAreaNum + 0.5);
                                        _HighTLinkedArea[_HighTemprAreaNum].MeanTemp = _IMeasure.ADValueToTempr(_HighTLinkedArea[_HighTemprAreaNum].MeanAD) + blacktempdiff_fact;
                                        // A mean below the low threshold is raised one AD step at
                                        // a time, up to 200 steps, until it reaches the threshold.
                                        // If it never does, the 200th step is kept.
                                        if (_HighTLinkedArea[_HighTemprAreaNum].MeanTemp < _AlarmLowTempr)
                                        {
                                            short tmpAD = _HighTLinkedArea[_HighTemprAreaNum].MeanAD;
                                            float tmpTemp = _HighTLinkedArea[_HighTemprAreaNum].MeanTemp;
                                            for (int i = 0; i < 200; i++)
                                            {
                                                tmpAD++;
                                                tmpTemp = _IMeasure.ADValueToTempr(tmpAD) + blacktempdiff_fact;
                                                if (tmpTemp >= _AlarmLowTempr)
                                                    break;
                                            }
                                            _HighTLinkedArea[_HighTemprAreaNum].MeanAD = tmpAD;
                                            _HighTLinkedArea[_HighTemprAreaNum].MeanTemp = tmpTemp;
                                        }                                      
                                        
                                         // The count grows only for regions that are stored.
                                         this._HighTemprAreaNum++;
                                    }
                                }
                            }
                            else if (IsOpenAlarm_LT)
                            {
                                if (isLowAlarm)
                                {
                                    // Low regions start from the same scratch seed but use their
                                    // own centroid and extreme.
                                    ptSeed.X = x;
                                    ptSeed.Y = y;                                    
                                    ptLowCentroid.Y = ptLowCentroid.X = 0;
                                    tpMinTempr.Pt.X = tpMinTempr.Pt.Y = tpMinTempr.ADValue = 0;
                                    int iAreaObjectNum = 0;
                                    int iAreaSumAdref = 0;
                                    // The native call receives the addresses of both arrays,
                                    // pinned for the call. It gets no image size, so it must
                                    // assume the Y16 dimensions itself.
                                    unsafe
                                    {
                                        fixed (short* pAd = pAdArray)
                                        fixed (byte* pFlag = _arrLowTemprFlag)
                                            RegionGrow((IntPtr)pAd, ref ptSeed,
                                                ref ptLowCentroid, ref tpMinTempr, ref iAreaObjectNum, ref iAreaSumAdref,
                                                (IntPtr)pFlag);
                                    }

                                    // Regions whose centroid falls on a pixel masked with 1 are
                                    // dropped.
                                    if (_ShieldAreaFlagArray[ptLowCentroid.X + ptLowCentroid.Y * StaticVaries.Y16Width] == 1)
                                        continue;

                                    // The peak from the native grow is compared with the _LT
                                    // getters, which return the values as set, without
                                    // tempreCorrect removed.
                                    float tempre1 = IMeasure.ADValueToTempr(tpMinTempr.ADValue) + blacktempdiff_fact;
                                    if (tempre1 < AlarmLowTempr_LT || tempre1 > AlarmHighTempr_LT)
                                        continue;
                                    bool isSuccessRegion = true;
                                    // A local that hides the field and holds the slot to write
                                    // into, just as in the high branch.
                                    int _LowTemprAreaNum = 0;
                                    if (iAreaObjectNum < _LowTemprRegionMinNum)
                                        isSuccessRegion = false;
                                    if (isSuccessRegion)
                                    {
                                        _LowTemprAreaNum = this._LowTemprAreaNum;
                                    }
                                    if (_LowTemprAreaNum >= _MAX_STACK_POINTS)
                                        break;
                                    if (isSuccessRegion)
                                    {
                                        // The same 20-pixel Manhattan de-duplication as for high
                                        // regions.
                                        int m = 0;
                                        for (; m < _LowTemprAreaNum; m++)
                                        {
                                            if (Math.Abs(ptLowCentroid.X - _arrLowTemprArea[m].ptLowCentroidImg.X) + Math.Abs(ptLowCentroid.Y - _arrLowTemprArea[m].ptLowCentroidImg.Y) < 20)
                                            {
                                                break;
                                            }
                                        }
                                        if (m >= _LowTemprAreaNum)
                                        {
                                            _arrLowTemprArea[_LowTemprAreaNum].ptMinTempImg.X = tpMinTempr.Pt.X;
                                            _arrLowTemprArea[_LowTemprAreaNum].ptMinTempImg.Y = tpMinTempr.Pt.Y;
                                            _arrLowTemprArea[_LowTemprAreaNum].iAreaPiexNum = iAreaObjectNum;
                                            _arrLowTemprArea[_LowTemprAreaNum].MinTemp = _IMeasure.ADValueToTempr(tpMinTempr.ADValue) + blacktempdiff_fact;
                                            _arrLowTemprArea[_LowTemprAreaNum].ptLowCentroidImg.X = ptLowCentroid.X;
                                            _arrLowTemprArea[_LowTemprAreaNum].ptLowCentroidImg.Y = ptLowCentroid.Y;
                                            // Rounded mean AD from the sum and count that
                                            // RegionGrow returned.
                                            _arrLowTemprArea[_LowTemprAreaNum].MeanAD = (short)(iAreaSumAdref * 1.0 / iAreaObjectNum + 0.5);
                                            _arrLowTemprArea[_LowTemprAreaNum].MeanTemp = _IMeasure.ADValueToTempr(_arrLowTemprArea[_LowTemprAreaNum].MeanAD) + blacktempdiff_fact;
                                            // The same up-to-200-step raise of the mean, toward
                                            // _AlarmLowTempr_LT.
                                            if (_arrLowTemprArea[_LowTemprAreaNum].MeanTemp < _AlarmLowTempr_LT)
                                            {
                                                short tmpAD = _arrLowTemprArea[_LowTemprAreaNum].MeanAD;
                                                float tmpTemp = _arrLowTemprArea[_LowTemprAreaNum].MeanTemp;
                                                for (int i = 0; i < 200; i++)
                                                {
                                                    tmpAD++;
                                                    tmpTemp = _IMeasure.ADValueToTempr(tmpAD) + blacktempdiff_fact;
                                                    if (tmpTemp >= _AlarmLowTempr_LT)
                                                        break;
                                                }
                                                _arrLowTemprArea[_LowTemprAreaNum].MeanAD = tmpAD;
                                                _arrLowTemprArea[_LowTemprAreaNum].MeanTemp = tmpTemp;
                                            }
                                            
                                            this._LowTemprAreaNum++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Only the slots filled in this frame are sorted, so slots left from earlier frames
            // never reach the leading entries that the cursor builders take.
            Array.Sort(_HighTLinkedArea, 0, _HighTemprAreaNum);
            // The low regions are sorted only while the low alarm is on.
            if (IsOpenAlarm_LT)
                Array.Sort(_arrLowTemprArea, 0, _LowTemprAreaNum);
            return;
        }


        /// <summary>
        /// Grows the high regions in face mode and maps each centroid into visible-light image
        /// coordinates. The points that land inside the visible frame are returned through the
        /// shared VLAlarmPoint array.
        /// </summary>
        public void getHighAlarmVLPointWithAframe(short[] pAdArray, ref Point[] VLAlarmPointArray,ref int VLAlarmPointNum)
        {
            GetFrameHighAlarmArea(pAdArray);
            int j = 0;
            int iVLAlarmPointNum = 0;
            // Reads the regions that GetFrameHighAlarmArea has just written into _HighTLinkedArea.
            for (int i = 0; i < _HighTemprAreaNumEX; i++)
            {
                // Affine mapping, x' = m00·x + m01·y + m02. With the matrix [[2,0,10],[0,2,5]],
                // the centroid (100,50) maps to (210,105). The result is truncated to int.
                int vlx = (int)(_IRDetector.device.VLCamera.TransformMatrix[0, 0] * _HighTLinkedArea[i].ptCentroidImg.X + _IRDetector.device.VLCamera.TransformMatrix[0, 1] * _HighTLinkedArea[i].ptCentroidImg.Y + _IRDetector.device.VLCamera.TransformMatrix[0, 2]);
                int vly = (int)(_IRDetector.device.VLCamera.TransformMatrix[1, 0] * _HighTLinkedArea[i].ptCentroidImg.X + _IRDetector.device.VLCamera.TransformMatrix[1, 1] * _HighTLinkedArea[i].ptCentroidImg.Y + _IRDetector.device.VLCamera.TransformMatrix[1, 2]);
                // The x range excludes 0 while the y range includes 0. Points outside are dropped
                // and not counted.
                if (vlx > 0 && vlx < StaticVaries.VLSrcWidth && vly >= 0 && vly < StaticVaries.VLSrcHeight)
                {
                    VLAlarmPoint[j].X = vlx;
                    VLAlarmPoint[j].Y = vly;
                    j++;
                }
            }

            // The same array instance is returned each time, so its contents change on the next
            // call.
            VLAlarmPointArray = VLAlarmPoint;
            VLAlarmPointNum = j;
        }



        /// <summary>
        /// Output buffer for getHighAlarmVLPointWithAframe, sized to the region capacity.
        /// </summary>
        public Point[] VLAlarmPoint = new Point[_MAX_STACK_POINTS];
        /// <summary>
        /// Same growing as GetFrameAlarmArea, but it runs only when face mode is on and counts into
        /// _HighTemprAreaNumEX. Regions are written, de-duplicated and limited by this count.
        /// </summary>
        private void GetFrameHighAlarmArea(short[] pAdArray)
        {
            // The seeds come from _HighTFlagArray as the last GetMaxAndMinTemp left it, while the
            // growth reads pAdArray.
            _HighTemprAreaNumEX = 0;
            int j = 0;
            if (_IRDetector == null)
                return;
            if (!IsOpenAlarm)
            {
                return;
            }
            // Runs only in face mode, where GetFrameAlarmArea has left the high flags at 1.
            if (!_IRDetector.device._IsStartFace)
                return;
            if (IsOpenAlarm)
            {
                for (int y = 0; y < StaticVaries.Y16Height; y++)
                {
                    for (int x = 0; x < StaticVaries.Y16Width; x++)
                    {
                        int index = y * StaticVaries.Y16Width + x;
                        // Only pixels flagged 1 become seeds. Absorbed pixels (5) and clear pixels
                        // are skipped.
                        if ( _HighTFlagArray[index] == 0 
                            || _HighTFlagArray[index] == 5 )
                            continue;
                        bool isHighAlarm = (IsOpenAlarm && _HighTFlagArray[index] == 1) && _IRDetector.device._IsStartFace;
                        if (isHighAlarm)
                        {
                                if (isHighAlarm && _IRDetector.device._IsStartFace)
                                {
                                    ptSeed.X = x;
                                    ptSeed.Y = y;
                                    ptCentroid.Y = ptCentroid.X = 0;
                                    tpMaxTempr.Pt.X = tpMaxTempr.Pt.Y = tpMaxTempr.ADValue = 0;
                                    int iAreaNum = 0;
                                    int iAreaAdsum = 0;
                                    bool isSuccess = RegionGrowY16(ref pAdArray, StaticVaries.Y16Height, StaticVaries.Y16Width,
                                        ref ptSeed, ref ptCentroid, ref tpMaxTempr, ref iAreaNum, ref iAreaAdsum, ref _HighTFlagArray);
                                    if (!isSuccess)
                                        continue;

                                    j++;
                                    // The limit here is 100 grown regions, and again the break
                                    // leaves only the x loop.
                                    if (j > 100)
                                        break;
                                    float tempre1 = IMeasure.ADValueToTempr(tpMaxTempr.ADValue) + blacktempdiff_fact;
                                    if (tempre1 < _AlarmLowTempr || tempre1 > _AlarmHighTempr)
                                        continue;
                                    bool isSuccessRegion = true;
                                    int _HighTemprAreaNum = 0;
                                    if (iAreaNum < _HighTemprRegionMinNum)
                                        isSuccessRegion = false;
                                    if (isSuccessRegion)
                                    {
                                        _HighTemprAreaNum = this._HighTemprAreaNumEX;
                                    }
                                    if (_HighTemprAreaNum >= _MAX_STACK_POINTS)
                                        break;
                                    if (isSuccessRegion)
                                    {
                                        int m = 0;
                                        for (; m < _HighTemprAreaNum; m++)
                                        {
                                            if (Math.Abs(ptCentroid.X - _HighTLinkedArea[m].ptCentroidImg.X) + Math.Abs(ptCentroid.Y - _HighTLinkedArea[m].ptCentroidImg.Y) < 20)
                                            {                                                                                                
                                               break;
                                            } 
                                        }
                                        if (m >= _HighTemprAreaNum)
                                        {
                                            _HighTLinkedArea[_HighTemprAreaNum].ptMaxTempImg.X = tpMaxTempr.Pt.X;
                                            _HighTLinkedArea[_HighTemprAreaNum].ptMaxTempImg.Y = tpMaxTempr.Pt.Y;
                                            _HighTLinkedArea[_HighTemprAreaNum].iAreaPiexNum = iAreaNum;
                                            _HighTLinkedArea[_HighTemprAreaNum].MaxTemp = _IMeasure.ADValueToTempr(tpMaxTempr.ADValue) + blacktempdiff_fact;
                                            _HighTLinkedArea[_HighTemprAreaNum].ptCentroidImg.X = ptCentroid.X;
                                            _HighTLinkedArea[_HighTemprAreaNum].ptCentroidImg.Y = ptCentroid.Y;
                                            _HighTLinkedArea[_HighTemprAreaNum].MeanAD = (short)(iAreaAdsum * 1.0 / iAreaNum + 0.5);
                                            _HighTLinkedArea[_HighTemprAreaNum].MeanTemp = _IMeasure.ADValueToTempr(_HighTLinkedArea[_HighTemprAreaNum].MeanAD) + blacktempdiff_fact;
                                            if (_HighTLinkedArea[_HighTemprAreaNum].MeanTemp < _AlarmLowTempr)
                                            {
                                                short tmpAD = _HighTLinkedArea[_HighTemprAreaNum].MeanAD;
                                                float tmpTemp = _HighTLinkedArea[_HighTemprAreaNum].MeanTemp;
                                                for (int i = 0; i < 200; i++)
                                                {
                                                    tmpAD++;
                                                    tmpTemp = _IMeasure.ADValueToTempr(tmpAD) + blacktempdiff_fact;
                                                    if (tmpTemp >= _AlarmLowTempr)
                                                        break;
                                                }
                                                _HighTLinkedArea[_HighTemprAreaNum].MeanAD = tmpAD;
                                                _HighTLinkedArea[_HighTemprAreaNum].MeanTemp = tmpTemp;
                                            }

                                            this._HighTemprAreaNumEX++;
                                        }
                                    }
                                }
                        }
                    }
                }
            }
            // Sorts only the slots filled by this pass.
            Array.Sort(_HighTLinkedArea, 0, _HighTemprAreaNumEX);
            return;
        }
        /// <summary>
        /// Number of valid regions from the last GetFrameHighAlarmArea pass.
        /// </summary>
        public int _HighTemprAreaNumEX = 0;
        /// <summary>
        /// 温度修正：自动模式按温度表查表修正，手动模式加减手动修正值
        /// </summary>
        public float ModifyTemperature(float srcT, bool isForward)
        {
            // "Auto" mode uses the table only inside its range.
            if ("Auto" == _ModifyType)
            {
                // The table works in tenths of a degree. The value is truncated, so 37.25 becomes
                // index 372, and it must lie in [MIN_T, MAX_T).
                if (_TTable != null
                    && (int)(srcT * 10) >= TemprTable.MIN_T
                    && (int)(srcT * 10) < TemprTable.MAX_T)
                {
                    if (isForward)
                    {
                        // isForward maps a measured value to the displayed one, and the reverse
                        // maps a displayed value back. The alarm setters use both directions.
                        return _TTable.GetTemperature((int)(srcT * 10)) / 10.0f;
                    }
                    else
                    {
                        return _TTable.GetTemperatureReverse((int)(srcT * 10)) / 10.0f;
                    }
                }
                else
                {
                    // Outside the table range, a value from 30 up to but not including 32 is
                    // returned as 36. Any other value passes through unchanged.
                    if (srcT<32&&srcT>=30)
                    { 
                        srcT = 36;
                    }
                    return srcT;
                }
            }
            else if ("Manual" == _ModifyType)
            {
                // "Manual" mode adds the manual offset going forward and subtracts it going back,
                // so the two directions invert each other exactly.
                if (isForward)
                {
                    return srcT + _IRDetector.TD.IMeasure.ManualAdjustT;
                }
                else
                {
                    return srcT - _IRDetector.TD.IMeasure.ManualAdjustT;
                }
            }
            else
            {
                // Any other mode string leaves temperatures unchanged.
                return srcT;
            }
        }
    }


}
