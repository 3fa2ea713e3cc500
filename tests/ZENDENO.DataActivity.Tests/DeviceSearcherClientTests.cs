/*
 * Plays a camera on UDP loopback port 38010. StartScanVL must send "#startSearch" there. Two
 * answers carrying the same serialized device info go back to the endpoint the search came from.
 * Only the one starting with the 13-byte tag "#SearchResult" may reach the callback. The finally
 * block calls unInit and then sends a wake-up datagram, so the receive thread does not outlive the
 * test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class DeviceSearcherClientTests
    {
        [Fact]
        public void ScanReachesThePeerAndOnlyTaggedAnswersReachTheCallback()
        {
            using (UdpClient camera = new UdpClient(new IPEndPoint(IPAddress.Loopback, 38010)))
            {
                // The 5 s timeout makes a missing search request fail Receive instead of hanging.
                camera.Client.ReceiveTimeout = 5000;
                int found = 0;
                tagDeviceInfo info = new tagDeviceInfo();
                ManualResetEvent got = new ManualResetEvent(false);
                DeviceSearcherClient.StartScanVL((ref tagDeviceInfo device, IntPtr user) =>
                {
                    found++;
                    info = device;
                    got.Set();
                }, IntPtr.Zero);
                try
                {
                    IPEndPoint client = null;
                    Assert.Equal("#startSearch", Encoding.Default.GetString(camera.Receive(ref client)));

                    tagDeviceInfo answer = new tagDeviceInfo();
                    answer.szIPv4Address = "127.0.0.5";
                    answer.szSerialNO = "SN-7";
                    answer.dwPort = 8000;
                    byte[] body = null;
                    // Object2Bytes serializes with the layout the client decodes, so the callback
                    // can rebuild the same fields.
                    DeviceSearcherClient.Object2Bytes(answer, ref body);
                    // Both tags, "#OtherAnswer!" and "#SearchResult", are 13 characters, so the
                    // body starts at offset 13 in each answer.
                    byte[] untagged = new byte[13 + body.Length];
                    Encoding.Default.GetBytes("#OtherAnswer!").CopyTo(untagged, 0);
                    body.CopyTo(untagged, 13);
                    camera.Send(untagged, untagged.Length, client);
                    // Cloning keeps the body identical, so only the tag differs between the two
                    // answers.
                    byte[] tagged = (byte[])untagged.Clone();
                    Encoding.Default.GetBytes("#SearchResult").CopyTo(tagged, 0);
                    camera.Send(tagged, tagged.Length, client);

                    Assert.True(got.WaitOne(5000));
                    // The short pause lets a late callback for the untagged answer show up in
                    // found before it is checked.
                    Thread.Sleep(100);
                    Assert.Equal(1, found);
                    Assert.Equal("127.0.0.5", info.szIPv4Address);
                    Assert.Equal("SN-7", info.szSerialNO);
                    // dwPort is unsigned, hence the uint literal.
                    Assert.Equal(8000u, info.dwPort);
                }
                finally
                {
                    // The receive thread leaves its loop at the next datagram.
                    DeviceSearcherClient.unInit();
                    // The wake-up datagram goes to loopback port 28010, where the test relies on
                    // the receive thread listening.
                    camera.Send(new byte[] { 0 }, 1, new IPEndPoint(IPAddress.Loopback, 28010));
                }
            }
        }
    }
}
