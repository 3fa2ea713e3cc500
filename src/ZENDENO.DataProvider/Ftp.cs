/*
 * Wraps FtpWebRequest for one remote folder: the constructor fixes the root URI and credentials,
 * and CreateRequest addresses only the file name part of a given path within that folder. Each
 * operation opens its own binary request with a 5 s timeout. Failures are logged to the console
 * and reported as false, or swallowed in Upload.
 */
using System;
using System.IO;
using System.Net;

namespace ZENDENO.DataProvider
{
    /// <summary>
    /// FTP客户端：连接检查、上传、下载（用户名为空时匿名登录）
    /// </summary>
    public class Ftp
    {
        private readonly string _RootUri;
        private readonly NetworkCredential _Credential;

        /// <param name="server">地址:端口</param>
        /// <param name="remotePath">远程目录，为空时为根目录</param>
        public Ftp(string server, string remotePath, string userName, string password)
        {
            _RootUri = "ftp://" + server + "/";
            if (!String.IsNullOrEmpty(remotePath))
                _RootUri += remotePath.Trim('/') + "/";
            // Only a null user name becomes anonymous; an empty string is sent as it is. A null
            // password becomes empty.
            _Credential = new NetworkCredential(userName ?? "anonymous", password ?? "");
        }

        /// <summary>
        /// 远程文件名取remoteName的文件名部分
        /// </summary>
        private FtpWebRequest CreateRequest(string remoteName, string method)
        {
            // Cuts after the last slash or backslash: "C:\data\x.jpg" gives "x.jpg", a name with
            // no separator is kept whole, and "" addresses the folder itself.
            string name = remoteName.Substring(remoteName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_RootUri + name);
            request.Method = method;
            request.Credentials = _Credential;
            request.UseBinary = true;
            request.Timeout = 5000;
            return request;
        }

        /// <summary>
        /// 能否连接服务器
        /// </summary>
        public bool IsCanConnect
        {
            get
            {
                try
                {
                    // Listing the folder tests address, login and path together; any exception
                    // counts as not connectable.
                    using (CreateRequest("", WebRequestMethods.Ftp.ListDirectory).GetResponse())
                    {
                        return true;
                    }
                }
                catch (Exception ee)
                {
                    Console.WriteLine("Ftp " + ee.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// 上传本地文件到远程目录，文件名不变
        /// </summary>
        public void Upload(string localFile)
        {
            try
            {
                // The remote file takes the local file's name; errors are swallowed, so the caller
                // cannot tell whether the upload worked.
                FtpWebRequest request = CreateRequest(localFile, WebRequestMethods.Ftp.UploadFile);
                using (FileStream fs = File.OpenRead(localFile))
                using (Stream rs = request.GetRequestStream())
                {
                    fs.CopyTo(rs);
                }
                request.GetResponse().Close();
            }
            catch (Exception ee)
            {
                Console.WriteLine("Ftp " + ee.Message);
            }
        }

        /// <summary>
        /// 下载远程文件到本地目录，远程文件名取remoteName的文件名部分
        /// </summary>
        public bool Download(string localDir, string remoteName)
        {
            try
            {
                FtpWebRequest request = CreateRequest(remoteName, WebRequestMethods.Ftp.DownloadFile);
                using (WebResponse response = request.GetResponse())
                using (Stream rs = response.GetResponseStream())
                using (FileStream fs = File.Create(Path.Combine(localDir, remoteName)))
                {
                    rs.CopyTo(fs);
                }
                return true;
            }
            catch (Exception ee)
            {
                Console.WriteLine("Ftp " + ee.Message);
                return false;
            }
        }
    }
}
