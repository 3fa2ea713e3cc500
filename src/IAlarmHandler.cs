/*
 * Declares two contracts for the thermal alarm pipeline. IAlarmHandler exposes the device, the
 * current AlarmStatus stage, the start and stop delays, and the snapshot period and limits as
 * properties. It raises flash and UDP-send events and adds visible-light face-tracking members
 * that are fed raw RGB bytes or bitmaps. IDrawObject renders temperature points, text labels and
 * rectangles onto a Bitmap the caller supplies.
 */
using System;
using System.Drawing;

namespace ZENDENO.DataActivity
{
    public interface IAlarmHandler
    {
        #region 属性
        /// <summary>
        /// 设备物理信息
        /// </summary>
        Device Device { get; set; }
        /// <summary>
        /// 报警状态
        /// </summary>
        AlarmStatus AlarmStatus { get; set; }
        /// <summary>
        /// 是否报警中
        /// </summary>
        bool IsAlarming { get; set; }
        /// <summary>
        /// 启动报警延时时间
        /// </summary>
        double StartAlarmDelayTime { get; set; }
        /// <summary>
        /// 停止报警延时时间
        /// </summary>
        double StopAlarmDelayTime { get; set; }
        /// <summary>
        /// 抓拍图片周期
        /// </summary>
        double SnapPicPeriod { get; set; }
        /// <summary>
        /// 抓拍图片数量
        /// </summary>
        int SnapPicCount { get; set; }

        /// <summary>
        /// 最大抓拍图片数量
        /// </summary>
        int SnapPicMaxCount { get; set; }

        /// <summary>
        /// 报警图片根目录
        /// </summary>
        string AlarmPicRootPath { get; set; }

        /// <summary>
        /// 报警标志
        /// </summary>
        int AlarmFlag { get; }
        #endregion

        #region 事件
        /// <summary>
        /// 启动报警状态提示
        /// </summary>
        event EventHandler StartAlarmFlash;
        /// <summary>
        /// 停止报警状态提示
        /// </summary>
        event EventHandler StopAlarmFlash;
        /// <summary>
        /// 处理通讯端启动报警
        /// 执行开关量输出
        /// 执行抓拍图片
        /// </summary>
        event DelegateBaseClass.BaseTypeDelegate<int> SendUDPDataEventHandler;

        #endregion

        #region 方法
        /// <summary>
        /// 执行清除报警
        /// </summary>
        void StopAlarm();

        /// <summary>
        /// 处理报警
        /// </summary>
        void ProcessAlarm();

        /// <summary>
        /// 结束报警提示
        /// </summary>
        void EndAlarmFlash();
        void WholeDataProcess();
        bool IsOpenAlarmIcon { get; set; }
        DateTime VLFaceSend { get; set; }
        /// <summary>
        /// Getter only, so only the implementation updates this timestamp.
        /// </summary>
        DateTime GetVLBmpTime { get;}
        /// <summary>
        /// Setter only: callers push in the latest SendPicData but cannot read it back through this
        /// interface.
        /// </summary>
        SendPicData LastHttpAlarmData { set; }
        #endregion
        bool Httplogin(string loginURL, string userName, string passWord);
        AlarmPicSocketServer alarmPicSocketServer { get; set; }
        /// <summary>
        /// Setter only, so the UDP serial link is injected from outside and cannot be read back
        /// here.
        /// </summary>
        ZENDENO.Serial.UDPSerial UDPShengshiSerial { set; }
        bool IsFaceAlarm { get; }
        bool IsFaceAlarmToChangeColor { get; }
        /// <summary>
        /// One of two feeds for face tracking: raw RGB bytes go here, while a Bitmap goes through
        /// EnterVLTraceDataQueue.
        /// </summary>
        void traceVLFace(byte[] vlRGB);
        void InitVLFaceTrack();
        bool RepeatAlarmFaceTickoutflag { get; set; }
        int AlarmFaceNumber { get; }
        VLFaceDetectDll.APIstObjPos VLAPIpre_frame_state { get; }
        void EnterVLTraceDataQueue(Bitmap bitmap);
        bool EnterTraceFaceListFlag { get; }
    }

    public interface IDrawObject
    {        
        /// <summary>
        /// The overloads differ by what they put on the Bitmap: points alone, points with a label
        /// at a position, points marked for the visible-light image, a single point with a maximum
        /// temperature, or a label alone.
        /// </summary>
        void Drawing(Bitmap bmp, TemprPoint[] tps);
        /// <summary>
        /// Takes a WPF System.Windows.Point with double coordinates. The other overloads use
        /// System.Drawing.Point, since that is the namespace imported here.
        /// </summary>
        void Drawing(Bitmap bmp, System.Windows.Point point, float maxT);
        void Drawing(Bitmap bmp, TemprPoint[] tps, string mousestr, Point pt);
        void Drawing(Bitmap bmp, TemprPoint[] tps, bool isVL);
        void Drawing(Bitmap bmp, string mousestr, Point pt);
        /// <summary>
        /// Draws only a rectangle, with no temperature data.
        /// </summary>
        void DrawingRect(Bitmap bmp, Rectangle rect);
    }
}
