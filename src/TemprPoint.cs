using System.Windows;
using System.Drawing;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 温度模式
    /// </summary>
    public enum TemprModifyMode
    {
        /// <summary>
        /// 自动温度
        /// </summary>
        Auto = 1,
        /// <summary>
        /// 手动温度
        /// </summary>
        Manual = 2
    }
    /// <summary>
    /// 温度点数据
    /// </summary>
    public struct TemprPoint
    {
        /// <summary>
        /// 测温点坐标
        /// </summary>
        public PointEx Pt;
        /// <summary>
        /// 温度值
        /// </summary>
        public float Temperature;
        /// <summary>
        /// AD值
        /// </summary>
        public short ADValue;
        /// <summary>
        /// 测温点颜色
        /// </summary>
        public Color TemperatureColor;
        /// <summary>
        /// 标十字颜色
        /// </summary>
        public Color CrossColor;
        /// <summary>
        /// 字体颜色
        /// </summary>
        public Color FontColor;
        /// <summary>
        ///人脸宽度输出结果
        /// </summary>
        public int FaceWidth;
        /// <summary>
        ///人脸高度检测结果
        /// </summary>
        public int FaceHeight;
        /// <summary>
        ///矩形标绘标志，=0：显示实线；=1：显示虚线
        /// </summary>
        public int RectFlag;
        /// <summary>
        ///报警/非报警标识， =0：正常检测到人脸；=1：检测到报警人脸
        /// </summary>
        public int AlarmFlag;
    }
}
