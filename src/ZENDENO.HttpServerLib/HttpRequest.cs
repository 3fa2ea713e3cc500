/*
 * Carries what the socket-mode server parsed from one request, plus the bytes and header values of
 * the reply that ProcessResponse writes back.
 */
using System.Collections.Generic;
using System.IO;

namespace ZENDENO.HttpServerLib
{
    /// <summary>
    /// 套接字模式下解析出的HTTP请求
    /// </summary>
    public class HttpRequest
    {
        public string Method;
        public string URL;
        /// <summary>
        /// 表单字段
        /// </summary>
        public Dictionary<string, string> Params;
        /// <summary>
        /// 回写响应的连接
        /// </summary>
        public Stream Handler;
        /// <summary>
        /// This is null when the header is absent; entries are split on commas but not trimmed, so
        /// later entries may keep a leading space.
        /// </summary>
        public string[] AcceptCharset;
        /// <summary>
        /// 完整的原始请求文本
        /// </summary>
        public string content;
        /// <summary>
        /// 请求体（JSON）
        /// </summary>
        public string JsonData;
    }

    /// <summary>
    /// HTTP响应
    /// </summary>
    public class HttpResponse
    {
        public byte[] Content;
        public string StatusCode;
        public string Content_Type;
        public string Server;

        public HttpResponse(string content, System.Text.Encoding encoding)
        {
            Content = encoding.GetBytes(content ?? "");
        }

        /// <summary>
        /// The encoding argument is ignored here and the array is stored as given; neither
        /// constructor sets StatusCode, Content_Type or Server, so the caller must set them.
        /// </summary>
        public HttpResponse(byte[] content, System.Text.Encoding encoding)
        {
            Content = content;
        }
    }
}
