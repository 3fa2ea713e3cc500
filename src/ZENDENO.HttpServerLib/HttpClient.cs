/*
 * Sends a single GET to the URL given at construction and returns the body decoded as UTF-8,
 * whatever charset the server declares.
 */
using System.IO;
using System.Net;
using System.Text;

namespace ZENDENO.HttpServerLib
{
    /// <summary>
    /// HTTP GET客户端
    /// </summary>
    public class HttpClient
    {
        private readonly string _Url;

        public HttpClient(string url)
        {
            _Url = url;
        }

        /// <summary>
        /// GET请求，返回响应体
        /// </summary>
        public string GetString()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_Url);
            request.Method = "GET";
            // The value is five seconds in milliseconds; a timeout or a non-success status
            // surfaces as a WebException from GetResponse.
            request.Timeout = 5000;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
