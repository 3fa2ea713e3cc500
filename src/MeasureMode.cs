namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 校正方法
    /// </summary>
    /// <remarks>校正方法提供两种</remarks>
    public enum MeasureMode
    {
        
        /// <summary>
        /// Starts at 1; zero matches no calibration mode.
        /// </summary>
        BlackBody = 1, //黑体
        Shutter //快门
    }
}
