/*
 * Models SystemConfig.xml, which holds the address and port of the alarm record server;
 * SystemConfigInterface loads it from the path at construction, leaving IP null and Port 0 when
 * the file is absent.
 */
namespace ZENDENO.DataProvider.AccessLayer.LocalConfig
{
    /// <summary>
    /// 系统配置（SystemConfig.xml）
    /// </summary>
    public class SystemConfig
    {
        public NetworkSection Network = new NetworkSection();

        /// <summary>
        /// 告警记录服务器地址
        /// </summary>
        public class NetworkSection
        {
            public string IP;
            public int Port;
        }
    }

    /// <summary>
    /// 系统配置接口
    /// </summary>
    public class SystemConfigInterface : XMLConfig<SystemConfig>
    {
        public SystemConfigInterface(string path) : base(path)
        {
        }
    }
}
