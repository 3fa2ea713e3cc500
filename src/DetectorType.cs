namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 探测器核心类型型号
    /// </summary>
    /// <remarks>探测器核心类型型号定义</remarks>
    public enum DetectorType
    {
        /// <summary>
        /// Each core model implies a frame size, for example 320x240 for UL03362, so ImgWidth and
        /// ImgHeight must agree with it.
        /// </summary>
        UL03362 = 0, //320x240
        UL03191, //384x288
    }
}
