namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 子设备类型
    /// </summary>
    /// <remarks>子设备类型定义</remarks>
    public enum SubDeviceType
    {
        /// <summary>
        /// Zero is IR, so a default SubDeviceType means infrared.
        /// </summary>
        IR = 0, //红外
        VL //可见光
    }
}
