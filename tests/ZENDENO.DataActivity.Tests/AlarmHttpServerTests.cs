using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class AlarmHttpServerTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS choose an unused loopback port. The listener is stopped
        /// at once so that the server, or the HttpListener in AlarmHandlerTests, can bind that
        /// port.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// listenerMode is passed straight to AlarmHttpServer.Start; only
        /// ListenerModeAnswersOnDoPost passes true.
        /// </summary>
        static AlarmHttpServer Start(out string url, bool listenerMode = false)
        {
            int port = FreePort();
            url = "http://127.0.0.1:" + port + "/";
            AlarmHttpServer server = new AlarmHttpServer("127.0.0.1", port, new DeviceMgr());
            server.Start(listenerMode);
            return server;
        }

        /// <summary>
        /// Returns the body and status for both success and error replies. A non-2xx reply raises
        /// WebException, and its Response is read like a normal one. A timeout or a refused
        /// connection has no Response and still throws.
        /// </summary>
        static string Send(string method, string url, string body, out HttpStatusCode status)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = 5000;
            // The connection closes after each answer, so no pooled connection is left open to a
            // server after it stops.
            request.KeepAlive = false;
            // A null body sends no content, which the GET test needs. An empty string still sends
            // a POST with a zero-length body.
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                status = response.StatusCode;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Fails the test on any status other than 200. So the status "1" answers below arrive as
        /// 200 replies carrying a JSON body.
        /// </summary>
        static string Post(string url, string body)
        {
            HttpStatusCode status;
            string answer = Send("POST", url, body, out status);
            Assert.Equal(HttpStatusCode.OK, status);
            return answer;
        }

        [Fact]
        public void FormValuesRaiseTheirEventAndMissingOnesAnswerStatus1()
        {
            string url;
            AlarmHttpServer server = Start(out url);
            try
            {
                object[] got = null;
                // Assert.Equal compares the copied arguments element by element, so their types
                // matter: X=1 and Y=2 must arrive as ints and Temperature as the float 35.5f.
                server.SetBlackBodyEvent += (x, y, w, h, t) => got = new object[] { x, y, w, h, t };
                bool shutter = false;
                server.SetShutterEvent += s => shutter = true;

                JObject ok = JObject.Parse(Post(url + "SetBlackBody", "X=1&Y=2&Width=30&Height=40&Temperature=35.5"));
                Assert.Equal("0", (string)ok["status"]);
                Assert.Equal(new object[] { 1, 2, 30, 40, 35.5f }, got);

                // The body lacks the field that SetShutter reads, so the answer is status "1" and
                // shutter stays false.
                JObject missing = JObject.Parse(Post(url + "SetShutter", "Other=1"));
                Assert.Equal("1", (string)missing["status"]);
                Assert.False(shutter);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void JsonFieldsAreReadAsTheirTypes()
        {
            string url;
            AlarmHttpServer server = Start(out url);
            try
            {
                AlarmInfo info = null;
                server.SetHighAlarmInfoEvent += i => info = i;
                PointMatch match = null;
                server.SetImgAdjustEvent += m => match = m;

                // The JSON is url-encoded as the single form field AlarmInfo. The integer 42 is
                // accepted for HighTemp and arrives as 42f.
                string alarm = "{\"LowTemp\":37.3,\"HighTemp\":42,\"MaxAlarmNum\":3,\"DelayTime\":2,\"StorePath\":\"pics\"}";
                Assert.Equal("0", (string)JObject.Parse(Post(url + "SetHighAlarm", "AlarmInfo=" + WebUtility.UrlEncode(alarm)))["status"]);
                Assert.Equal(37.3f, info.LowTemp);
                Assert.Equal(42f, info.HighTemp);
                Assert.Equal(3, info.MaxAlarmNum);
                Assert.Equal("pics", info.StorePath);

                string points = "{\"IRMatchPoint\":[{\"X\":1,\"Y\":2}],\"VLMatchPoint\":[{\"X\":3,\"Y\":4}]}";
                // Both point lists travel inside the one VLMatchPoint field; the assert reads Y of
                // the first visible-light point, which is 4.
                Assert.Equal("0", (string)JObject.Parse(Post(url + "ImgAdjust", "VLMatchPoint=" + WebUtility.UrlEncode(points)))["status"]);
                Assert.Equal(4, match.VLMatchPoint[0].Y);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void JsonBodiesWithNoDeviceAnswerWithoutAnEvent()
        {
            string url;
            AlarmHttpServer server = Start(out url);
            try
            {
                bool raised = false;
                server.HttpSetAlarmOpenOrCloseEvent += (a, b, i) => raised = true;

                string sw = "{\"OpenAlarmFlag\":1,\"OpenLowAlarmFlag\":0,\"DeviceIP\":\"127.0.0.9\"}";
                Assert.Equal("1", (string)JObject.Parse(Post(url + "setAlarmOpenOrClose", sw))["status"]);
                Assert.False(raised);
                // getInfo for the same address gives a 200 with an empty body, not JSON.
                Assert.Equal("", Post(url + "getInfo", "{\"DeviceIP\":\"127.0.0.9\"}"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ListenerModeAnswersOnDoPost()
        {
            string url;
            AlarmHttpServer server = Start(out url, true);
            try
            {
                JObject answer = JObject.Parse(Post(url + "setHighAlarmRange", "{\"HighAlarmTemp_H\":42,\"HighAlarmTemp_L\":37.5,\"DeviceIP\":\"127.0.0.9\"}"));
                Assert.Equal("1", (string)answer["status"]);
                Assert.Equal("", Post(url + "getInfo", ""));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void GetServesFilesUnderServerRootOnly()
        {
            // A fresh temp directory holds the served root and, one level above it, a file that
            // must stay unreachable.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string root = Path.Combine(dir, "www");
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "index.html"), "<p>station</p>");
            File.WriteAllText(Path.Combine(dir, "secret.txt"), "secret");
            string url;
            AlarmHttpServer server = Start(out url);
            // ServerRoot is set after Start, and the GET below still reads index.html from it.
            server.ServerRoot = root;
            try
            {
                HttpStatusCode status;
                Assert.Equal("<p>station</p>", Send("GET", url + "index.html", null, out status));
                Assert.Equal(HttpStatusCode.OK, status);
                // Sent as written: a client library would drop the "..".
                using (TcpClient client = new TcpClient("127.0.0.1", new Uri(url).Port))
                {
                    // The path steps one level above ServerRoot to secret.txt; the answer must be
                    // a 404 that contains none of the file's text.
                    byte[] request = Encoding.ASCII.GetBytes("GET /../secret.txt HTTP/1.1\r\nHost: x\r\n\r\n");
                    client.GetStream().Write(request, 0, request.Length);
                    // ReadToEnd waits for the server to close the connection, so this line relies
                    // on the server closing it after the 404.
                    string answer = new StreamReader(client.GetStream()).ReadToEnd();
                    Assert.StartsWith("HTTP/1.1 404", answer);
                    Assert.DoesNotContain("secret", answer);
                }
            }
            finally
            {
                server.Stop();
                // The temp tree is deleted only after the server has stopped serving from it.
                Directory.Delete(dir, true);
            }
        }
    }
}
