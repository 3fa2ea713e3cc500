using System;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 设备在线状态回调
    /// </summary>
    /// <remarks>设备在线状态回调方法实现方式</remarks>
    public delegate void PDEVICE_FIND_NOTIFY_V20(ref tagDeviceInfo pDeviceInfo, IntPtr pUserData);
}
