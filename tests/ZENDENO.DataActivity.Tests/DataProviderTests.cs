/*
 * Covers three data-provider pieces. The device config round-trips through a temp copy of the
 * DeviceConfig resource. The temperature table looks up forward and back, including at its range
 * edges. Alarm-picture records older than a given number of days are deleted. Each file-based test
 * uses a unique temp path and deletes it in finally, so runs never share state.
 */
using System;
using System.IO;
using Xunit;
using ZENDENO.DataProvider.AccessLayer.LocalConfig;
using ZENDENO.DataProvider.Entity.AlarmPicture;
using ZENDENO.DataProvider.Properties;

namespace ZENDENO.DataActivity.Tests
{
    public class DataProviderTests
    {
        [Fact]
        public void LocalConfigRoundTripsThroughTheInterface()
        {
            string path = Path.Combine(Path.GetTempPath(), "DeviceConfig-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(path, Resource.DeviceConfig);
            try
            {
                // The interface reads the file when it is constructed, so the resource's values
                // are visible at once.
                LCDeviceConfigInterface intf = new LCDeviceConfigInterface(path);
                Assert.Equal("BlackBody", intf.devceconfig.MeasurePara.Measure.Mode);
                LocalDevConfig config = intf.devceconfig;
                config.AlarmPara.Grade.Four = 39.5f;
                config.StorePara.VideoSavePath = "Video2";
                intf.Save(config);

                // An empty config replaces the edited one first, so the values asserted next can
                // only come from the saved file.
                intf.devceconfig = new LocalDevConfig();
                intf.ReadConfig();
                Assert.Equal(39.5f, intf.devceconfig.AlarmPara.Grade.Four);
                Assert.Equal("Video2", intf.devceconfig.StorePara.VideoSavePath);
                // The table holds one item per whole degree from MIN_T up to but not including
                // MAX_T.
                Assert.Equal(TemprTable.MAX_T - TemprTable.MIN_T, intf.devceconfig.TemperTable.Items.Count);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TemprTableLooksUpForwardAndBackAtItsEdges()
        {
            TemprTable table = new TemprTable();
            // Each item is its degree plus 10, so every lookup below is easy to trace as an offset
            // of 10.
            for (int t = TemprTable.MIN_T; t < TemprTable.MAX_T; t++)
                table.Items.Add(t + 10);

            // Index MIN_T gives the first item, MIN_T + 10.
            Assert.Equal(TemprTable.MIN_T + 10, table.GetTemperature(TemprTable.MIN_T));
            // The last index, MAX_T - 1, gives MAX_T + 9.
            Assert.Equal(TemprTable.MAX_T + 9, table.GetTemperature(TemprTable.MAX_T - 1));
            // Inputs outside the table, MAX_T here and MIN_T - 1 below, come back unchanged.
            Assert.Equal(TemprTable.MAX_T, table.GetTemperature(TemprTable.MAX_T));
            Assert.Equal(TemprTable.MIN_T - 1, table.GetTemperature(TemprTable.MIN_T - 1));

            // The reverse lookup maps a stored value back to its degree: MIN_T + 10 gives MIN_T,
            // and MAX_T + 9 gives MAX_T - 1.
            Assert.Equal(TemprTable.MIN_T, table.GetTemperatureReverse(TemprTable.MIN_T + 10));
            Assert.Equal(TemprTable.MAX_T - 1, table.GetTemperatureReverse(TemprTable.MAX_T + 9));
            // MIN_T + 9 lies below the smallest stored value and MAX_T + 10 above the largest, so
            // both are returned unchanged.
            Assert.Equal(TemprTable.MIN_T + 9, table.GetTemperatureReverse(TemprTable.MIN_T + 9));
            Assert.Equal(TemprTable.MAX_T + 10, table.GetTemperatureReverse(TemprTable.MAX_T + 10));
        }

        [Fact]
        public void DeleteByDaysRemovesOnlyOldRecords()
        {
            string path = Path.Combine(Path.GetTempPath(), "AlarmPicture-" + Guid.NewGuid() + ".xml");
            try
            {
                AlarmPictureStore store = new AlarmPictureStore(path);
                DateTime old = DateTime.Now.AddDays(-40);
                store.USP_AlarmPicture_Insert(old, 1, "a");
                store.USP_AlarmPicture_Insert(DateTime.Now.AddDays(-1), 1, "b");

                // A second store on the same path must read what the first wrote, so the insert
                // was saved to the file.
                var deleted = new AlarmPictureStore(path).USP_AlarmPicture_DeleteByDays(30);
                Assert.Equal(1, deleted.Rows.Count);
                // The deleted row's first column is the insert time formatted yyyyMMddHHmmss; only
                // the 40-day-old record is past the 30-day limit.
                Assert.Equal(old.ToString("yyyyMMddHHmmss"), deleted.Rows[0][0]);
                // A third store finds nothing more to delete, so the deletion was saved too.
                Assert.Equal(0, new AlarmPictureStore(path).USP_AlarmPicture_DeleteByDays(30).Rows.Count);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
