/*
 * Maps body-surface temperatures, in tenths of a degree, to displayed body temperatures through a
 * list indexed from MIN_T, and offers a reverse lookup; values outside the table pass through
 * unchanged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZENDENO.DataProvider.AccessLayer.LocalConfig
{
    /// <summary>
    /// 温度表：体表温度与显示体温的对照（单位0.1℃），本地配置的 TemperTable 节
    /// </summary>
    public class TemprTable
    {
        /// <summary>
        /// 表的下限（含）
        /// </summary>
        public const int MIN_T = 320;

        /// <summary>
        /// 表的上限（不含）
        /// </summary>
        public const int MAX_T = 420;

        /// <summary>
        /// 第i项为体表温度 MIN_T+i 对应的显示体温，按升序排列
        /// </summary>
        [XmlElement("T")]
        public List<int> Items = new List<int>();

        /// <summary>
        /// 体表温度查显示体温，表外的温度原样返回
        /// </summary>
        public int GetTemperature(int t)
        {
            int i = t - MIN_T;
            // The bound is Items.Count, not MAX_T. For example, t = 365 gives i = 45 and returns
            // Items[45] when the list has more than 45 entries, while t = 300 gives i = -20 and
            // returns 300.
            if (i >= 0 && i < Items.Count)
                return Items[i];
            return t;
        }

        /// <summary>
        /// 显示体温反查体表温度：取显示体温不低于t的最低体表温度，表外的温度原样返回
        /// </summary>
        public int GetTemperatureReverse(int t)
        {
            if (Items.Count == 0 || t < Items[0] || t > Items[Items.Count - 1])
                return t;
            int i = 0;
            // The range check above guarantees the last item is at least t, so this scan stops
            // inside the list; with Items = [360, 362, 365] and t = 363 it stops at i = 2 and
            // returns 322.
            while (Items[i] < t)
                i++;
            return MIN_T + i;
        }
    }
}
