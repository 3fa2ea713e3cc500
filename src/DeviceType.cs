namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 用户设备型号
    /// </summary>
    /// <remarks>用户设备型号定义</remarks>
    public enum DeviceType
    {
        /// <summary>
        /// Zero is Unknown, so an unset DeviceType reads as an unknown model.
        /// </summary>
        Unknown = 0, //未知型号
        HiKang //海康设备
    }
}
