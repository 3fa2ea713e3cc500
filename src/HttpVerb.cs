namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Http谓词
    /// </summary>
    /// <remarks>Http谓词定义</remarks>
    public enum HttpVerb
    {
        /// <summary>
        /// Zero is GET, so a default HttpVerb issues a GET request.
        /// </summary>
        GET = 0, //获取 
        POST, //提交
        HEAD //仅请求头
    }
}
