/*
 * Runs an HTTP endpoint on a background thread in one of two modes. In socket mode a TcpListener
 * accepts each connection on its own thread, ReadRequest turns the raw bytes into an HttpRequest,
 * and the subclass's OnGet or OnPost answers through ProcessResponse. In listener mode an
 * HttpListener passes each request body and URL to OnDoPost, whose returned string is sent back as
 * JSON. Start sets _IsRunning and Stop clears it, which ends either loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZENDENO.HttpServerLib
{
    /// <summary>
    /// HTTP服务基类。Start(false) 为套接字模式：解析请求后调用 OnGet/OnPost；
    /// Start(true) 为监听模式：调用 OnDoPost 并回写其返回的字符串
    /// </summary>
    public class HttpServer
    {
        private readonly string _IP;
        private readonly int _Port;
        private TcpListener _TcpListener = null;
        private HttpListener _HttpListener = null;
        private Thread _ListenThread = null;
        private volatile bool _IsRunning = false;

        /// <summary>
        /// GET请求的文件根目录
        /// </summary>
        public string ServerRoot { get; set; }

        public HttpServer(string ip, int port)
        {
            _IP = ip;
            _Port = port;
            ServerRoot = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="bIsListenerMode">true为监听模式，false为套接字模式</param>
        public void Start(bool bIsListenerMode = false)
        {
            // The flag is set before the loop thread starts, so the loop's first check passes.
            _IsRunning = true;
            if (bIsListenerMode)
            {
                _HttpListener = new HttpListener();
                _HttpListener.Prefixes.Add(String.Format("http://{0}:{1}/", _IP, _Port));
                _HttpListener.Start();
                _ListenThread = new Thread(ListenerLoop);
            }
            else
            {
                _TcpListener = new TcpListener(IPAddress.Parse(_IP), _Port);
                _TcpListener.Start();
                _ListenThread = new Thread(SocketLoop);
            }
            _ListenThread.IsBackground = true;
            _ListenThread.Start();
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void Stop()
        {
            // The flag is cleared before the listeners close. Their blocked accept call then
            // throws, the exception is caught, and the loop rechecks the flag and exits instead of
            // retrying.
            _IsRunning = false;
            if (_TcpListener != null)
                _TcpListener.Stop();
            if (_HttpListener != null)
                _HttpListener.Close();
        }

        #region 套接字模式
        private void SocketLoop()
        {
            while (_IsRunning)
            {
                TcpClient client;
                try
                {
                    client = _TcpListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Accept failures, including the one caused by Stop, are skipped; the while
                    // condition decides whether the loop keeps going.
                    continue;
                }
                // Each connection gets its own thread, so a slow client does not hold up accepting
                // others.
                Thread requestThread = new Thread(() => HandleClient(client));
                requestThread.IsBackground = true;
                requestThread.Start();
            }
        }

        private void HandleClient(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                HttpRequest request = ReadRequest(stream);
                if (request == null)
                {
                    client.Close();
                    return;
                }
                if (request.Method == "POST")
                    OnPost(request);
                else
                    OnGet(request);
            }
            catch (Exception ee)
            {
                Console.WriteLine("HttpServer " + ee.ToString());
            }
            finally
            {
                // ProcessResponse closes the stream itself; this line closes the client whether or
                // not a reply was written or the handler threw.
                client.Close();
            }
        }

        /// <summary>
        /// 读取请求头和Content-Length长度的请求体
        /// </summary>
        private static HttpRequest ReadRequest(NetworkStream stream)
        {
            // Bytes accumulate here until the header terminator is found and Content-Length
            // further bytes have arrived.
            List<byte> raw = new List<byte>();
            int headerEnd = -1;
            byte[] buffer = new byte[4096];
            int contentLength = 0;
            while (true)
            {
                if (headerEnd < 0)
                {
                    // Only the tail is rescanned: at most the last read's 4096 bytes plus the 3
                    // bytes before them, so a CRLFCRLF split across two reads is still found; with
                    // 5000 bytes buffered the scan starts at index 901.
                    for (int i = Math.Max(0, raw.Count - 4096 - 3); i + 3 < raw.Count; i++)
                    {
                        if (raw[i] == '\r' && raw[i + 1] == '\n' && raw[i + 2] == '\r' && raw[i + 3] == '\n')
                        {
                            // headerEnd is the offset just past the blank line; it stays fixed
                            // once set, because the scan runs only while it is negative.
                            headerEnd = i + 4;
                            contentLength = GetContentLength(Encoding.UTF8.GetString(raw.ToArray(), 0, headerEnd));
                            break;
                        }
                    }
                }
                // For example, with headerEnd 120 and Content-Length 30, reading stops once 150
                // bytes are held; a request without a body stops right after the header.
                if (headerEnd >= 0 && raw.Count >= headerEnd + contentLength)
                    break;
                int len = stream.Read(buffer, 0, buffer.Length);
                // Read returns 0 when the peer closes; if the header was already seen, whatever
                // body arrived is used.
                if (len <= 0)
                {
                    if (headerEnd < 0)
                        return null;
                    break;
                }
                for (int i = 0; i < len; i++)
                    raw.Add(buffer[i]);
            }

            string content = Encoding.UTF8.GetString(raw.ToArray());
            string head = content.Substring(0, headerEnd);
            string body = content.Substring(headerEnd);
            string[] lines = head.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The request line is split on spaces, so "POST /api HTTP/1.1" gives Method POST and
            // URL /api; URL falls back to / when there is no second part.
            string[] requestLine = lines[0].Split(' ');

            HttpRequest request = new HttpRequest();
            request.Handler = stream;
            request.content = content;
            request.Method = requestLine[0];
            request.URL = requestLine.Length > 1 ? requestLine[1] : "/";
            request.JsonData = body;
            // The same body is exposed both as raw JSON text and as parsed form fields, because
            // the server never checks Content-Type.
            request.Params = ParseForm(body);
            foreach (string line in lines)
            {
                if (line.StartsWith("Accept-Charset:", StringComparison.OrdinalIgnoreCase))
                    request.AcceptCharset = line.Substring(15).Trim().Split(',');
            }
            return request;
        }

        private static int GetContentLength(string head)
        {
            foreach (string line in head.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    return int.Parse(line.Substring(15).Trim());
            }
            return 0;
        }

        /// <summary>
        /// 解析表单数据 key=value&amp;key=value
        /// </summary>
        private static Dictionary<string, string> ParseForm(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int index = pair.IndexOf('=');
                // Pairs without '=' or with an empty key are skipped, and a later duplicate key
                // overwrites an earlier one; "a=1&b=x%20y" yields a=1 and b="x y".
                if (index > 0)
                    form[WebUtility.UrlDecode(pair.Substring(0, index))] = WebUtility.UrlDecode(pair.Substring(index + 1));
            }
            return form;
        }

        /// <summary>
        /// 回写响应并关闭连接
        /// </summary>
        public void ProcessResponse(Stream handler, HttpResponse response)
        {
            byte[] body = response.Content ?? new byte[0];
            // Only status 200 gets the reason phrase OK, and every other code reads Error; null
            // header values format as empty text, and Connection: close matches the stream being
            // closed below.
            string head = String.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nServer: {4}\r\nConnection: close\r\n\r\n",
                response.StatusCode, response.StatusCode == "200" ? "OK" : "Error", response.Content_Type, body.Length, response.Server);
            byte[] headBytes = Encoding.UTF8.GetBytes(head);
            handler.Write(headBytes, 0, headBytes.Length);
            handler.Write(body, 0, body.Length);
            handler.Flush();
            handler.Close();
        }
        #endregion

        #region 监听模式
        private void ListenerLoop()
        {
            while (_IsRunning)
            {
                HttpListenerContext context;
                try
                {
                    // Exceptions raised after Stop closes the listener land here, and the loop
                    // exits at its next check.
                    context = _HttpListener.GetContext();
                }
                catch (Exception)
                {
                    continue;
                }
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    // Every request, whatever its method, goes to OnDoPost with the body read as
                    // UTF-8 and the absolute URL; a null result is sent as an empty body.
                    string result = OnDoPost(body, context.Request.Url.ToString(), context.Request) ?? "";
                    byte[] data = Encoding.UTF8.GetBytes(result);
                    // The reply is always labelled as JSON and keeps the listener's default 200
                    // status.
                    context.Response.ContentType = "application/json; charset=UTF-8";
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
                catch (Exception ee)
                {
                    // A failing handler is logged, and the loop moves on to the next request.
                    Console.WriteLine("HttpServer " + ee.ToString());
                }
            }
        }
        #endregion

        #region 子类处理
        public virtual void OnGet(HttpRequest request)
        {
        }

        public virtual void OnPost(HttpRequest request)
        {
        }

        public virtual void OnListFiles()
        {
        }

        public virtual string OnDoPost(string request, string URL, HttpListenerRequest ClientRequest)
        {
            return "";
        }
        #endregion

        /// <summary>
        /// 由扩展名得到ContentType
        /// </summary>
        public string GetContentType(string extension)
        {
            // Matching ignores case and expects the leading dot, so ".JPG" gives image/jpeg;
            // unknown extensions fall back to application/octet-stream.
            switch (extension.ToLower())
            {
                case ".html":
                case ".htm":
                    return "text/html";
                case ".css":
                    return "text/css";
                case ".js":
                    return "application/javascript";
                case ".json":
                    return "application/json";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".txt":
                    return "text/plain";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
