using System;
using System.Collections.Generic;


namespace ZENDENO.DataActivity
{
    /// <summary>
    /// SocketServer报警数据结构
    /// </summary>
    public struct MSAlarmData
    {
        /// <summary>
        /// One entry per alarm point, each with its region type and temperature.
        /// </summary>
        public System.Collections.Generic.List<MSAlarmPoint> AlarmPointList;
        /// <summary>
        /// Image references for the visible and infrared pictures of this alarm.
        /// </summary>
        public string visibleimg;
        public string infraredimg;
        public string alerttime;
        /// <summary>
        /// 设备IP
        /// </summary>
        public string DeviceIP;
    }
    /// <summary>
    /// SocketServer设置开关量输出结构体
    /// </summary>
    public struct MSSendSWData
    {

        /// <summary>
        /// Separate switch-output flags for high and low alarms, sent per DeviceIP.
        /// </summary>
        public int OpenAlarmFlag;
        public int OpenLowAlarmFlag;
        /// <summary>
        /// 设备IP
        /// </summary>
        public string DeviceIP;
    }

       /// <summary>
       /// X and Y are in image coordinates. Type 1-4 selects circle, rectangle, line or point.
       /// </summary>
       public struct MSAlarmPoint
      {
        /// <summary>
        /// 报警区域类型， 1-圆形 2-矩形 3-测温线 4-测温点
        /// </summary>
        public int Type;
        /// <summary>
        /// 报警温度
        /// </summary>
        public float temperature;       
        /// <summary>
        /// 测温点X坐标
        /// </summary>
        public int X;
        /// <summary>
        /// 测温点Y坐标
        /// </summary>
       public int Y;
    }
}
