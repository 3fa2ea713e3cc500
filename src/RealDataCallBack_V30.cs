using System;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 视频回调方法第一种方式
    /// </summary>
    public delegate void RealDataCallBack_V30(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);
}
