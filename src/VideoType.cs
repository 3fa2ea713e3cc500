namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 视频数据类型
    /// </summary>
    /// <remarks>视频数据类型定义</remarks>
    public enum VideoType
    {
        /// <summary>
        /// Zero is IR, so a default VideoType reads as infrared.
        /// </summary>
        IR, //红外
        VL //可见光
    }
}
