namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 发送图片数据信息结构体
    /// </summary>
    /// <remarks>发送图片数据信息结构体定义</remarks>
    public struct SendInfo
    {
        /// <summary>
        /// 温度值
        /// </summary>
        public float temperature;
        /// <summary>
        /// Infrared and visible image references sent together with the temperature.
        /// </summary>
        public string infraredimg;
        public string visibleimg;
    }
}
