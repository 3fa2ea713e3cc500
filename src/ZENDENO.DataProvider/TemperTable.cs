/*
 * Reads and writes the local temperature correction table file through XMLConfig, wrapping the
 * base ReadConfig and Save in ref-style ReadConfig and WriteConfig methods.
 */
using System.Collections.Generic;
using ZENDENO.DataProvider.Entity;

namespace ZENDENO.DataProvider.Entity
{
    /// <summary>
    /// 本地温度修正表（TemperTable.Xml）
    /// </summary>
    public class LocalTemperTable
    {
        /// <summary>
        /// 测温点集合
        /// </summary>
        public List<TemprItem> TemprArray = new List<TemprItem>();
    }

    /// <summary>
    /// 测温点
    /// </summary>
    public class TemprItem
    {
    }
}

namespace ZENDENO.DataProvider.AccessLayer.LocalConfig
{
    /// <summary>
    /// 温度修正表文件读写
    /// </summary>
    public class TemperTable : XMLConfig<LocalTemperTable>
    {
        public TemperTable(string path) : base(path)
        {
        }

        public void ReadConfig(ref LocalTemperTable table)
        {
            ReadConfig();
            // The caller receives the same object that devceconfig holds, so later edits made
            // through table also change the cached configuration.
            table = devceconfig;
        }

        public void WriteConfig(ref LocalTemperTable table)
        {
            Save(table);
        }
    }
}
