/*
 * Checks that the alarm-picture client, run with no SystemConfig.xml in the working directory,
 * sends a picture to a listener on loopback port 8006. A background task plays the record server:
 * it accepts one connection and reads until the client closes it. The test then checks a fixed
 * 1024-byte text header of semicolon-separated fields, followed by the picture, which must start
 * with the JPEG marker FF D8.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    /// <summary>
    /// Shares a collection with the server tests, so xUnit never runs them in parallel while both
    /// use port 8006.
    /// </summary>
    [Collection("Alarm picture ports")]
    public class AlarmPicSocketClientTests
    {
        [Fact]
        public void AlarmPicIsSentToTheRecordServerOfSystemConfig()
        {
            // Without the config file the client must fall back to its own settings, and the test
            // expects those to reach this listener.
            if (File.Exists("SystemConfig.xml"))
                File.Delete("SystemConfig.xml");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8006);
            listener.Start();
            try
            {
                Task<byte[]> received = Task.Run(() =>
                {
                    using (TcpClient peer = listener.AcceptTcpClient())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // CopyTo returns only when the client closes its side, so the task yields
                        // the whole payload of one send.
                        peer.GetStream().CopyTo(ms);
                        return ms.ToArray();
                    }
                });
                AlarmPicSocketClient client = new AlarmPicSocketClient();
                AlarmPicSocketClient.AlarmPicInfo info = new AlarmPicSocketClient.AlarmPicInfo();
                info._AlarmPic = new Bitmap(16, 16);
                info._DeviceNum = "7";
                info._DeviceName = "Gate 1";
                info._AlarmTemptr = "38.2";
                info._RecordTime = "10";

                Assert.Equal(1, client.SendAlarmPicToServer(info));
                Assert.True(received.Wait(5000));
                byte[] data = received.Result;
                // The header takes exactly the first 1024 bytes, and the picture begins right
                // after it at offset 1024.
                Assert.StartsWith("7;Gate 1;38.2;10;", Encoding.UTF8.GetString(data, 0, 1024));
                Assert.Equal(0xFF, data[1024]);
                Assert.Equal(0xD8, data[1025]);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
