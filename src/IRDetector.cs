/*
 * Drives one networked infrared camera through NetMTCoreSDKNew and turns its frames into bitmaps
 * and measurement arrays for display and temperature checks. OpenStream pings the camera, logs in
 * and opens a stream whose static RGB and Y16 callbacks find this instance through a static map
 * keyed by the DevID passed as the user pointer. rgbCb copies colour bytes into FrameData and
 * marks one unread frame, which GetStream writes behind a BMP header, decodes, flips and publishes
 * as BmpFrameData. y16Cb copies raw values into MeasureData and bumps a heartbeat counter that a
 * 3-second timer compares between ticks to show a no-signal state, reopen the stream, or request a
 * camera reboot over HTTP after repeated failed opens. Drawing overlays scaled temperature points
 * on BmpFrameData under the same lock GetStream uses, and CloseStream then NetMTCore_Logout tear
 * the session down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using ZENDENO.DataProvider;
using ZENDENO.HttpServerLib;
using System.Net.NetworkInformation;
using System.Threading;
using System.Drawing;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Implements ITemprDetecting by owning a TemprDetecting (TD) built around this instance and by
    /// forwarding Send to a mediator. Most per-frame state lives in public fields and properties so
    /// callbacks, the timer thread and UI code can share it, guarded by the lock objects
    /// BmpFrameDataObj, Y16FrameDataObj, frameDataObj and DllDataObj.
    /// </summary>
    public class IRDetector : IIRDetector, ITemprDetecting
    {
        /// <summary>
        /// Raised by OpenStream with true when the camera does not answer a ping and with false
        /// once it does, before the SDK open is attempted.
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<bool> IRCorrectErrorEvent;

        private bool _Y16FrameDataFlag = false;
        /// <summary>
        /// Called from the connection timer when no Y16 callback arrived since the previous tick;
        /// it does nothing unless a device is attached and that device has a no-signal handler set.
        /// </summary>
        public void NoSignalEventHandlerEvent()
        {
            if (device != null)
            {
                if (device.IRRefreshNoSignalUIThread != null)
                    device.IRRefreshNoSignalUIThread();
            }
        }

        /// <summary>
        /// Maps each registered detector to the DevID it passed to the SDK as the user pointer, so
        /// the static callbacks can turn that pointer back into an instance.
        /// </summary>
        private static Dictionary<IRDetector, int> irdetectorlist = new Dictionary<IRDetector, int>();

        private Device _Device;
        public Device device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public struct AnalyserFormat
        {
            public AnalyserType type;
            public List<Point> points;
            public string description;
        }

        public enum AnalyserType
        {
            Spot = 1,
            Rect,
            Circle,
            Line,
            Polygon,
            DeltaTwo
        }

        /// <summary>
        /// Set to true by y16Cb each time a new Y16 frame has been copied into MeasureData.
        /// </summary>
        public bool Y16FrameDataFlag
        {
            get { return _Y16FrameDataFlag; }
            set { _Y16FrameDataFlag = value; }
        }

        /// <summary>
        /// Fixed-size scratch buffer that GetIRAlarmPic copies an encoded BMP into before decoding
        /// it again; longer encodings are cut to this length.
        /// </summary>
        private byte[] _AlarmFrameData = new byte[442422];

        /// <summary>
        /// 温度抽象中介者
        /// </summary>
        private ITemprDetectingMediator _ITemperatureDetectingMediator = null;

        public ITemprDetectingMediator AbstraceTemperatureDetectingMediator
        {
            get { return _ITemperatureDetectingMediator; }
            set { _ITemperatureDetectingMediator = value; }
        }
        /// <summary>
        /// Forwards straight to AbstraceTemperatureDetectingMediator, so that property must be set
        /// before Send is called.
        /// </summary>
        public void Send(VideoType VideoType, TemprDetecting TemperatureDetecting)
        {
            AbstraceTemperatureDetectingMediator.Send(VideoType, TemperatureDetecting);

        }
        /// <summary>
        /// Replaces TD with the object passed in, so later measurement and drawing work on that
        /// instance instead of the one the constructor created.
        /// </summary>
        public void Receive(TemprDetecting TemperatureDetecting)
        {
            TD = TemperatureDetecting;
        }

        /// <summary>
        /// Locked while frame bytes are written into the header-prefixed memory streams, so two
        /// writers cannot interleave pixel data in the same stream.
        /// </summary>
        public object frameDataObj = new object();
        private int _DevID;
        public int DevID
        {
            get { return _DevID; }
        }

        private CameraPara _CameraPara;
        public CameraPara CameraPara
        {
            get { return _CameraPara; }
            set { _CameraPara = value; }
        }

        private int _ImgWidth;
        public int ImgWidth
        {
            get { return _ImgWidth; }
            set { _ImgWidth = value; }
        }
        private int _ImgHeight;
        public int ImgHeight
        {
            get { return _ImgHeight; }
            set { _ImgHeight = value; }
        }

        private DetectorType _DetectorType;
        public DetectorType DetectorType
        {
            get { return _DetectorType; }
            set { _DetectorType = value; }
        }

        private byte[] _FrameData;

        public byte[] FrameData
        {
            get { return _FrameData; }
            set { _FrameData = value; }
        }

        private byte[] _FrameDataToSnapIRPic;

        public byte[] FrameDataToSnapIRPic
        {
            get { return _FrameDataToSnapIRPic; }
            set { _FrameDataToSnapIRPic = value; }
        }
        private Bitmap _AlarmBmpFrameData;
        public Bitmap AlarmBmpFrameData
        {
            // Each read builds a new Bitmap copied from BmpFrameData_BK, so the caller owns and
            // must dispose the returned image.
            get { Bitmap bmp = new Bitmap(BmpFrameData_BK); return bmp; }
        }

        /// <summary>
        /// Makes an alarm snapshot by encoding BmpFrameData_BK as BMP, copying the bytes into
        /// _AlarmFrameData and decoding them into a new Bitmap; if any step throws, a clone of the
        /// backup bitmap is used instead.
        /// </summary>
        private void GetIRAlarmPic()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                BmpFrameData_BK.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the bytes actually written; the Math.Min below keeps the copy inside
                // _AlarmFrameData.
                byte[] bmpByteArray = ms.GetBuffer();
                int length = Math.Min(bmpByteArray.Length, _AlarmFrameData.Length);
                Array.Copy(bmpByteArray, 0, _AlarmFrameData, 0, length);
                ms.Close();
                MemoryStream ms1 = new MemoryStream(_AlarmFrameData);
                _AlarmBmpFrameData = (Bitmap)System.Drawing.Image.FromStream(ms1);
                ms1.Close();
            }
            catch
            {
                _AlarmBmpFrameData = (Bitmap)BmpFrameData_BK.Clone();
            }
        }

        private short[] _ParaLine;
        public short[] ParaLine
        {
            get { return _ParaLine; }
            set { _ParaLine = value; }
        }

        private short[] _MeasureData_BK;
        private short[] _MeasureData;
        public short[] MeasureData
        {
            get { return _MeasureData; }
            set { _MeasureData = value; }
        }

        /// <summary>
        /// Starts at 1, but the constructor overwrites it with -1 so the first GetStream call
        /// raises OnMeasureFilterChanged.
        /// </summary>
        private short _CurrFilter = 1;
        public short CurrFilter
        {
            get { return _CurrFilter; }
            set { _CurrFilter = value; }
        }

        private float _EnvironmentT;
        public float EnvironmentT
        {
            get { return _EnvironmentT; }
            set { _EnvironmentT = value; }
        }

        private float _ShutterT;
        public float ShutterT
        {
            get { return _ShutterT; }
            set { _ShutterT = value; }
        }

        private float _StartShutterT;
        public float StartShutterT
        {
            get { return _StartShutterT; }
            set { _StartShutterT = value; }
        }

        private short _VSK;
        public short VSK
        {
            get { return _VSK; }
            set { _VSK = value; }
        }

        private short _FID;
        public short FID
        {
            get { return _FID; }
            set { _FID = value; }
        }

        private int _GAIN;
        public int GAIN
        {
            get { return _GAIN; }
            set { _GAIN = value; }
        }

        private int _INT;
        public int INTS
        {
            get { return _INT; }
            set { _INT = value; }
        }

        private short _CenterAD;
        public short CenterAD
        {
            get { return _CenterAD; }
            set { _CenterAD = value; }
        }

        private short _CenterXValue;
        public short CenterXValue
        {
            get { return _CenterXValue; }
            set { _CenterXValue = value; }
        }

        private float _DetectorTemp;
        public float DetectorTemp
        {
            get { return _DetectorTemp; }
            set { _DetectorTemp = value; }
        }

        private int _VDACValue;
        public int VDACValue
        {
            get { return _VDACValue; }
            set { _VDACValue = value; }
        }

        public int _TECNValue;
        public int TECNValue
        {
            get { return _TECNValue; }
            set { _TECNValue = value; }
        }
        public int _Emiss;
        public int Emiss
        {
            get { return _Emiss; }
            set { _Emiss = value; }
        }
        public TemprDetecting _TD;
        public TemprDetecting TD
        {
            get { return _TD; }
            set { _TD = value; }
        }

        /// <summary>
        /// Guards _BmpFrameData: GetStream swaps the bitmap under it, and ImgBrush and Drawing read
        /// or draw on it under it.
        /// </summary>
        public object _BmpFrameDataObj = new object();
        public object BmpFrameDataObj
        {
            get { return _BmpFrameDataObj; }
        }

        private object _Y16FrameDataObj = new object();
        public object Y16FrameDataObj
        {
            get { return _Y16FrameDataObj; }
        }

        public Bitmap BmpFrameDataBK;

        public Bitmap _BmpFrameData;
        public Bitmap BmpFrameData
        {
            get { return _BmpFrameData; }
            set { _BmpFrameData = value; }
        }

        private Bitmap _BmpFrameData_BK;
        public Bitmap BmpFrameData_BK
        {
            get { return _BmpFrameData_BK; }
            set { _BmpFrameData_BK = value; }
        }
        public object _BmpFrameDataObj_BK = new object();

        public object BmpFrameDataObj_BK
        {
            get { return _BmpFrameDataObj_BK; }
        }

        private Bitmap _BmpFrameData_Out;
        public Bitmap BmpFrameData_Out
        {
            get { return _BmpFrameData_Out; }
            set { _BmpFrameData_Out = value; }
        }

        public object _BmpFrameDataObj_Out = new object();
        public object BmpFrameDataObj_Out
        {
            get { return _BmpFrameDataObj_Out; }
        }

        public System.Windows.Media.ImageBrush _ImgBrush = new System.Windows.Media.ImageBrush();

        public System.Windows.Media.ImageBrush ImgBrush
        {
            // Copies the current bitmap under BmpFrameDataObj and converts the copy through
            // ImageTool.ToBitmapSource, so the brush never holds the bitmap GetStream may replace;
            // the same brush instance is returned each time, and after a failed conversion it
            // keeps its previous image.
            get
            {
                lock (BmpFrameDataObj)
                {
                    if (_BmpFrameData != null)
                    {
                        try
                        {
                            Bitmap data = new Bitmap(_BmpFrameData);
                            if (data != null)
                            {
                                _ImgBrush.ImageSource = ImageTool.ToBitmapSource(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
                return _ImgBrush;
            }
        }

        Queue<short[]> y16Buffer_List = new Queue<short[]>();
        Queue<byte[]> RGBData_List = new Queue<byte[]>();
        public byte[] y16Buffer_bk = null;
        public byte[] y16IRData = null;//主界面显示的红外图
        /// <summary>
        /// Counts consecutive stream-open failures; NetMTCore_OpenDevice increments it on failure
        /// and clears it on success, and the timer sends a reboot when it reaches exactly 3.
        /// </summary>
        private int openIRDeviceFailTimes = 0;
        private int openType = -1;//是否采用硬连接模式
        /// <summary>
        /// PicWidth and PicHeight hold the stream size last applied to TD; -1 before the first open
        /// and 0 after logout make both NetMTCore_OpenDevice and the callbacks treat the size as
        /// unknown.
        /// </summary>
        private int PicWidth = -1;
        private int PicHeight = -1;
        private int SessionID = -1;

        public bool _IsRunning;
        public bool IsRunning
        {
            get { return _IsRunning; }
        }

        private string deviceIP;
        private const string deviceName = "MyDevice";

        /// <summary>
        /// Each stream is primed with a full 24bpp BMP of the image size, so later frames only
        /// overwrite the pixel bytes after the header and ImageTool.GetBitmap can decode the stream
        /// as a complete file.
        /// </summary>
        private MemoryStream _FrameMs;
        private MemoryStream _FrameMs_Alarm;

        /// <summary>
        /// Sizes the image from StaticVaries, creates TD bound to this detector, primes both BMP
        /// streams and creates the IR draw object; no SDK call is made until OpenStream.
        /// </summary>
        public IRDetector(int devID, CameraPara cameraPara, Device device)
        {
            _DevID = devID;
            _CameraPara = cameraPara;
            _CurrFilter = -1;
            _ImgWidth = StaticVaries.IRWidth;
            _ImgHeight = StaticVaries.IRHeight;
            _Device = device;
            _TD = new TemprDetecting(this);
            _FrameMs = new MemoryStream();
            Bitmap _bmp = new Bitmap(_ImgWidth, _ImgHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            _bmp.Save(_FrameMs, System.Drawing.Imaging.ImageFormat.Bmp);
            // Offset 54 is the end of the 14-byte file header plus the 40-byte info header that a
            // 24bpp BMP save writes, so the next write starts at the first pixel byte.
            _FrameMs.Seek(54, SeekOrigin.Begin);
            _FrameMs_Alarm = new MemoryStream();
            Bitmap _bmpAlarm = new Bitmap(_ImgWidth, _ImgHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            _bmpAlarm.Save(_FrameMs_Alarm, System.Drawing.Imaging.ImageFormat.Bmp);
            _FrameMs_Alarm.Seek(54, SeekOrigin.Begin);
            _DrawObject = new DrawObject(VideoType.IR);
        }

        /// <summary>
        /// Reverses MeasureData end to end, which rotates a row-major frame by 180 degrees; for
        /// 384x288 element 0 swaps with element 110591. Arrays shorter than one frame are left
        /// untouched.
        /// </summary>
        private void rotationTranformY16()
        {
            if (_MeasureData == null || _MeasureData.Length < (_ImgWidth * _ImgHeight))
                return;

            short data;

            for (int i = 0; i < _MeasureData.Length / 2; i++)
            {
                data = _MeasureData[i];
                _MeasureData[i] = _MeasureData[_MeasureData.Length - 1 - i];
                _MeasureData[_MeasureData.Length - 1 - i] = data;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so an existing entry is removed first; the
        /// detector then maps to the most recent session id.
        /// </summary>
        private static void AddIRDetector(IRDetector detector, int sessionid)
        {
            if (!irdetectorlist.ContainsKey(detector))
                irdetectorlist.Add(detector, sessionid);
            else
            {
                irdetectorlist.Remove(detector);
                irdetectorlist.Add(detector, sessionid);
            }
        }

        private static void DeleteIRDetector(IRDetector detector)
        {
            if (!irdetectorlist.ContainsKey(detector))
                return;
            irdetectorlist.Remove(detector);
        }

        /// <summary>
        /// Both ContainsValue and the loop scan every entry; if two detectors share an id, the
        /// first one the dictionary enumerates is returned.
        /// </summary>
        private static IRDetector findIRDetector(int sessionid_kb)
        {
            if (!irdetectorlist.ContainsValue(sessionid_kb))
                return null;
            foreach (KeyValuePair<IRDetector, int> kvp in irdetectorlist)
            {
                if (kvp.Value == sessionid_kb)
                    return kvp.Key;
            }
            return null;
        }

        /// <summary>
        /// Publishes MeasureData as TD.IMeasure.ADArray after checking the value at the black-body
        /// pixel against the last accepted one. If the pixel index falls outside the data, the
        /// array is published without tracking.
        /// </summary>
        private void setblackBodyY16Array(IRDetector detector)
        {
            // The row stride here is fixed at 384, independent of ImgWidth.
            int index = detector.TD.black_y * 384 + detector.TD.black_x;
            if (index >= detector.MeasureData.Length || index < 0)
            {
                detector.TD.IMeasure.ADArray = detector.MeasureData;
            }
            else
            {
                short tempY16 = detector.MeasureData[detector.TD.black_y * 384 + detector.TD.black_x];
                // While blackBodyY16 holds 32677 the sample is accepted with no comparison and
                // becomes the reference for the next frame.
                if (detector.TD.blackBodyY16 != 32677)
                {
                    short diffValue = (short)(detector.TD.blackBodyY16 - tempY16);
                    // A frame is accepted only if the black-body value moved by fewer than 600
                    // counts: a reference of 8000 and a new 8400 gives -400 and is accepted, while
                    // 8700 gives -700 and is rejected, leaving ADArray on the previous frame and
                    // the reference unchanged.
                    if (Math.Abs(diffValue) < 600)
                    {
                        detector.TD.IMeasure.ADArray = detector.MeasureData;
                        detector.TD.blackBodyY16 = tempY16;
                    }

                    else
                    {
                        Console.WriteLine("ERROR");
                    }
                }
                else
                {

                    detector.TD.IMeasure.ADArray = detector.MeasureData;
                    detector.TD.blackBodyY16 = tempY16;
                }
            }
        }

        /// <summary>
        /// Opens the camera end to end: creates the reconnect timer on first use, checks the IP and
        /// network reachability, opens the SDK session and fires one shutter on success. The timer
        /// keeps running even when this returns false, so it retries later.
        /// </summary>
        public bool OpenStream()
        {
            if (tmrCheckConnectionStatus == null)
            {
                // Created once per instance; Stop disposes it and sets it to null, so a later
                // OpenStream creates a fresh one.
                tmrCheckConnectionStatus = new System.Timers.Timer(3000);
                tmrCheckConnectionStatus.Elapsed += new System.Timers.ElapsedEventHandler(tmrCheckConnectionStatus_Elapsed);
                tmrCheckConnectionStatus.Enabled = true;
            }
            deviceIP = _CameraPara.IpAddr;
            if (deviceIP == "")
            {
                return false;
            }
            // 检查相机网线问题
            if (!TestNetConnection(deviceIP))
            {
                if (this.IRCorrectErrorEvent != null)
                {
                    this.IRCorrectErrorEvent(true);
                }
                return false;
            }
            if (this.IRCorrectErrorEvent != null)
            {
                this.IRCorrectErrorEvent(false);
            }
            // _IsRunning is set again here from the SDK result, so a failed open leaves the
            // detector marked stopped for the timer's reconnect and reboot checks.
            _IsRunning = NetMTCore_OpenDevice();
            if (_IsRunning)
                Shutter();
            return _IsRunning;
        }
        /// <summary>
        /// 关闭设备流
        /// </summary>
        private void DeviceClose()
        {
            // Closes the SDK stream and then unregisters the instance, so callbacks that arrive
            // afterwards find no detector and return 1.
            NetMTCore_DeviceClose();
            DeleteIRDetector(this);
        }
        private TemprPoint[] FaceTemprPoint = new TemprPoint[1];

        private object DllDataObj = new object();
        /// <summary>
        /// Raised by GetStream when it forces CurrFilter back to 1.
        /// </summary>
        public event EventHandler OnMeasureFilterChanged;

        public float[] _measureMatrix;
        public float[] measureMatrix
        {
            get { return _measureMatrix; }
        }

        private short[] _curveData = null;
        public short[] curveData
        {
            get { return _curveData; }
        }

        private System.Windows.Point _centerP = new System.Windows.Point(0, 0);
        public System.Windows.Point centerP
        {
            get { return _centerP; }
        }

        private System.Windows.Point _maxTP = new System.Windows.Point(0, 0);
        public System.Windows.Point maxTP
        {
            get { return _maxTP; }
        }

        private float _centerT = 0.0f;
        public float centerT
        {
            get { return _centerT; }
        }

        private float _maxT = 0.0f;
        public float maxT
        {
            get { return _maxT; }
        }

        private float _lastShuttleTempre = 0.0f;
        public float lastShuttleTempre
        {
            get { return _lastShuttleTempre; }
        }

        private bool _curveDataFlag = false;
        public bool CurveDataFlag
        {
            get { return _curveDataFlag; }
        }

        private int _iY16Flag = 0;
        public int iY16Flag
        {
            get { return _iY16Flag; }
        }

        /// <summary>
        /// rgbCb sets this to 1 after copying a frame and GetStream decrements it, so each colour
        /// frame is decoded once and GetStream returns null until the next one arrives.
        /// </summary>
        private ulong _FrameDataNum = 0;
        public ulong FrameDataNum
        {
            get { return _FrameDataNum; }
        }

        /// <summary>
        /// realNetDataCount is bumped by every Y16 callback and historyNetDataCount is its value at
        /// the previous timer tick; equal values mean no Y16 data arrived during the last interval.
        /// </summary>
        private int realNetDataCount = 0;
        private int historyNetDataCount = 0;

        private Thread sendRebootCmdThread = null;
        private TemprPoint[] MeasureTPs = null;
        /// <summary>
        /// Returns null when no unread frame exists or the detector is stopped. Otherwise it writes
        /// FrameData behind the BMP header, decodes it, mirrors it for the install mode and
        /// publishes the result as BmpFrameData; if decoding fails, null is published.
        /// </summary>
        public Bitmap GetStream()
        {
            if (_FrameDataNum == 0 || !_IsRunning)
            {
                return null;
            }
            else
            {
                _FrameDataNum = _FrameDataNum - 1;
                if (_FrameData != null)
                {
                    Bitmap _bmp2 = null;
                    try
                    {
                        lock (frameDataObj)
                        {
                            // The stream position is reset before each write because the previous
                            // write and ImageTool.GetBitmap may have moved it.
                            _FrameMs.Seek(54, SeekOrigin.Begin);
                            _FrameMs.Write(_FrameData, 0, _FrameData.Length);
                        }
                        _bmp2 = ImageTool.GetBitmap(_FrameMs);
                        // RotateNoneFlipX mirrors left to right; Rotate180FlipX is equivalent to a
                        // vertical flip, used when the camera is mounted the other way up.
                        if (_bmp2 != null)
                        {
                            //判断相机安装方式，进行图片调整
                            if (!device.IsDownInstallMode)
                                _bmp2.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            else
                                _bmp2.RotateFlip(RotateFlipType.Rotate180FlipX);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }

                    // The new bitmap replaces BmpFrameData under the lock ImgBrush and Drawing
                    // take, so they never see a half-swapped reference; the old bitmap is not
                    // disposed here.
                    lock (BmpFrameDataObj)
                    {
                        try
                        {
                            _BmpFrameData = _bmp2;
                        }
                        catch { }
                    }
                }
                //如果测量类型没有切换为低温，则发送更改消息
                if (_CurrFilter != 1 && _CurrFilter != 2)
                {
                    // Any filter other than 1 or 2, such as the -1 set by the constructor, is
                    // forced to 1 and announced through OnMeasureFilterChanged, which has no null
                    // check here.
                    _CurrFilter = 1;
                    OnMeasureFilterChanged(null, null);
                }
                return _BmpFrameData;
            }
        }

        /// <summary>
        /// 此方法是由中间键切换的图片获取方法
        /// </summary>
        /// <returns></returns>
        public Bitmap GetStreamSnap(byte[] buffer)
        {
            // Decodes the caller's buffer rather than FrameDataToSnapIRPic, which only gates
            // whether decoding happens; the separate alarm stream keeps this from disturbing
            // GetStream's stream. The returned bitmap is not stored.
            Bitmap _bmp2 = null;
            if (FrameDataToSnapIRPic != null)
            {
                try
                {
                    lock (frameDataObj)
                    {
                        // buffer must hold exactly the pixel bytes of one ImgWidth x ImgHeight
                        // 24bpp frame, because the BMP header written in the constructor fixes the
                        // decoded size.
                        _FrameMs_Alarm.Seek(54, SeekOrigin.Begin);
                        _FrameMs_Alarm.Write(buffer, 0, buffer.Length);
                    }
                    _bmp2 = ImageTool.GetBitmap(_FrameMs_Alarm);
                    if (_bmp2 != null)
                    {
                        //判断相机安装方式，进行图片调整
                        if (!device.IsDownInstallMode)
                            _bmp2.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        else
                            _bmp2.RotateFlip(RotateFlipType.Rotate180FlipX);
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            return _bmp2;
        }

        /// <summary>
        /// Maps a command key to a URL on the camera's vb.htm endpoint and sends it with a new
        /// HttpClient, returning whatever GetString yields. Palette and AutoShutterTime read
        /// param[0], so those two need a non-empty param array.
        /// </summary>
        public object SendCmd(CmdKey dwCmd, params byte[] param)
        {
            string url = string.Empty;
            HttpClient client;
            switch (dwCmd)
            {
                case CmdKey.Shutter:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.cAl0z);
                    break;
                case CmdKey.FocusAuto:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.fOc3z);
                    break;
                case CmdKey.FocusFar:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.fOc0z);
                    break;
                case CmdKey.FocusNear:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.fOc1z);
                    break;
                case CmdKey.FocusStop:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.fOc2z);
                    break;
                case CmdKey.EXPERT_MENU:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.kEy5z);
                    break;
                case CmdKey.MENU:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.kEy1z);
                    break;
                case CmdKey.ADD:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.kEy2z);
                    break;
                case CmdKey.REDUCE:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.kEy3z);
                    break;
                case CmdKey.ZIMUC:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.kEy4z);
                    break;
                case CmdKey.POPUP:
                    url = string.Format("http://{0}/vb.htm?netcmdword={1}", _CameraPara.IpAddr, GDInfraredSDK.emNetCmd.kEy0z);
                    break;
                case CmdKey.Palette:
                    // The palette index byte is formatted in decimal between the fixed prefix and
                    // suffix, for example 3 gives pAl3z.
                    url = string.Format("http://{0}/vb.htm?netcmdword=pAl{1}z", _CameraPara.IpAddr, param[0]);
                    break;
                case CmdKey.AutoShutterTime:
                    // The shutter time is padded to three digits: 5 becomes A005z and 42 becomes
                    // A042z, while 0 or any value of 100 or more sends A000z.
                    byte shutterTime = param[0];
                    if (shutterTime < 10 && shutterTime > 0)
                    {
                        url = string.Format("http://{0}/vb.htm?netcmdword=A00{1}z", _CameraPara.IpAddr, param[0]);
                    }
                    else if (shutterTime >= 10 && shutterTime < 100)
                    {
                        url = string.Format("http://{0}/vb.htm?netcmdword=A0{1}z", _CameraPara.IpAddr, param[0]);
                    }
                    else
                    {
                        url = string.Format("http://{0}/vb.htm?netcmdword=A000z", _CameraPara.IpAddr);
                    }
                    break;
                case CmdKey.Reboot:
                    // Sent by sendRebootCmdProcess once a reboot is due.
                    url = string.Format("http://{0}/vb.htm?ipcamrestartcmd", _CameraPara.IpAddr);
                    break;
            }
            client = new HttpClient(url);
            return client.GetString();
        }

        //*********************************新增函数接口*********************************
        private int _NetMTCore_Loginid = -1;
        /// <summary>
        /// -1 means no SDK login; each control method below checks it before calling the SDK.
        /// </summary>
        public int NetMTCore_Loginid
        {
            get { return _NetMTCore_Loginid; }
        }
        private string strSDKVersion = null, strFPGAVersion = null, strARMVersion = null;
        public string StrSDKVersion
        {
            get { return strSDKVersion; }
            set
            {
                if (strSDKVersion != value)
                {
                    strSDKVersion = value;
                }
            }
        }
        public string StrFPGAVersion
        {
            get { return strFPGAVersion; }
            set
            {
                if (strFPGAVersion != value)
                {
                    strFPGAVersion = value;
                }
            }
        }
        public string StrARMVersion
        {
            get { return strARMVersion; }
            set
            {
                if (strARMVersion != value)
                {
                    strARMVersion = value;
                }
            }
        }
        private int _NetMTCore_SessionId = -1;
        public int NetMTCore_SessionId
        {
            get { return _NetMTCore_SessionId; }
        }
        IntPtr m_puser = IntPtr.Zero;
        NetMTCoreSDKNew.GD_MTC_IRDeviceInfo DeviceInfo = new NetMTCoreSDKNew.GD_MTC_IRDeviceInfo();
        NetMTCoreSDKNew.GD_MTC_IRLinkInfo IRLinkInfo = new NetMTCoreSDKNew.GD_MTC_IRLinkInfo();
        NetMTCoreSDKNew.GD_MTC_IRDeviceType nDeviceType = NetMTCoreSDKNew.GD_MTC_IRDeviceType.DEVICE_TYPE_UNKNOWN;
        NetMTCoreSDKNew.PULL_DATA_TYPE nPullDataType = NetMTCoreSDKNew.PULL_DATA_TYPE.PULL_DATA_TYPE_Y16_ONLY;
        /// <summary>
        /// Static, so GD_MTC_SDK_Init runs once per process no matter how many detectors open.
        /// </summary>
        private static bool GD_MTC_SDK_Initflag = false;
        /// <summary>
        /// Prepares the image size, logs in once, opens the stream with this instance's callbacks
        /// and applies size and frame-rate settings. Returns false when the device type is unknown,
        /// the login returns 31 or the open returns 2.
        /// </summary>
        private bool NetMTCore_OpenDevice()
        {
            if (!GD_MTC_SDK_Initflag)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_Init();
                GD_MTC_SDK_Initflag = true;
            }

            // The device type decides the image size and the data pulled; an unknown type stops
            // the open before any login.
            NetMTCoreSDKNew.GD_MTC_SDK_GetDeviceType(deviceIP, ref nDeviceType);
            if (nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.DEVICE_TYPE_UNKNOWN)
            {
                return false;
            }

            DeviceInfo.IpAddress = deviceIP;
            DeviceInfo.DevType = nDeviceType;
            int nFrames = 25;
            // These three types stream 640x480 with H.264 plus Y16 data; every other type is
            // treated as 384x288 with Y16 only.
            if (nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.NET || nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.NETHS || nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.ZS02B640x480HS)
            {
                DeviceInfo.ImgWidth = 640;
                DeviceInfo.ImgHeight = 480;
                nFrames = 25;
                nPullDataType = NetMTCoreSDKNew.PULL_DATA_TYPE.PULL_DATA_TYPE_H264_AND_Y16;
                // Writes the size into the shared StaticVaries fields too, so every other reader
                // of those fields sees the last opened camera's size.
                _ImgWidth = StaticVaries.Y16Width = StaticVaries.IRWidth = DeviceInfo.ImgWidth;
                _ImgHeight = StaticVaries.Y16Height = StaticVaries.IRHeight = DeviceInfo.ImgHeight;
                TD._HighTFlagArray = new byte[ImgWidth * ImgHeight];
                TD._arrLowTemprFlag = new byte[ImgWidth * ImgHeight];
                TD.ShieldAreaFlagArray = new byte[ImgWidth * ImgHeight];
                // The shield mask is taken from the device's template array, replacing the array
                // allocated on the line above.
                TD.ShieldAreaFlagArray = device.TemplateArray;
                // The BMP template is rebuilt so its header matches the size just chosen.
                _FrameMs = new MemoryStream();
                Bitmap _bmp = new Bitmap(_ImgWidth, _ImgHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                _bmp.Save(_FrameMs, System.Drawing.Imaging.ImageFormat.Bmp);
                _FrameMs.Seek(54, SeekOrigin.Begin);
            }
            else
            {
                DeviceInfo.ImgWidth = 384;
                DeviceInfo.ImgHeight = 288;
                nPullDataType = NetMTCoreSDKNew.PULL_DATA_TYPE.PULL_DATA_TYPE_Y16_ONLY;
                _ImgWidth = StaticVaries.Y16Width = StaticVaries.IRWidth = DeviceInfo.ImgWidth;
                _ImgHeight = StaticVaries.Y16Height = StaticVaries.IRHeight = DeviceInfo.ImgHeight;
                TD._HighTFlagArray = new byte[ImgWidth * ImgHeight];
                TD._arrLowTemprFlag = new byte[ImgWidth * ImgHeight];
                TD.ShieldAreaFlagArray = new byte[ImgWidth * ImgHeight];
                TD.ShieldAreaFlagArray = device.TemplateArray;
                _FrameMs = new MemoryStream();
                Bitmap _bmp = new Bitmap(_ImgWidth, _ImgHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                _bmp.Save(_FrameMs, System.Drawing.Imaging.ImageFormat.Bmp);
                _FrameMs.Seek(54, SeekOrigin.Begin);
            }
            if (_NetMTCore_Loginid == -1)
            {
                // DevID is passed as the user pointer; the callbacks read it back with ToInt32 and
                // look it up in irdetectorlist, which is why the instance is registered under
                // DevID right after the login.
                int iLogin = NetMTCoreSDKNew.GD_MTC_SDK_Login(DeviceInfo, new IntPtr(DevID));
                if (iLogin == 31)
                    return false;
                //清除原来游离的登录状态
                AddIRDetector(this, DevID);
                _NetMTCore_Loginid = iLogin;
            }

            // The callback delegates are stored in the IRLinkInfo field, so they stay reachable as
            // long as this detector while native code holds them.
            IRLinkInfo = new NetMTCoreSDKNew.GD_MTC_IRLinkInfo();
            IRLinkInfo.DrawFunCB = null;
            IRLinkInfo.RGBCB = null;
            IRLinkInfo.H264CB = null;
            IRLinkInfo.Y16CB = null;
            IRLinkInfo.LinkStateCB = null;
            IRLinkInfo.AlarmCB = null;
            IRLinkInfo.SnapCB = null;
            IRLinkInfo.nPullDataType = nPullDataType;
            IRLinkInfo.RGBCB = new NetMTCoreSDKNew.PROCESS_RGB_CB(rgbCb);
            IRLinkInfo.Y16CB = new NetMTCoreSDKNew.PROCESS_Y16_CB(y16Cb);
            IRLinkInfo.LinkStateCB = new NetMTCoreSDKNew.PROCESS_LinkState_CB(linkstateCb);
            //打开码流
            int iSessionId = NetMTCoreSDKNew.GD_MTC_SDK_OpenStream(_NetMTCore_Loginid, ref IRLinkInfo, _CameraPara.PaletteSelectedIndex, nFrames, new IntPtr(DevID));
            // Only 2 is treated as a failed open; the failure is counted toward the timer's reboot
            // threshold, and the login is kept for the next attempt.
            if (iSessionId == 2)
            {
                _IsRunning = false;
                openIRDeviceFailTimes++;
                return false;
            }
            _NetMTCore_SessionId = iSessionId;
            _IsRunning = true;
            openIRDeviceFailTimes = 0;
            // TD's masks and measure size are resized only when the stream size differs from the
            // last applied one, so reopening the same camera keeps the existing arrays.
            if (PicWidth != DeviceInfo.ImgWidth || PicHeight != DeviceInfo.ImgHeight)
            {
                PicWidth = DeviceInfo.ImgWidth;
                PicHeight = DeviceInfo.ImgHeight;
                if (TD.ShieldAreaFlagArray.Length != PicWidth * PicHeight)
                {
                    TD.ShieldAreaFlagArray = new byte[PicWidth * PicHeight];
                    TD.ShieldAreaFlagArray = _Device.TemplateArray;
                }
                TD._HighTFlagArray = new byte[PicWidth * PicHeight];
                TD._arrLowTemprFlag = new byte[PicWidth * PicHeight];
                TD.IMeasure.ImageWidth = (short)PicWidth;
                TD.IMeasure.ImageHeight = (short)PicHeight;
            }

            //设置设备帧率
            if (PicWidth > 384 || PicHeight > 288)
            {
                // Streams larger than 384x288 are set to 15 Y16 frames per second, after the
                // stream was opened at 25.
                nFrames = 15;
                NetMTCoreSDKNew.GD_MTC_SDK_setY16FramePerSecond(_NetMTCore_Loginid, nFrames, new IntPtr(DevID));
            }
            return true;
        }

        /// <summary>
        /// Clears IsStartY16 and closes the session if one is open; the login stays valid, so
        /// NetMTCore_OpenDevice can reopen without logging in again.
        /// </summary>
        private void NetMTCore_DeviceClose()
        {
            IsStartY16 = false;
            if (_NetMTCore_SessionId != -1)
                NetMTCoreSDKNew.GD_MTC_SDK_CloseStream(_NetMTCore_SessionId);
            _NetMTCore_SessionId = -1;
        }

        public void NetMTCore_Logout()
        {
            // Zeroing the size makes the next open resize TD and lets the callbacks adopt the
            // incoming frame size again.
            PicWidth = 0;
            PicHeight = 0;
            if (_NetMTCore_Loginid != -1)
                NetMTCoreSDKNew.GD_MTC_SDK_Logout(_NetMTCore_Loginid);
            _NetMTCore_Loginid = -1;
        }

        //********************************回调函数*********************************
        public bool _IsStartY16 = false;
        /// <summary>
        /// Set true by every Y16 callback and false by NetMTCore_DeviceClose.
        /// </summary>
        public bool IsStartY16
        {
            get { return _IsStartY16; }
            set { _IsStartY16 = value; }
        }

        public bool startSnapY16
        {
            get
            {
                return _startSnapY16;
            }
            set
            {
                if (_startSnapY16 != value) _startSnapY16 = value;
            }
        }

        public bool _startSnapY16 = false;
        byte[] y16Buffer = null;
        int Y16FrameIndex = 0;
        public int linkstateinfo = 0;
        /// <summary>
        /// Static Y16 callback: finds the detector from the DevID carried in pUser, records the
        /// frame size and heartbeat, copies the frame into MeasureData and optionally dumps it to a
        /// .raw file. Returns 1 when no detector is registered for that id and 0 otherwise,
        /// including after a caught exception.
        /// </summary>
        public static int y16Cb(ref NetMTCoreSDKNew.GD_MTC_CALLBACK_Y16Info Y16Info, IntPtr pUser)
        {
            IRDetector detector = null;
            int sessionid_kb = pUser.ToInt32();
            detector = findIRDetector(sessionid_kb);
            if (detector == null)
                return 1;
            detector.IsStartY16 = true;
            lock (detector.DllDataObj)
            {
                // The size is adopted from the first frame after construction or logout, when
                // PicWidth is -1 or 0, and written to the shared StaticVaries fields.
                if (detector.PicWidth == 0 || detector.PicWidth == -1)
                {
                    detector.PicWidth = Y16Info.ImgWidth;
                    detector.PicHeight = Y16Info.ImgHeight;
                    StaticVaries.Y16Width = detector.PicWidth;
                    StaticVaries.Y16Height = detector.PicHeight;
                }
                //心跳处理
                if ((detector.realNetDataCount++) >= 65535)
                {
                    // The heartbeat wraps to 0 after 65535 so the timer's equality test keeps
                    // working; the post-increment means the stored value reaches 65536 once before
                    // the reset.
                    detector.realNetDataCount = 0;
                }
            }
            try
            {
                // The buffer is only ever enlarged. A smaller frame reuses the larger array, and
                // the copy below fills only the frame's own length.
                if (detector._MeasureData == null)
                {
                    detector._MeasureData = new short[Y16Info.Y16DataLen];
                }
                else
                {
                    if (detector._MeasureData.Length < Y16Info.Y16DataLen)
                        detector._MeasureData = new short[Y16Info.Y16DataLen];
                }
                // The copy, the optional rotation and the new-data flag are done under
                // Y16FrameDataObj, so readers holding that lock see a complete frame in its final
                // orientation.
                lock (detector.Y16FrameDataObj)
                {
                    Marshal.Copy(Y16Info.Y16Data, detector._MeasureData, 0, Y16Info.Y16DataLen);
                    // Here the data is rotated when the camera is not in down-install mode, while
                    // GetStream mirrors bitmaps in both modes.
                    if (!detector.device.IsDownInstallMode)
                        detector.rotationTranformY16();
                    detector.Y16FrameDataFlag = true;
                    detector.Y16FrameIndex = 0;
                }

                // A snapshot request saves one raw frame of two bytes per value, named after the
                // local time to the second in the application directory, then clears the request
                // so only one frame is written.
                if (detector._startSnapY16)
                {//存储原始y16数据
                    using (FileStream fs = new FileStream(System.AppDomain.CurrentDomain.BaseDirectory + DateTime.Now.ToString("yyyyMMdd HHmmss") + ".raw", FileMode.Create))
                    {
                        // The byte buffer is allocated once, from the first snapshot frame's
                        // length.
                        if (detector.y16Buffer == null)
                            detector.y16Buffer = new byte[Y16Info.Y16DataLen * 2];
                        Marshal.Copy(Y16Info.Y16Data, detector.y16Buffer, 0, Y16Info.Y16DataLen * 2);
                        fs.Write(detector.y16Buffer, 0, Y16Info.Y16DataLen * 2);
                        detector._startSnapY16 = false;
                    }
                }
                detector.linkstateinfo = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        static DateTime LastTime = DateTime.Now;
        /// <summary>
        /// Registered with the SDK as the link-state callback; it ignores the event and always
        /// reports 0.
        /// </summary>
        public int linkstateCb(ref NetMTCoreSDKNew.GD_MTC_CALLBACK_LinkStateInfo LinkStateInfo, IntPtr pUser)
        {
            return 0;
        }

        /// <summary>
        /// Converts Y16 values to 8-bit grey written three bytes per pixel, so Y8 needs at least 3
        /// x nWidth x nHeight bytes. A histogram trims the 10 most extreme samples at each end, the
        /// remaining range is stretched by the contrast percentage, and the mean is moved to the
        /// brightness percentage.
        /// </summary>
        public static void Y16toY8(ref byte[] Y8, short[] Y16, int nWidth, int nHeight, int nContrastExp, int nBrightExp)
        {
            int i;
            int ImageSize = 0, GRAYCount = 10, nSum = 0, nValue_1 = 0, nValue_2 = 0, nStretch = 0, nOffset = 0;
            int Y = 0;
            int Ymean;
            int Slope;
            int Ystar;
            int YstarNew;
            int ImageSizeMul;
            int[] nHist = new int[16384];
            ImageSize = nWidth * nHeight;
            // Percentages become 0..255 targets with integer division, so a contrast of 50 gives
            // 127 and a brightness of 50 gives 127.
            ImageSizeMul = nContrastExp * 255 / 100;
            YstarNew = nBrightExp * 255 / 100;
            //计算均值
            for (i = 0; i < ImageSize; i++)
            {
                // Samples are shifted by 4096 so they index the 16384-bin histogram. A sample
                // below -4096 or above 12287 would fall outside it, so it is skipped and left out
                // of the mean.
                if ((Y16[i] + 4096) >= 0 && (Y16[i] + 4096) < 16384)
                {
                    nHist[(Y16[i] + 4096)]++;
                    nSum += (Y16[i] + 4096);
                }
            }
            // The mean is of the shifted values, and the sum is divided by the full pixel count.
            Ymean = nSum / ImageSize;
            nSum = 0;
            //统计灰度截断值
            for (i = 0; i < 16384; i++)
            {
                // nValue_1 is the first bin where the running count exceeds 10, and the reverse
                // scan below finds nValue_2 the same way from the top, so a few outliers do not
                // set the range.
                nSum += nHist[i];
                if (nSum > GRAYCount)
                {
                    nValue_1 = i;
                    break;
                }
            }
            nSum = 0;
            for (i = 16384 - 1; i > 0; i--)
            {
                nSum += nHist[i];
                if (nSum > GRAYCount)
                {
                    nValue_2 = i;
                    break;
                }
            }
            //对比度
            nOffset = nValue_2 - nValue_1 + 1;
            // Narrow ranges are widened: for nOffset = 100, nStretch is 56 and the divisor becomes
            // 156, so a flat scene is not stretched across the whole grey range.
            if (nOffset < 128)
            {
                nStretch = 2 * (128 - nOffset);
            }

            // Slope is fixed point with 10 fraction bits; with contrast 50 and divisor 156 it is
            // 1024 x 127 / 156 = 833, about 0.81 grey levels per count.
            Slope = 1024 * ImageSizeMul / (nOffset + nStretch);
            // Ystar offsets the scale so the mean lands on the brightness target: with mean 5050
            // and slope 833, (5050 x 833) >> 10 is 4108 and Ystar is 127 - 4108 = -3981.
            Ystar = YstarNew - (Ymean * Slope >> 10);
            //计算灰度值
            unsafe
            {
                for (i = 0; i < ImageSize; i++)
                {
                    // Continuing the example, a sample shifted to 5050 gives 4108 - 3981 = 127;
                    // results above 255 or below 0 are clamped to white or black.
                    Y = ((Y16[i] + 4096) * Slope >> 10) + Ystar;
                    if (Y > 255)
                    {
                        Y8[i * 3] = 255; Y8[i * 3 + 1] = 255; Y8[i * 3 + 2] = 255;
                    }
                    else if (Y < 0)
                    {
                        Y8[i * 3] = 0; Y8[i * 3 + 1] = 0; Y8[i * 3 + 2] = 0;
                    }
                    else
                    {
                        Y8[i * 3] = (byte)(Y); Y8[i * 3 + 1] = (byte)(Y); Y8[i * 3 + 2] = (byte)(Y);
                    }
                }
            }
        }
        /// <summary>
        /// Static RGB callback: finds the detector from pUser, copies the frame into both FrameData
        /// and FrameDataToSnapIRPic under DllDataObj, then marks one unread frame for GetStream.
        /// Returns 1 when no detector is registered and 0 otherwise.
        /// </summary>
        public static int rgbCb(ref NetMTCoreSDKNew.GD_MTC_CALLBACK_RGBInfo RGBInfo, IntPtr pUser)
        {
            IRDetector detector = null;
            int sessionid_kb = pUser.ToInt32();
            detector = findIRDetector(sessionid_kb);
            if (detector == null)
                return 1;
            // Only 0 is checked here, so after construction, where PicWidth is -1, the size is
            // left to the Y16 callback or to NetMTCore_OpenDevice.
            if (detector.PicWidth == 0)
            {
                detector.PicWidth = RGBInfo.ImgWidth;
                detector.PicHeight = RGBInfo.ImgHeight;
                StaticVaries.Y16Width = detector.PicWidth;
                StaticVaries.Y16Height = detector.PicHeight;
            }
            // Holding DllDataObj during the copy means CloseStream, which takes the same lock,
            // waits for a copy in progress before closing the stream.
            lock (detector.DllDataObj)
            {
                int nLen = RGBInfo.ImgWidth * RGBInfo.ImgHeight * 3;
                if (detector._FrameData == null)
                {
                    detector._FrameData = new byte[RGBInfo.RGBDataLen];
                }
                else
                {
                    if (detector._FrameData.Length < RGBInfo.RGBDataLen)
                        detector._FrameData = new byte[RGBInfo.RGBDataLen];
                }
                if (detector._FrameDataToSnapIRPic == null)
                {
                    detector._FrameDataToSnapIRPic = new byte[RGBInfo.RGBDataLen];
                }
                else
                {
                    if (detector._FrameDataToSnapIRPic.Length < RGBInfo.RGBDataLen)
                        detector._FrameDataToSnapIRPic = new byte[RGBInfo.RGBDataLen];
                }
                try
                {
                    // Both buffers only grow; a smaller frame fills the start of a larger array
                    // and leaves older bytes after it.
                    Marshal.Copy(RGBInfo.RGBData, detector._FrameData, 0, RGBInfo.RGBDataLen);
                    Marshal.Copy(RGBInfo.RGBData, detector._FrameDataToSnapIRPic, 0, RGBInfo.RGBDataLen);
                }
                catch (SystemException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            // The count is set to 1, not incremented, so frames that arrive before GetStream runs
            // overwrite each other and only the newest is decoded.
            detector._FrameDataNum = 1;
            return 0;
        }

        /// <summary>
        /// True until the first Shutter call on this instance, which turns automatic shutter
        /// correction off once.
        /// </summary>
        private bool ShutterTime = true;
        /// <summary>
        /// Fires one manual shutter correction, switching off the automatic one first on the first
        /// call; nothing happens without a login.
        /// </summary>
        public void Shutter()
        {
            if (_NetMTCore_Loginid != -1)
            {
                //首次打开设备要设置不自动快门校正，之后不用再设置
                if (ShutterTime)
                {
                    NetMTCoreSDKNew.GD_MTC_SDK_DisableShutter(_NetMTCore_Loginid, new IntPtr(DevID));
                    ShutterTime = false;
                }
                NetMTCoreSDKNew.GD_MTC_SDK_Shutter(_NetMTCore_Loginid, new IntPtr(DevID));
            }
        }
        public void ShutterTimer(int time)
        {
            if (_NetMTCore_Loginid != -1)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_SetShutterTime(_NetMTCore_Loginid, time, new IntPtr(DevID));
            }
        }
        public void focus(bool nearorfar)
        {
            if (_NetMTCore_Loginid != -1)
            {
                if (nearorfar)
                    NetMTCoreSDKNew.GD_MTC_SDK_FocusNear(_NetMTCore_Loginid, new IntPtr(DevID));
                else
                    NetMTCoreSDKNew.GD_MTC_SDK_FocusFar(_NetMTCore_Loginid, new IntPtr(DevID));
            }
        }
        public void focusStop()
        {
            if (_NetMTCore_Loginid != -1)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_FocusStop(_NetMTCore_Loginid, new IntPtr(DevID));
            }
        }

        /// <summary>
        /// Accepts palette indexes 0 to 8 only; out-of-range values and calls without a login are
        /// ignored, and the session id is passed to the SDK.
        /// </summary>
        public void SetColorBar(int index)
        {
            if (index < 0 || index > 8)
                return;
            if (_NetMTCore_Loginid != -1)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_SetPalette(_NetMTCore_SessionId, index, new IntPtr(DevID));

            }
        }

        /// <summary>
        /// Accepts 1 to 100 only; values outside that range or calls without a login do nothing.
        /// </summary>
        public void SetBrightness(int BrightnessValue)
        {
            if (BrightnessValue <= 0 || BrightnessValue > 100)
                return;
            if (_NetMTCore_Loginid != -1)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_SetBrightness(_NetMTCore_SessionId, BrightnessValue);
            }
        }
        public void SetContrast(int ContrastValue)
        {
            if (ContrastValue <= 0 || ContrastValue > 100)
                return;
            if (_NetMTCore_Loginid != -1)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_SetContrast(_NetMTCore_SessionId, ContrastValue);
            }
        }
        public void GetSDKVersion(System.Text.StringBuilder sbSDKVersion)
        {
            if (_NetMTCore_Loginid != -1)
            {
                NetMTCoreSDKNew.GD_MTC_SDK_GetSDKVersion(_NetMTCore_SessionId, sbSDKVersion, new IntPtr(DevID));
            }

        }
        /// <summary>
        /// Sets the mounting orientation: on NET cameras it sends the up or down install HTTP
        /// command, and on NETHS and ZS02B640x480HS cameras a new thread sets the flip and saves
        /// it. nFlag 0 chooses the upright orientation on NET cameras.
        /// </summary>
        public void SetImageFlip(int nFlag)
        {
            if (_NetMTCore_Loginid != -1)
            {
                if (nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.NET)
                {
                    //正置，即成像方向与刻字相同,默认调用该接口,保持正置，若相机要进行自动补偿需要将本行注释
                    if (nFlag == 0)
                    {
                        SendCmd(CmdKey.UpInstall, new byte[] { });
                    }
                    else
                    {
                        SendCmd(CmdKey.DownInstall, new byte[] { });
                    }
                }
                else if ((nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.NETHS) || (nDeviceType == NetMTCoreSDKNew.GD_MTC_IRDeviceType.ZS02B640x480HS))
                {
                    // The flag is handed to the worker thread through a field, which changeInstall
                    // reads when it runs.
                    Flag = nFlag;
                    Thread t = new Thread(new ThreadStart(changeInstall));
                    t.Start();
                }
            }
        }
        int Flag = 0;
        /// <summary>
        /// Applies the flip to the open session and then calls GD_MTC_SDK_saveB2 on the same
        /// session.
        /// </summary>
        private void changeInstall()
        {
            NetMTCoreSDKNew.GD_MTC_SDK_SetImageFlip(_NetMTCore_SessionId, Flag);
            NetMTCoreSDKNew.GD_MTC_SDK_saveB2(_NetMTCore_SessionId, IntPtr.Zero);
        }
        /// <summary>
        /// Runs every 3 seconds on a timer thread once the device reports it is initialised. It
        /// either starts a reboot after three failed opens or, when no Y16 data arrived since the
        /// last tick, shows no-signal and reopens a stopped stream.
        /// </summary>
        private void tmrCheckConnectionStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!device.initflag)
                return;
            // The timer is disabled during the check so a slow ping or SDK open does not overlap
            // the next tick; it is re-enabled at the end.
            if (tmrCheckConnectionStatus != null)
                tmrCheckConnectionStatus.Enabled = false;
            //先判断相机是否回调：在相机允许reboot条件下，如果相机没有正常Y16数据流模式下，进行摄像机reboot，其他条件下进行相机断线重连
            if ((device.EnableRebootIRCamera) && (!_IsRunning) && (openIRDeviceFailTimes == 3))
            {
                // The failure count is cleared before the reboot, so three more failed opens are
                // needed before the next one.
                openIRDeviceFailTimes = 0;
                sendRebootCmd();
            }
            else//如果发现相机之前有回调，并且目前系统未检测到Y16数据，则进行相机重连操作
            {
                // Equal counters mean no Y16 callback ran during the last interval; a running
                // stream only gets the no-signal notice, and a stopped one is also reopened.
                if (realNetDataCount == historyNetDataCount)
                {
                    NoSignalEventHandlerEvent();
                    if (!_IsRunning)
                    {
                        // A successful reopen asks the device to refresh its curves.
                        bool opened = OpenStream();
                        if (opened)
                            _Device.updateCurves();
                    }
                }
            }
            // The current heartbeat becomes the baseline for the next tick.
            historyNetDataCount = realNetDataCount;
            if (tmrCheckConnectionStatus != null && !tmrCheckConnectionStatus.Enabled)
                tmrCheckConnectionStatus.Enabled = true;
        }
        System.Timers.Timer tmrCheckConnectionStatus;

        /// <summary>
        /// The reboot runs on a background thread so the ping and HTTP request do not block the
        /// timer, and the thread does not keep the process alive.
        /// </summary>
        private void sendRebootCmd()
        {
            sendRebootCmdThread = new Thread(new ThreadStart(sendRebootCmdProcess));
            sendRebootCmdThread.IsBackground = true;
            sendRebootCmdThread.Start();
        }

        private void sendRebootCmdProcess()
        {
            deviceIP = _CameraPara.IpAddr;
            if (deviceIP == "")
            {
                return;
            }
            // 检查相机网线问题
            if (!TestNetConnection(deviceIP))
            {
                // An unreachable camera clears the failure count and skips the reboot, so it is
                // retried only after three more failed opens.
                openIRDeviceFailTimes = 0;
                return;
            }
            SendCmd(CmdKey.Reboot, null);
        }

        /// <summary>
        /// Determine wether network available
        /// </summary>
        /// <param name="ipAddress"> one type url address </param>
        /// <returns></returns>
        private bool TestNetConnection(string ipAddress)
        {
            // Sends one ping with a 64 ms timeout; any SystemException from Send is logged and
            // treated as not reachable.
            Ping ping = new Ping();
            PingReply pingReply = null;
            try
            {
                pingReply = ping.Send(ipAddress, 64);
            }
            catch (SystemException ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
            return ((pingReply != null) && (pingReply.Status == IPStatus.Success)); //Connection OK
        }


        /// <summary>
        /// 获取红外画面和可见画面平台的坐标换算
        /// </summary>
        /// <param name="srcTPs">可见温度检验点对象数组[368*288]</param>
        private TemprPoint[] GetTransformIRCoordinate(TemprPoint[] srcTPs)
        {
            // Copies the points into a new MeasureTPs array and scales their positions from the
            // Y16 frame size to the display image size; for example, with Y16Width 384 and
            // ImgWidth 640, x = 192 becomes 192 x 640 / 384 = 320. Returns null for null input and
            // leaves MeasureTPs unchanged in that case.
            if (srcTPs == null)
            {
                return null;
            }
            //重新初始化
            MeasureTPs = new TemprPoint[srcTPs.Length];
            for (int i = 0; i < (srcTPs.Length); i++)
            {
                MeasureTPs[i].ADValue = srcTPs[i].ADValue;
                MeasureTPs[i].Temperature = srcTPs[i].Temperature;
                MeasureTPs[i].Pt.X = srcTPs[i].Pt.X * _ImgWidth / StaticVaries.Y16Width;
                MeasureTPs[i].Pt.Y = srcTPs[i].Pt.Y * _ImgHeight / StaticVaries.Y16Height;
                MeasureTPs[i].TemperatureColor = srcTPs[i].TemperatureColor;
                MeasureTPs[i].CrossColor = srcTPs[i].CrossColor;
                MeasureTPs[i].FontColor = srcTPs[i].FontColor;
            }
            return MeasureTPs;
        }

        /// <summary>
        /// Same scaling for two sets: the first set fills the start of MeasureTPs and the second
        /// follows at offset nCount, and either set may be null as long as one is not.
        /// </summary>
        private TemprPoint[] GetTransformIRCoordinate(TemprPoint[] srcTPs1, TemprPoint[] srcTPs2)
        {
            if (srcTPs1 == null && srcTPs2 == null)
            {
                return null;
            }
            int dwSrcAdd1 = 0, dwSrcAdd2 = 0;
            if (srcTPs1 != null)
                dwSrcAdd1 = srcTPs1.Length;
            if (srcTPs2 != null)
                dwSrcAdd2 = srcTPs2.Length;
            //重新初始化
            MeasureTPs = new TemprPoint[dwSrcAdd1 + dwSrcAdd2];
            int nCount = 0;
            if (srcTPs1 != null)
            {
                for (int i = 0; i < srcTPs1.Length; i++)
                {
                    MeasureTPs[i].ADValue = srcTPs1[i].ADValue;
                    MeasureTPs[i].Temperature = srcTPs1[i].Temperature;
                    MeasureTPs[i].Pt.X = srcTPs1[i].Pt.X * _ImgWidth / StaticVaries.Y16Width;
                    MeasureTPs[i].Pt.Y = srcTPs1[i].Pt.Y * _ImgHeight / StaticVaries.Y16Height;
                    MeasureTPs[i].TemperatureColor = srcTPs1[i].TemperatureColor;
                    MeasureTPs[i].CrossColor = srcTPs1[i].CrossColor;
                    MeasureTPs[i].FontColor = srcTPs1[i].FontColor;
                }
                nCount = srcTPs1.Length;
            }
            if (srcTPs2 != null)
            {
                for (int j = 0; j < (srcTPs2.Length); j++)
                {
                    MeasureTPs[j + nCount].ADValue = srcTPs2[j].ADValue;
                    MeasureTPs[j + nCount].Temperature = srcTPs2[j].Temperature;
                    MeasureTPs[j + nCount].Pt.X = srcTPs2[j].Pt.X * _ImgWidth / StaticVaries.Y16Width;
                    MeasureTPs[j + nCount].Pt.Y = srcTPs2[j].Pt.Y * _ImgHeight / StaticVaries.Y16Height;
                    MeasureTPs[j + nCount].TemperatureColor = srcTPs2[j].TemperatureColor;
                    MeasureTPs[j + nCount].CrossColor = srcTPs2[j].CrossColor;
                    MeasureTPs[j + nCount].FontColor = srcTPs2[j].FontColor;
                }
            }
            return MeasureTPs;
        }

        private Point _TemprPoint;
        private bool _IsDrawMouseT = false;
        private bool _IsDrawAD = false;
        private string _MouseStr;
        private IDrawObject _DrawObject;

        public bool IsDrawMouseT
        {
            set { _IsDrawMouseT = value; }
        }

        public bool IsDrawAD
        {
            set { _IsDrawAD = value; }
        }

        public Point TemprPoint
        {
            set { _TemprPoint = value; }
        }

        public string MouseStr
        {
            set { _MouseStr = value; }
        }

        /// <summary>
        /// Draws the temperature points, and optionally the cursor reading, onto BmpFrameData. The
        /// low-temperature set is added only when it exists and its alarm is open; every exception
        /// is swallowed, so a failed draw leaves the frame as it was.
        /// </summary>
        public void Drawing()
        {
            if (_DrawObject != null && _BmpFrameData != null && _TD != null && (_TD.TemprPoints != null || _TD.TemprPoints_LT!=null))
            {
                try
                {
                    float x = _TemprPoint.X; float y = _TemprPoint.Y;
                    KeyValuePair<short, float> p = new KeyValuePair<short, float>();
                    p = _TD.GetTemperature((short)x, (short)y);
                    // The cursor reading is the temperature to one decimal, with the raw AD value
                    // on a second line when debug info is on.
                    _MouseStr = string.Format("{0}℃{1}", p.Value.ToString("F1"), device.IsShowDebugInfo ? "\n" + p.Key.ToString() : "");

                    // Drawing happens under BmpFrameDataObj, so GetStream cannot swap the bitmap
                    // during the overlay.
                    lock (BmpFrameDataObj)
                    {
                        try
                        {
                            if (_TD.TemprPoints_LT == null || !_TD.IsOpenAlarm_LT)
                            {
                                if (!_IsDrawMouseT)
                                {
                                    _DrawObject.Drawing(_BmpFrameData, GetTransformIRCoordinate(_TD.TemprPoints));
                                }
                                else
                                    _DrawObject.Drawing(_BmpFrameData, GetTransformIRCoordinate(_TD.TemprPoints), _MouseStr, _TemprPoint);
                            }
                            else
                            {
                                if (!_IsDrawMouseT)
                                    _DrawObject.Drawing(_BmpFrameData, GetTransformIRCoordinate(_TD.TemprPoints, _TD.TemprPoints_LT));
                                else
                                    _DrawObject.Drawing(_BmpFrameData, GetTransformIRCoordinate(_TD.TemprPoints, _TD.TemprPoints_LT), _MouseStr, _TemprPoint);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// 此方法由中间键切换图片时使用
        /// </summary>
        public void Drawing(bool measureDataUpdated)
        {
            // With true, the points are rescaled from TD.TemprPoints; with false, the MeasureTPs
            // left by the last scaling are drawn again, and nothing is drawn once CloseStream has
            // cleared them. Unlike Drawing(), this overload does not take BmpFrameDataObj.
            if (_DrawObject != null && _BmpFrameData != null && _TD != null && _TD.TemprPoints != null)
            {
                try
                {
                    if (measureDataUpdated)
                    {
                        _DrawObject.Drawing(_BmpFrameData, GetTransformIRCoordinate(_TD.TemprPoints));
                    }
                    else
                    {
                        if (MeasureTPs != null)
                            _DrawObject.Drawing(_BmpFrameData, MeasureTPs);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disposes the reconnect timer but leaves the stream and login open; OpenStream creates a
        /// new timer on its next call.
        /// </summary>
        public void Stop()
        {
            if (tmrCheckConnectionStatus != null)
            {
                tmrCheckConnectionStatus.Enabled = false;
                tmrCheckConnectionStatus.Close();
                tmrCheckConnectionStatus = null;
            }
        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        public void CloseStream()
        {
            // Only disables the timer, so a later OpenStream reuses it without starting it again.
            if (tmrCheckConnectionStatus != null)
                tmrCheckConnectionStatus.Enabled = false;
            if (!_IsRunning)
                return;
            _IsRunning = false;
            // _IsRunning is cleared first and the short pause follows, giving a callback already
            // in progress time to finish before the stream is closed.
            Thread.Sleep(100);
            // DllDataObj is the lock both callbacks take, so the close and unregister cannot run
            // inside an RGB copy.
            lock (DllDataObj)
            {
                try
                {
                    DeviceClose();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            // Clearing MeasureTPs stops Drawing(false) from drawing points left from the closed
            // session.
            MeasureTPs = null;
            _IsRunning = false;
            GC.Collect();
        }
    }
}
