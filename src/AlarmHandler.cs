/*
 * Turns the infrared detector's per-frame alarm flag into an alarm with three phases: a start
 * delay, a snapping phase and a stop delay. One ProcessAlarm call per frame drives it. While
 * alarming, SnapIfDue takes paired infrared and visible pictures at most once per SnapPicPeriod
 * and at most SnapPicMaxCount times. SnapPicture copies the pair and saves it under a folder named
 * from the alarm start. Each snap then goes to the picture socket server and is posted as JSON on
 * a background thread, with the cookies kept by Httplogin for the session endpoint.
 * WholeDataProcess pushes the live frame pair on its own, while a separate thread feeds queued
 * visible frames to the native face tracker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ZENDENO.DataProvider;
using ZENDENO.DataProvider.InterfaceLayer;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 报警处理器：报警延时、报警中抓拍、停止延时，图片保存、推送和人脸跟踪
    /// </summary>
    public class AlarmHandler : IAlarmHandler
    {
        #region 成员变量
        /// <summary>
        /// 推送的可见光图像缩小倍数
        /// </summary>
        public static int Scale = 2;

        /// <summary>
        /// Supplies the detector, camera, output settings and device ID; every method reads through
        /// it at call time, so a replaced device takes effect on the next call.
        /// </summary>
        private Device _Device;
        /// <summary>
        /// Starts at Alarm_None; ProcessAlarm's default branch handles Alarm_None together with any
        /// state its other cases do not list.
        /// </summary>
        private AlarmStatus _AlarmStatus = AlarmStatus.Alarm_None;
        /// <summary>
        /// Set by StartAlarm and cleared by StopAlarm, so it stays true through the stop delay;
        /// AlarmFlag and the alarm group sent by WholeDataProcess depend on it.
        /// </summary>
        private bool _IsAlarming = false;
        /// <summary>
        /// Seconds the flag must stay nonzero before StartAlarm runs; the check happens on later
        /// frames, so with 0 the alarm starts on the frame after the one that entered
        /// Alarm_StartDelay.
        /// </summary>
        private double _StartAlarmDelayTime = 0;
        /// <summary>
        /// Seconds of zero flag, counted from entering Alarm_StopDelay, before StopAlarm clears the
        /// alarm.
        /// </summary>
        private double _StopAlarmDelayTime = 0;
        /// <summary>
        /// 抓拍周期（秒），配置小于0.5时才替换
        /// </summary>
        private double _SnapPicPeriod = 0.5;
        /// <summary>
        /// Pictures taken in the current alarm; SnapPicture names files with its value before
        /// SnapIfDue increments it, so the first pair is IR_0.jpg and VL_0.jpg.
        /// </summary>
        private int _SnapPicCount = 0;
        /// <summary>
        /// 未配置时大于8，由配置的抓拍数量替换
        /// </summary>
        private int _SnapPicMaxCount = 10;
        /// <summary>
        /// Joined to the date folder with no separator in between, so it needs its own trailing
        /// backslash.
        /// </summary>
        private string _AlarmPicRootPath = string.Empty;
        /// <summary>
        /// Last nonzero flag seen during the alarm; zero frames in the stop delay do not change it.
        /// </summary>
        private int _AlarmFlag = 0;

        /// <summary>
        /// 当前状态开始的时间
        /// </summary>
        private DateTime _StatusTime = DateTime.Now;
        /// <summary>
        /// MinValue makes the first snap after StartAlarm due at once, whatever the period.
        /// </summary>
        private DateTime _LastSnapTime = DateTime.MinValue;
        /// <summary>
        /// 本次报警的开始时间，同一次报警的图片存于同一目录
        /// </summary>
        private DateTime _AlarmStartTime = DateTime.Now;
        /// <summary>
        /// The alarm start as yyyyMMddHHmmss; StopAlarm leaves it set, and WholeDataProcess hides
        /// it by checking _IsAlarming.
        /// </summary>
        private string _AlarmGroupName = null;

        /// <summary>
        /// 报警推送登录会话
        /// </summary>
        private HttpClientContext _HttpContext = new HttpClientContext();
        #endregion

        #region 人脸跟踪成员
        /// <summary>
        /// Previous-frame input to the native tracker; traceVLFace overwrites it with the current
        /// result after every call.
        /// </summary>
        private VLFaceDetectDll.APIstObjPos _VLAPIpre_frame_state = new VLFaceDetectDll.APIstObjPos();
        /// <summary>
        /// Filled by the native tracker for the frame being processed; InitVLFaceTrack gives both
        /// states 60-element box arrays.
        /// </summary>
        private VLFaceDetectDll.APIstObjPos _VLAPIcur_frame_state = new VLFaceDetectDll.APIstObjPos();
        /// <summary>
        /// Shared by EnterVLTraceDataQueue and the tracking thread and locked on itself; it owns
        /// the bitmaps it holds.
        /// </summary>
        private Queue<VLTraceData> _VLTraceDataQueue = new Queue<VLTraceData>();
        private const int _VLTraceDataQueueCapacity = 5;
        /// <summary>
        /// Created once by InitVLFaceTrack; its loop has no exit, so it runs as a background thread
        /// for the life of the process.
        /// </summary>
        private Thread _VLTraceThread = null;
        private bool _EnterTraceFaceListFlag = false;
        /// <summary>
        /// Passed by ref to ImageTool.RGB24Byte for each frame; only the tracking thread touches
        /// it.
        /// </summary>
        private byte[] _TraceRGB = null;
        /// <summary>
        /// Taken from the datatime of the frame the tracking thread last dequeued, before that
        /// frame is tracked.
        /// </summary>
        private DateTime _GetVLBmpTime = DateTime.Now;
        #endregion

        #region 构造函数
        public AlarmHandler(Device device)
        {
            _Device = device;
        }
        #endregion

        #region 属性
        public Device Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public AlarmStatus AlarmStatus
        {
            get { return _AlarmStatus; }
            set { _AlarmStatus = value; }
        }

        public bool IsAlarming
        {
            get { return _IsAlarming; }
            set { _IsAlarming = value; }
        }

        public double StartAlarmDelayTime
        {
            get { return _StartAlarmDelayTime; }
            set { _StartAlarmDelayTime = value; }
        }

        public double StopAlarmDelayTime
        {
            get { return _StopAlarmDelayTime; }
            set { _StopAlarmDelayTime = value; }
        }

        public double SnapPicPeriod
        {
            get { return _SnapPicPeriod; }
            set { _SnapPicPeriod = value; }
        }

        public int SnapPicCount
        {
            get { return _SnapPicCount; }
            set { _SnapPicCount = value; }
        }

        public int SnapPicMaxCount
        {
            get { return _SnapPicMaxCount; }
            set { _SnapPicMaxCount = value; }
        }

        public string AlarmPicRootPath
        {
            get { return _AlarmPicRootPath; }
            set { _AlarmPicRootPath = value; }
        }

        /// <summary>
        /// 报警中为报警标志（1高温，2低温，3高低温），否则为0
        /// </summary>
        public int AlarmFlag
        {
            // Reports 0 whenever _IsAlarming is false, including while a pending alarm waits in
            // Alarm_StartDelay.
            get { return _IsAlarming ? _AlarmFlag : 0; }
        }

        public bool IsOpenAlarmIcon { get; set; }

        public DateTime VLFaceSend { get; set; }

        public DateTime GetVLBmpTime
        {
            get { return _GetVLBmpTime; }
        }

        public SendPicData LastHttpAlarmData { private get; set; }

        public AlarmPicSocketServer alarmPicSocketServer { get; set; }

        public ZENDENO.Serial.UDPSerial UDPShengshiSerial { private get; set; }

        public bool IsFaceAlarm { get; private set; }

        public bool IsFaceAlarmToChangeColor { get; private set; }

        public bool RepeatAlarmFaceTickoutflag { get; set; }

        /// <summary>
        /// 当前跟踪到的人脸数
        /// </summary>
        public int AlarmFaceNumber { get; private set; }

        public VLFaceDetectDll.APIstObjPos VLAPIpre_frame_state
        {
            get { return _VLAPIpre_frame_state; }
        }

        /// <summary>
        /// 人脸跟踪已初始化，可见光帧可以进入跟踪队列
        /// </summary>
        public bool EnterTraceFaceListFlag
        {
            get { return _EnterTraceFaceListFlag; }
        }
        #endregion

        #region 事件
        public event EventHandler StartAlarmFlash;

        public event EventHandler StopAlarmFlash;

        public event DelegateBaseClass.BaseTypeDelegate<int> SendUDPDataEventHandler;
        #endregion

        #region 报警处理
        /// <summary>
        /// 每处理一帧红外数据调用一次：按温度检测的报警标志推进报警状态
        /// </summary>
        public void ProcessAlarm()
        {
            // Sampled once so every branch acts on the same value; 0 means no temperature alarm in
            // this frame.
            int flag = _Device.IRDetector.TD.AlarmFlag;
            DateTime now = DateTime.Now;
            switch (_AlarmStatus)
            {
                // Example with a 1.0 s delay and frames every 0.4 s: the flag appears at t=0,
                // entering this state, is still set at 0.4 and 0.8, and StartAlarm runs at 1.2. A
                // single zero frame before that cancels it with no alarm raised.
                case AlarmStatus.Alarm_StartDelay:
                    if (flag == 0)
                        _AlarmStatus = AlarmStatus.Alarm_None;
                    else if ((now - _StatusTime).TotalSeconds >= _StartAlarmDelayTime)
                        StartAlarm(flag);
                    break;
                // All three alarming states behave alike; the stored state only tells whether more
                // pictures can still be taken.
                case AlarmStatus.Alarm_In:
                case AlarmStatus.Alarm_SnapPic:
                case AlarmStatus.AlarmIn_SnapMax:
                    if (flag == 0)
                    {
                        // Restarts the clock so the stop delay counts from the first zero frame.
                        _AlarmStatus = AlarmStatus.Alarm_StopDelay;
                        _StatusTime = now;
                    }
                    else
                    {
                        _AlarmFlag = flag;
                        SnapIfDue(now);
                    }
                    break;
                // A returning flag resumes the same alarm: the group, the picture count and
                // _LastSnapTime are kept, and the state is rebuilt from the count. With a 2 s stop
                // delay, a zero at t=0 and a nonzero flag at t=1.5 continue the alarm; zeros
                // through t=2.0 end it.
                case AlarmStatus.Alarm_StopDelay:
                    if (flag != 0)
                    {
                        _AlarmFlag = flag;
                        _AlarmStatus = _SnapPicCount < _SnapPicMaxCount ? AlarmStatus.Alarm_SnapPic : AlarmStatus.AlarmIn_SnapMax;
                    }
                    else if ((now - _StatusTime).TotalSeconds >= _StopAlarmDelayTime)
                        StopAlarm();
                    break;
                // Covers Alarm_None; the start delay is measured from this frame.
                default:
                    if (flag != 0)
                    {
                        _AlarmStatus = AlarmStatus.Alarm_StartDelay;
                        _StatusTime = now;
                    }
                    break;
            }
        }

        /// <summary>
        /// 启动报警：提示、通知并抓拍第一张
        /// </summary>
        private void StartAlarm(int flag)
        {
            // Fixes the alarm's identity: the group name and the picture folder both come from
            // this time, so every picture of the alarm shares one folder.
            _AlarmStartTime = DateTime.Now;
            _AlarmGroupName = _AlarmStartTime.ToString("yyyyMMddHHmmss");
            _AlarmFlag = flag;
            // Counters are reset before the first SnapIfDue so its count and period checks start
            // fresh.
            _SnapPicCount = 0;
            _LastSnapTime = DateTime.MinValue;
            _IsAlarming = true;
            _AlarmStatus = AlarmStatus.Alarm_In;
            IsOpenAlarmIcon = true;
            // Handlers run synchronously on the calling thread, before the first picture is taken.
            if (StartAlarmFlash != null)
                StartAlarmFlash(this, EventArgs.Empty);
            if (SendUDPDataEventHandler != null)
                SendUDPDataEventHandler(flag);
            // Passing the start time makes the first picture's time equal to the alarm's start.
            SnapIfDue(_AlarmStartTime);
        }

        /// <summary>
        /// 到抓拍周期且未到最大数量时抓拍
        /// </summary>
        private void SnapIfDue(DateTime now)
        {
            // At the maximum nothing more is taken; a maximum of 0 means no pictures at all for
            // the alarm.
            if (_SnapPicCount >= _SnapPicMaxCount)
            {
                _AlarmStatus = AlarmStatus.AlarmIn_SnapMax;
                return;
            }
            // With a 0.5 s period and a last snap at 10.0 s, a call at 10.3 s returns here and one
            // at 10.5 s or later snaps.
            if ((now - _LastSnapTime).TotalSeconds < _SnapPicPeriod)
                return;
            AlarmData data = SnapPicture(now);
            // A missing frame leaves the count and time unchanged, so the next frame retries.
            if (data == null)
                return;
            _LastSnapTime = now;
            _SnapPicCount++;
            _AlarmStatus = _SnapPicCount < _SnapPicMaxCount ? AlarmStatus.Alarm_SnapPic : AlarmStatus.AlarmIn_SnapMax;

            // Runs on the calling thread before any post starts.
            if (alarmPicSocketServer != null)
                alarmPicSocketServer.SendAlarmPic(data);
            // The two switches are captured now, while the URLs are read inside the thread when it
            // runs.
            bool isPostAlarm = _Device.IsStartPostAlarm;
            bool isLoginPost = _Device.IsOpenHttpPost && _Device.LoginResult;
            if (isPostAlarm || isLoginPost)
            {
                // One background thread per picture posts first to the alarm URL and then to the
                // session URL; both posts and the socket server use the same AlarmData and its
                // bitmaps.
                Thread postThread = new Thread(() =>
                {
                    if (isPostAlarm)
                        PostAlarm(data, _Device.HttpPostAlarmURL, false);
                    if (isLoginPost)
                        PostAlarm(data, _Device.strPostUrl, true);
                });
                postThread.IsBackground = true;
                postThread.Start();
            }
        }

        /// <summary>
        /// 抓拍红外和可见光报警图像，保存到 AlarmPicRootPath\yyyy-MM-dd\HH_mm_ss 并记录
        /// </summary>
        private AlarmData SnapPicture(DateTime now)
        {
            // Both frames are required; otherwise null is returned and nothing is saved.
            Bitmap irBmp = _Device.IRDetector.AlarmBmpFrameData;
            Bitmap vlBmp = _Device.VLCamera.AlarmBmpFrameData;
            if (irBmp == null || vlBmp == null)
                return null;
            TemprDetecting td = _Device.IRDetector.TD;
            AlarmData data = new AlarmData();
            data.AlarmGroupName = _AlarmGroupName;
            data.DeviceID = _Device.DevID;
            data.AlarmTime = now;
            data.AlarmFlag = _AlarmFlag;
            // new Bitmap makes independent copies, so frames the devices keep updating do not
            // change what is saved and posted.
            data.IRBmp = new Bitmap(irBmp);
            data.VLBmp = new Bitmap(vlBmp);
            // The point arrays are stored as references, not copied.
            data.IRTemprPoints = td.TemprPoints;
            data.IRTemprPoints_LT = td.TemprPoints_LT;
            data.MaxTemprPoint = td.MaxTemprPoint;
            data.MinTemprPoint = td.MinTemprPoint;
            data.AlarmMaxTemper = td.MaxTemprPoint.Temperature;
            data.AlarmMinTemper = td.MinTemprPoint.Temperature;
            data.MaxTPointX = td.MaxTemprPoint.Pt.X;
            data.MaxTPointY = td.MaxTemprPoint.Pt.Y;
            try
            {
                // Root "D:\Pic\" and an alarm started at 09:05:30 give
                // "D:\Pic\<yyyy-MM-dd>\09_05_30"; the folder comes from the start time, not the
                // snap time, so all pictures of the alarm stay together.
                string dir = String.Format("{0}{1}\\{2}", _AlarmPicRootPath, _AlarmStartTime.ToString("yyyy-MM-dd"), _AlarmStartTime.ToString("HH_mm_ss"));
                Directory.CreateDirectory(dir);
                data.IRBmp.Save(String.Format("{0}\\IR_{1}.jpg", dir, _SnapPicCount), ImageFormat.Jpeg);
                data.VLBmp.Save(String.Format("{0}\\VL_{1}.jpg", dir, _SnapPicCount), ImageFormat.Jpeg);
                data.StorePath = dir;
                // Only the first picture writes a record, giving one row per alarm that points at
                // the folder.
                if (_SnapPicCount == 0)
                    SingletonProvider<BodyTMeasure>.Instance._AlarmPicture.USP_AlarmPicture_Insert(_AlarmStartTime, _Device.DevID, dir);
            }
            catch (SystemException sex)
            {
                // A save or record failure is only logged; the data is still returned, so the
                // count advances and the picture is still sent, with StorePath unset if the
                // failure came before it.
                Console.WriteLine("SnapPicture " + sex.ToString());
            }
            return data;
        }

        /// <summary>
        /// 清除报警，回到无报警状态
        /// </summary>
        public void StopAlarm()
        {
            // Leaves _AlarmGroupName and _LastSnapTime as they are, since StartAlarm resets both;
            // being public, it can clear an alarm from any state.
            _IsAlarming = false;
            _AlarmFlag = 0;
            _SnapPicCount = 0;
            _AlarmStatus = AlarmStatus.Alarm_None;
            EndAlarmFlash();
        }

        /// <summary>
        /// 结束报警提示
        /// </summary>
        public void EndAlarmFlash()
        {
            IsOpenAlarmIcon = false;
            if (StopAlarmFlash != null)
                StopAlarmFlash(this, EventArgs.Empty);
        }

        /// <summary>
        /// 每帧推送当前红外和可见光图像、屏幕最高最低温及报警标志
        /// </summary>
        public void WholeDataProcess()
        {
            // Without a socket server no frames are fetched.
            if (alarmPicSocketServer == null)
                return;
            Bitmap irBmp = null;
            Bitmap vlBmp = null;
            // GetBitmap fills both refs; when it returns false nothing is sent.
            if (!_Device.GetBitmap(ref irBmp, ref vlBmp))
                return;
            TemprDetecting td = _Device.IRDetector.TD;
            SendPicData data = new SendPicData();
            data.IRData = irBmp;
            data.VLData = vlBmp;
            data.ScreenMaxT = td.MaxTemprPoint.Temperature;
            data.ScreenMinT = td.MinTemprPoint.Temperature;
            // Uses the property, so 0 is sent outside an alarm.
            data.AlarmFlag = AlarmFlag;
            data.AlarmGroup = _IsAlarming ? _AlarmGroupName : null;
            data.DeviceId = _Device.DevID;
            data.SnatchTime = DateTime.Now;
            alarmPicSocketServer.SendVLAndIRPic(data);
            // The bitmaps are disposed as soon as SendVLAndIRPic returns, so they are valid only
            // during that call.
            irBmp.Dispose();
            vlBmp.Dispose();
        }
        #endregion

        #region Http推送
        /// <summary>
        /// 登录并保留会话，成功返回true
        /// </summary>
        public bool Httplogin(string loginURL, string userName, string passWord)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(loginURL);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // A fresh container is needed for the response's cookies to be captured.
                request.CookieContainer = new CookieContainer();
                request.Timeout = 5000;
                // Form body with both values URL-encoded, so a password "a&b" is sent as "a%26b".
                byte[] body = Encoding.UTF8.GetBytes(String.Format("username={0}&password={1}",
                    WebUtility.UrlEncode(userName), WebUtility.UrlEncode(passWord)));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // The cookies and the login URL, later sent as Referer, are stored whatever
                    // the status. An exception, including the WebException GetResponse raises for
                    // error statuses, leaves the previous session in place.
                    _HttpContext.Cookies = response.Cookies;
                    _HttpContext.Referer = loginURL;
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine("Httplogin " + ee.Message);
                return false;
            }
        }

        /// <summary>
        /// 报警数据以JSON推送到url：useSession为true时带登录会话（HttpClientSend），
        /// 否则为Http报警地址（HttpPostAlarm），端口大于0时替换为HttpPostAlarmPort
        /// </summary>
        private void PostAlarm(AlarmData data, string url, bool useSession)
        {
            try
            {
                MSAlarmData alarm = new MSAlarmData();
                alarm.AlarmPointList = new List<MSAlarmPoint>();
                // Both point arrays are scanned in turn; a null one is skipped, and only points
                // whose AlarmFlag is 1 are sent, each with type 4.
                foreach (TemprPoint[] points in new TemprPoint[][] { data.IRTemprPoints, data.IRTemprPoints_LT })
                {
                    if (points == null)
                        continue;
                    foreach (TemprPoint tp in points)
                    {
                        if (tp.AlarmFlag != 1)
                            continue;
                        MSAlarmPoint point = new MSAlarmPoint();
                        point.Type = 4;
                        point.temperature = tp.Temperature;
                        point.X = tp.Pt.X;
                        point.Y = tp.Pt.Y;
                        alarm.AlarmPointList.Add(point);
                    }
                }
                // The full-size copies from SnapPicture are encoded; Scale is not applied here.
                alarm.visibleimg = ToBase64Jpeg(data.VLBmp);
                alarm.infraredimg = ToBase64Jpeg(data.IRBmp);
                alarm.alerttime = data.AlarmTime.ToString("yyyy-MM-dd HH:mm:ss");
                alarm.DeviceIP = _Device._IRDetectorPara.IpAddr;

                UriBuilder uri = new UriBuilder(url);
                if (!useSession && _Device.HttpPostAlarmPort > 0)
                    uri.Port = _Device.HttpPostAlarmPort;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.Uri);
                request.Method = "POST";
                request.ContentType = "application/json; charset=UTF-8";
                request.Timeout = 5000;
                request.CookieContainer = new CookieContainer();
                // The login cookies are added for this request's URI; without a prior successful
                // Httplogin the request carries none.
                if (useSession && _HttpContext.Cookies != null)
                    request.CookieContainer.Add(uri.Uri, _HttpContext.Cookies);
                if (useSession && _HttpContext.Referer != null)
                    request.Referer = _HttpContext.Referer;
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(alarm));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                // The response body is not read; any error is logged and the post is not retried.
                request.GetResponse().Close();
            }
            catch (Exception ee)
            {
                Console.WriteLine("PostAlarm " + ee.Message);
            }
        }

        /// <summary>
        /// Encodes the whole bitmap as JPEG in memory and returns it as Base64.
        /// </summary>
        private static string ToBase64Jpeg(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        #endregion

        #region 人脸跟踪
        /// <summary>
        /// 初始化可见光人脸跟踪并启动跟踪线程
        /// </summary>
        public void InitVLFaceTrack()
        {
            // Resets both tracker states to 60 empty boxes; calling again resets them but does not
            // start a second thread.
            _VLAPIpre_frame_state.bboxs = new VLFaceDetectDll.stRectPos[60];
            _VLAPIcur_frame_state.bboxs = new VLFaceDetectDll.stRectPos[60];
            _VLAPIpre_frame_state.num = 0;
            _VLAPIcur_frame_state.num = 0;
            if (_VLTraceThread == null)
            {
                _VLTraceThread = new Thread(VLTraceThreadFun);
                _VLTraceThread.IsBackground = true;
                _VLTraceThread.Start();
            }
            // Set last, once the states and thread are ready, because traceVLFace returns early
            // until it is true.
            _EnterTraceFaceListFlag = true;
        }

        /// <summary>
        /// 可见光帧进入跟踪队列，队列满时丢弃最旧的帧
        /// </summary>
        public void EnterVLTraceDataQueue(Bitmap bitmap)
        {
            // The queue takes ownership of the bitmap; the caller must not dispose it.
            VLTraceData data = new VLTraceData();
            data.vlbitmap = bitmap;
            lock (_VLTraceDataQueue)
            {
                // Holds at most five frames: a sixth arrival disposes the oldest, keeping tracking
                // close to the live video.
                if (_VLTraceDataQueue.Count >= _VLTraceDataQueueCapacity)
                    _VLTraceDataQueue.Dequeue().vlbitmap.Dispose();
                _VLTraceDataQueue.Enqueue(data);
            }
        }

        private void VLTraceThreadFun()
        {
            // Polls every 20 ms when idle; the lock covers only the dequeue, so tracking does not
            // block producers.
            while (true)
            {
                VLTraceData data = null;
                lock (_VLTraceDataQueue)
                {
                    if (_VLTraceDataQueue.Count > 0)
                        data = _VLTraceDataQueue.Dequeue();
                }
                if (data == null)
                {
                    Thread.Sleep(20);
                    continue;
                }
                try
                {
                    _GetVLBmpTime = data.datatime;
                    traceVLFace(ImageTool.RGB24Byte(data.vlbitmap, ref _TraceRGB));
                }
                catch (Exception ee)
                {
                    Console.WriteLine("traceVLFace " + ee.ToString());
                }
                // Disposed even when tracking throws, since the catch only logs.
                data.vlbitmap.Dispose();
            }
        }

        /// <summary>
        /// 对一帧可见光RGB24数据做人脸跟踪，上一帧状态由本帧结果替换
        /// </summary>
        public void traceVLFace(byte[] vlRGB)
        {
            // Returns until InitVLFaceTrack has run, and on null data.
            if (!_EnterTraceFaceListFlag || vlRGB == null)
                return;
            // Pinning keeps the array at a fixed address for the native call; the finally frees it
            // even if the call throws.
            GCHandle handle = GCHandle.Alloc(vlRGB, GCHandleType.Pinned);
            try
            {
                VLFaceDetectDll.APItrackingNew(_Device.vlfacedectorid, handle.AddrOfPinnedObject(),
                    ref _VLAPIpre_frame_state, ref _VLAPIcur_frame_state, true, StaticVaries.VLSrcWidth, StaticVaries.VLSrcHeight);
            }
            finally
            {
                handle.Free();
            }
            // Copies the current result into the previous state so the next frame is tracked
            // against this one; the copy covers all 60 boxes, not only num.
            _VLAPIpre_frame_state.curState = _VLAPIcur_frame_state.curState;
            _VLAPIpre_frame_state.nextState = _VLAPIcur_frame_state.nextState;
            _VLAPIpre_frame_state.num = _VLAPIcur_frame_state.num;
            Array.Copy(_VLAPIcur_frame_state.bboxs, _VLAPIpre_frame_state.bboxs, _VLAPIpre_frame_state.bboxs.Length);
            // Exposes the tracked face count of the latest frame.
            AlarmFaceNumber = _VLAPIcur_frame_state.num;
        }
        #endregion
    }
}
