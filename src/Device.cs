/*
 * Coordinates one paired IR detector and VL camera. The constructor folds the device id to 1 or 2,
 * loads or seeds the XML configs, builds the detector, camera and alarm handler, and starts a
 * high-priority background loop that calls UpdateStream with a 30 ms sleep between calls.
 * OpenDevice sets initflag, opens both streams and starts FTP downloads of curve and config files;
 * CompleteDownLoadCurves and downloadlocalConfig then reload the configs and push them into the
 * device objects through UpdateDeviceConfig and UpdateDeviceSettingParam. Each stream pass
 * processes a frame, forwards results to the camera through the mediator Send, copies the drawn
 * frame for readers under per-bitmap locks, and drives alarms, AVI recording and the daily
 * deletion of old pictures and videos. Face rectangles found on the VL image are mapped into IR
 * coordinates with a 3x3 matrix built from three match-point pairs, and black body readings from a
 * serial or network source update the configs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Threading;


using ZENDENO.DataProvider;
using ZENDENO.DataProvider.InterfaceLayer;
using ZENDENO.DataProvider.AccessLayer;
using ZENDENO.DataProvider.AccessLayer.LocalConfig;
using ZENDENO.DataProvider.AccessLayer.DeviceConfig;
using static ZENDENO.DataActivity.IMeasureSDK;
using ZENDENO.Serial;
using Newtonsoft.Json;
using ZENDENO.DataActivity;
using System.Drawing.Imaging;
using ZENDENO.DataProvider.Entity;
using Emgu.CV.Structure;
using Emgu.CV;
using ZENDENO.DataProvider.Entity.AlarmPicture;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.CompilerServices;

namespace ZENDENO.DataActivity
{
    public class Device:ITemprDetectingMediator
    {
        #region 成员变量
        /// <summary>
        /// Static, so one value is shared by every Device in the process; when true, both black
        /// body handlers forward each reading through OnBBTempreture instead of writing it into
        /// this device's configs.
        /// </summary>
        public static bool isSameBlackBodyWifiIP = false;
        public bool IsGetInfoBelraria = false;
        public string[] DeviceIP = null;
        public bool IsInquire_DeviceStatus = false;
        public bool IsSetting_lowAlarmRange = false;
        public bool IsSetting_HighAlarmRange = false;
        public bool Work_Mode_Flag = false;
        public bool IsWorkMode = false;
        public bool VLPictureBoxOpenFlag = false;

        private const float _Match_IR_WIDTH = 504f;
        private const float _Match_IR_HEIGHT = 378f;
        private const float _Match_VL_WIDTH = 504f;
        private const float _Match_VL_HEIGHT = 378f;

        /// <summary>
        /// 采集卡
        /// </summary>
        private CaptureCard _DLOutput;

        /// <summary>
        /// 红外热池
        /// </summary>
        public IIRDetector _IRDetector;

        /// <summary>
        /// 可见光枪机
        /// </summary>
        private IVLCamera _VLCamera;

        /// <summary>
        /// 报警处理器
        /// </summary>
        public IAlarmHandler _AlarmHandler;

        /// <summary>
        /// 设备ID
        /// </summary>
        private int _DevID;

        /// <summary>
        /// 枪机配置
        /// </summary>
        private CameraPara _VLCameraPara;

        /// <summary>
        /// 是否打开报警
        /// </summary>
        private bool _IsOpenAlarm;

        /// <summary>
        /// 温度曲线下载完成处理锁
        /// </summary>
        private static object CompleteDownLoadCurvesObj = new object();


        /// <summary>
        /// 视频更新定时器
        /// </summary>
        private DispatcherTimer tmrUpdateStream;

        /// <summary>
        /// 快门控制定时器
        /// </summary>
        private System.Timers.Timer tmrShutterControl;

        /// <summary>
        /// 快门定时器
        /// </summary>
        private System.Timers.Timer tmrShutter;

        /// <summary>
        /// 是否打开低梯度
        /// </summary>
        private bool _IsOpenAlarm_LT;

        #region 温度修正


        /// <summary>
        /// 温度修正线程
        /// </summary>
        public Thread TempCorrectThread;

        /// <summary>
        /// 检测温度修正定时器
        /// </summary>
        private DispatcherTimer tmrTempCheckCorrect;

        /// <summary>
        /// 采集绘图相关信息
        /// </summary>
        public TempMap tempMap = null;

        /// <summary>
        /// 是否开启温度修正
        /// </summary>
        public bool IsStartTempCorrect = false;

        /// <summary>
        /// 温度修正周期
        /// </summary>
        public int TempCorrectPeriod = 30;

        /// <summary>
        /// 检定内置温度
        /// </summary>
        public float StandardInnerTemp;

        /// <summary>
        /// 视频卡自动切换次数
        /// </summary>
        public int VideoCardCheckNum = 0;

        /// <summary>
        /// 视频卡自动切换周期
        /// </summary>
        public int VideoCardCheckPeriod = 3;

        /// <summary>
        ///温度系数检查系数 
        /// </summary>
        public float CheckTNAlarmMax = 0.0f;

        public float FaceCheckTMin = 36.5f;
        public float FaceCheckTMax = 37.5f;
        public float OpenDevExamineMin = 28f;
        public float OpenDevExamineMax = 36f;

        /// <summary>
        /// 温度修正范围
        /// </summary>
        public float TempCorrectMin = -1f;
        /// <summary>
        /// TempCorrectEvent accepts a new total correction only when it lies within
        /// TempCorrectMin..TempCorrectMax, both ends included; with these defaults that is -1 to 1.
        /// </summary>
        public float TempCorrectMax = 1f;

        public int FaceTempErrorPeriod = 5;

        /// <summary>
        /// 温度修正时间
        /// </summary>
        public DateTime TempCorrectTime = DateTime.Now;
        #endregion
        #region 人脸检测

        /// <summary>
        /// 人脸概率
        /// </summary>
        public float _FaceProbility;

        /// <summary>
        /// 人脸通知类
        /// </summary>
        private class FaceDetectResult
        {
            public ushort _FaceDetectCheckIndex = 0;
            //线程取的人脸标定的体表温度
            public float _FaceDetectTempr = 0f;
            //线程取的温度值是否成功
            public bool _FaceDetectSucc = false;
            /// <summary>
            /// Copies the three arguments into the same-named fields; the this. prefix is needed
            /// because each parameter shadows its field.
            /// </summary>
            public FaceDetectResult(ushort _FaceDetectCheckIndex, float _FaceDetectTempr, bool _FaceDetectSucc)
            {
                this._FaceDetectCheckIndex = _FaceDetectCheckIndex;
                this._FaceDetectTempr = _FaceDetectTempr;
                this._FaceDetectSucc = _FaceDetectSucc;
            }
        }


        /// <summary>
        /// 人脸分数资料
        /// </summary>
        public class FaceDetectData
        {
            //设备ID
            public int DevID;
            //共享内存中的人脸数量
            public int FaceNum;
            //共享内存名
            public string FaceShareMemName;

            public DateTime recentFaceTime;

            public DateTime lastFaceTime;
        }

        /// <summary>
        /// 人脸增益系数
        /// </summary>
        public float _FaceGainScale = 0.0f;

        /// <summary>
        /// 可见光人脸检测
        /// </summary>
        public FaceDetect faceDetect_VL;

        /// <summary>
        /// 红外人脸检测
        /// </summary>
        public FaceDetect faceDetect_IR;

        private DispatcherTimer tmrFaceDetectTimeOut;

        /// <summary>
        /// 获取人脸温度定时器
        /// </summary>
        private DispatcherTimer tmrGetFaceTempr;

        private DispatcherTimer tmrFaceDetect;

        public FaceRect[] faceArray;

        public IRFaceRect[] faceArray_IR;

        public FaceRect faceRect = new FaceRect();
        public FaceDetectData faceList = new FaceDetectData();
        public FaceRect faceRect_IR = new FaceRect();
        public FaceDetectData faceList_IR = new FaceDetectData();

        public int nMinFaceSize = 50;
        public int nMaxFaceSearchSize = 600;
        public int nMaxFaceSearchSizeHeigth = 600;
        #endregion
        #region 人流量统计HttpPost相关参数


        /// <summary>
        /// 实际的http地址
        /// </summary>
        public string strPostUrl;

        /// <summary>
        /// 登录地址
        /// </summary>
        public string loginURL;

        /// <summary>
        /// 用户名
        /// </summary>
        public string userName;

        /// <summary>
        /// 密码
        /// </summary>
        public string passWord;

        /// <summary>
        /// 端口代码：终端开启http功能后专用
        /// </summary>
        public string portCode;

        /// <summary>
        /// 是否打开http
        /// </summary>
        public bool IsOpenHttpPost;

        /// <summary>
        /// 登录结果
        /// </summary>
        public bool LoginResult;

        /// <summary>
        /// 登录次数
        /// </summary>
        private int _LoginTime = 0;
        #endregion
        #region 行为分析HttpPost相关参数

        /// <summary>
        /// 是否开启报警推送
        /// </summary>
        public bool IsStartPostAlarm;

        /// <summary>
        /// Http报警推送地址
        /// </summary>
        public string HttpPostAlarmURL;

        /// <summary>
        /// Http报警推送端口
        /// </summary>
        public int HttpPostAlarmPort;

        /// <summary>
        /// 视频分析推送地址
        /// </summary>
        public string PostURL_DallaTia;

        #endregion
        /// <summary>
        /// 可见光绘图图柄
        /// </summary>
        private System.IntPtr _VLWndHandle;

        /// <summary>
        /// 红外绘图句柄
        /// </summary>
        private System.IntPtr _IRWndHandle;

        /// <summary>
        /// 设备机芯设置参数
        /// </summary>
        public CameraPara _IRDetectorPara;

        /// <summary>
        /// 是否打开报警声音
        /// </summary>
        private bool _IsOpenAlarmSound = false;

        /// <summary>
        ///是否手动切换视频源
        /// </summary>
        private bool _IsManualVideo = false;

        /// <summary>
        /// 下装免安装标志
        /// </summary>
        private bool isDownInstallMode = false;

        /// <summary>
        /// 是否打开报警图片服务
        /// </summary>
        private bool _bIsOpenAlarmPicSocketServer = false;

        /// <summary>
        /// 是否允许重启红外机芯
        /// </summary>
        private bool _enableRebootIRCamera = false;

        /// <summary>
        /// bin文件路径
        /// </summary>
        public string PicPathBelraria_VL;

        /// <summary>
        /// 图片对象
        /// </summary>
        public System.Drawing.Bitmap bitmapBelraria_VL;

        /// <summary>
        /// bin文件路径
        /// </summary>
        public string PicPathBelraria_IR;

        /// <summary>
        /// 图片对象
        /// </summary>
        public System.Drawing.Bitmap bitmapBelraria_IR;

        /// <summary>
        /// 广播通知串口
        /// </summary>
        public UDPSerial UDPBelrariaSerial;
        #region 绘图参数

        /// <summary>
        /// 是否是调试状态下显示视频
        /// </summary>
        public bool IsShowDebugVideo = false;

        /// <summary>
        /// 是否绘制鼠标测量点
        /// </summary>
        private bool _IsDrawMouseT = false;

        /// <summary>
        /// 是否显示调试信息
        /// </summary>
        private bool _isShowDebugInfo = false;

        public bool IsDebugOpen = false;
        #endregion

        #region 参数配置 内部配置
        /// <summary>
        /// 测温点集合
        /// </summary>
        private List<TemprItem> _TemprArray = new List<TemprItem>();

        /// <summary>
        /// 透明通道对象
        /// </summary>
        private TransparentChannelNet _transparentChannelNet = null;



        /// <summary>
        /// 设备配置器对象 
        /// </summary>
        public LocalDevConfig _LocalDevConfig = null;

        /// <summary>
        /// 设备配置器接口 
        /// </summary>
        public LCDeviceConfigInterface _LocalDevConfigIntf = null;

        /// <summary>
        /// 网络参数对象
        /// </summary>
        public NetDeviceConfig _NetDevConfig = null;

        /// <summary>
        /// 网络参数接口对象对象
        /// </summary>
        public NetDeviceConfigInterface _NetDevConfigIntf = null;

        /// <summary>
        ///温度表格对象
        /// </summary>
        private TemperTable _TemperTable;

        /// <summary>
        /// 系统配置对象
        /// </summary>
        public SystemConfig _SysCfg = null;
        /// <summary>
        /// 系统配置接口对象
        /// </summary>
        public SystemConfigInterface _SysCfgIntf = null;

        public SystemConfig _SystemConfig;

        #endregion

        /// <summary>
        /// 视频流处理线程
        /// </summary>
        private Thread _StreamDealWithThread = null;

        /// <summary>
        /// 视频通道配置路径
        /// </summary>
        private string NetXMLpath = null;

        private string lcdevicecongpath = null;

        private string devicecongpath = null;

        /// <summary>
        /// 是否打开调试点
        /// </summary>
        public bool DebugPointModeIsOpen = false;

        /// <summary>
        /// 黑体串口通信
        /// </summary>
        private BlackBodySerialSensor BlackBodySerialSensor = null;

        /// <summary>
        /// 报警记录器类
        /// </summary>
        public RecordAvi _AVIRecord = null;
        #region 记录数据

        /// <summary>
        /// 旧的报警状态
        /// </summary>
        private bool _OldIsOpenAlarm = false;

        /// <summary>
        /// 是否完成低梯度温度曲线更新
        /// </summary>
        private bool _IsDownLoadCurvesCompleted = false;

        /// <summary>
        /// 是否初始化温度曲线
        /// </summary>
        private bool _IsInitCurvesCompleted = false;

        /// <summary>
        /// 报警数据队列
        /// </summary>
        private Queue<AlarmData> _AlarmDataQueue = new Queue<AlarmData>();

        /// <summary>
        /// 温度累加
        /// </summary>
        private float _TempSum = 0;

        /// <summary>
        /// 温度差
        /// </summary>
        private float subtruct = 0.0f;

        /// <summary>
        /// 输出卡类型
        /// </summary>
        public string OutputCardType = "";

        /// <summary>
        /// 开机时间
        /// </summary>
        private DateTime dtOpenSystemTime = DateTime.Now;

        /// <summary>
        /// 历史数据保留天数
        /// </summary>
        public int iDeleteHistoryDays = 0;
        #endregion

        #region 人脸检测  

        /// <summary>
        /// 可见光图        
        /// </summary>
        private Bitmap _VLBmpDataFace = null;

        /// <summary>
        /// 线程人脸发送结束时间
        /// </summary>
        public DateTime _ThreadVLFaceSend = DateTime.Now;
        /// <summary>
        /// 拿取可见光图片的时间
        /// </summary>
        public DateTime _GetVLFaceTime = DateTime.Now;

        /// <summary>
        /// 人脸进来数量刷新索引
        /// </summary>
        private int _FaceNumFreshIndex = 0;

        /// <summary>
        /// 人脸数输出
        /// </summary>
        private int faceNumSum = 0;

        public bool AlarmFaceDetectflag = false;

        private System.Threading.Thread faceDetectThread = null;

        private System.Threading.Thread MeasureError = null;

        public int irfacedectorid = 0;
        public UInt64 vlfacedectorid = 0;
        public IRFaceDetectDll.APIstObjPos IRAPIpstFacePos = new IRFaceDetectDll.APIstObjPos();
        public VLFaceDetectDll.APIstObjPos VLAPIpstFacePos = new VLFaceDetectDll.APIstObjPos();
        /// <summary>
        /// Allocated with Marshal.AllocHGlobal as part of field initialization, so the block exists
        /// for every instance, even one whose constructor returns early on a negative id or a null
        /// config interface.
        /// </summary>
        public IntPtr irImgPtr = Marshal.AllocHGlobal(331776);
        #endregion
        #region 面阵测温
        private float sumTemp = 0.0f;
        private int faceSum = 0;
        public List<TempMap> TempMapList = new List<TempMap>();
        private string diretory = null;
        private string path = null;
        private string strData = null;
        #endregion

        #region FPAG报警状态
        private int _status_fpag_upgrade_ret = 0;
        #endregion

        #region 局部变量

        /// <summary>
        /// 高梯度时间戳
        /// </summary>
        public DateTime _SavePicTime = DateTime.Now;

        /// <summary>
        /// 是否抓拍采集完成
        /// </summary>
        public bool _IsSnapOver = false;

        /// <summary>
        /// 通知报警的委托
        /// </summary>
        public AlarmDelegate alarmCallback = null;

        /// <summary>
        /// 红外无信号刷新
        /// </summary>
        public RefreshNoSignalUI IRRefreshNoSignalUIThread = null;

        /// <summary>
        /// 可见光无信号刷新
        /// </summary>
        public RefreshNoSignalUI VLRefreshNoSignalUIThread = null;

        /// <summary>
        /// 用于记录Y16帧数据状态
        /// </summary>
        private bool _IRDetector_Y16FrameDataFlag = false;

        /// <summary>
        /// 锁定刷新的数据
        /// </summary>
        public Object refreshDataobj = new Object();

        //报警记录停止延时（秒）
        private int alarmRecordStopDelay = 10;

        /// <summary>
        /// Stamped by dealAlarmRecord on each pass that sees an active alarm; recording stops once
        /// alarmRecordStopDelay seconds have passed since this time.
        /// </summary>
        private DateTime recentAlarmTime = DateTime.Now;

        public DateTime updatestreamTime = DateTime.Now;

        public DateTime recordTime = DateTime.Now;

        /// <summary>
        /// 测温锁
        /// </summary>
        private readonly Object measureTempObj = new Object();

        /// <summary>
        /// Run condition of processFrameThreadFun: that loop keeps going while this field is
        /// non-null.
        /// </summary>
        private Thread _processFrameWithThread = null;

        public bool initflag = false;

        /// <summary>
        /// 是否为报警图片
        /// </summary>
        public bool IsAlarmRecord_old = false;

        //是否报警记录
        private bool _IsAlarmRecord = false;

        public bool isRecord_old = false;

        //设备参数配置本地设置
        public string devConfigPath = null;

        public int currentfilter = -1;

        /// <summary>
        /// 黑体K_F值
        /// </summary>
        private Int16 K_F = 0;
        /// <summary>
        /// Refreshed by UpdateDeviceConfig together with K_F, K_B and H_B for the current filter;
        /// it is handed to IMeasure.K_F in place of K_F when the measure mode is "Shutter".
        /// </summary>
        private Int16 K_F_S = 0;

        /// <summary>
        /// 黑体K_B值
        /// </summary>
        private float K_B = 0.0F;

        /// <summary>
        /// 黑体高度值
        /// </summary>
        private float H_B = 0.0F;

        /// <summary>
        /// 当前设备的温度值
        /// </summary>
        private float BlackBodyTempr = 0;

        /// <summary>
        /// 记录数据对象
        /// </summary>
        private Object recdataobj = new Object();

        /// <summary>
        /// 红外图片数据
        /// </summary>
        private Bitmap irBmpFrameData = null;

        /// <summary>
        /// 可见光图片数据
        /// </summary>
        private Bitmap vlBmpFrameData = null;

        public object OutputBitmapObj = new object();

        /// <summary>
        /// 是否输出
        /// </summary>
        public bool IsOutput = false;

        public DateTime faceDetectSampleTime = System.DateTime.Now;

        // 自动删除过期的数据
        private bool deleteOldDaysPictureAndVideoFlag = false;
        /// <summary>
        /// Together with deleteOldDaysPictureAndVideoFlag this schedules
        /// DeleteOldDaysPictureAndVideo from UpdateStream; it starts at construction time and is
        /// moved one day ahead per scheduled run.
        /// </summary>
        private DateTime deleteOldDaysPictureAndVideoTime = DateTime.Now;
        #endregion

        #region 黑体
        /// <summary>
        /// 黑体温度
        /// </summary>
        public float BlackBodyT;

        /// <summary>
        /// True until the first network black body reading arrives; OnGetBBTempreturHandle stores
        /// that reading in _FirstBlackBodyT and clears the flag.
        /// </summary>
        private bool _FirstLoad = true;
        public event OnBBTempreturHandle OnBBTempreture = null;
        private Thread BBMeasureError = null;
        private Thread BBTGError = null;
        private BlackBodyNetComm bbnetcom = null;

        /// <summary>
        /// Set in the constructor; OnGetBBTempreturHandle applies its accepted range only after
        /// blackBodyHeatTime minutes have passed since this time.
        /// </summary>
        private DateTime _FirstLoadTime;
        private float _FirstBlackBodyT = 0;
        private int blackBodyHeatTime = 0;
        private LocalTemperTable _LocalTemperTable = new LocalTemperTable();
        #endregion

        #region 人脸内部成员
        public byte[] TemplateArray = null;
        public bool isOpenFaceDetect = false;
        public bool _IsStartFace = false;
        public bool _IsStartIRFace = false;
        public bool _IsStartFaceTrack = false;

        /// <summary>
        /// 线程是不是完成了一次人脸计算
        /// </summary>
        public bool isTempCorrectFace = false;
        /// <summary>
        /// 红外人脸区域是否需要测温
        /// </summary>
        public bool isIRFaceNeedMeasureTemp = false;

        public byte[] imgbyte_VL = null;
        private bool _IsFaceDetecting = false;
        private byte[] _byVLArray_FD = null;
        private IntPtr _ptrVLBmp_FD = IntPtr.Zero;
        private IntPtr _ptrIRBmp_FD = IntPtr.Zero;

        /// <summary>
        /// 曝光识别出错
        /// </summary>
        private int _FaceDetectCount = 10;

        /// <summary>
        /// 曝光识别结果计数
        /// </summary>
        private int _FaceDetectNum = 0;

        /// <summary>
        /// 人脸区域温度
        /// </summary>
        private List<float> _FaceTemprList = new List<float>();

        /// <summary>
        /// 是否初始化了人脸识别
        /// </summary>
        private bool _IsFaceDetectInited = false;

        private ushort _FaceDetectCheckIndex = 0;

        //人脸处理结果
        private bool _FaceDetectFlag = false;

        private Queue<FaceDetectResult> _ListFaceDetectResult = new Queue<FaceDetectResult>();
        private int _ListFaceDetectResultCapacity = 3;

        /// <summary>
        /// 保证从队列里拿人脸温度数据与写人脸温度数据不能同时进行
        /// </summary>
        Object _FaceTemprListLock = new Object();
        /// <summary>
        /// 是否是一次默认值区获取
        /// </summary>
        private bool _IsGetDefaultFaceTempr = true;

        /// <summary>
        /// 人脸平均温度
        /// </summary>
        float AvgFaceTempr = 0.0f;
        /// <summary>
        /// 是否完成了一次温度获取
        /// </summary>
        private bool _IsFaceMeasureCompleted = true;

        public FaceRect _VLFaceRects0 = new FaceRect();

        /// <summary>
        /// 基于可见光获取的人脸区域
        /// </summary>
        private List<FaceRect> _VLFaceRects = new List<FaceRect>();

        /// <summary>
        /// 人脸矩形区域
        /// </summary>
        public FaceRect _IRFaceRects0 = new FaceRect();
        /// <summary>
        /// 通过可见光转红外得出的检测区域
        /// </summary>
        private List<FaceRect> _IRFaceRects = new List<FaceRect>();

        /// <summary>
        /// 通过可见光转红外得到的测温区域
        /// </summary>
        private List<FaceRect> _IRDstFaceRects = new List<FaceRect>();

        private DateTime gccollectTime = System.DateTime.Now;

        /// <summary>
        /// 内存耗费的大小
        /// </summary>
        private int m_irBufferSize = 0;

        /// <summary>
        /// 内存耗费的大小
        /// </summary>
        private int m_vlBufferSize = 0;

        /// <summary>
        /// _FaceDetecLock guards _VLFaceRects, _IRFaceRects and _IRDstFaceRects while the face
        /// thread, FaceTempDetect and GetDefaultFaceRects rebuild them; Monitor is reentrant, so a
        /// nested acquisition on the same thread does not block.
        /// </summary>
        public Object _FaceDetecLock = new Object();
        public Object _GetInfoLock = new Object();
        public Object _VLFaceDetecLock = new Object();

        public int sendranddom = 0;
        public int receiveranddom = 0;
        /// <summary>
        /// Seeded once per instance from the clock; localConfignotify draws its message tag from
        /// it.
        /// </summary>
        Random ran = new Random((int)DateTime.Now.Ticks + DateTime.Now.Millisecond);
        #endregion

        #region 可见光输出
        private IDrawObject _DrawObject = new DrawObject(VideoType.VL);
        bool _IsStartBelrariaVL = false;
        int _BelrariaVLWidth = 0;
        int _BelrariaVLHeight = 0;
        /// <summary>
        /// 捕捉可见光
        /// </summary>
        public object belrariaObj = new object();
        /// <summary>
        /// Created lazily by UpdateStream the first time a VL frame is shown, sized from
        /// BelrariaVLWidth and BelrariaVLHeight as they are at that moment.
        /// </summary>
        private PictureBox _VLPictureBox = null;
        private Bitmap _vlBitmapBelraRia = null;
        #endregion
        #endregion

        #region 外部接口
        /// <summary>
        /// Native helper that is given two arrays of three points and the 3x3 array that
        /// UpdateMatchPoints returns; the argument order decides which point set comes first.
        /// </summary>
        [DllImport("GDMeasureSDK.dll", EntryPoint = "GetTransformMatrix")]
        public static extern bool GetTransformMatrix(PointEx[] IrC, PointEx[] VlC, double[,] TranformMatrix);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        protected static extern bool DeleteObject(IntPtr hObject);
        #endregion

        #region 中介者
        /// <summary>
        /// 注册测温对象
        /// </summary>
        public void Register(ITemprDetecting AbstractTemperatureDetecting)
        {
            // Gives the registered object a back-reference to this mediator so it can route
            // results through Send; a null argument is ignored.
            if (AbstractTemperatureDetecting != null)
            {
                AbstractTemperatureDetecting.AbstraceTemperatureDetectingMediator = this;
            }
        }

        /// <summary>
        /// 发送测温结果
        /// </summary>
        public void Send(VideoType VideoType, TemprDetecting TemperatureDetecting)
        {
            // Nothing is forwarded before OpenDevice sets initflag, after CloseDevice clears it,
            // or while either device object is missing.
            if (!(_VLCamera != null && _IRDetector != null) || !initflag)
                return;
            ITemprDetecting target;
            // The type picks the receiver: VideoType.VL goes to the VL camera, any other value to
            // the IR detector. Every call in this class passes VideoType.VL with the detector's
            // TD, so frame results reach the camera.
            if (VideoType.VL != VideoType)
                target = _IRDetector;
            else
                target = _VLCamera;
            if (target != null)
            {
                target.Receive(TemperatureDetecting);
            }
        }
        #endregion

        #region 属性

        /// <summary>
        /// 人脸检测调试案件事件
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<bool> ChangePicEventHandler;

        /// <summary>
        /// 设备ID
        /// </summary>
        public int DevID
        {
            get
            {
                return _DevID;
            }
        }

        public bool bIsOpenAlarmPicSocketServer
        {
            get
            {
                return _bIsOpenAlarmPicSocketServer;
            }
            set
            {
                _bIsOpenAlarmPicSocketServer = value;
            }
        }

        public bool EnableRebootIRCamera
        {
            get
            {
                return _enableRebootIRCamera;
            }
            set
            {
                _enableRebootIRCamera = value;
            }
        }

        /// <summary>
        /// 可见光图柄
        /// </summary>
        public IntPtr VLWndHandle
        {
            get
            {
                return _VLWndHandle;
            }
            set
            {
                if (_VLWndHandle != value)
                    _VLWndHandle = value;
            }
        }

        /// <summary>
        /// 红外图柄
        /// </summary>
        public IntPtr IRWndHandle
        {
            get
            {
                return _IRWndHandle;
            }
            set
            {
                if (_IRWndHandle != value)
                    _IRWndHandle = value;
            }
        }

        /// <summary>
        /// 是否绘制鼠标测量点
        /// </summary>
        public bool IsDrawMouseT
        {
            get
            {
                return _IsDrawMouseT;
            }
            set
            {
                _IsDrawMouseT = value;
                // Each set copies the flag to whichever of the two device objects exists, so both
                // draw the mouse point the same way.
                if (VLCamera != null)
                    VLCamera.IsDrawMouseT = _IsDrawMouseT;
                if (IRDetector != null)
                    IRDetector.IsDrawMouseT = _IsDrawMouseT;
            }
        }
        /// <summary>
        /// 温度修正点
        /// </summary>
        public Point TemprPoint
        {
            set
            {
                // Set-only: the point is not kept here, only copied to each existing device
                // object.
                if (VLCamera != null)
                    VLCamera.TemprPoint = value;
                if (IRDetector != null)
                    IRDetector.TemprPoint = value;
            }
        }

        /// <summary>
        /// 输出鼠标温度信息
        /// </summary>
        public string MouseStr
        {
            set
            {
                // Set-only as well; the text goes straight to each existing device object.
                if (VLCamera != null)
                    VLCamera.MouseStr = value;
                if (IRDetector != null)
                    IRDetector.MouseStr = value;
            }
        }

        /// <summary>
        /// 设备本地配置
        /// </summary>
        public LocalDevConfig LocalDeviceConfig
        {
            get
            {
                return _LocalDevConfig;
            }
        }

        /// <summary>
        /// 设备机芯设置参数
        /// </summary>
        public NetDeviceConfig NetDeviceConfig
        {
            get
            {
                return _NetDevConfig;
            }
        }

        /// <summary>
        /// 输出采集卡
        /// </summary>
        public CaptureCard DLOutput
        {
            get
            {
                return _DLOutput;
            }
        }

        /// <summary>
        /// 红外热池
        /// </summary>
        public IIRDetector IRDetector
        {
            get
            {
                return _IRDetector;
            }
        }

        /// <summary>
        /// 可见光枪机
        /// </summary>
        public IVLCamera VLCamera
        {
            get
            {
                return _VLCamera;
            }
        }

        /// <summary>
        /// 是否打开报警
        /// </summary>
        public bool IsOpenAlarm
        {
            get
            {
                return _IsOpenAlarm;
            }
            set
            {
                _IsOpenAlarm = value;
                // Mirrors the flag into the detector's TD so both agree; with no detector only the
                // local field changes.
                if (_IRDetector != null)
                {
                    _IRDetector.TD.IsOpenAlarm = _IsOpenAlarm;
                }
            }
        }

        /// <summary>
        /// 报警处理器
        /// </summary>
        public IAlarmHandler AlarmHandler
        {
            get
            {
                return _AlarmHandler;
            }
        }

        public bool IsOpenAlarmSound
        {
            get
            {
                return _IsOpenAlarmSound;
            }
            set
            {
                _IsOpenAlarmSound = value;
            }
        }

        public bool IsManualVideo
        {
            get
            {
                return _IsManualVideo;
            }
            set
            {
                if (_IsManualVideo != value)
                {
                    _IsManualVideo = value;
                }
            }
        }



        /// <summary>
        /// 是否打开低梯度报警
        /// </summary>
        public bool IsOpenAlarm_LT
        {
            get
            {
                return _IsOpenAlarm_LT;
            }
            set
            {
                _IsOpenAlarm_LT = value;
                // Same mirroring for the _LT flag, into the TD's IsOpenAlarm_LT.
                if (_IRDetector != null)
                {
                    _IRDetector.TD.IsOpenAlarm_LT = _IsOpenAlarm_LT;
                }
            }
        }

        /// <summary>
        /// 是否下装免安装模块
        /// </summary>
        public bool IsDownInstallMode
        {
            get
            {
                return isDownInstallMode;
            }
        }

        /// <summary>
        /// 报警数据队列
        /// </summary>
        public Queue<AlarmData> AlarmDataQueue
        {
            get
            {
                // Exposes the queue object itself, so callers share it with this Device rather
                // than getting a copy.
                return _AlarmDataQueue;
            }
        }

        /// <summary>
        /// 记录avi对象
        /// </summary>
        public RecordAvi AVIRecord
        {
            get
            {
                return _AVIRecord;
            }
        }



        /// <summary>
        /// 是否显示调试信息
        /// </summary>
        public bool IsShowDebugInfo
        {
            get
            {
                return _isShowDebugInfo;
            }
            set
            {
                _isShowDebugInfo = value;
                // Each device object's IsDrawAD follows this flag.
                if (VLCamera != null)
                    VLCamera.IsDrawAD = value;
                if (IRDetector != null)
                    IRDetector.IsDrawAD = value;
            }
        }
        /// <summary>
        /// 测温点队列
        /// </summary>
        public List<TemprItem> TemprArray
        {
            get
            {
                return _TemprArray;
            }
            set
            {
                _TemprArray = value;
            }
        }

        /// <summary>
        /// 是否显示黑体测量区域
        /// </summary>
        public bool IsShowBlackBodyArea { get; set; }

        /// <summary>
        /// 透明通道对象
        /// </summary>
        public TransparentChannelNet transparentChannelNet
        {
            get
            {
                return _transparentChannelNet;
            }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// 对象构造函数
        /// </summary>
        /// <param name="devID">设备ID</param>
        /// <param name="irPara">红外机芯配置</param>
        /// <param name="vlPara">可见光机芯配置</param>
        public Device(int devID, CameraPara irPara, CameraPara vlPara, LCDeviceConfigInterface localDevConfigIntf, bool bIsStartServe)
        {
            
            // On a negative id or a null config interface the constructor returns at once; only
            // field initializers have run, so the detector, camera, configs and threads stay null.
            if (devID < 0)
            {
                return;
            }

            if (localDevConfigIntf == null)
            {
                return;
            }
            // Any id is folded to 1 or 2 by parity: 0 and 4 become 2, 3 and 7 become 1. Every path
            // and folder built below uses this folded value.
            if (devID % 2 == 0)
                devID = 2;
            else
                devID = 1;
            bIsOpenAlarmPicSocketServer = bIsStartServe;
            

            _FirstLoadTime = DateTime.Now;

            _DevID = devID;
            
            // Three per-device paths; for id 2: BaseDirectory\DeviceConfig\2\DeviceConfig.xml,
            // BaseDirectory\DeviceConfig-2.xml and
            // BaseDirectory\DeviceConfig\2\localDeviceConfig.xml. The last two are the source and
            // target of the copies in downloadlocalConfig and uploadlocalConfig.
            NetXMLpath = String.Format("{0}DeviceConfig\\{1}\\DeviceConfig.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);
            devicecongpath = String.Format("{0}\\DeviceConfig-{1}.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);
            lcdevicecongpath = String.Format("{0}DeviceConfig\\{1}\\localDeviceConfig.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);
            if (File.Exists(NetXMLpath))
            {
                _NetDevConfigIntf = new NetDeviceConfigInterface(NetXMLpath);
                _NetDevConfig = _NetDevConfigIntf.devceconfig;
            }
            else
            {
                _NetDevConfigIntf = new NetDeviceConfigInterface(NetXMLpath);
                _NetDevConfig = _NetDevConfigIntf.devceconfig;
            }

            // This name has no directory, so it resolves against the process's current directory
            // rather than BaseDirectory; when absent it is seeded from the embedded DeviceConfig
            // resource.
            string NetXML = String.Format("DeviceConfig-{0}.xml", DevID);
            if (!File.Exists(NetXML))
            {
                File.AppendAllText(NetXML, ZENDENO.DataProvider.Properties.Resource.DeviceConfig);
            }


            // Fields start null, so at construction this always adopts the caller's interface and
            // its loaded config object.
            if (_LocalDevConfig == null)
            {
                _LocalDevConfigIntf = localDevConfigIntf;
                _LocalDevConfig = _LocalDevConfigIntf.devceconfig;
            }


            if (_SysCfg == null)
            {
                // SystemConfig.xml is likewise relative to the current directory and seeded from a
                // resource when missing.
                if (!File.Exists("SystemConfig.xml"))
                {
                    File.AppendAllText("SystemConfig.xml", ZENDENO.DataProvider.Properties.Resource.SystemConfig);
                }
                _SysCfgIntf = new SystemConfigInterface("SystemConfig.xml");
                _SysCfg = _SysCfgIntf.devceconfig;
            }
            // Read here and used as the retention period by UpdateStream's daily deletion check.
            iDeleteHistoryDays = _LocalDevConfig.StorePara.DeleteAlaramDataDays;
            _IRDetectorPara = irPara;
            // The detector is created first; the alarm handler, the HTTP settings and the later
            // UpdateDeviceSettingParam call all run after it exists.
            _IRDetector = new IRDetector(_DevID, _IRDetectorPara,this);
            if (_IRDetector != null)
            {
                _IRDetector.device = this;
                _AlarmHandler = new AlarmHandler(this);
                // URLs and credentials are copied only when POST is enabled; otherwise those
                // fields stay null.
                IsOpenHttpPost = _LocalDevConfig.HttpClientSend.IsStartPOST;
                if(IsOpenHttpPost)
                {
                    strPostUrl = _LocalDevConfig.HttpClientSend.PostURL;
                    loginURL = _LocalDevConfig.HttpClientSend.LoginURL;
                    userName = _LocalDevConfig.HttpClientSend.UserName;
                    passWord = _LocalDevConfig.HttpClientSend.Password;
                    portCode = _LocalDevConfig.HttpClientSend.PortCode;

                    // The login runs on a background thread, so LoginResult stays false until
                    // Httplogin returns; _LoginTime counts the attempts started.
                    if (this._LoginTime == 0)
                    {
                        Thread loginthread = new Thread(() =>
                        {
                            LoginResult = _AlarmHandler.Httplogin(loginURL, userName, passWord);
                        });
                        loginthread.IsBackground = true;
                        loginthread.Start();
                        this._LoginTime++;
                    }
                    _AlarmHandler.LastHttpAlarmData = new SendPicData();
                }

                IsStartPostAlarm = _LocalDevConfig.HttpPostAlarm.IsStartPostAlarm;
                if (IsStartPostAlarm)
                {
                    HttpPostAlarmURL = _LocalDevConfig.HttpPostAlarm.HttpPostAlarmURL;
                    HttpPostAlarmPort = _LocalDevConfig.HttpPostAlarm.HttpPostAlarmPort;
                }
            }
            _VLCameraPara = vlPara;
            // The camera gets a back-reference to this Device, as the detector did.
            _VLCamera = new VLCamera(_VLCameraPara);
            _VLCamera.Device = this;
            if (_LocalDevConfig.IRCamera.InstallMode == 2)//下装模式
                isDownInstallMode = true;
            // Both calls push config values into the detector, alarm handler and camera, so they
            // must follow the object creation above; UpdateDeviceSettingParam also starts
            // capture-card output when configured.
            UpdateIMeasureBlackBodySettingParam();
            UpdateDeviceSettingParam();
            // The stream loop starts now, at highest priority, but UpdateStream returns false
            // until OpenDevice sets initflag, so no frame work happens before then.
            _StreamDealWithThread = new Thread(new ThreadStart(updatestreamThreadFun));
            _StreamDealWithThread.IsBackground = true;
            _StreamDealWithThread.Priority = ThreadPriority.Highest;
            _StreamDealWithThread.Start();

            _IsStartFace = _LocalDevConfig.FaceDetectRegion.IsStartFace;

            // The width and the height search limits both take the single configured
            // nMaxFaceSearchSize value.
            nMinFaceSize = _LocalDevConfig.FaceDetectRegion.nMinFaceSize;
            nMaxFaceSearchSize = _LocalDevConfig.FaceDetectRegion.nMaxFaceSearchSize;
            nMaxFaceSearchSizeHeigth = _LocalDevConfig.FaceDetectRegion.nMaxFaceSearchSize;
            // Face detection is only prepared here; the detection thread starts in
            // StartFaceDetect.
            if (_IsStartFace)
            {
                isOpenFaceDetect = true;
                _FaceGainScale = _LocalDevConfig.FaceDetectRegion.FaceGainScale;
                if (faceDetect_VL == null)
                    faceDetect_VL = new FaceDetect(this);
            }
            if(_transparentChannelNet == null)
            {
                // The channel targets the IR device's address with port 4950; a SystemException
                // from the first shutter-switch call is logged and does not stop construction.
                _transparentChannelNet = new TransparentChannelNet(irPara.IpAddr, 4950, 0);
                try
                {
                    _transparentChannelNet.ir_shutter_switch(0);
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
            }
            // One-shot hourly timer: after 3,600,000 ms its handler switches the shutter timer to
            // ShuttleTimer and disposes itself.
            if(tmrShutterControl == null)
            {
                tmrShutterControl = new System.Timers.Timer();
                tmrShutterControl.Interval = 3600000;//1hour
                tmrShutterControl.Elapsed += new System.Timers.ElapsedEventHandler(TmrShutterControl_Elapsed);
                tmrShutterControl.Start();
                tmrShutterControl.Enabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Runs once on a pool thread. OpenDevice starts the shutter timer with
        /// InitialShuttleTimer; this call moves it to ShuttleTimer an hour after construction, and
        /// openShutter rebuilds the timer only when the period differs. Nulling tmrShutterControl
        /// keeps it from running again.
        /// </summary>
        private void TmrShutterControl_Elapsed(object sender, ElapsedEventArgs e)
        {
           
            openShutter(LocalDeviceConfig.IRCamera.ShuttleTimer);
            tmrShutterControl.Stop();
            tmrShutterControl.Enabled = false;
            tmrShutterControl.Dispose();
            tmrShutterControl = null;
        }

        public void InitBlackBodyWifi()
        {
            // Creates the network black body client once per device, so later calls keep the first
            // IP and port; its readings arrive in OnGetBBTempreturHandle.
            if (bbnetcom == null)
            {
                // Read only here, so OnGetBBTempreturHandle uses the heat time in force when this
                // method first ran.
                blackBodyHeatTime = _LocalDevConfig.MeasurePara.BlackBody.BlackBodyHeatTime;
                bbnetcom = new BlackBodyNetComm(_LocalDevConfig.BlackBodyWifi.IP, (ushort)_LocalDevConfig.BlackBodyWifi.Port, 0);
                bbnetcom.OnBBTempreture += new BlackBodyNetComm.OnGetBBTempreturHandle(OnGetBBTempreturHandle);
            }
        }

        public void InitBlackBodySerial(int port)
        {
            // Creates the serial black body reader once; the port of the first call wins.
            if (BlackBodySerialSensor == null)
            {
                BlackBodySerialSensor = new BlackBodySerialSensor(port);
                BlackBodySerialSensor.onGetBlackBodyRealTemperatureCallbk += BlackBodySerialSensor_onGetBlackBodyRealTemperatureCallbk;
            }
        }

        /// <summary>
        /// Serial black body callback. When readings are not shared (isSameBlackBodyWifiIP false),
        /// the reading replaces the local black body temperature and both filters' values, reruns
        /// UpdateDeviceConfig when it differs from the cached BlackBodyTempr, and saves both XML
        /// files on every call, changed or not. Otherwise it is only forwarded to OnBBTempreture
        /// subscribers.
        /// </summary>
        private void BlackBodySerialSensor_onGetBlackBodyRealTemperatureCallbk(float BlackBodyRealT, bool status)
        {
            if (!isSameBlackBodyWifiIP)
            {
                if (_LocalDevConfig.MeasurePara.BlackBody.Temperature != BlackBodyRealT)
                {
                    _LocalDevConfig.MeasurePara.BlackBody.Temperature = BlackBodyRealT;
                }
                // Only Filter1 is compared, but both filters are written together, so they stay
                // equal after any change.
                if (_NetDevConfig.Filter1.BlackBodyTempr != BlackBodyRealT)
                {
                    _NetDevConfig.Filter1.BlackBodyTempr = BlackBodyRealT;
                    _NetDevConfig.Filter2.BlackBodyTempr = BlackBodyRealT;
                }
                if (this.IRDetector != null && this.IRDetector.TD != null)
                {
                    // BlackBodyTempr is the value UpdateDeviceConfig last loaded; calling it
                    // reloads the values and black body temperature for the current filter.
                    if (BlackBodyTempr != BlackBodyRealT)
                    {
                        UpdateDeviceConfig();
                    }
                }
                // BlackBodyT mirrors the local config value after the update.
                this.BlackBodyT = _LocalDevConfig.MeasurePara.BlackBody.Temperature;
                ((ZENDENO.DataProvider.AccessLayer.DeviceConfig.XMLConfig<NetDeviceConfig>)_NetDevConfigIntf).Save(_NetDevConfig);
                ((ZENDENO.DataProvider.AccessLayer.LocalConfig.XMLConfig<LocalDevConfig>)_LocalDevConfigIntf).Save(_LocalDevConfig);
            }
            else
            {
                if (OnBBTempreture != null) OnBBTempreture(BlackBodyRealT);
            }
        }

        #region 获取体表温度
        /// <summary>
        /// Face thread body; it never leaves the loop on its own. Each pass with a detector grabs
        /// the current VL alarm bitmap, copies it into a managed array, runs detection, and under
        /// _FaceDetecLock maps the found faces to IR rectangles or falls back to the configured
        /// default region, then pauses about 125 ms.
        /// </summary>
        private void FaceDetectThreadFunction()
        {
            while (true)
            {
                if (faceDetect_VL != null)
                {
                    // Buffer sizes are 4 bytes per pixel plus 54; for 640x480 that is 640*480*4+54
                    // = 1,228,854 bytes. The pointers are reallocated when a frame size changes.
                    int irBufferSize = ((StaticVaries.Y16Width * StaticVaries.Y16Height) * 4 + 54);
                    int vlBufferSize = ((StaticVaries.VLSrcWidth * StaticVaries.VLSrcHeight) * 4 + 54);
                    if (IntPtr.Zero == _ptrIRBmp_FD || m_irBufferSize != irBufferSize)
                    {
                        m_irBufferSize = irBufferSize;
                        _ptrIRBmp_FD = Marshal.AllocHGlobal(irBufferSize);
                    }
                    if (IntPtr.Zero == _ptrVLBmp_FD || m_vlBufferSize != vlBufferSize)
                    {
                        m_vlBufferSize = vlBufferSize;
                        _ptrVLBmp_FD = Marshal.AllocHGlobal(vlBufferSize);
                    }
                    // After this call the camera's ptrAlarmBmp replaces _ptrVLBmp_FD, so the copy
                    // below reads the camera's buffer.
                    _VLCamera.GetVLAlarmPic();
                    _ptrVLBmp_FD = _VLCamera.ptrAlarmBmp;
                    // The array is created once, with the size of the first pass, and keeps that
                    // length; Marshal.Copy reads exactly the array's length from the pointer.
                    if (_byVLArray_FD == null)
                    {
                        _byVLArray_FD = new byte[vlBufferSize];
                    }
                    Marshal.Copy(_ptrVLBmp_FD, _byVLArray_FD, 0, _byVLArray_FD.Length);

                    DateTime detectStart = DateTime.Now;
                    // Detection is timed and the elapsed seconds are logged to the console.
                    faceDetect_VL.Detect(_byVLArray_FD);
                    DateTime detectEnd = DateTime.Now;
                    TimeSpan detectTime = detectEnd.Subtract(detectStart);
                    Console.WriteLine("Face Detect All Time : "+ (detectTime.TotalMilliseconds / 1000).ToString());
                    
                    // The lock keeps FaceTempDetect and GetDefaultFaceRects from rebuilding the
                    // same lists at the same time; exceptions in the mapping are caught and
                    // logged, so Monitor.Exit is still reached.
                    Monitor.Enter(_FaceDetecLock);
                    try
                    {
                        _VLFaceRects = faceDetect_VL.FaceArray;

                        if (_VLFaceRects.Count > 0)
                        {
                            GetIRFaceRects();
                        }
                        else if (this._LocalDevConfig.FaceDetectRegion.IsDefaultFaceRegion)
                        {
                            // GetDefaultFaceRects takes _FaceDetecLock again, which succeeds
                            // because Monitor is reentrant; the default rectangle is mapped to IR
                            // later, when FaceTempDetect finds it in _VLFaceRects.
                            this.GetDefaultFaceRects();
                        }
                    }
                    catch (Exception ee)
                    {
                        Console.WriteLine(ee.ToString());
                    }
                    Monitor.Exit(_FaceDetecLock);

                    DeleteObject(_ptrIRBmp_FD);
                    DeleteObject(_ptrVLBmp_FD);
                    // The 120 ms pause plus the loop's 5 ms limits detection to at most about 8
                    // passes a second, plus detection time.
                    Thread.Sleep(120);
                }
                Thread.Sleep(5);
            }
        }
        #endregion

        #region 面阵测温
        /// <summary>
        /// 复测温度记录
        /// </summary>
        public void ReMeasureTEvent(string reMeasureT,string measureT)
        {
            // Builds one TempMap from a manual re-measure and appends it to the daily log through
            // StartWriteTxt. With measureT null the measured value is the mean checkTemp of the
            // TD's TempMapList, e.g. 36.4 and 36.6 give 36.5; an empty list makes the float
            // division 0/0, which yields NaN rather than throwing.
            TempMap map = new TempMap();
            if (measureT == null)
            {
                // The lock is taken on the old list object and only the reference is replaced;
                // afterwards TempMapList and the TD's list are the same object.
                lock (TempMapList)
                {
                    TempMapList = IRDetector.TD.TempMapList;
                }

                sumTemp = 0;
                for(int i=0;i < TempMapList.Count;i++)
                {
                    sumTemp += IRDetector.TD.TempMapList[i].checkTemp;
                }
                map.actualTemp = sumTemp / TempMapList.Count;
            }
            else
            {
                // float.Parse uses the current culture and throws FormatException on text that is
                // not a number; the same holds for reMeasureT below.
                map.actualTemp = float.Parse(measureT);
            }
            map.checkTemp = float.Parse(reMeasureT);
            map.datetime = DateTime.Now;
            map.modifyTemp = IRDetector.TD.TempreCorrect;
            // shellTemp comes from ModifyTemperature with false as second argument, the same call
            // StartTempCorrect makes.
            map.shellTemp = IRDetector.TD.ModifyTemperature(map.actualTemp, false);
            map.modifyTemp = IRDetector.TD.TempreCorrect;
            this.StartWriteTxt(map);
        }

        /// <summary>
        /// 原始数据写入txt中
        /// </summary>
        public void StartWriteTxt(TempMap tempMap)
        {
            // Appends one tab-separated line per record to <folder>\<yyyy-MM-dd>.txt, with the
            // time written as yyyy-MM-dd HHmmss; null input only logs.
            if (tempMap != null)
            {
                strData = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", tempMap.datetime.ToString("yyyy-MM-dd HHmmss"), tempMap.faceNum, tempMap.shellTemp, tempMap.actualTemp, tempMap.checkTemp, tempMap.modifyTemp, tempMap.banci);
                // The folder is chosen by DevID, which the constructor folds to 1 or 2, so one of
                // the two fixed folders is used.
                if (IRDetector.device.DevID == 1)
                {
                    diretory = @"E:\log\1";
                }
                else if (IRDetector.device.DevID == 2)
                {
                    diretory = @"E:\log\2";
                }
                if (!Directory.Exists(diretory))
                {
                    Directory.CreateDirectory(diretory);
                }
                path = string.Format("{0}\\{1}.txt", diretory, DateTime.Now.ToString("yyyy-MM-dd"));
                // The header is prepended only when the day's file does not exist yet, so each
                // daily file starts with a single header line.
                if (!File.Exists(path))
                {
                    strData = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", "时间", "人流密度", "设备检测体表温度", "设备检测体内温度", "复测温度", "修正温度", "责任科室")
                        + Environment.NewLine + strData;
                }
                // IO errors are logged and the record is dropped; strData is cleared only after a
                // successful write.
                try
                {
                    using (StreamWriter sw = new StreamWriter(path, true))
                    {
                        sw.WriteLine(strData);
                        sw.Flush();
                        sw.Close();
                    }
                    strData = null;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
            else
            {
                Console.WriteLine("复测回传数据为空");
            }
        }
        #endregion

        public int status_fpag_upgrade_ret
        {
            get
            {
                return _status_fpag_upgrade_ret;
            }
        }

        #region 析构函数
        /// <summary>
        /// Finalizer: runs on the GC's finalizer thread, not at CloseDevice. It stops the black
        /// body client and timers and aborts the stream and correction threads; nulling
        /// _StreamDealWithThread also ends the loops in updatestreamThreadFun and
        /// GetstreamThreadFun, which test that field.
        /// </summary>
        ~Device()
        {
            _IRDetector = null;
            _VLCamera = null;

            if (bbnetcom != null)
            {
                bbnetcom.Stop();
                bbnetcom = null;
            }

            if (tmrUpdateStream != null)
            {
                tmrUpdateStream.IsEnabled = false;
                tmrUpdateStream.Stop();
                tmrUpdateStream = null;
            }

            if (_StreamDealWithThread != null)
            {
                _StreamDealWithThread.Abort();
                _StreamDealWithThread = null;
            }

            if (tmrShutter != null)
            {
                tmrShutter.Stop();
                tmrShutter = null;
            }

            if (tmrGetFaceTempr != null)
            {
                tmrGetFaceTempr.IsEnabled = false;
                tmrGetFaceTempr.Stop();
                tmrGetFaceTempr = null;
            }

            #region 温度修正
            if (TempCorrectThread != null)
            {
                TempCorrectThread.Abort();
                TempCorrectThread = null;
            }

            if (tmrTempCheckCorrect != null)
            {
                tmrTempCheckCorrect.Stop();
                tmrTempCheckCorrect = null;
            }
            #endregion
        }
        #endregion

        #region 公开方法


        /// <summary>
        /// 刷新画面委托
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate RefreshUIThread;

        /// <summary>
        /// 刷新调试画面
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate RefreshDebugUIThread;

        /// <summary>
        /// 刷新窗体委托
        /// </summary>
        public delegate void RefreshNoSignalUI();

        /// <summary>
        /// 通知报警委托
        /// </summary>
        public delegate void AlarmDelegate(Object obj);

        /// <summary>
        /// 下载温度曲线委托
        /// </summary>
        public delegate void DownLoadCurvesDelegate();

        /// <summary>
        /// 黑体温度委托
        /// </summary>
        public delegate void OnBBTempreturHandle(float BBTempretur);

        /// <summary>
        /// 红外通道切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _IRDetector_OnMeasureFilterChanged(object sender, EventArgs e)
        {
            // On a valid filter (not -1) the current alarm flag is snapshotted for
            // ResumeDeviceStatus; filters 1 and 2 then reload curve and per-filter values through
            // UpdateDeviceConfig, other filters do not.
            if (_IRDetector != null && _IRDetector.CurrFilter != -1)
            {
                ChangeDeviceStatus();
            }

            //刷新参数配置文件
            if (_IRDetector.CurrFilter == 1 || _IRDetector.CurrFilter == 2)
            {
                UpdateDeviceConfig();
            }
        }

        #region 处理标记位的从子线程到主线程的调用
        public void processFrameFun()
        {
            // Consumes the detector's Y16FrameDataFlag, clearing it first so each raised flag is
            // handled once. Processing waits until UpdateDeviceConfig has loaded a curve file
            // (_IsInitCurvesCompleted) and runs under measureTempObj; results then go to the
            // camera through Send.
            if (_IRDetector != null && _IRDetector.Y16FrameDataFlag == true)
            {
                _IRDetector.Y16FrameDataFlag = false;
                _IRDetector_Y16FrameDataFlag = true;
                try
                {
                    if (_IRDetector != null && _IRDetector.TD != null && _IsInitCurvesCompleted)
                    {
                        lock (measureTempObj)
                        {
                            try
                            {
                                _IRDetector.TD.ProcessFrame();
                            }
                            catch (SystemException sex)
                            {
                                Console.WriteLine(sex.ToString());
                            }
                        }
                        Send(VideoType.VL, _IRDetector.TD);
                    }
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// 刷新芯片图像
        /// </summary>
        public void updateStreamFun()
        {
            // RefreshUIThread fires only for a pass that processed an IR frame; a SystemException
            // in UpdateStream is logged and counts as no update.
            if (_IRDetector == null)
                return;
            bool bStreamUpdateCompleted = false;
            try
            {
                bStreamUpdateCompleted = UpdateStream();
            }
            catch (SystemException sex)
            {
                Console.WriteLine("updateStreamFun "+sex.ToString());
            }
            if (RefreshUIThread != null && bStreamUpdateCompleted)
            {
                RefreshUIThread();
            }
        }

        /// <summary>
        /// 获取可见光视频流
        /// </summary>
        public void GetStreamFun()
        {
            if (_VLCamera == null)
                return;
            // Errors are logged so a polling loop keeps running.
            try
            {
                _VLCamera.GetStream();
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
            }
        }

        /// <summary>
        /// 报警记录处理
        /// </summary>
        public void dealAlarmRecord()
        {
            #region 报警记录处理
            // Recording follows the alarm with a hold-off: while AlarmFlag is nonzero and either
            // alarm kind is enabled, the time is stamped and recording started if idle; after the
            // alarm ends, recording stops once alarmRecordStopDelay seconds pass. With 10, an
            // alarm ending at t=0 still records at t=9.9 and stops on the first pass at or after
            // t=10.
            if (_IsAlarmRecord)
            {
                //报警时，检查录像记录，没有开始记录，则开始记录
                if (_AlarmHandler != null && _AlarmHandler.AlarmFlag != 0 && (IsOpenAlarm || _IsOpenAlarm_LT))
                {
                    recentAlarmTime = DateTime.Now;
                    // A failed StartRecord leaves nothing recording, so the start is tried again
                    // on the next alarmed pass.
                    if (_AVIRecord == null || !_AVIRecord.Recording)
                        StartRecord();
                }
                else
                {
                    //无报警或者报警不允许，但正在报警记录
                    if (_AVIRecord != null && _AVIRecord.Recording)
                    {
                        if ((DateTime.Now - recentAlarmTime).TotalSeconds >= alarmRecordStopDelay)
                            StopRecord();
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// Loops while _StreamDealWithThread is non-null; the sleep follows each pass, so the
        /// period is 30 ms plus the pass time.
        /// </summary>
        private void updatestreamThreadFun()
        {
            while (_StreamDealWithThread != null)
            {
                updateStreamFun();
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Same pattern for processFrameFun with a 40 ms pause, controlled by
        /// _processFrameWithThread.
        /// </summary>
        private void processFrameThreadFun()
        {
            while (_processFrameWithThread != null)
            {
                processFrameFun();
                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Polls the VL stream every 40 ms plus call time, using _StreamDealWithThread as its run
        /// condition.
        /// </summary>
        private void GetstreamThreadFun()
        {
            while (_StreamDealWithThread != null)
            {
                GetStreamFun();
                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// 定时更新视频数据处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrUpdateStream_Tick(object sender, EventArgs e)
        {
            // Timer-driven form of the stream pass; returns while no detector exists.
            if (_IRDetector == null)
                return;
            updateStreamFun();
        }

        /// <summary>
        /// 更新系统温度曲线
        /// </summary>
        public void updateCurves()
        {
            // Delegate.BeginInvoke runs DownLoadCurves on a thread-pool thread and then
            // CompleteDownLoadCurves as its callback; this pattern needs .NET Framework, since
            // .NET Core throws PlatformNotSupportedException for it. The method returns before the
            // download finishes.
            DownLoadCurvesDelegate dlDelegate =
                                      new DownLoadCurvesDelegate(DownLoadCurves);
            dlDelegate.BeginInvoke(new AsyncCallback(CompleteDownLoadCurves), null);
        }

        /// <summary>
        /// 打开设备
        /// </summary>
        /// <returns></returns>
        public bool OpenDevice()
        {
            // initflag is set first because Send, UpdateDeviceConfig, StartRecord, GetBitmap and
            // UpdateStream all return early while it is false.
            this.initflag = true;
            bool bRet = true;

            #region 打开红外机芯

            // The shutter timer starts only when the IR stream opened, using the initial period;
            // the hourly timer from the constructor later moves it to ShuttleTimer.
            if (_IRDetector != null)
            {
                bRet = true;
                if (_IRDetector.OpenStream() == false)
                {
                    bRet = false;
                }
                //第一次自动打开快门，目的是获取完整图像后立刻进入检测状态
                if (bRet == true)
                    openShutter(LocalDeviceConfig.IRCamera.InitialShuttleTimer);
            }

            #endregion

            #region 打开枪机配置


            if (_VLCamera != null)
            {
                //读取匹配点配置参数
                try
                {
                    // UpdateMatchPoints() passes the IR points first and UpdateMatchPoints(false)
                    // the VL points first; a SystemException is logged and the camera still opens.
                    // CompleteDownLoadCurves recomputes both after the download.
                    _VLCamera.TransformMatrix = UpdateMatchPoints();

                    _VLCamera.TranformMatrixVLtoIR = UpdateMatchPoints(false);
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
                // The handle is copied once, before OpenStream; setting VLWndHandle later only
                // updates the field here and does not reach the camera.
                _VLCamera.VLWndHandle = _VLWndHandle;
                _VLCamera.OpenStream();

                Register(_VLCamera);
            }
            #endregion
            #region 设置设备配置

            // These steps need an opened IR stream. UpdateDeviceConfig loads any curve file
            // already on disk, so measurement can start before the download; the async download
            // then refreshes files and settings, the filter-change handler is attached, and the
            // local config is fetched on its own background thread.
            if (bRet && _IRDetector != null)
            {
                UpdateDeviceConfig();
                #region 异步下载温度曲线

                DownLoadCurvesDelegate dlDelegate =
                    new DownLoadCurvesDelegate(DownLoadCurves);
                dlDelegate.BeginInvoke(new AsyncCallback(CompleteDownLoadCurves), null);
                #endregion
                _IRDetector.OnMeasureFilterChanged +=
                    new EventHandler(_IRDetector_OnMeasureFilterChanged);
                Thread downloadConfigThread = new Thread(() =>
                {
                    downloadlocalConfig();
                });
                downloadConfigThread.IsBackground = true;
                downloadConfigThread.Start();
                Register(_IRDetector);
            }
            // 读取黑体表
            ReadTemperTable();

            #endregion

            // The result is true on every path, including an IR stream that failed to open; that
            // failure shows only as the skipped configuration steps.
            return true;
        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        public void CloseDevice()
        {
            // Clearing initflag first makes UpdateStream, Send and StartRecord return early; the
            // 200 ms sleep gives a pass already in progress time to finish before objects are
            // stopped and nulled.
            this.initflag = false;
            if (_IRDetector !=null)
            {
                _IRDetector.CloseStream();
            }
            Thread.Sleep(200);
            // The face thread's loop never ends by itself, so it is aborted here.
            if(faceDetectThread != null)
            {
                faceDetectThread.Abort();
                faceDetectThread = null;
            }

            // The property setter stops any running recording; the Recording check below then
            // finds nothing running.
            IsAlarmRecord = false;
            if (bbnetcom != null)
            {
                bbnetcom.Stop();
                bbnetcom = null;
            }

            if (tmrUpdateStream != null)
            {
                tmrUpdateStream.IsEnabled = false;
                tmrUpdateStream.Stop();
                tmrUpdateStream = null;
            }
            if (Recording)
                StopRecord();

            // After this the stream loop keeps running, but updateStreamFun returns at once
            // because _IRDetector is null.
            if (_IRDetector != null)
            {
                _IRDetector.Stop();
                _IRDetector = null;
            }

            if (_VLCamera != null)
            {
                _VLCamera.CloseStream();
                _VLCamera.Stop();
                _VLCamera = null;
            }
            if (_AlarmHandler != null)
            {
                _AlarmHandler.StopAlarm();
                _AlarmHandler = null;
            }
            if (_DLOutput != null)
            {
                _DLOutput.CloseOutput();
                _DLOutput = null;
            }
        }

        /// <summary>
        /// 是否报警记录
        /// </summary>
        public bool IsAlarmRecord
        {
            get { return _IsAlarmRecord; }
            set
            {
                // Switching off stops a running recording; switching on only arms dealAlarmRecord,
                // which starts recording on the next alarm.
                if (_IsAlarmRecord != value)
                {
                    _IsAlarmRecord = value;
                    if (!_IsAlarmRecord)
                    {
                        if (Recording)
                            StopRecord();
                    }
                }
            }
        }

        /// <summary>
        /// 启动AVI录像
        /// </summary>
        /// <returns></returns>
        public bool StartRecord()
        {
            // Refused before OpenDevice. Videos go under VideoSavePath\<DevID>, created on demand;
            // a creation failure is logged and returns false. Each call builds a new RecordAvi and
            // drops the previous reference.
            if (!this.initflag)
                return false;
            if (_LocalDevConfig != null)
            {
                string sDirectoryName = string.Format("{0}\\{1}", _LocalDevConfig.StorePara.VideoSavePath, _DevID);
                if (!System.IO.Directory.Exists(sDirectoryName))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(sDirectoryName);
                    }
                    catch (SystemException sex)
                    {
                        Console.WriteLine("StartRecord "+sex.ToString());
                        return false;
                    }
                }

                _AVIRecord = new RecordAvi(this);
                return _AVIRecord.StartRecord();
            }
            return false;
        }

        /// <summary>
        /// 停止AVI录像
        /// </summary>
        public void StopRecord()
        {
            // Only a running recorder is stopped; the reference is then dropped so Recording reads
            // false.
            if (_AVIRecord != null && _AVIRecord.Recording)
            {
                _AVIRecord.StopRecord();
                _AVIRecord = null;
            }
        }

        /// <summary>
        /// 更新设备参数
        /// </summary>
        public void UpdateDeviceSettingParam()
        {
            // Pushes the local config into this object, the alarm handler and the detector's TD;
            // it runs at construction, after each config reload and from downloadlocalConfig. With
            // _LocalDevConfig null nothing changes.
            if (_LocalDevConfig != null)
            {
                #region 输出配置参数

                // With output enabled, InitOutputParam calls StartOutput on the capture card on
                // every call of this method.
                InitOutputParam();

                #endregion

                #region 警报参数相关

                IsOpenAlarm = _LocalDevConfig.AlarmPara.Permit.Alarm;
                IsOpenAlarmSound = _LocalDevConfig.AlarmPara.Permit.Sound;

                IsOutput = _LocalDevConfig.OutputPara.IsOutput;
                OutputCardType = _LocalDevConfig.OutputPara.OutputCardType;
                DebugPointModeIsOpen = (LocalDeviceConfig.TemprDebugPoint.DebugPointMode.IsOpen);
                _IsStartFace = _LocalDevConfig.FaceDetectRegion.IsStartFace;
                nMinFaceSize = _LocalDevConfig.FaceDetectRegion.nMinFaceSize;
                nMaxFaceSearchSize = _LocalDevConfig.FaceDetectRegion.nMaxFaceSearchSize;
                nMaxFaceSearchSizeHeigth = _LocalDevConfig.FaceDetectRegion.nMaxFaceSearchSize;

                // EndAlarmFlash is called on every update that finds alarms enabled.
                if (this.IsOpenAlarm && this._AlarmHandler != null)
                {
                    this._AlarmHandler.EndAlarmFlash();
                }

                //设置报警相关路径
                if (_AlarmHandler != null)
                {
                    //设置报警处理
                    if (_AlarmHandler.SnapPicMaxCount > 8)
                        _AlarmHandler.SnapPicMaxCount = _LocalDevConfig.AlarmPara.AlarmTime.SnapPictureNum;
                    // The configured snap count replaces the handler's only when the handler's
                    // current count is above 8. Pictures go under PictureSavePath\<DevID>\, so for
                    // DevID 2 the root ends in \2\.
                    _AlarmHandler.AlarmPicRootPath = String.Format("{0}\\{1}\\", _LocalDevConfig.StorePara.PictureSavePath, _DevID);

                    //报警延时
                    _AlarmHandler.StartAlarmDelayTime = _LocalDevConfig.AlarmPara.AlarmTime.StartAlarmDelayTime;
                    _AlarmHandler.StopAlarmDelayTime = _LocalDevConfig.AlarmPara.AlarmTime.StopAlarmDelayTime;

                    // SnapPicturePeriod is applied only when below 0.5: 0.3 is taken, while 1.0
                    // leaves the handler's own period.
                    if (_LocalDevConfig.AlarmPara.AlarmTime.SnapPicturePeriod < 0.5)
                        _AlarmHandler.SnapPicPeriod = _LocalDevConfig.AlarmPara.AlarmTime.SnapPicturePeriod;
                }


                // Thresholds, counts and colours go to the TD; RefreshAlarmAD runs only once
                // CurveData is non-null.
                if (_IRDetector != null && _IRDetector.TD != null)
                {
                    _IRDetector.TD.ModifyType = _LocalDevConfig.MeasurePara.Measure.ModifyType;
                    _IRDetector.TD.TempreCorrect = _LocalDevConfig.MeasurePara.Measure.TempreCorrect;
                    _IRDetector.TD.AlarmTargetNum = _LocalDevConfig.AlarmPara.Permit.AlarmTargetNum;
                    _IRDetector.TD.TemprCursorAlpha = _LocalDevConfig.AlarmPara.Permit.TemperatureCursorAlpha;
                    // ImageTool.TemperCursorAlpha is static, so the last device updated sets it
                    // for all devices.
                    ImageTool.TemperCursorAlpha = (short)_LocalDevConfig.AlarmPara.Permit.TemperatureCursorAlpha;
                    _IRDetector.TD.IsOpenFill = _LocalDevConfig.AlarmPara.Permit.Coloration;
                    _IRDetector.TD.AlarmLowTempr = _LocalDevConfig.AlarmPara.Grade.One;
                    _IRDetector.TD.AlarmTwoTempr = _LocalDevConfig.AlarmPara.Grade.Two;
                    _IRDetector.TD.AlarmThreeTempr = _LocalDevConfig.AlarmPara.Grade.Three;
                    _IRDetector.TD.AlarmHighTempr = _LocalDevConfig.AlarmPara.Grade.Four;
                    _IRDetector.TD.HighTemprRegionMinNum = _LocalDevConfig.AlarmPara.Sensibility.Value;
                    if (_IRDetector.TD.IMeasure.CurveData != null)
                    {
                        _IRDetector.TD.RefreshAlarmAD();
                    }

                    // Colours come from ConvertColor; a string shorter than nine characters yields
                    // Color.Transparent.
                    _IRDetector.TD.Color1 = ConvertColor(_LocalDevConfig.AlarmPara.Grade.Color1);
                    _IRDetector.TD.Color2 = ConvertColor(_LocalDevConfig.AlarmPara.Grade.Color2);
                    _IRDetector.TD.Color3 = ConvertColor(_LocalDevConfig.AlarmPara.Grade.Color3);
                }

                // The _LT settings mirror the block above, through IsOpenAlarm_LT's setter and the
                // TD's _LT properties.
                IsOpenAlarm_LT = _LocalDevConfig.AlarmPara_LT.Permit_LT.Alarm;
                if (_IRDetector != null && _IRDetector.TD != null)
                {
                    _IRDetector.TD.AlarmTargetNum_LT = _LocalDevConfig.AlarmPara_LT.Permit_LT.AlarmTargetNum;
                    _IRDetector.TD.TemprCursorAlpha_LT = _LocalDevConfig.AlarmPara_LT.Permit_LT.TemperatureCursorAlpha;

                    _IRDetector.TD.IsOpenFill_LT = _LocalDevConfig.AlarmPara_LT.Permit_LT.Coloration;
                    _IRDetector.TD.AlarmLowTempr_LT = _LocalDevConfig.AlarmPara_LT.Grade_LT.One;
                    _IRDetector.TD.AlarmTwoTempr_LT = _LocalDevConfig.AlarmPara_LT.Grade_LT.Two;
                    _IRDetector.TD.AlarmThreeTempr_LT = _LocalDevConfig.AlarmPara_LT.Grade_LT.Three;
                    _IRDetector.TD.AlarmHighTempr_LT = _LocalDevConfig.AlarmPara_LT.Grade_LT.Four;
                    _IRDetector.TD.LowTemprRegionMinNum = _LocalDevConfig.AlarmPara_LT.Sensibility_LT.Value;

                    _IRDetector.TD.Color1_LT = ConvertColor(_LocalDevConfig.AlarmPara_LT.Grade_LT.Color1);
                    _IRDetector.TD.Color2_LT = ConvertColor(_LocalDevConfig.AlarmPara_LT.Grade_LT.Color2);
                    _IRDetector.TD.Color3_LT = ConvertColor(_LocalDevConfig.AlarmPara_LT.Grade_LT.Color3);
                }

                #endregion
            }
        }

        /// <summary>
        /// 更新IMeasure黑体区域设置参数
        /// </summary>
        public void UpdateIMeasureBlackBodySettingParam()
        {
            // Copies the configured black body rectangle into IMeasure and stores its centre in
            // black_x and black_y, each the midpoint cast to Int16; left 100 and right 130 give
            // 115.
            if (_LocalDevConfig != null)
            {

                #region 更新IMeasure黑体区域设置参数
                ImgRect newBlackBody = new ImgRect();
                newBlackBody.left = _LocalDevConfig.MeasurePara.BlackBody.Left;
                newBlackBody.top = _LocalDevConfig.MeasurePara.BlackBody.Top;
                newBlackBody.right = _LocalDevConfig.MeasurePara.BlackBody.Right;

                newBlackBody.bottom = _LocalDevConfig.MeasurePara.BlackBody.Bottom;
                if (_IRDetector != null)
                {
                    _IRDetector.TD.black_x = (Int16)((newBlackBody.left + newBlackBody.right) / 2);
                    _IRDetector.TD.black_y = (Int16)((newBlackBody.top + newBlackBody.bottom) / 2);
                    _IRDetector.TD.IMeasure.BlackBodyRectArea = newBlackBody;

                }
                #endregion
            }
        }
        /// <summary>
        /// 更新红外（机芯、IMeasure相关配置）设置参数
        /// </summary>
        public void UpdateIRSettingParam()
        {
            // Mode and modify type are matched as exact strings; any other value leaves the
            // current setting. Both modify types clear bEnMancorrAuto, and "Manual" also sets the
            // fixed offset. UpdateDeviceConfig at the end repeats these choices and also picks K_F
            // or K_F_S.
            if (_IRDetector == null)
                return;
            if (_LocalDevConfig != null)
            {
                #region 是否选用黑体和内部快门，
                if ("BlackBody" == _LocalDevConfig.MeasurePara.Measure.Mode)
                {
                    _IRDetector.TD.IMeasure.MeasureType = TMeasureType.MeasureThrBlackBody;
                }
                else if ("Shutter" == _LocalDevConfig.MeasurePara.Measure.Mode)
                {
                    _IRDetector.TD.IMeasure.MeasureType = TMeasureType.MeasureThrShutter;
                }


                //温度修正方式
                if ("Auto" == _LocalDevConfig.MeasurePara.Measure.ModifyType)
                {
                    _IRDetector.TD.IMeasure.ManualAdjustT = 0;
                    _IRDetector.TD.IMeasure.bEnMancorrAuto = false;
                }
                else if ("Manual" == _LocalDevConfig.MeasurePara.Measure.ModifyType)
                {
                    _IRDetector.TD.IMeasure.bEnMancorrAuto = false;
                    _IRDetector.TD.IMeasure.ManualAdjustT = _LocalDevConfig.MeasurePara.Measure.TemperatureDiff_Manual;
                }

                #endregion

                if (_IRDetector.TD.IMeasure.CurveData != null)
                {
                    _IRDetector.TD.RefreshAlarmAD();
                }

                UpdateDeviceConfig();
            }
        }

        /// <summary>
        /// 恢复设备报警状态
        /// </summary>
        public void ResumeDeviceStatus()
        {

            // Notifies the manager's waiting handler, then restores the alarm flag saved by
            // ChangeDeviceStatus at the last filter change.
            SingletonProvider<DeviceMgr>.Instance.OnWaitingEventHandlerEvent(false, false, "");
            IsOpenAlarm = _OldIsOpenAlarm;
        }

        /// <summary>
        /// 发送控制信号
        /// </summary>
        /// <param name="dwCmd">命令</param>
        /// <param name="subDevType">红外或可见光</param>
        public void SendCmd(CmdKey dwCmd, SubDeviceType subDevType, params byte[] param)
        {
            // Routes the command to the IR detector or the VL camera; a missing target or any
            // other type drops it silently.
            if (subDevType == SubDeviceType.IR && _IRDetector != null)
            {
                _IRDetector.SendCmd(dwCmd, param);
            }
            else if (SubDeviceType.VL == subDevType && _VLCamera != null)
            {
                _VLCamera.SendCmd(dwCmd, param);
            }
        }

        /// <summary>
        /// 上传设备配置文件
        /// </summary>
        public void UpLoadDeviceConfig()
        {
            if (_IRDetector == null)
                return;
            #region 建立Ftp连接
            // The FTP endpoint is the IR address with :2121 appended and no credentials; when it
            // cannot connect nothing is sent. The channel config and the HTTP config are each
            // uploaded only if present locally.
            Ftp ftp = new Ftp(_IRDetectorPara.IpAddr+":2121",null,null,null);

            if (ftp.IsCanConnect == false)
            {
                return;
            }

            #endregion
            #region 本地配置文件上传
            string sPath = String.Format("{0}DeviceConfig\\{1}\\DeviceConfig.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);

            if (File.Exists(sPath))
            {
                ftp.Upload(sPath);
            }
            string sPathHttp = String.Format("{0}\\DeviceConfig-{1}.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);

            if (File.Exists(sPathHttp))
            {
                ftp.Upload(sPathHttp);
            }

            #endregion
        }
        #endregion

        #region 私有方法

        #region 初始化输出

        private void InitOutputParam()
        {

            // Only card type "DL" is handled; the card is created once per device and reused on
            // later calls.
            IsOutput = _LocalDevConfig.OutputPara.IsOutput;
            if (IsOutput == false)
                return;

            #region 初始化采集卡输出
            if (_LocalDevConfig != null)
            {
                if ("DL" == _LocalDevConfig.OutputPara.OutputCardType)
                {
                    if (_DLOutput == null)
                    {
                        _DLOutput = new CaptureCard(_DevID);
                    }
                    if (_DLOutput != null)
                    {
                        _DLOutput.device = this;
                        if (_LocalDevConfig.OutputPara.IsOutput)
                        {
                            _DLOutput.StartOutput();
                        }
                    }
                }
            }
            #endregion
        }

        #endregion


        #region 下载温度曲线
        /// <summary>
        /// 下载温度曲线
        /// </summary>
        private void DownLoadCurves()
        {
            #region 建立Ftp连接
            // Runs on a pool thread from updateCurves or OpenDevice. It tries to connect up to
            // three times 100 ms apart; on failure it shows a modal message box on this pool
            // thread and returns, after which CompleteDownLoadCurves still runs. Each file is then
            // fetched with up to three attempts.
            int i = 0;
            bool bCompletedFlag = false;
            Ftp ftp = new Ftp(_IRDetectorPara.IpAddr+":2121",null,null,null);
            while (i < 3)
            {
                i++;
                if (ftp.IsCanConnect == false)
                {
                    bCompletedFlag = false;
                    Thread.Sleep(100);
                }
                else
                {
                    bCompletedFlag = true;
                    break;
                }
            }

            if (bCompletedFlag == false)
            {
                System.Windows.Forms.MessageBox.Show("无法连接服务器，下载温度曲线失败！");
                return;
            }
            #endregion

            #region 创建文件夹
            //创建数据夹
            string sDirectoryName = string.Format("{0}DeviceConfig\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, _DevID);
            // The per-device folder is created when missing; a creation failure ends the download.
            if (!System.IO.Directory.Exists(sDirectoryName))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sDirectoryName);
                }
                catch (SystemException sex)
                {
                    Console.WriteLine("DownLoadCurves "+sex.ToString());
                    return;
                }
                Thread.Sleep(100);
            }
            #endregion

            #region 依次下载曲线及配置文件
            #region 下载曲线参数1
            // Only Curve_1.dat and Curve_2.dat are fetched; UpdateDeviceConfig later loads
            // Curve_<filter>.dat for the active filter.
            bool bCurve1DownloadCompleted = false;
            i = 0;
            while (i < 3)
            {
                i++;
                bCurve1DownloadCompleted = ftp.Download(sDirectoryName, "Curve_" + 1 + ".dat");
                if (bCurve1DownloadCompleted == false)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    break;
                }
            }
            #endregion
            #region 下载曲线参数2
            bool bCurve2DownloadCompleted = false;
            i = 0;
            while (i < 3)
            {
                i++;
                bCurve2DownloadCompleted = ftp.Download(sDirectoryName, "Curve_" + 2 + ".dat");
                if (bCurve2DownloadCompleted == false)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    break;
                }
            }
            #endregion

            #region 下载设备机芯通道配置文件
            // DeviceConfig.xml holds the per-filter values and match points that
            // CompleteDownLoadCurves reloads.
            bool bConfigCompleted = false;
            i = 0;
            while (i < 3)
            {
                i++;
                bConfigCompleted = ftp.Download(sDirectoryName, "DeviceConfig.xml");
                if (bConfigCompleted == false)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    break;
                }
            }
            #endregion

            // For id 2 this is BaseDirectory followed by DeviceConfig-2.Xml.
            string HttpconfigpathName = String.Format("{0}DeviceConfig-{1}.Xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);
            #region 下载本地HTTP配置文件
            bool bConfigHttpCompleted = false;
            i = 0;
            while (i < 3)
            {
                i++;
                // The first argument is a full local file path, not a folder as in the calls
                // above. The remote name is an absolute local-style path; Download asks for its file name.
                bConfigHttpCompleted = ftp.Download(HttpconfigpathName,
                                                            String.Format("{0}\\DeviceConfig-{1}.xml",
                                                              AppDomain.CurrentDomain.BaseDirectory, _DevID));

                if (bConfigHttpCompleted == false)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    break;
                }
            }
            #endregion

            // A failed curve or config download produces a message.
            if ((!bCurve1DownloadCompleted || !bCurve2DownloadCompleted || !bConfigCompleted) | !bConfigHttpCompleted)
            {
                string strMsg = String.Format("设备{0}下载温度曲线或配置文件失败，请检查！", DevID);
                System.Windows.Forms.MessageBox.Show(strMsg);
            }
            #endregion
        }

        /// <summary>
        /// 完成温度曲线下载
        /// </summary>
        /// <param name="itfAR"></param>
        private void CompleteDownLoadCurves(IAsyncResult itfAR)
        {
            // The lock object is static, so completions of all devices run one at a time. A normal
            // return from DownLoadCurves, even after a failed connection, runs the whole reload
            // below.
            lock (CompleteDownLoadCurvesObj)
            {
                try
                {
                    // The callback receives the AsyncResult of the delegate call, which gives back
                    // the delegate for EndInvoke; EndInvoke rethrows an exception from
                    // DownLoadCurves, and the outer catch logs it when it is a SystemException.
                    AsyncResult _AsyncResult = (AsyncResult)itfAR;

                    DownLoadCurvesDelegate dlDelegate = (DownLoadCurvesDelegate)_AsyncResult.AsyncDelegate;
                    dlDelegate.EndInvoke(itfAR);

                    #region 读取设备机芯通道文件信息
                    string xmlName = null;
                    if (NetXMLpath != null)
                        xmlName = NetXMLpath;
                    else
                        xmlName = String.Format("{0}DeviceConfig\\{1}\\DeviceConfig.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);

                    // The channel config is re-read only when the file exists; a read error keeps
                    // the previous _NetDevConfig.
                    if (File.Exists(xmlName))
                    {
                        NetDeviceConfig obj = null;
                        try
                        {
                            if (_NetDevConfigIntf == null)
                            {
                                _NetDevConfigIntf = new NetDeviceConfigInterface(xmlName);
                                obj = _NetDevConfigIntf.devceconfig;
                            }
                            else
                            {
                                ((ZENDENO.DataProvider.AccessLayer.DeviceConfig.XMLConfig<NetDeviceConfig>)_NetDevConfigIntf).ReadConfig();
                                obj = _NetDevConfigIntf.devceconfig;
                            }
                        }
                        catch (SystemException sex)
                        {
                            Console.WriteLine("CompleteDownLoadCurves "+sex.ToString());
                            obj = null;
                        }
                        if (obj != null)
                            _NetDevConfig = obj;
                    }
                    // Marks the download as done; the matrices are rebuilt because
                    // DeviceConfig.xml may now hold new match points.
                    _IsDownLoadCurvesCompleted = true;

                    if (_VLCamera != null)
                    {
                        _VLCamera.TransformMatrix = UpdateMatchPoints();

                        _VLCamera.TranformMatrixVLtoIR = UpdateMatchPoints(false);

                    }
                    #endregion
                    #region 更新设备配置
                    // UpdateDeviceConfig loads Curve_<filter>.dat and sets _IsInitCurvesCompleted,
                    // which lets processFrameFun start processing frames.
                    UpdateDeviceConfig();
                    #endregion
                    #region 读取设备本地配置参数
                    string deviceconfigPath = null;
                    if (devicecongpath != null)
                        deviceconfigPath = devicecongpath;
                    else
                        deviceconfigPath = String.Format("{0}\\DeviceConfig-{1}.xml", AppDomain.CurrentDomain.BaseDirectory, _DevID);
                    // devicecongpath only decides whether to reload and names a new interface; an
                    // existing interface re-reads whichever file it was built with.
                    if (File.Exists(deviceconfigPath))
                    {
                        LocalDevConfig obj = null;
                        try
                        {
                            if (_LocalDevConfigIntf == null)
                            {
                                _LocalDevConfigIntf = new LCDeviceConfigInterface(deviceconfigPath);
                                obj = _LocalDevConfigIntf.devceconfig;
                            }
                            else
                            {
                                ((ZENDENO.DataProvider.AccessLayer.LocalConfig.XMLConfig<LocalDevConfig>)_LocalDevConfigIntf).ReadConfig();
                                obj = _LocalDevConfigIntf.devceconfig;
                            }
                        }
                        catch (SystemException sex)
                        {
                            Console.WriteLine("CompleteDownLoadCurves "+sex.ToString());
                            obj = null;
                        }
                        if (obj != null)
                            _LocalDevConfig = obj;
                    }
                    #endregion

                    // Re-applies the reloaded local settings to the handler, detector and output.
                    UpdateDeviceSettingParam();
                }
                catch (SystemException sex)
                {
                    Console.WriteLine("CompleteDownLoadCurves "+sex.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// 更新网络配置
        /// </summary>
        public void UpdateDeviceConfig()
        {
            // Loads the active filter's curve and values into the detector's IMeasure; an unset
            // filter (-1) becomes 1 first. For filter 2 the curve file is
            // BaseDirectory\DeviceConfig\<DevID>\Curve_2.dat; when it is missing the previous
            // curve stays and _IsInitCurvesCompleted is not set. A SystemException is logged and
            // skips the remaining steps.
            if (this.initflag == false)
                return;
            if (_IRDetector == null || _IRDetector.TD == null)
                return;
            try
            {
                if (_IRDetector.CurrFilter == -1)
                    _IRDetector.CurrFilter = 1;
                _IRDetector.TD.currentfilter = _IRDetector.CurrFilter;
                string xmlFile = String.Format("{0}DeviceConfig\\{1}\\Curve_{2}.dat",
                    AppDomain.CurrentDomain.BaseDirectory, _DevID, IRDetector.CurrFilter);
                #region 读取对应的通道配置温度曲线，及相关参数
                if (File.Exists(xmlFile))
                {
                    _IRDetector.TD.IMeasure.Initilize(_IRDetector.TD.IMeasure.FastCatchPms(), xmlFile);
                    _IsInitCurvesCompleted = true;
                    _IRDetector.TD.RefreshAlarmAD();
                }

                #endregion
                #region 读取测温通道对应的配置参数，如K-F
                // Values come from DeviceConfig.xml when it exists, otherwise from the local
                // config's MeasureCoef fields.
                if (_IRDetector != null && _NetDevConfig != null)
                {
                    string xmlconfig = String.Format("{0}DeviceConfig\\{1}\\DeviceConfig.xml",
                        AppDomain.CurrentDomain.BaseDirectory, _DevID);
                    if (File.Exists(xmlconfig))
                    {
                        if (_NetDevConfigIntf == null)
                        {
                            _NetDevConfigIntf = new NetDeviceConfigInterface(xmlconfig);
                            _NetDevConfig = _NetDevConfigIntf.devceconfig;
                        }
                        else
                            ((ZENDENO.DataProvider.AccessLayer.DeviceConfig.XMLConfig<NetDeviceConfig>)_NetDevConfigIntf).ReadConfig();

                        // Filter 1, filter 3 and the default case write the unsuffixed MeasureCoef
                        // fields, filter 2 the fields ending in 2; filter 3 and the default case
                        // also overwrite the local black body temperature with the channel value.
                        switch (this._IRDetector.CurrFilter)
                        {
                            case 1:
                                K_F = _NetDevConfig.Filter1.K_F;
                                K_F_S = _NetDevConfig.Filter1.K_F_S;
                                K_B = _NetDevConfig.Filter1.K_B;
                                H_B = _NetDevConfig.Filter1.H_B;
                                BlackBodyTempr = _NetDevConfig.Filter1.BlackBodyTempr;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F = K_F;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F_S = K_F_S;
                                _LocalDevConfig.MeasurePara.MeasureCoef.Coeff = K_B;
                                _LocalDevConfig.MeasurePara.MeasureCoef.BlackCoeff = H_B;
                                break;

                            case 2:
                                K_F = _NetDevConfig.Filter2.K_F;
                                K_F_S = _NetDevConfig.Filter2.K_F_S;
                                K_B = _NetDevConfig.Filter2.K_B;
                                H_B = _NetDevConfig.Filter2.H_B;
                                BlackBodyTempr = _NetDevConfig.Filter2.BlackBodyTempr;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F2 = K_F;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F_S2 = K_F_S;
                                _LocalDevConfig.MeasurePara.MeasureCoef.Coeff2 = K_B;
                                _LocalDevConfig.MeasurePara.MeasureCoef.BlackCoeff2 = H_B;
                                break;
                            case 3:
                                K_F = _NetDevConfig.Filter3.K_F;
                                K_F_S = _NetDevConfig.Filter3.K_F_S;
                                K_B = _NetDevConfig.Filter3.K_B;
                                H_B = _NetDevConfig.Filter3.H_B;
                                BlackBodyTempr = _NetDevConfig.Filter3.BlackBodyTempr;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F = K_F;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F_S = K_F_S;
                                _LocalDevConfig.MeasurePara.MeasureCoef.Coeff = K_B;
                                _LocalDevConfig.MeasurePara.MeasureCoef.BlackCoeff = H_B;
                                _LocalDevConfig.MeasurePara.BlackBody.Temperature = BlackBodyTempr;
                                break;
                            default:
                                K_F = _NetDevConfig.Filter1.K_F;
                                K_F_S = _NetDevConfig.Filter1.K_F_S;
                                K_B = _NetDevConfig.Filter1.K_B;
                                H_B = _NetDevConfig.Filter1.H_B;
                                BlackBodyTempr = _NetDevConfig.Filter1.BlackBodyTempr;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F = K_F;
                                _LocalDevConfig.MeasurePara.MeasureCoef.K_F_S = K_F_S;
                                _LocalDevConfig.MeasurePara.MeasureCoef.Coeff = K_B;
                                _LocalDevConfig.MeasurePara.MeasureCoef.BlackCoeff = H_B;
                                _LocalDevConfig.MeasurePara.BlackBody.Temperature = BlackBodyTempr;
                                break;
                        }
                    }
                    else
                    {
                        // Without DeviceConfig.xml only filters 1 and 2 are read; any other filter
                        // keeps K_F, K_F_S, K_B and H_B from the previous call.
                        switch (this._IRDetector.CurrFilter)
                        {
                            case 1:
                                K_F = (Int16)_LocalDevConfig.MeasurePara.MeasureCoef.K_F;
                                K_F_S = (Int16)_LocalDevConfig.MeasurePara.MeasureCoef.K_F_S;
                                K_B = _LocalDevConfig.MeasurePara.MeasureCoef.Coeff;
                                H_B = _LocalDevConfig.MeasurePara.MeasureCoef.BlackCoeff;
                                break;
                            case 2:
                                K_F = (Int16)_LocalDevConfig.MeasurePara.MeasureCoef.K_F2;
                                K_F_S = (Int16)_LocalDevConfig.MeasurePara.MeasureCoef.K_F_S2;
                                K_B = _LocalDevConfig.MeasurePara.MeasureCoef.Coeff2;
                                H_B = _LocalDevConfig.MeasurePara.MeasureCoef.BlackCoeff2;
                                break;
                        }
                        BlackBodyTempr = _LocalDevConfig.MeasurePara.BlackBody.Temperature;
                    }
                    this._IRDetector.TD.IMeasure.K_F = K_F;
                    // CorrectX0 is K_B times -1000, rounded to the nearest Int16 by
                    // Convert.ToInt16: K_B 0.0124 gives -12.4 and then -12. A product outside the
                    // Int16 range throws OverflowException, which the catch below logs, skipping
                    // the remaining steps.
                    this._IRDetector.TD.IMeasure.CorrectX0 = Convert.ToInt16(K_B * (-1000));
                    // IMeasure receives the stored black body temperature plus H_B: 35.0 and 0.3
                    // give 35.3.
                    this._IRDetector.TD.IMeasure.BlackBodyT = BlackBodyTempr + H_B;
                    this._IRDetector.TD.balckbodyinitflag = true;
                    #region 是否选用黑体和内部快门，
                    if (_LocalDevConfig != null)
                    {
                        // In "Shutter" mode K_F_S replaces the K_F written just above.
                        if ("BlackBody" == _LocalDevConfig.MeasurePara.Measure.Mode)
                        {
                            _IRDetector.TD.IMeasure.MeasureType = TMeasureType.MeasureThrBlackBody;
                            _IRDetector.TD.IMeasure.K_F = K_F;
                        }
                        else if ("Shutter" == _LocalDevConfig.MeasurePara.Measure.Mode)
                        {
                            _IRDetector.TD.IMeasure.MeasureType = TMeasureType.MeasureThrShutter;
                            this._IRDetector.TD.IMeasure.K_F = K_F_S;
                        }


                        //温度修正方式
                        if ("Auto" == _LocalDevConfig.MeasurePara.Measure.ModifyType)
                        {
                            _IRDetector.TD.IMeasure.bEnMancorrAuto = false;
                            _IRDetector.TD.IMeasure.ManualAdjustT = 0;
                        }
                        else if ("Manual" == LocalDeviceConfig.MeasurePara.Measure.ModifyType)
                        {
                            _IRDetector.TD.IMeasure.bEnMancorrAuto = false;
                            _IRDetector.TD.IMeasure.ManualAdjustT = _LocalDevConfig.MeasurePara.Measure.TemperatureDiff_Manual;
                        }
                    }

                    #endregion

                    if (_IRDetector.TD.IMeasure.CurveData != null)
                    {
                        _IRDetector.TD.RefreshAlarmAD();
                    }
                }

                #endregion
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
            }
        }

        /// <summary>
        /// Builds a 3x3 matrix from three VL points (VL_MATCH Point1-3) and three IR points
        /// (IR_MATCH Point4-6). The default call passes the IR points first and forward=false the
        /// VL points first; GetIRFaceRects applies the forward=false result to VL coordinates to
        /// get IR ones. Without a channel config the matrix stays all zeros.
        /// </summary>
        private double[,] UpdateMatchPoints(bool forward = true)
        {
            PointEx[] iR = new PointEx[3];

            PointEx[] vL = new PointEx[3];

            double[,] TranformMatrix = new double[3, 3];
            if (this._NetDevConfig != null)
            {
                #region 设置可见光与红外匹配之间的变换矩阵
                vL[0].X = this._NetDevConfig.VL_MATCH.Point1.X;
                vL[0].Y = this._NetDevConfig.VL_MATCH.Point1.Y;

                vL[1].X = this._NetDevConfig.VL_MATCH.Point2.X;
                vL[1].Y = this._NetDevConfig.VL_MATCH.Point2.Y;

                vL[2].X = this._NetDevConfig.VL_MATCH.Point3.X;
                vL[2].Y = this._NetDevConfig.VL_MATCH.Point3.Y;

                iR[0].X = this._NetDevConfig.IR_MATCH.Point4.X;
                iR[0].Y = this._NetDevConfig.IR_MATCH.Point4.Y;

                iR[1].X = this._NetDevConfig.IR_MATCH.Point5.X;
                iR[1].Y = this._NetDevConfig.IR_MATCH.Point5.Y;

                iR[2].X = this._NetDevConfig.IR_MATCH.Point6.X;
                iR[2].Y = this._NetDevConfig.IR_MATCH.Point6.Y;
                if (forward)
                    GetTransformMatrix(iR, vL, TranformMatrix);
                else
                    GetTransformMatrix(vL, iR, TranformMatrix);

                #endregion
            }

            return TranformMatrix;

        }

        #region 状态改变
        /// <summary>
        /// 状态改变
        /// </summary>
        private void ChangeDeviceStatus()
        {
            // Snapshot read back by ResumeDeviceStatus.
            _OldIsOpenAlarm = IsOpenAlarm;
        }
        #endregion

        #region 获取bitmap

        #region CGetBitmapEx
        /// <summary>
        /// 获取记录的红外和可见光图片
        /// </summary>
        /// <param name="irBmp"></param>
        /// <param name="vlBmp"></param>
        /// <returns></returns>
        public bool GetBitmapEx(ref Bitmap irBmp, ref Bitmap vlBmp)
        {
            // Hands out references to irBmpFrameData and vlBmpFrameData, not copies, so the caller
            // shares those bitmaps. A null VL field leaves vlBmp as the caller passed it, and that
            // value then counts toward a true result.
            bool bRet = false;

            lock (recdataobj)
            {
                if (irBmpFrameData != null)
                {
                    try
                    {
                        irBmp = irBmpFrameData;
                    }
                    catch (Exception ee)
                    {
                        Console.WriteLine(ee.ToString());
                        irBmp = null;
                    }
                }
                else
                    irBmp = null;

                if (vlBmpFrameData != null)
                {
                     vlBmp = vlBmpFrameData;
                }
            }
            if (irBmp != null && vlBmp != null)
                bRet = true;
            return bRet;
        }

        public bool Recording
        {
            get
            {
                return _AVIRecord != null && _AVIRecord.Recording;
            }
        }

        #endregion

        #region CGetBitmap
        /// <summary>
        /// 获取当前红外和可见光图片的副本
        /// </summary>
        /// <param name="irBmp"></param>
        /// <param name="vlBmp"></param>
        /// <returns></returns>

        public bool GetBitmap(ref Bitmap irBmp, ref Bitmap vlBmp)
        {
            // Unlike GetBitmapEx this returns new Bitmap copies that the caller owns and should
            // dispose. The IR copy comes from BmpFrameData_Out under the lock UpdateStream uses
            // when refreshing it. True only when both images exist; a null VL frame leaves vlBmp
            // as passed in.
            if (this.initflag == false)
                return false;
            bool bRet = false;

            if (_IRDetector == null || _VLCamera == null)
                return false;

            lock (_IRDetector.BmpFrameDataObj_Out)
            {
                if (_IRDetector != null && _IRDetector.BmpFrameData_Out != null)
                {
                    try
                    {
                        if (_IRDetector.BmpFrameDataObj_Out != null)
                        {
                            irBmp = new Bitmap(_IRDetector.BmpFrameData_Out);

                        }
                    }
                    catch (Exception ee)
                    {
                        Console.WriteLine("GetIR Bitmap " + ee.ToString());
                        irBmp = null;
                    }
                }
                else
                    irBmp = null;
            }
            Bitmap vlTempBmp = null;
            if (_VLCamera != null)
            {
                try
                {
                    vlTempBmp = _VLCamera.BmpFrameData;
                    if (vlTempBmp != null)
                    {
                        vlBmp = new Bitmap(vlTempBmp);
                    }
                }
                catch (Exception ee)
                {
                    Console.WriteLine("GetVL Bitmap " + ee.ToString());
                    vlBmp = null;
                }
            }
            if (irBmp != null && vlBmp != null)
                bRet = true;
            return bRet;
        }


        #endregion

        #endregion

        /// <summary>
        /// 处理报警
        /// </summary>
        public void ProcessAlarm()
        {
            // Alarm handling runs only with an alarm kind enabled, a running IR detector that has
            // a frame, and a camera whose TransformMatrixflag is set; exceptions are logged so the
            // stream pass continues.
            if ((IsOpenAlarm || _IsOpenAlarm_LT) && _AlarmHandler != null && _IRDetector != null
                && _IRDetector.BmpFrameData != null && _IRDetector.IsRunning && _VLCamera != null && _VLCamera.TransformMatrixflag)
            {
                try
                {
                    _AlarmHandler.ProcessAlarm();
                }
                catch (Exception ee)
                {
                    Console.WriteLine("ProcessAlarm "+ee.ToString());
                }
            }
        }

        /// <summary>
        /// 可见光人脸跟踪
        /// </summary>
        /// <param name="bitmap"></param>
        public void TraceVLFace(Bitmap bitmap)
        {
            // Needs both the face and the face-tracking flags. The frame is converted into the
            // shared imgbyte_VL buffer and each call starts a new thread; IsBackground is left
            // false, so a running trace keeps the process alive until it finishes.
            if (!_IsStartFaceTrack || !_IsStartFace)
                return;
            ImageTool.RGB24Byte(bitmap, ref imgbyte_VL);

             Thread trackfacethread = new Thread(() =>
                 {
                     DateTime traceStart = DateTime.Now;
                     if (_AlarmHandler != null)
                         _AlarmHandler.traceVLFace(imgbyte_VL);
                     TimeSpan ts = DateTime.Now - traceStart;
                     Console.WriteLine("_AlarmHandler.trackVLFace ; {0} ms", ts.TotalMilliseconds.ToString());
                 });
            trackfacethread.Start();
        }
        #region 数据流更新处理

        /// <summary>
        /// One stream pass. Returns false before OpenDevice, when the detector is missing or not
        /// running, when no frame has arrived, or when GetStream returns null; otherwise it
        /// processes and draws the frame, refreshes the shared copies, handles alarms and
        /// recording, and returns true.
        /// </summary>
        private bool UpdateStream()
        {
            if (this.initflag == false)
                return false;
            #region 数据删除时间check
            // First pass sets the flag, moves deleteOldDaysPictureAndVideoTime a day ahead and
            // calls DeleteOldDaysPictureAndVideo; the flag clears once iDeleteHistoryDays days
            // have passed since that moved time. With 30 days and construction at T, the next call
            // comes at T+31 days; with 0 it comes daily.
            if (deleteOldDaysPictureAndVideoFlag)
            {
                if ((DateTime.Now - deleteOldDaysPictureAndVideoTime).TotalDays >= iDeleteHistoryDays)
                {
                    deleteOldDaysPictureAndVideoFlag = false;
                }
            }

            if (!deleteOldDaysPictureAndVideoFlag)
            {
                deleteOldDaysPictureAndVideoFlag = true;
                deleteOldDaysPictureAndVideoTime = deleteOldDaysPictureAndVideoTime.AddDays(1.0);
                DeleteOldDaysPictureAndVideo(iDeleteHistoryDays);
            }
            #endregion

            if (_IRDetector != null && _IRDetector.TD != null && _IRDetector.IsRunning)
            {
                if (_IRDetector.FrameDataNum==0)
                    return false;
                try
                {
                    // A SystemException from GetStream is only logged; the pass goes on with the
                    // current frame data.
                    Bitmap bitmap = _IRDetector.GetStream();
                    if (bitmap == null)
                        return false;
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
                try
                {
                    //测温时刻
                    if (_IRDetector != null && _IRDetector.TD != null)
                    {
                        // Measurement runs on every pass that has a frame, and the result goes to
                        // the camera through Send.
                        _IRDetector.TD.ProcessFrame();
                        Send(VideoType.VL, _IRDetector.TD);
                    }

                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
                if (_IRDetector != null)
                    _IRDetector.Drawing();

                if (_IRDetector != null && _IRDetector.TD != null)
                {
                    // Two separate copies are made: BmpFrameData_BK feeds the recorder below and
                    // BmpFrameData_Out feeds GetBitmap, each behind its own lock, so neither
                    // reader shares the bitmap being drawn.
                    lock (_IRDetector.BmpFrameDataObj_BK)
                    {
                        try
                        {
                            if (_IRDetector.BmpFrameData != null)
                                _IRDetector.BmpFrameData_BK = new Bitmap(_IRDetector.BmpFrameData);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine(ee.ToString());
                        }
                    }
                    lock (_IRDetector.BmpFrameDataObj_Out)
                    {
                        try
                        {
                            if (_IRDetector.BmpFrameData != null)
                                _IRDetector.BmpFrameData_Out = new Bitmap(_IRDetector.BmpFrameData);
                        }

                        catch (Exception ee)
                        {
                            Console.WriteLine(ee.ToString());
                        }
                    }
                }

                // With the alarm-picture server enabled, WholeDataProcess runs on every pass.
                if (_bIsOpenAlarmPicSocketServer)
                    _AlarmHandler.WholeDataProcess();

                ProcessAlarm();


                #region 报警记录
                try
                {
                    //处理报警记录
                    dealAlarmRecord();
                    // && binds tighter than ||, so this reads: (a recorder exists and is
                    // recording) or (UDPGateServer.IsOpenSever is set and VL capture is on).
                    if (_AVIRecord != null && _AVIRecord.Recording||(LocalDeviceConfig.UDPGateServer.IsOpenSever && _IsStartBelrariaVL))
                    {
                        lock (belrariaObj)
                        {
                            // The VL frame is read once and reused for both the recorder and the
                            // picture box.
                            Bitmap vlBmp = _VLCamera.BmpFrameData;
                            if (_AVIRecord != null && _AVIRecord.Recording)
                            {
                                if (vlBmp != null)
                                {
                                    // The recorder gets clones, so it owns its frames; the VL
                                    // clone is taken under the camera's own bitmap lock.
                                    _AVIRecord._AviFileArgs.IR =
                                        (Bitmap)_IRDetector.BmpFrameData_BK.Clone();
                                    lock (_VLCamera.BmpFrameDataObj)
                                    {
                                        try
                                        {
                                            _AVIRecord._AviFileArgs.VL = (Bitmap)vlBmp.Clone();
                                        }
                                        catch (SystemException sex)
                                        {
                                            Console.WriteLine(sex.ToString());
                                        }
                                    }
                                }
                            }
                            if (_IsStartBelrariaVL)
                            {
                                if (vlBmp != null)
                                {
                                    // The box is built on first use with the width and height set
                                    // at that moment; it then receives the camera's bitmap itself,
                                    // not a copy.
                                    if (_VLPictureBox == null)
                                    {
                                        _VLPictureBox = new PictureBox();
                                        _VLPictureBox.Width = _BelrariaVLWidth;
                                        _VLPictureBox.Height = _BelrariaVLHeight;
                                        _VLPictureBox.BackgroundImageLayout = ImageLayout.Stretch;
                                        _VLPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                                    }
                                    _VLPictureBox.Image = vlBmp;
                                }
                            }
                        }
                    }
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
                #endregion
                return true;
            }
            return false;
        }

        #endregion


        #region 可见光输出属性
        public bool IsStartBelrariaVL
        {
            get
            {
                return _IsStartBelrariaVL;
            }
            set
            {
                _IsStartBelrariaVL = value;
            }
        }

        public int BelrariaVLWidth
        {
            get
            {
                return _BelrariaVLWidth;
            }
            set
            {
                _BelrariaVLWidth = value;
            }
        }
        public int BelrariaVLHeight
        {
            get
            {
                return _BelrariaVLHeight;
            }
            set
            {
                _BelrariaVLHeight = value;
            }
        }
        public PictureBox VLPictureBox
        {
            get
            {
                return _VLPictureBox;
            }
            set
            {
                _VLPictureBox = value;
            }
        }
        #endregion
        private Color ConvertColor(string strColor)
        {
            // Parses #AARRGGBB: characters 1-2 give alpha, 3-4 red, 5-6 green, 7-8 blue, each as
            // hex, so "#FF00FF00" gives (255, 0, 255, 0). Characters past the ninth are ignored;
            // non-hex digits make Convert.ToByte throw FormatException.
            if (strColor.Length >= 9)
            {
                return Color.FromArgb(Convert.ToByte(strColor.Substring(1, 2), 16), Convert.ToByte(strColor.Substring(3, 2), 16), Convert.ToByte(strColor.Substring(5, 2), 16), Convert.ToByte(strColor.Substring(7, 2), 16));
            }
            return Color.Transparent;

        }
        #region 黑体       
        private void OnGetBBTempreturHandle(float BBTempretur)
        {
            // Network black body callback. When readings are not shared, the first one is kept in
            // _FirstBlackBodyT. After the heat time, a reading outside 34.8 to 35.2 is rejected:
            // one warning thread starts if none is open and nothing is stored. An accepted reading
            // becomes the local temperature and, when it differs from BlackBodyTempr, both
            // filters' values. Unlike the serial path, nothing is saved to disk here.
            if (!isSameBlackBodyWifiIP)
            {
                if (_FirstLoad)
                {
                    _FirstBlackBodyT = BBTempretur;
                    _FirstLoad = false;
                }
                if ((DateTime.Now - _FirstLoadTime).TotalMinutes > blackBodyHeatTime)
                {
                    // The float reading is widened to double before comparing, so 34.8f (about
                    // 34.7999992) and 35.2f (about 35.2000008) both fall outside the range. With a
                    // 30-minute heat time, 35.5 at minute 10 is still accepted and at minute 31
                    // rejected.
                    if (BBTempretur < 34.8 || BBTempretur > 35.2)
                    {
                        if (BBMeasureError == null)
                        {
                            BBMeasureError = new Thread(BBMeasureErrorMessageShowThread);
                            BBMeasureError.Start();
                        }
                        return;
                    }
                }

                _LocalDevConfig.MeasurePara.BlackBody.Temperature = BBTempretur;
                this.BlackBodyT = BBTempretur;
                if (BlackBodyTempr != BBTempretur)
                {
                    _NetDevConfig.Filter1.BlackBodyTempr = BBTempretur;
                    _NetDevConfig.Filter2.BlackBodyTempr = BBTempretur;
                }
                if (this.IRDetector != null && this.IRDetector.TD != null)
                {
                    // IMeasure.BlackBodyT holds the stored temperature plus H_B, so with a nonzero
                    // H_B this differs on every reading and UpdateDeviceConfig runs each time;
                    // with 35.0 and H_B 0.3 it holds 35.3.
                    if (this.IRDetector.TD.IMeasure.BlackBodyT != BBTempretur)
                    {
                        UpdateDeviceConfig();
                    }
                }
                this.BlackBodyT = _LocalDevConfig.MeasurePara.BlackBody.Temperature;
            }
            else
            {
                if (OnBBTempreture != null) OnBBTempreture(BBTempretur);
            }
        }
        private string BitmapDataToBase64String(Bitmap bmp)
        {
            // Encodes the bitmap as JPEG in memory and returns those bytes as Base64 text.
            string imageSource = "";
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] arr = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(arr, 0, (int)ms.Length);
            ms.Close();
            imageSource = Convert.ToBase64String(arr);
            return imageSource;
        }
        /// <summary>
        /// 黑体温升故障提醒
        /// </summary>
        private void BBTGErrorMessageShowThread()
        {
            // The message box blocks this thread until closed; clearing BBTGError afterwards
            // allows a later warning.
            MsgBoxHelper.IntelligentClose("黑体功能异常提醒");
            System.Windows.Forms.MessageBox.Show("当前黑体温升出现问题，请联系高德售后人员检查黑体", "黑体功能异常提醒", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            BBTGError = null;
        }
        /// <summary>
        /// 黑体温度稳定性异常
        /// </summary>
        private void BBMeasureErrorMessageShowThread()
        {
            // While this box is open BBMeasureError stays set, so OnGetBBTempreturHandle does not
            // start a second warning.
            MsgBoxHelper.IntelligentClose("黑体功能异常提醒");
            System.Windows.Forms.MessageBox.Show("当前黑体温度稳定性出现问题，请联系高德售后人员检查黑体", "黑体功能异常提醒", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            BBMeasureError = null;
        }
        #endregion
        #region 面阵温度修正
        /// <summary>
        /// 该设备本地温度修正表
        /// </summary>
        public LocalTemperTable LocalTemperTable
        {
            get
            {
                return _LocalTemperTable;
            }
            set
            {
                if (_LocalTemperTable != value)
                    _LocalTemperTable = value;
            }
        }
        #endregion


        /// <summary>
        /// 获取温度表格对象
        /// </summary>
        public TemperTable TemperTable { get { return _TemperTable; } }
        /// <summary>
        /// 读取黑体温度表格
        /// </summary>
        public void ReadTemperTable()
        {
            // Reads BaseDirectory\TemperTable.Xml, first writing the current in-memory table when
            // the file is missing so the read has a file. A null result is replaced by an empty
            // table, and TemprArray then points at the table's own list, so changes through either
            // are shared.
            string path = String.Format("{0}TemperTable.Xml", System.AppDomain.CurrentDomain.BaseDirectory);
            _TemperTable = new TemperTable(path);
            if (!File.Exists(path))
            {
                _TemperTable.WriteConfig(ref _LocalTemperTable);
            }
            if (_TemperTable != null)
            {
                _TemperTable.ReadConfig(ref _LocalTemperTable);
                if (_LocalTemperTable == null)
                    _LocalTemperTable = new LocalTemperTable();
                if (_LocalTemperTable != null)
                {
                    TemprArray = _LocalTemperTable.TemprArray;
                }
            }

        }
        /// <summary>
        /// 向黑体表格写信息
        /// </summary>
        public void WriteTemperTable()
        {
            // Does nothing until ReadTemperTable has created _TemperTable.
            if (_TemperTable != null)
                _TemperTable.WriteConfig(ref _LocalTemperTable);
        }

        #region 快门控制
        /// <summary>
        /// 快门控制
        /// </summary>
        /// <param name="ShuttleTimer">快门周期（秒）</param>
        public void openShutter(int ShuttleTimer)
        {
            // The period is given in seconds: 300 gives 300,000 ms. A repeat call with the same
            // period changes nothing; a different period replaces the timer with a new one.
            // System.Timers.Timer rejects an interval of zero or less with ArgumentException.
            if (tmrShutter == null)
            {
                tmrShutter = new System.Timers.Timer();
                tmrShutter.Elapsed += new System.Timers.ElapsedEventHandler(OntmrShutterEvent);// 到达时间的时候执行事件；
                tmrShutter.Interval = ShuttleTimer * 1000;//ms  
                tmrShutter.Enabled = true;
                tmrShutter.Start();
            }
            else
            {
                if (tmrShutter.Interval != ShuttleTimer * 1000)
                {
                    tmrShutter.Enabled = false;
                    tmrShutter = null;
                    tmrShutter = new System.Timers.Timer();
                    tmrShutter.Elapsed += new System.Timers.ElapsedEventHandler(OntmrShutterEvent);// 到达时间的时候执行事件；
                    tmrShutter.Interval = ShuttleTimer * 1000;//ms  
                    tmrShutter.Start();
                    tmrShutter.Enabled = true;
                }

            }
        }

        private void OntmrShutterEvent(object sender, EventArgs e)
        {
            // Each tick hands the shutter call to a new background thread so the timer thread is
            // not blocked; Enabled is toggled around the start.
            tmrShutter.Enabled = false;
            Thread shutterthread = new Thread(Shutter);
            shutterthread.IsBackground = true;
            shutterthread.Start();
            tmrShutter.Enabled = true;
        }
        private void Shutter()
        {
            if (_IRDetector != null)
            {
                _IRDetector.Shutter();
            }


        }
        #endregion

        #region 人脸检测

        public bool Repeatirflag
        {
            get
            {
                return _AlarmHandler.RepeatAlarmFaceTickoutflag;
            }
        }
        public List<float> FaceTemprList
        {
            get
            {
                return this._FaceTemprList;
            }
        }

        public bool IsGetDefaultFaceTempr
        {
            get
            {
                return this._IsGetDefaultFaceTempr;
            }
            set
            {
                _IsGetDefaultFaceTempr = value;
            }
        }

        /// <summary>
        /// 获取体表温度的均值
        /// 取排序后中间的若干个体表温度求均值
        /// </summary>
        private void tmrGetFaceTempr_Tick(object sender, EventArgs e)
        {
            // The timer disables itself, so it fires once per enable. Under _FaceTemprListLock the
            // list is sorted in place and the middle three values averaged: 7 values use indices
            // 2-4, 4 values use 0-2, and 35.9, 36.1, 36.4, 36.6, 37.0 give (36.1+36.4+36.6)/3 =
            // 36.37. Fewer than three values leave AvgFaceTempr unchanged.
            tmrGetFaceTempr.IsEnabled = false;
            float sum = 0;
            int selNum = 3;
            Monitor.Enter(_FaceTemprListLock);
            try
            {
                if (_FaceTemprList != null && _FaceTemprList.Count >= selNum)
                {
                    _FaceTemprList.Sort();
                    //区间求和
                    for (int index = (_FaceTemprList.Count - selNum) / 2; index < (_FaceTemprList.Count - selNum) / 2 + selNum; index++)
                    {
                        sum += _FaceTemprList[index];
                    }

                    AvgFaceTempr = sum / selNum;
                    if (AvgFaceTempr < 30.0f)
                    {
                        Console.WriteLine("人脸 温度过低");
                    }
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
            }
            Monitor.Exit(_FaceTemprListLock);
        }

        public bool GetAvgFaceTempr()
        {
            return true;
        }
        /// <summary>
        /// 释放人脸检测
        /// </summary>
        public void ReleaseFaceDetect()
        {
            // Uninitializes the face SDK only when its init had succeeded.
            if(faceDetect_VL.isInitSucc)
            faceDetect_VL.FDSDK_UnInit();
        }
        /// <summary>
        /// 是否一次调用获取温度是否完成
        /// </summary>
        public bool IsFaceMeasureCompleted
        {
            get
            {
                return _IsFaceMeasureCompleted;
            }
            set
            {
                _IsFaceMeasureCompleted = value;
            }
        }

        public List<FaceRect> VLFaceRects
        {
            get
            {
                return _VLFaceRects;
            }
        }

        public List<FaceRect> IRFaceRects
        {
            get
            {
                return _IRFaceRects;
            }
        }


        public List<FaceRect> IRDstFaceRects
        {
            get
            {
                return _IRDstFaceRects;
            }
        }

        /// <summary>
        /// 从测温队列中取出一条记录写入文件
        /// </summary>
        public void StartTempCorrect()
        {
            // Takes at most one queued record per call under the queue's lock, stamps time and
            // correction, derives shellTemp with ModifyTemperature(actualTemp, false), and appends
            // it to the daily log; an empty queue does nothing. The record stays in tempMap
            // afterwards.
            if (_IRDetector != null)
            {
                lock (_IRDetector.TD._TempMapQueue)
                {
                    if (_IRDetector.TD._TempMapQueue.Count > 0)
                    {
                        try
                        {
                            tempMap = _IRDetector.TD._TempMapQueue.Dequeue();
                            tempMap.datetime = DateTime.Now;
                            tempMap.modifyTemp = _IRDetector.TD.TempreCorrect;
                            tempMap.shellTemp = _IRDetector.TD.ModifyTemperature(tempMap.actualTemp, false);
                            StartWriteTxt(tempMap);
                        }
                        catch (SystemException sex)
                        {
                            Console.WriteLine(sex.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 开始人脸检测
        /// </summary>
        public bool StartFaceDetect()
        {
            // The detector and thread are created once; later calls only set _IsFaceDetecting. The
            // loop in FaceDetectThreadFunction does not read that flag, so the thread ends only
            // through the Abort in CloseDevice.
            if (faceDetect_VL == null)
                faceDetect_VL = new FaceDetect(this);
            if (faceDetectThread == null)
            {
                faceDetectThread = new Thread(FaceDetectThreadFunction);
                faceDetectThread.IsBackground = true;
                faceDetectThread.Start();
            }
            _IsFaceDetecting = true;
            return true;
        }

        private void garbageCollect()
        {
            // GC.Collect with no arguments forces a blocking collection of all generations.
            GC.Collect();
        }

        /// <summary>
        /// 停止人脸检测
        /// </summary>
        public bool StopFaceDetect()
        {
            // Clears the flag and disables tmrFaceDetect when it exists; returns true whether or
            // not detection was running.
            if (!_IsFaceDetecting)
                return true;
            _IsFaceDetecting = false;
            if (tmrFaceDetect != null)
                tmrFaceDetect.IsEnabled = false;
            return true;
        }
        #endregion

        /// <summary>
        /// 人脸测温：把最新的可见光人脸区域换算为红外测温区域，供本帧取各人脸最高温
        /// </summary>
        public void FaceTempDetect()
        {
            // The lock is released in finally, so an exception from the mapping cannot leave
            // _FaceDetecLock held.
            Monitor.Enter(_FaceDetecLock);
            try
            {
                if (_VLFaceRects.Count > 0)
                    GetIRFaceRects();
                else
                    ClearIRFaceRects();
            }
            finally
            {
                Monitor.Exit(_FaceDetecLock);
            }
        }

        #region 清空当前面阵上面
        /// <summary>
        /// 清空测温矩阵
        /// </summary>
        private void ClearIRFaceRects()
        {
            //清空测温区域
            _IRFaceRects.Clear();
            // Both IR lists and the TD's rectangle temperatures are emptied together so they stay
            // in step with GetIRFaceRects.
            _IRDstFaceRects.Clear();
            this.IRDetector.TD.ClearRECTTempreture();
        }
        #endregion
        #region 获得红外测温区域
        /// <summary>
        /// 获取红外的人脸,基于可见光得到的结果
        /// </summary>
        /// <returns></returns>
        private void GetIRFaceRects()
        {
            // Callers hold _FaceDetecLock. Each VL rectangle's top-left and bottom-right corners
            // go through the first two matrix rows as an affine map and are truncated to int. With
            // rows [0.5, 0, 10] and [0, 0.5, 5], VL (100, 80, 60x80) gives corners (60, 45) and
            // (90, 85), so the IR rectangle is (60, 45, 30x40) and the measure rectangle (60, 45,
            // 30x20).
            if (_VLFaceRects == null || _IRFaceRects == null)
                return;
            FaceRect rc = new FaceRect();
            try
            {
                if (_IRFaceRects != null)
                    _IRFaceRects.Clear();
                if (_IRDstFaceRects != null)
                    _IRDstFaceRects.Clear();
                // Clearing first means a pass with no faces leaves no stale rectangles.
                this.IRDetector.TD.ClearRECTTempreture();
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
            }
            if (!(_VLFaceRects.Count > 0))
            {
                return;
            }
            Console.WriteLine("一共有{0}人脸",_VLFaceRects.Count);
            #region 定标从可见光到红外的变化
            try
            {
                for (int i = 0; i < _VLFaceRects.Count; i++)
                {
                    rc = _VLFaceRects[i];
                    // The VL-to-IR matrix is built lazily the first time it is missing.
                    if (_VLCamera.TranformMatrixVLtoIR == null)
                    {
                        _VLCamera.TranformMatrixVLtoIR = UpdateMatchPoints(false);
                    }
                    int VL_x = rc.nX ;
                    int VL_y = rc.nY ;
                    int VL_w = rc.nWidth ;
                    int VL_h = rc.nHeight ;
                    double IR_left = _VLCamera.TranformMatrixVLtoIR[0, 0] * VL_x + _VLCamera.TranformMatrixVLtoIR[0, 1] * VL_y + _VLCamera.TranformMatrixVLtoIR[0, 2] ;
                    double IR_top = _VLCamera.TranformMatrixVLtoIR[1, 0] * VL_x + _VLCamera.TranformMatrixVLtoIR[1, 1] * VL_y + _VLCamera.TranformMatrixVLtoIR[1, 2] ;

                    double IR_right = _VLCamera.TranformMatrixVLtoIR[0, 0] * (VL_x+VL_w) + _VLCamera.TranformMatrixVLtoIR[0, 1] * (VL_y+VL_h) + _VLCamera.TranformMatrixVLtoIR[0, 2] ;
                    double IR_bottom = _VLCamera.TranformMatrixVLtoIR[1, 0] * (VL_x + VL_w) + _VLCamera.TranformMatrixVLtoIR[1, 1] * (VL_y + VL_h) + _VLCamera.TranformMatrixVLtoIR[1, 2] ;

                    FaceRect ft = new FaceRect();
                    ft.nX = (int)IR_left;
                    ft.nY = (int)IR_top;
                    ft.nWidth = (int)(IR_right - IR_left);
                    ft.nHeight = (int)(IR_bottom - IR_top);
                    //测温区域取人脸上半部分
                    FaceRect dst = new FaceRect();
                    dst.nX = ft.nX;
                    dst.nY = ft.nY;
                    dst.nWidth = ft.nWidth;
                    // Only the upper half of the face is measured; integer division drops the
                    // remainder, so a height of 41 gives 20.
                    dst.nHeight = ft.nHeight / 2;
                    _IRFaceRects.Add(ft);
                    _IRDstFaceRects.Add(dst);
                    // Both lists were cleared before the loop and grow one entry per iteration, so
                    // index i pairs each measure rectangle with its own VL rectangle. An exception
                    // mid-loop keeps the entries added so far and skips SetMeasureFaceRECT.
                    this.IRDetector.TD.AddMeasureFaceRECT(_IRDstFaceRects[i], _VLFaceRects[i]);
                }
                this.IRDetector.TD.SetMeasureFaceRECT();
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            #endregion
        }

        public bool isInFaceArea(int x,int y)
        {
            // With face detection off every point counts as inside. Otherwise the point must lie
            // in one of the TD's face rectangles, edges included: for (60, 45, 30x20), x from 60
            // to 90 and y from 45 to 65 match, x = 91 does not. No rectangles means false.
            if (!this.isOpenFaceDetect)
                return true;
            if (this.IRDetector.TD.TD_RectTempreList == null || this.IRDetector.TD.TD_RectTempreList.Count < 1)
                return false;
            foreach(TemprDetecting.RECTTempr td in this.IRDetector.TD.TD_RectTempreList)
            {
                if (x >= td.irface.nX && x <= (td.irface.nX + td.irface.nWidth) && y >= td.irface.nY && y <= (td.irface.nY + td.irface.nHeight))
                    return true;
            }
            return false;
        }
        public bool isInFaceArea(int x, int y,FaceRect faceRect)
        {
            // Same inclusive test against a single rectangle; with face detection off, true.
            if (!this.isOpenFaceDetect)
                return true;   
            if (x >= faceRect.nX && x <= (faceRect.nX + faceRect.nWidth) && y >= faceRect.nY && y <= (faceRect.nY + faceRect.nHeight))
                return true;

            return false;
        }
        public float GetRectAreaTempre(FaceRect faceRect, ref float fTempShell)
        {
            // Returns 0 when face detection is off or there is no detector; otherwise the value
            // comes from TD.GetRectAreaTempre, fTempShell is filled through ref, and the high AD
            // value is discarded.
            if (!this.isOpenFaceDetect)
                return 0.0f;
            if (this.IRDetector != null)
            {
                Int16 highad = 0;
                return this.IRDetector.TD.GetRectAreaTempre(faceRect, ref highad, ref fTempShell);
            }
            else
                return 0.0f;
        }
        public float GetRectAreaTempreWithAFrame(Int16[]  y16,FaceRect faceRect,ref float fTempShell,ref int highx,ref int highy)
        {
            // Variant over a supplied y16 frame; highx and highy are passed through by ref to the
            // TD call.
            if (!this.isOpenFaceDetect)
                return 0.0f;
            if (this.IRDetector != null)
            {
                Int16 highad = 0;
                return this.IRDetector.TD.GetRectAreaTempreWithAFrame(y16,faceRect, ref highad, ref fTempShell,ref highx,ref highy);
            }
            else
                return 0.0f;
        }
        private void GetDefaultFaceRects()
        {
            // Replaces the VL face list with the single configured default rectangle;
            // FaceTempDetect maps it to IR on its next call. The lock is reentrant, so calling
            // this while already holding _FaceDetecLock works.
            Monitor.Enter(_FaceDetecLock);
            try
            {
                _VLFaceRects.Clear();
                FaceRect pRect = new FaceRect();
                pRect.nX = _LocalDevConfig.FaceDetectRegion.DefaultFaceAreaX;
                pRect.nY = _LocalDevConfig.FaceDetectRegion.DefaultFaceAreaY;
                pRect.nWidth = _LocalDevConfig.FaceDetectRegion.DefaultFaceAreaWidth;
                pRect.nHeight = _LocalDevConfig.FaceDetectRegion.DefaultFaceAreaHeight;
                _VLFaceRects.Add(pRect);
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
            }
            Monitor.Exit(_FaceDetecLock);
        }
        #endregion
        #region 修正面阵温度
        public bool TempCorrectEvent(float subtruct)
        {
            // The parameter shadows the field subtruct. It is added to the stored correction and
            // the sum accepted only within TempCorrectMin..TempCorrectMax: stored 0.4 plus 0.5
            // gives 0.9 and is saved; plus 0.7 gives 1.1 and returns false with nothing changed.
            subtruct += LocalDeviceConfig.MeasurePara.Measure.TempreCorrect;
            if (subtruct <= TempCorrectMax && subtruct >= TempCorrectMin)
            {
                LocalDeviceConfig.MeasurePara.Measure.TempreCorrect = subtruct;
                _IRDetector.TD.TempreCorrect = LocalDeviceConfig.MeasurePara.Measure.TempreCorrect;
                _IRDetector.TD.AlarmLowTempr = LocalDeviceConfig.AlarmPara.Grade.One;
                _IRDetector.TD.AlarmHighTempr = LocalDeviceConfig.AlarmPara.Grade.Four;
                _IRDetector.TD.AlarmLowTempr_LT = LocalDeviceConfig.AlarmPara_LT.Grade_LT.One;
                _IRDetector.TD.AlarmHighTempr_LT = LocalDeviceConfig.AlarmPara_LT.Grade_LT.Four;
                // Accepted values are pushed to the TD with the alarm thresholds reapplied;
                // RefreshAlarmAD runs only in shutter mode.
                if (this.IRDetector.TD.IMeasure.MeasureType == TMeasureType.MeasureThrShutter)
                {
                    this.IRDetector.TD.RefreshAlarmAD();
                }
                ((ZENDENO.DataProvider.AccessLayer.LocalConfig.XMLConfig<LocalDevConfig>)_LocalDevConfigIntf).Save(LocalDeviceConfig);
                // Listeners are told whether a nonzero correction is now in force.
                if (LocalDeviceConfig.MeasurePara.Measure.TempreCorrect != 0)
                {
                    ChangePicEventHandler(true);//显示调色板
                }
                else
                {
                    ChangePicEventHandler(false);
                }
                
                return true;
            }
            else
                return false;
        }
        #endregion

        #region 删除过期图片视频
        /// <summary>
        /// 删除超过保留天数的报警图片和录像
        /// </summary>
        /// <param name="days">保留天数</param>
        private void DeleteOldDaysPictureAndVideo(int days)
        {
            // Proceeds only when at least days days have passed since dtOpenSystemTime, then
            // advances that time by one day. With 30 days a call on construction day does nothing
            // and a call 31 days later proceeds; the deletion itself runs on a background thread.
            if ((DateTime.Now - dtOpenSystemTime).TotalDays < days)
                return;
            dtOpenSystemTime = dtOpenSystemTime.AddDays(1.0);
            Thread deleteThread = new Thread(() =>
            {
                try
                {
                    // The first column of each returned row is cut into root\yyyy-MM-dd\HH_mm_ss
                    // from characters 0-3, 4-5, 6-7 and 8-9, 10-11, 12-13. A value shorter than 14
                    // characters makes Substring throw, and the catch then ends the whole pass.
                    DataTable dtPicture = SingletonProvider<BodyTMeasure>.Instance._AlarmPicture.USP_AlarmPicture_DeleteByDays(days);
                    string sRootPath = string.Format("{0}\\{1}", LocalDeviceConfig.StorePara.PictureSavePath, DevID);
                    string sDate = string.Empty;
                    string sValue = string.Empty;
                    string sTime = string.Empty;
                    string sDirectory = string.Empty;
                    if (dtPicture != null && dtPicture.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtPicture.Rows.Count; i++)
                        {
                            sValue = dtPicture.Rows[i][0].ToString();
                            sDate = sValue.Substring(0, 4) + "-" + sValue.Substring(4, 2) + "-" + sValue.Substring(6, 2);
                            sTime = sValue.Substring(8, 2) + "_" + sValue.Substring(10, 2) + "_" + sValue.Substring(12, 2);
                            sDirectory = sRootPath + "\\" + sDate + "\\" + sTime;
                            if (Directory.Exists(sDirectory))
                            {
                                Directory.Delete(sDirectory, true);
                            }
                        }
                    }
                    //删除空的图片文件夹
                    if (Directory.Exists(sRootPath))
                    {
                        // Every listed picture folder that has no entries is removed.
                        DirectoryInfo rootInfo = new DirectoryInfo(sRootPath);
                        DirectoryInfo[] subDirs = rootInfo.GetDirectories("*.*", SearchOption.AllDirectories);
                        foreach (DirectoryInfo subDir in subDirs)
                        {
                            FileSystemInfo[] items = subDir.GetFileSystemInfos();
                            if (items.Length == 0)
                            {
                                subDir.Delete();
                            }
                        }
                    }
                    //删除过期的录像文件夹
                    sRootPath = string.Format("{0}\\{1}", LocalDeviceConfig.StorePara.VideoSavePath, DevID);
                    if (Directory.Exists(sRootPath))
                    {
                        DateTime dirDate = DateTime.MinValue;
                        // Video folders whose name parses as a date in the current culture, on or
                        // before today minus days, are deleted with their contents; with 30, a
                        // folder dated 30 days ago goes. Names that do not parse are skipped.
                        DateTime limitDate = DateTime.Now.Date.AddDays(days * -1);
                        DirectoryInfo rootInfo = new DirectoryInfo(sRootPath);
                        DirectoryInfo[] subDirs = rootInfo.GetDirectories("*.*", SearchOption.AllDirectories);
                        foreach (DirectoryInfo subDir in subDirs)
                        {
                            if (!DateTime.TryParse(subDir.Name, out dirDate))
                            {
                                continue;
                            }
                            if (dirDate.Date <= limitDate)
                            {
                                Directory.Delete(subDir.FullName, true);
                            }
                            else
                            {
                                FileSystemInfo[] items = subDir.GetFileSystemInfos();
                                if (items.Length == 0)
                                {
                                    subDir.Delete();
                                }
                            }
                        }
                    }
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                }
                // The manager is notified after every pass, including one that threw.
                SingletonProvider<DeviceMgr>.Instance.OnUnSettledNumEventHandlerEvent();
            });
            deleteThread.IsBackground = true;
            deleteThread.Start();
        }
        #endregion

        #region 本地配置同步
        /// <summary>
        /// 从设备下载本地配置文件
        /// </summary>
        public bool downloadlocalConfig()
        {
            // Fetches localDeviceConfig.xml from the IR device over FTP with up to three connect
            // and three download attempts 100 ms apart, then applies it. Every path returns false.
            int i = 0;
            bool bConnected = false;
            Ftp ftp = new Ftp(_IRDetectorPara.IpAddr + ":2121", null, null, null);
            while (i < 3)
            {
                i++;
                if (ftp.IsCanConnect == false)
                {
                    bConnected = false;
                    Thread.Sleep(100);
                }
                else
                {
                    bConnected = true;
                    break;
                }
            }
            if (bConnected == false)
                return false;

            string sDirectoryName = string.Format("{0}DeviceConfig\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, _DevID);
            if (!Directory.Exists(sDirectoryName))
            {
                try
                {
                    Directory.CreateDirectory(sDirectoryName);
                }
                catch (SystemException sex)
                {
                    Console.WriteLine(sex.ToString());
                    return false;
                }
            }

            bool bLocalConfigCompleted = false;
            i = 0;
            while (i < 3)
            {
                i++;
                bLocalConfigCompleted = ftp.Download(sDirectoryName, "localDeviceConfig.xml");
                if (bLocalConfigCompleted == false)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    break;
                }
            }

            // The apply step checks only the file on disk, not this download's result, so a file
            // from an earlier download is applied too. It must be longer than 14000 bytes; it is
            // then copied over devicecongpath, re-read and pushed through
            // UpdateDeviceSettingParam, UpdateIMeasureBlackBodySettingParam and
            // UpdateIRSettingParam, the last ending in UpdateDeviceConfig.
            if (File.Exists(lcdevicecongpath) && new FileInfo(lcdevicecongpath).Length > 14000)
            {
                File.Copy(lcdevicecongpath, devicecongpath, true);
                Thread.Sleep(100);
                ((ZENDENO.DataProvider.AccessLayer.LocalConfig.XMLConfig<LocalDevConfig>)_LocalDevConfigIntf).ReadConfig();
                _LocalDevConfig = _LocalDevConfigIntf.devceconfig;
                UpdateDeviceSettingParam();
                UpdateIMeasureBlackBodySettingParam();
                UpdateIRSettingParam();
                // Face tracking, face search limits and HTTP alarm settings are refreshed from the
                // new config; the tracking flag also goes to the alarm handler.
                this.AlarmHandler.RepeatAlarmFaceTickoutflag = _LocalDevConfig.FaceDetectRegion.IsStartFaceTrack;
                _IsStartFaceTrack = _LocalDevConfig.FaceDetectRegion.IsStartFaceTrack;
                _IsStartFace = _LocalDevConfig.FaceDetectRegion.IsStartFace;
                nMinFaceSize = _LocalDevConfig.FaceDetectRegion.nMinFaceSize;
                nMaxFaceSearchSize = _LocalDevConfig.FaceDetectRegion.nMaxFaceSearchSize;
                nMaxFaceSearchSizeHeigth = _LocalDevConfig.FaceDetectRegion.nMaxFaceSearchSize;
                IsStartPostAlarm = _LocalDevConfig.HttpPostAlarm.IsStartPostAlarm;
                if (IsStartPostAlarm)
                {
                    HttpPostAlarmURL = _LocalDevConfig.HttpPostAlarm.HttpPostAlarmURL;
                    HttpPostAlarmPort = _LocalDevConfig.HttpPostAlarm.HttpPostAlarmPort;
                }
            }
            return false;
        }

        /// <summary>
        /// 上传本地配置文件到设备
        /// </summary>
        public bool uploadlocalConfig()
        {
            // Copies devicecongpath over lcdevicecongpath, the reverse of downloadlocalConfig,
            // then checks FTP on the calling thread. The upload and broadcast run on a background
            // thread, so true only means the upload was started.
            if (File.Exists(devicecongpath))
                File.Copy(devicecongpath, lcdevicecongpath, true);
            else
                return false;
            Ftp ftp = new Ftp(_IRDetectorPara.IpAddr + ":2121", null, null, null);
            if (!ftp.IsCanConnect)
                return false;
            Thread uploadThread = new Thread(() =>
            {
                if (File.Exists(lcdevicecongpath))
                {
                    ftp.Upload(lcdevicecongpath);
                    localConfignotify();
                }
            });
            uploadThread.IsBackground = true;
            uploadThread.Start();
            return true;
        }

        /// <summary>
        /// 广播参数变更通知
        /// </summary>
        public void localConfignotify()
        {
            // Sends only when UDPBelrariaSerial is set. The text joins the marker tokens, the IR
            // address, a yyyyMMdd HHmmss timestamp, a random tag from 1 to 999,999,999 kept in
            // sendranddom, and the channel DevID; it is encoded with Encoding.Default and sent
            // three times.
            if (UDPBelrariaSerial != null)
            {
                sendranddom = ran.Next(1, 1000000000);
                string strMsg = "#CHANGEPARA<" + _IRDetectorPara.IpAddr + "<" + DateTime.Now.ToString("yyyyMMdd HHmmss") + "<" + sendranddom.ToString();
                strMsg = strMsg + "#CHANNEL<" + DevID;
                for (int n = 0; n < 3; n++)
                {
                    UDPBelrariaSerial.WriteDataBoardCast(System.Text.Encoding.Default.GetBytes(strMsg));
                }
            }
        }
        #endregion
        #endregion
    }
}
