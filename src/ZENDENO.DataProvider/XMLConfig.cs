/*
 * Loads a T from an XML file with XmlSerializer at construction, keeps it in devceconfig and
 * writes it back on Save. The DeviceConfig namespace declares a subclass with the same name that
 * only forwards the path, so both configuration families share this code.
 */
using System.IO;
using System.Xml.Serialization;

namespace ZENDENO.DataProvider.AccessLayer.LocalConfig
{
    /// <summary>
    /// XML配置文件读写：构造时读取文件，文件不存在时使用默认配置
    /// </summary>
    public class XMLConfig<T> where T : class, new()
    {
        /// <summary>
        /// 配置文件路径
        /// </summary>
        protected string _Path;

        /// <summary>
        /// 当前配置
        /// </summary>
        public T devceconfig;

        public XMLConfig(string path)
        {
            _Path = path;
            // Reading in the constructor means devceconfig is set before any caller uses the
            // object; a malformed file makes XmlSerializer throw out of the constructor.
            ReadConfig();
        }

        /// <summary>
        /// 重新从文件读取配置
        /// </summary>
        public void ReadConfig()
        {
            if (!File.Exists(_Path))
            {
                devceconfig = new T();
                return;
            }
            using (FileStream fs = File.OpenRead(_Path))
            {
                devceconfig = (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        /// <summary>
        /// 保存配置到文件
        /// </summary>
        public void Save(T config)
        {
            devceconfig = config;
            string dir = Path.GetDirectoryName(Path.GetFullPath(_Path));
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // File.Create truncates an existing file, and devceconfig has already been replaced
            // even if serialization then fails.
            using (FileStream fs = File.Create(_Path))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, config);
            }
        }
    }
}

namespace ZENDENO.DataProvider.AccessLayer.DeviceConfig
{
    /// <summary>
    /// 设备机芯配置文件读写，与本地配置同一实现
    /// </summary>
    public class XMLConfig<T> : LocalConfig.XMLConfig<T> where T : class, new()
    {
        public XMLConfig(string path) : base(path)
        {
        }
    }
}
