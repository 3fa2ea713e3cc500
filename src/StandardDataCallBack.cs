using System;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 视频回调方法第二种方式
    /// </summary>
    public delegate void StandardDataCallBack(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);
}
