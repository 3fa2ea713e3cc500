/*
 * Exercises the alarm-picture server on its two ports. Clients on 8007 subscribe with an 8-byte
 * message whose seventh byte chooses every picture frame (1) or only alarm frames (0). Port 8006
 * takes queries. ReadFrame parses one length-prefixed frame. SendUntilReceived resends until a
 * subscriber has bytes waiting, because the server registers subscribers asynchronously. Each test
 * calls StartService before connecting and StopService in finally, so the fixed ports are free for
 * the next test in the collection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    /// <summary>
    /// The alarm-picture server listens on the fixed ports 8006 and 8007.
    /// </summary>
    [Collection("Alarm picture ports")]
    public class AlarmPicSocketServerTests
    {
        /// <summary>
        /// Builds a 64x48 picture of one colour, so the frame's width and height can be checked
        /// after it comes back from the server.
        /// </summary>
        static Bitmap Filled(Color color)
        {
            Bitmap bmp = new Bitmap(64, 48);
            bmp.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        static TcpClient Subscribe(byte flag)
        {
            TcpClient client = new TcpClient("127.0.0.1", 8007);
            // The message starts with the same AA 55 00 00 as a frame; byte 4 holds 101 and byte 6
            // the subscription flag.
            client.GetStream().Write(new byte[] { 0xAA, 0x55, 0, 0, 101, 0, flag, 0 }, 0, 8);
            // The timeout makes a missing frame fail ReadExactly after 5 s instead of blocking the
            // test forever.
            client.GetStream().ReadTimeout = 5000;
            return client;
        }

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked; a return of 0 means the server
        /// closed, and the assert fails at once.
        /// </summary>
        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            int n = 0;
            while (n < count)
            {
                int len = stream.Read(data, n, count - n);
                Assert.True(len > 0);
                n += len;
            }
            return data;
        }

        /// <summary>
        /// Reads one frame: AA 55 00 00, the length of what follows, then max, IR, VL, flag and min.
        /// </summary>
        static void ReadFrame(TcpClient client, out int max, out int min, out Image ir, out Image vl)
        {
            NetworkStream stream = client.GetStream();
            byte[] header = ReadExactly(stream, 8);
            Assert.Equal(new byte[] { 0xAA, 0x55, 0, 0 }, new[] { header[0], header[1], header[2], header[3] });
            // Bytes 4-7 of the header give the body length as an int read by BitConverter, so it
            // must match the server's byte order.
            byte[] body = ReadExactly(stream, BitConverter.ToInt32(header, 4));
            max = BitConverter.ToInt32(body, 0);
            int irLength = BitConverter.ToInt32(body, 4);
            ir = Image.FromStream(new MemoryStream(body, 8, irLength));
            // The visible image's length follows the infrared bytes; for example, irLength 100
            // puts it at offset 108 and the image at offset 112.
            int vlLength = BitConverter.ToInt32(body, 8 + irLength);
            vl = Image.FromStream(new MemoryStream(body, 12 + irLength, vlLength));
            // The body is max, IR length, IR, VL length, VL, flag and min, each count 4 bytes: 20
            // bytes plus both images.
            Assert.Equal(body.Length, 20 + irLength + vlLength);
            // The flag at 12 + irLength + vlLength is skipped; min is the last int of the body.
            min = BitConverter.ToInt32(body, 16 + irLength + vlLength);
        }

        /// <summary>
        /// Sends until the client has data: the server registers a client's flag asynchronously.
        /// </summary>
        static void SendUntilReceived(Action send, TcpClient client)
        {
            // If the deadline passes with nothing received, the test goes on, and ReadFrame's 5 s
            // read timeout produces the failure.
            DateTime end = DateTime.Now.AddSeconds(5);
            // Available is checked before each send, so a slow subscriber can get the same frame
            // more than once; the drain loops below read those extra frames.
            while (client.Available == 0 && DateTime.Now < end)
            {
                send();
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void SubscribedClientsGetWholeFramesAndTheOthersAlarmFrames()
        {
            AlarmPicSocketServer server = new AlarmPicSocketServer();
            Assert.True(server.StartService());
            try
            {
                using (TcpClient whole = Subscribe(1))
                using (TcpClient alarms = Subscribe(0))
                {
                    SendPicData picture = new SendPicData();
                    picture.IRData = Filled(Color.Red);
                    picture.VLData = Filled(Color.Blue);
                    picture.ScreenMaxT = 37.6f;
                    picture.ScreenMinT = 20.5f;
                    SendUntilReceived(() => server.SendVLAndIRPic(picture), whole);

                    int max, min;
                    Image ir, vl;
                    ReadFrame(whole, out max, out min, out ir, out vl);
                    // Temperatures travel as integers in tenths: 37.6 becomes 376 and 20.5 becomes
                    // 205.
                    Assert.Equal(376, max);
                    Assert.Equal(205, min);
                    Assert.Equal(64, ir.Width);
                    // The whole frame's visible image comes back 32 pixels wide from a 64-pixel
                    // source, while the infrared image keeps its 64.
                    Assert.Equal(32, vl.Width);

                    AlarmData alarm = new AlarmData();
                    alarm.IRBmp = Filled(Color.Red);
                    alarm.VLBmp = Filled(Color.Blue);
                    alarm.AlarmMaxTemper = 38.2f;
                    alarm.AlarmMinTemper = 21f;
                    SendUntilReceived(() => server.SendAlarmPic(alarm), alarms);
                    ReadFrame(alarms, out max, out min, out ir, out vl);
                    // Alarm temperatures use the same tenths: 38.2 gives 382 and 21 gives 210.
                    Assert.Equal(382, max);
                    Assert.Equal(210, min);
                    Assert.Equal(48, vl.Height);

                    // Frames sent again while waiting are all of each client's own kind.
                    Thread.Sleep(200);
                    // Each leftover frame must carry its own client's maximum, so an alarm frame
                    // reaching the whole-frame subscriber (or the reverse) fails here.
                    while (whole.Available > 0)
                    {
                        ReadFrame(whole, out max, out min, out ir, out vl);
                        Assert.Equal(376, max);
                    }
                    while (alarms.Available > 0)
                    {
                        ReadFrame(alarms, out max, out min, out ir, out vl);
                        Assert.Equal(382, max);
                    }
                }
            }
            finally
            {
                server.StopService();
            }
        }

        [Fact]
        public void GetInfoWithNoCurrentDeviceGetsNoAnswer()
        {
            AlarmPicSocketServer server = new AlarmPicSocketServer();
            Assert.True(server.StartService());
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 8006))
                {
                    // The query is four zero bytes followed by 101 as an int in bytes 4-7.
                    byte[] query = new byte[8];
                    BitConverter.GetBytes(101).CopyTo(query, 4);
                    client.GetStream().Write(query, 0, query.Length);
                    Thread.Sleep(500);
                    // After 500 ms with no current device, no bytes may have arrived.
                    Assert.Equal(0, client.Available);
                }
                // A fresh connection still succeeds, showing the unanswered query left the
                // listener running.
                using (TcpClient again = new TcpClient("127.0.0.1", 8006))
                    Assert.True(again.Connected);
            }
            finally
            {
                server.StopService();
            }
        }
    }
}
