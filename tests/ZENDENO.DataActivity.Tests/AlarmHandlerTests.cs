/*
 * The test runs a throwaway HttpListener on a free loopback port and checks the HTTP requests that
 * AlarmHandler sends for an alarm. The listener answers three requests in order, a login and then
 * two alarm posts, and records each one's path, Cookie header and body. Only the first answer sets
 * a session cookie. The Device is made without running its constructor and has only its IR camera
 * parameters set. The non-public PostAlarm is called by reflection, once with false and once with
 * true. The asserts show that only the call with true sends the login cookie, and that the body
 * takes DeviceIP and its alarm points from the data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class AlarmHandlerTests
    {
        /// <summary>
        /// Sets only X, temperature and alarm flag; the posted JSON names each point by its X,
        /// which is how the assert below tells the points apart.
        /// </summary>
        static TemprPoint Point(int x, float temperature, int alarmFlag)
        {
            TemprPoint point = new TemprPoint();
            point.Pt.X = x;
            point.Temperature = temperature;
            point.AlarmFlag = alarmFlag;
            return point;
        }

        [Fact]
        public void AlarmPostsItsAlarmPointsAndOnlyThePostUrlCarriesTheLoginSession()
        {
            string url = "http://127.0.0.1:" + AlarmHttpServerTests.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Path, cookie header and body of each request the station sends.
            List<string[]> requests = new List<string[]>();
            Thread server = new Thread(() =>
            {
                // Exactly three requests are served. If fewer arrive, GetContext blocks, Join
                // below returns false and the test fails instead of hanging.
                for (int i = 0; i < 3; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        requests.Add(new[] { context.Request.Url.AbsolutePath, context.Request.Headers["Cookie"], reader.ReadToEnd() });
                    // Only the login answer sets a cookie, so any later Cookie header must come
                    // from what AlarmHandler kept from the login.
                    if (i == 0)
                        context.Response.Headers.Add("Set-Cookie", "session=42; Path=/");
                    context.Response.Close();
                }
            });
            // As a background thread, a server still waiting on GetContext cannot keep the test
            // process alive.
            server.IsBackground = true;
            server.Start();
            try
            {
                // The alarm path reads only these of the device; a Device itself needs WPF.
                Device device = (Device)FormatterServices.GetUninitializedObject(typeof(Device));
                device._IRDetectorPara = new CameraPara { IpAddr = "127.0.0.5" };
                AlarmHandler handler = new AlarmHandler(device);
                Assert.True(handler.Httplogin(url + "login", "user", "pass"));

                AlarmData data = new AlarmData();
                data.IRBmp = new Bitmap(8, 8);
                data.VLBmp = new Bitmap(8, 8);
                data.IRTemprPoints = new[] { Point(1, 36.5f, 0), Point(2, 38.5f, 1) };
                data.IRTemprPoints_LT = new[] { Point(3, 34.0f, 1) };
                MethodInfo post = typeof(AlarmHandler).GetMethod("PostAlarm", BindingFlags.NonPublic | BindingFlags.Instance);
                post.Invoke(handler, new object[] { data, url + "alarm", false });
                post.Invoke(handler, new object[] { data, url + "post", true });
                // The requests list is written on the server thread, so it is read only after Join
                // has seen all three requests handled.
                Assert.True(server.Join(5000));

                Assert.Equal("/alarm", requests[1][0]);
                // Null here means the post made with false sent no Cookie header at all.
                Assert.Null(requests[1][1]);
                Assert.Equal("/post", requests[2][0]);
                Assert.Contains("session=42", requests[2][1]);
                JObject alarm = JObject.Parse(requests[2][2]);
                Assert.Equal("127.0.0.5", (string)alarm["DeviceIP"]);
                // Point 1 has flag 0 and is left out. Point 2 from IRTemprPoints and point 3 from
                // IRTemprPoints_LT are posted, in that order.
                Assert.Equal(new[] { 2, 3 }, alarm["AlarmPointList"].Select(p => (int)p["X"]));
            }
            finally
            {
                // Closing the listener frees the port even when an assert above has failed.
                listener.Close();
            }
        }
    }
}
