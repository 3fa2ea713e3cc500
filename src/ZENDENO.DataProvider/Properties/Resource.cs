/*
 * Returns the XML configuration templates embedded in this assembly as text; Program.cs writes
 * DeviceConfig into a new DeviceConfig-{id}.xml file when that file is missing.
 */
using System.IO;

namespace ZENDENO.DataProvider.Properties
{
    /// <summary>
    /// 内嵌的配置文件模板
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// 系统配置模板（SystemConfig.xml）
        /// </summary>
        public static string SystemConfig
        {
            get { return Read("SystemConfig.xml"); }
        }

        /// <summary>
        /// 设备本地配置模板（DeviceConfig-{id}.xml）
        /// </summary>
        public static string DeviceConfig
        {
            get { return Read("DeviceConfig.xml"); }
        }

        /// <summary>
        /// Each property call opens the manifest resource again under the Properties namespace
        /// prefix; a missing resource yields a null stream, which the StreamReader constructor
        /// rejects with an exception.
        /// </summary>
        private static string Read(string name)
        {
            using (Stream stream = typeof(Resource).Assembly.GetManifestResourceStream("ZENDENO.DataProvider.Properties." + name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
