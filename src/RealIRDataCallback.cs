namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 视频回调方法第一种方式
    /// </summary>
    public delegate void RealIRDataCallBack(ref GDInfraredSDK.tagCALLBACK_INFO callBackInfo);
}
