using System.Runtime.InteropServices;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 矩形结构体
    /// </summary>
    /// <remarks>矩形结构体定义</remarks>
    [StructLayout(LayoutKind.Sequential)]
    public struct RectEx
    {
        /// <summary>
        /// 起始横坐标
        /// </summary>
        public int x;
        /// <summary>
        /// 起始纵坐标
        /// </summary>
        public int y;
        /// <summary>
        /// 矩形宽
        /// </summary>
        public int width;
        /// <summary>
        /// 矩形高
        /// </summary>
        public int height;
    }
}
