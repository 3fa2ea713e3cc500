/*
 * Field-only classes that form a device's local configuration, each section a nested class holding
 * plain values. LCDeviceConfigInterface binds this model to XMLConfig with a file path, and
 * XMLConfig carries all loading and saving. Section fields are created up front so none is null
 * after construction, while numbers and flags start at zero or false.
 */
namespace ZENDENO.DataProvider.AccessLayer.LocalConfig
{
    /// <summary>
    /// 设备本地配置（DeviceConfig-{id}.xml）
    /// </summary>
    public class LocalDevConfig
    {
        /// <summary>
        /// Initialised here so callers can reach nested values without null checks.
        /// </summary>
        public AlarmParaSection AlarmPara = new AlarmParaSection();
        public AlarmParaLTSection AlarmPara_LT = new AlarmParaLTSection();
        public BlackBodyWifiSection BlackBodyWifi = new BlackBodyWifiSection();
        public FaceDetectRegionSection FaceDetectRegion = new FaceDetectRegionSection();
        public HttpClientSendSection HttpClientSend = new HttpClientSendSection();
        public HttpPostAlarmSection HttpPostAlarm = new HttpPostAlarmSection();
        public IRCameraSection IRCamera = new IRCameraSection();
        public MeasureParaSection MeasurePara = new MeasureParaSection();
        public OutputParaSection OutputPara = new OutputParaSection();
        public StoreParaSection StorePara = new StoreParaSection();
        public TemprTable TemperTable = new TemprTable();
        public TemprDebugPointSection TemprDebugPoint = new TemprDebugPointSection();
        public UDPGateServerSection UDPGateServer = new UDPGateServerSection();

        #region 报警参数
        public class AlarmParaSection
        {
            /// <summary>
            /// High-temperature alarm settings. AlarmPara_LT reuses GradeSection and
            /// SensibilitySection, but it has no AlarmTime section and its permit type has no Sound
            /// field.
            /// </summary>
            public AlarmTimeSection AlarmTime = new AlarmTimeSection();
            public GradeSection Grade = new GradeSection();
            public PermitSection Permit = new PermitSection();
            public SensibilitySection Sensibility = new SensibilitySection();
        }

        public class AlarmParaLTSection
        {
            public GradeSection Grade_LT = new GradeSection();
            public PermitLTSection Permit_LT = new PermitLTSection();
            public SensibilitySection Sensibility_LT = new SensibilitySection();
        }

        public class AlarmTimeSection
        {
            /// <summary>
            /// AlarmHandler's counterparts count their delays and period in elapsed seconds and
            /// stop snapping at SnapPicMaxCount, where 0 means no pictures.
            /// </summary>
            public int SnapPictureNum;
            public double SnapPicturePeriod;
            public double StartAlarmDelayTime;
            public double StopAlarmDelayTime;
        }

        /// <summary>
        /// 报警温度等级，颜色格式 #AARRGGBB
        /// </summary>
        public class GradeSection
        {
            /// <summary>
            /// Four thresholds but only three colors.
            /// </summary>
            public float One;
            public float Two;
            public float Three;
            public float Four;
            public string Color1 = "";
            public string Color2 = "";
            public string Color3 = "";
        }

        public class PermitSection
        {
            public bool Alarm;
            public bool Sound;
            public bool Coloration;
            public int AlarmTargetNum;
            public int TemperatureCursorAlpha;
        }

        public class PermitLTSection
        {
            public bool Alarm;
            public bool Coloration;
            public int AlarmTargetNum;
            public int TemperatureCursorAlpha;
        }

        public class SensibilitySection
        {
            public int Value;
        }
        #endregion

        public class BlackBodyWifiSection
        {
            public string IP = "";
            public int Port;
        }

        public class FaceDetectRegionSection
        {
            public bool IsStartFace;
            public bool IsStartFaceTrack;
            public bool IsDefaultFaceRegion;
            public int nMinFaceSize;
            public int nMaxFaceSearchSize;
            public int DefaultFaceAreaX;
            public int DefaultFaceAreaY;
            public int DefaultFaceAreaWidth;
            public int DefaultFaceAreaHeight;
            public float FaceGainScale;
        }

        public class HttpClientSendSection
        {
            /// <summary>
            /// LoginURL, UserName and Password have the shape of AlarmHandler.Httplogin's
            /// arguments, whose cookies PostAlarm attaches when posting with a session.
            /// </summary>
            public bool IsStartPOST;
            public string PostURL;
            public string LoginURL;
            public string UserName;
            public string Password;
            public string PortCode;
        }

        public class HttpPostAlarmSection
        {
            /// <summary>
            /// AlarmHandler.PostAlarm uses the device's HttpPostAlarmPort only when it is above 0,
            /// so 0 keeps the port written in the URL.
            /// </summary>
            public bool IsStartPostAlarm;
            public string HttpPostAlarmURL;
            public int HttpPostAlarmPort;
        }

        public class IRCameraSection
        {
            public int InstallMode;
            public int ShuttleTimer;
            public int InitialShuttleTimer;
        }

        #region 测温参数
        public class MeasureParaSection
        {
            public BlackBodySection BlackBody = new BlackBodySection();
            public MeasureSection Measure = new MeasureSection();
            public MeasureCoefSection MeasureCoef = new MeasureCoefSection();
        }

        public class BlackBodySection
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            public float Temperature;
            public int BlackBodyHeatTime;
        }

        /// <summary>
        /// Mode: "BlackBody" 或 "Shutter"；ModifyType: "Auto" 或 "Manual"
        /// </summary>
        public class MeasureSection
        {
            /// <summary>
            /// Empty by default, which matches neither listed mode.
            /// </summary>
            public string Mode = "";
            public string ModifyType = "";
            public float TempreCorrect;
            public float TemperatureDiff_Manual;
        }

        public class MeasureCoefSection
        {
            public int K_F;
            public int K_F_S;
            public int K_F2;
            public int K_F_S2;
            public float Coeff;
            public float BlackCoeff;
            public float Coeff2;
            public float BlackCoeff2;
        }
        #endregion

        public class OutputParaSection
        {
            public bool IsOutput;
            public string OutputCardType = "";
        }

        public class StoreParaSection
        {
            public string PictureSavePath = "";
            /// <summary>
            /// RecordAvi adds a backslash after the device's VideoSavePath before the device ID
            /// folder; DeleteAlaramDataDays is an int day count of the kind
            /// AlarmPictureStore.USP_AlarmPicture_DeleteByDays takes.
            /// </summary>
            public string VideoSavePath = "";
            public int DeleteAlaramDataDays;
        }

        public class TemprDebugPointSection
        {
            /// <summary>
            /// Exactly three debug points, each an X/Y pair created up front, next to the on/off
            /// mode.
            /// </summary>
            public DebugPointModeSection DebugPointMode = new DebugPointModeSection();
            public PointItem Point1 = new PointItem();
            public PointItem Point2 = new PointItem();
            public PointItem Point3 = new PointItem();
        }

        public class DebugPointModeSection
        {
            public bool IsOpen;
        }

        public class PointItem
        {
            public int X;
            public int Y;
        }

        public class UDPGateServerSection
        {
            public bool IsOpenSever;
        }
    }

    /// <summary>
    /// 设备本地配置接口
    /// </summary>
    public class LCDeviceConfigInterface : XMLConfig<LocalDevConfig>
    {
        /// <summary>
        /// Passes the path to XMLConfig unchanged; all loading and saving behaviour lives in the
        /// base class.
        /// </summary>
        public LCDeviceConfigInterface(string path) : base(path)
        {
        }
    }
}
