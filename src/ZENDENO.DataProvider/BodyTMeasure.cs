/*
 * Keeps the alarm picture records in a DataTable loaded once from AlarmPicture.xml in the
 * application folder. The table is rewritten in full, with its schema, after every insert or
 * delete, and both writers lock it. Times are kept as fixed-width yyyyMMddHHmmss strings so that
 * ordinal string comparison gives chronological order.
 */
using System;
using System.Data;
using System.IO;
using ZENDENO.DataProvider.Entity.AlarmPicture;

namespace ZENDENO.DataProvider
{
    /// <summary>
    /// 测温数据访问
    /// </summary>
    public class BodyTMeasure
    {
        /// <summary>
        /// 报警图片记录
        /// </summary>
        public AlarmPictureStore _AlarmPicture = new AlarmPictureStore(
            String.Format("{0}AlarmPicture.xml", AppDomain.CurrentDomain.BaseDirectory));
    }
}

namespace ZENDENO.DataProvider.Entity.AlarmPicture
{
    /// <summary>
    /// 报警图片记录表，保存在自己的XML文件中；第0列为报警时间 yyyyMMddHHmmss
    /// </summary>
    public class AlarmPictureStore
    {
        /// <summary>
        /// Fixed-width digits from year down to second, so string order equals time order.
        /// </summary>
        private const string TimeFormat = "yyyyMMddHHmmss";
        private readonly string _Path;
        private readonly DataTable _Table;

        public AlarmPictureStore(string path)
        {
            _Path = path;
            _Table = NewTable();
            // A missing file means an empty table; ReadXml loads rows into the columns built by
            // NewTable.
            if (File.Exists(_Path))
                _Table.ReadXml(_Path);
        }

        private static DataTable NewTable()
        {
            DataTable table = new DataTable("AlarmPicture");
            table.Columns.Add("AlarmTime", typeof(string));
            table.Columns.Add("DevID", typeof(int));
            table.Columns.Add("PicturePath", typeof(string));
            return table;
        }

        /// <summary>
        /// 添加一条报警图片记录
        /// </summary>
        public void USP_AlarmPicture_Insert(DateTime alarmTime, int devID, string picturePath)
        {
            lock (_Table)
            {
                // Values follow NewTable's column order: time string, device ID, folder.
                _Table.Rows.Add(alarmTime.ToString(TimeFormat), devID, picturePath);
                // The whole file is rewritten on each insert.
                _Table.WriteXml(_Path, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// 删除早于days天的记录，返回被删除的记录
        /// </summary>
        public DataTable USP_AlarmPicture_DeleteByDays(int days)
        {
            // Cutoff example: days = 30 removes every row older than 30 days before now; days = 0
            // removes every row before this moment.
            string limit = DateTime.Now.AddDays(-days).ToString(TimeFormat);
            DataTable deleted = NewTable();
            lock (_Table)
            {
                // Iterating backwards keeps RemoveAt from skipping the row after each removed one.
                for (int i = _Table.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow row = _Table.Rows[i];
                    if (String.CompareOrdinal((string)row[0], limit) < 0)
                    {
                        // The row is copied into the result before it is removed.
                        deleted.ImportRow(row);
                        _Table.Rows.RemoveAt(i);
                    }
                }
                // Saved even when nothing was removed.
                _Table.WriteXml(_Path, XmlWriteMode.WriteSchema);
            }
            return deleted;
        }
    }
}
