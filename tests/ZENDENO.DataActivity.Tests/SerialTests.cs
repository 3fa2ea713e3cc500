/*
 * Tests two network transports. TransparentChannelNet sends framed commands over UDP to port 4950,
 * where a loopback UdpClient plays the camera. The FPGA upgrade test adds a camera thread that
 * answers each step, and a UI thread whose dispatcher must be pumped while chunks go out.
 * BlackBodyNetComm polls a TCP listener and raises OnBBTempreture with the decoded reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    /// <summary>
    /// The transparent channel always talks to port 4950: its tests share this class and run one at a time.
    /// </summary>
    public class TransparentChannelNetTests
    {
        /// <summary>
        /// Binds loopback 4950 as the camera; the 5 s receive timeout fails a test instead of
        /// blocking it.
        /// </summary>
        static UdpClient Peer()
        {
            UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 4950));
            peer.Client.ReceiveTimeout = 5000;
            return peer;
        }

        [Fact]
        public void CommandReachesThePeerAsAFrame()
        {
            using (UdpClient peer = Peer())
            {
                TransparentChannelNet channel = new TransparentChannelNet("127.0.0.1", 4950, 0);
                channel.ir_shutter_switch(1);
                IPEndPoint from = null;
                // A frame is 55 AA, a length, that many bytes, a check byte and F0. The check byte
                // is the XOR of the length and the bytes after it: 05^01^00^12^00^01 = 17.
                Assert.Equal(new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x12, 0x00, 0x01, 0x17, 0xF0 }, peer.Receive(ref from));
                // A negative correction goes out as its 16-bit two's complement, FF FE for -2.
                channel.ir_setvsk(-2);
                // The same rule gives 05^A1^00^0B^FF^FE = AE.
                Assert.Equal(new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x0B, 0xFF, 0xFE, 0xAE, 0xF0 }, peer.Receive(ref from));
            }
        }

        [Fact]
        public void FpgaUpgradeRunsToSuccessAndFreesTheChannel()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "12345678", "9ABCDEF0" });
            // The expected upload is the byte count 8 as a little-endian int, each hex line as a
            // little-endian 32-bit word, then four more bytes.
            byte[] upload = { 0x08, 0, 0, 0, 0x78, 0x56, 0x34, 0x12, 0xF0, 0xDE, 0xBC, 0x9A, 0x58, 0xE2, 0x01, 0x00 };
            List<int> codes = new List<int>();
            List<byte> received = new List<byte>();
            // What the camera and UI threads saw, asserted on this thread after they end.
            byte startCommand = 0;
            bool upgradeStarted = false;
            string successText = "";
            using (UdpClient peer = Peer())
            {
                Thread camera = new Thread(() =>
                {
                    IPEndPoint from = null;
                    // Byte 3 of the first frame is the command, expected to be A1 when an upgrade
                    // starts.
                    startCommand = peer.Receive(ref from)[3];
                    // Each camera reply is a one-byte frame whose check byte follows the same XOR
                    // rule, for example 01^A2 = A3.
                    peer.Send(new byte[] { 0x55, 0xAA, 0x01, 0x00, 0x01, 0xF0 }, 6, from);
                    // The upload may arrive over several datagrams, so the camera keeps receiving
                    // until all 16 bytes are in.
                    while (received.Count < upload.Length)
                        received.AddRange(peer.Receive(ref from));
                    peer.Send(new byte[] { 0x55, 0xAA, 0x01, 0xA2, 0xA3, 0xF0 }, 6, from);
                    peer.Send(new byte[] { 0x55, 0xAA, 0x01, 0x34, 0x35, 0xF0 }, 6, from);
                });
                camera.IsBackground = true;
                camera.Start();

                Thread ui = new Thread(() =>
                {
                    TransparentChannelNet channel = new TransparentChannelNet("127.0.0.1", 4950, 0);
                    // The lock guards codes against the dispatcher tick that reads it on this
                    // thread.
                    channel.OnFpgaUpdate += (status, info) => { lock (codes) { codes.Add(status); if (status == 0) successText = info; } };
                    upgradeStarted = channel.FPGAUpgrade(file);
                    // The host's UI thread pumps the dispatcher that ticks the chunk sender.
                    DispatcherFrame frame = new DispatcherFrame();
                    DispatcherTimer check = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
                    DateTime end = DateTime.Now.AddSeconds(10);
                    check.Tick += (s, e) =>
                    {
                        lock (codes)
                            if (codes.Contains(0) || DateTime.Now > end)
                                frame.Continue = false;
                    };
                    check.Start();
                    // PushFrame runs the dispatcher until success (code 0) is reported or 10 s
                    // pass.
                    Dispatcher.PushFrame(frame);
                    check.Stop();

                    // Once the state check has cleared the finished upgrade, plain sends go out again.
                    Thread.Sleep(200);
                    channel.SendTransparentChannelData(new byte[] { 1, 2, 3 });
                });
                ui.Start();
                // The 15 s wait covers the 10 s dispatcher deadline plus the pause before the
                // plain send.
                Assert.True(ui.Join(15000));
                Assert.True(upgradeStarted);
                Assert.True(camera.Join(1000));
                Assert.Equal(0xA1, startCommand);
                Assert.Equal(upload, received.ToArray());
                // The handler must see code 4 and then code 0, in that order; the success code
                // carries a null info string.
                Assert.Equal(new[] { 4, 0 }, codes);
                Assert.Null(successText);
                IPEndPoint sender = null;
                // The bytes arrive exactly as given, without the 55 AA framing.
                Assert.Equal(new byte[] { 1, 2, 3 }, peer.Receive(ref sender));
            }
            File.Delete(file);
        }

        [Fact]
        public void FpgaUpgradeOfAMissingFileReportsCode1()
        {
            TransparentChannelNet channel = new TransparentChannelNet("127.0.0.1", 4950, 0);
            int code = -1;
            string text = null;
            channel.OnFpgaUpdate += (status, info) => { code = status; text = info; };
            // The missing file makes FPGAUpgrade return false and report code 1 with the text
            // below through OnFpgaUpdate.
            Assert.False(channel.FPGAUpgrade(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex")));
            Assert.Equal(1, code);
            Assert.Equal("File Noe Exist", text);
        }
    }

    public class BlackBodyNetCommTests
    {
        [Fact]
        public void PollsThePeerAndDecodesItsTemperature()
        {
            // Port 0 lets the system choose a free port, which is then passed to the poller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            BlackBodyNetComm comm = new BlackBodyNetComm("127.0.0.1", (ushort)port, 0);
            float temperature = 0;
            ManualResetEvent got = new ManualResetEvent(false);
            comm.OnBBTempreture += t => { temperature = t; got.Set(); };
            try
            {
                using (TcpClient blackBody = listener.AcceptTcpClient())
                {
                    NetworkStream stream = blackBody.GetStream();
                    stream.ReadTimeout = 10000;
                    byte[] request = new byte[8];
                    int n = 0;
                    // Reads until all 8 request bytes have arrived, since one Read may return
                    // fewer.
                    while (n < 8)
                        n += stream.Read(request, n, 8 - n);
                    Assert.Equal(new byte[] { 0x01, 0x04, 0x03, 0xE8, 0x00, 0x02, 0xF1, 0xBB }, request);
                    stream.Write(new byte[] { 0x01, 0x04, 0x04, 0x01, 0x6E, 0x00, 0x00 }, 0, 7);
                    Assert.True(got.WaitOne(5000));
                    // Bytes 01 6E in the reply are 366, and the expected temperature is a tenth of
                    // that, 36.6.
                    Assert.Equal(36.6f, temperature, 3);
                }
            }
            finally
            {
                // Stopping the poller before the listener keeps it from polling a closed port.
                comm.Stop();
                listener.Stop();
            }
        }
    }
}
