/*
 * Models the channel settings of a DeviceConfig.xml file: three temperature filter sections, three
 * visible-light match points and three infrared match points. NetDeviceConfigInterface
 * deserializes the file at construction through XMLConfig. When the file is missing it uses a new
 * instance with every value zero. Each section field is created inline, so a default or partly
 * filled file never leaves a section null.
 */
namespace ZENDENO.DataProvider.AccessLayer.DeviceConfig
{
    /// <summary>
    /// 设备机芯通道配置（DeviceConfig\{id}\DeviceConfig.xml，从设备下载）
    /// </summary>
    public class NetDeviceConfig
    {
        public FilterSection Filter1 = new FilterSection();
        public FilterSection Filter2 = new FilterSection();
        public FilterSection Filter3 = new FilterSection();
        public VLMatchSection VL_MATCH = new VLMatchSection();
        public IRMatchSection IR_MATCH = new IRMatchSection();

        /// <summary>
        /// 测温通道参数
        /// </summary>
        public class FilterSection
        {
            public short K_F;
            public short K_F_S;
            public float K_B;
            public float H_B;
            public float BlackBodyTempr;
        }

        /// <summary>
        /// 可见光匹配点
        /// </summary>
        public class VLMatchSection
        {
            public PointItem Point1 = new PointItem();
            public PointItem Point2 = new PointItem();
            public PointItem Point3 = new PointItem();
        }

        /// <summary>
        /// 红外匹配点
        /// </summary>
        public class IRMatchSection
        {
            /// <summary>
            /// These are numbered on from the visible points, and Program.cs fills them in matching
            /// order: Point4 pairs with Point1, Point5 with Point2 and Point6 with Point3.
            /// </summary>
            public PointItem Point4 = new PointItem();
            public PointItem Point5 = new PointItem();
            public PointItem Point6 = new PointItem();
        }

        public class PointItem
        {
            public int X;
            public int Y;
        }
    }

    /// <summary>
    /// 设备机芯通道配置接口
    /// </summary>
    public class NetDeviceConfigInterface : XMLConfig<NetDeviceConfig>
    {
        public NetDeviceConfigInterface(string path) : base(path)
        {
        }
    }
}
