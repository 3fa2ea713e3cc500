/*
 * Keeps a TCP client connection to a fixed peer on a background thread that the constructor
 * starts. The thread connects, raises OnGetData for every read, and after a disconnect or a failed
 * connect waits a second and tries again until Close is called. _Client, guarded by _ClientLock,
 * is the live connection that WriteData and Close use, and it is null between attempts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZENDENO.Serial
{
    /// <summary>
    /// TCP客户端：自行连接对端，断线后重连，每次读到的数据触发一次 OnGetData
    /// </summary>
    public class TCPSerial
    {
        public delegate void OnGetDataHandle(byte[] data, int len);
        public event OnGetDataHandle OnGetData;

        private readonly string _PeerIP;
        private readonly ushort _PeerPort;
        private readonly ushort _LocalPort;
        private TcpClient _Client = null;
        private readonly object _ClientLock = new object();
        private volatile bool _IsClosed = false;
        private Thread _RecvThread;

        /// <param name="localPort">本地端口，0为任意空闲端口</param>
        public TCPSerial(string peerIP, ushort peerPort, ushort localPort)
        {
            _PeerIP = peerIP;
            _PeerPort = peerPort;
            _LocalPort = localPort;
            _RecvThread = new Thread(RecvThreadFun);
            _RecvThread.IsBackground = true;
            _RecvThread.Start();
        }

        private void RecvThreadFun()
        {
            byte[] buffer = new byte[1024];
            while (!_IsClosed)
            {
                TcpClient client = null;
                try
                {
                    // With a nonzero local port, the socket is bound to that port on all
                    // interfaces before connecting.
                    client = (_LocalPort == 0) ? new TcpClient() : new TcpClient(new IPEndPoint(IPAddress.Any, _LocalPort));
                    client.Connect(_PeerIP, _PeerPort);
                    // The client is published only after Connect succeeds, so WriteData never
                    // writes to a socket that is still connecting.
                    lock (_ClientLock)
                        _Client = client;
                    NetworkStream stream = client.GetStream();
                    int len;
                    while (!_IsClosed && (len = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The shared buffer is reused for the next read, so each event gets its
                        // own copy of exactly len bytes.
                        byte[] data = new byte[len];
                        Array.Copy(buffer, data, len);
                        // Copying the delegate first stops a concurrent unsubscribe from nulling
                        // it between the check and the call; data that arrives while nobody is
                        // subscribed is dropped.
                        OnGetDataHandle handler = OnGetData;
                        if (handler != null)
                            handler(data, len);
                    }
                }
                catch (Exception ee)
                {
                    Console.WriteLine("TCPSerial " + ee.Message);
                }
                // The field is cleared before the client is closed, so WriteData cannot pick up a
                // closed client.
                lock (_ClientLock)
                    _Client = null;
                if (client != null)
                    client.Close();
                // 断线后等待1秒重连
                if (!_IsClosed)
                    Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 发送数据，未连接时丢弃
        /// </summary>
        public void WriteData(byte[] data)
        {
            lock (_ClientLock)
            {
                if (_Client != null)
                    _Client.GetStream().Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// 关闭连接并结束接收线程
        /// </summary>
        public void Close()
        {
            _IsClosed = true;
            lock (_ClientLock)
            {
                if (_Client != null)
                    _Client.Close();
            }
        }
    }
}
