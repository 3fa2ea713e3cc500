/*
 * Stages of the alarm cycle; the members after Alarm_None count upward from zero.
 */
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 报警状态
    /// </summary>
    /// <remarks>报警状态定义</remarks>
    public enum AlarmStatus
    {
        Alarm_None = 0,
        Alarm_StartDelay,
        Alarm_In,
        Alarm_StopDelay,
        Alarm_SnapPic,
        Alarm_After,
        /// <summary>
        /// This is the last member, and its implicit value is 6.
        /// </summary>
        AlarmIn_SnapMax,
    }
}
