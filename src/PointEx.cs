namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 坐标结构体
    /// </summary>
    /// <remarks>坐标结构体定义</remarks>
    public struct PointEx
    {
        /// <summary>
        /// 横坐标
        /// </summary>
        public int X;
        /// <summary>
        /// 纵坐标
        /// </summary>
        public int Y;
    }
}
