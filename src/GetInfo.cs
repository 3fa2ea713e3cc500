/*
 * Value structs that carry a device IP, either alone or with a pair of float bounds for the
 * high-temperature or low-temperature alarm range.
 */
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 获取报警信息结构体
    /// </summary>
    /// <remarks>获取报警信息结构体定义</remarks>
    public struct GetInfo
    {
        public string DeviceIP;
    }

    /// <summary>
    /// 设置报警参数结构体
    /// </summary>
    /// <remarks>设置报警参数结构体定义</remarks>
    public struct HighAlarmRange
    {
        public float HighAlarmTemp_H;
        public float HighAlarmTemp_L;
        public string DeviceIP;
    }
    /// <summary>
    /// Same layout as HighAlarmRange, but for the low-temperature range.
    /// </summary>
    public struct LowAlarmRange
    {
        public float LowAlarmTemp_H;
        public float LowAlarmTemp_L;
        public string DeviceIP;
    }
}
