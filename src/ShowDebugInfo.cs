namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 调试信息回调方法
    /// </summary>
    /// <remarks>调试信息回调方法实现方式</remarks>
    public delegate void ShowDebugInfo(string strDebugInfo);
}
