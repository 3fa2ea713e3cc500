/*
 * Sends datagrams to a fixed peer or broadcasts them on the peer's port. It can also run a
 * background thread that raises OnGetData for every datagram received, from any sender.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZENDENO.Serial
{
    /// <summary>
    /// UDP通讯：向对端发送数据报，接收线程每收到一个数据报触发一次 OnGetData
    /// </summary>
    public class UDPSerial
    {
        public delegate void OnGetDataHandle(byte[] data, int len);
        public event OnGetDataHandle OnGetData;

        private readonly UdpClient _Client;
        private readonly IPEndPoint _PeerEP;
        private readonly ushort _PeerPort;
        private Thread _RecvThread = null;

        /// <param name="peerIP">对端地址</param>
        /// <param name="peerPort">对端端口，也是广播端口</param>
        /// <param name="localPort">本地端口，0为任意空闲端口</param>
        /// <param name="bIsRecv">是否启动接收线程（透明通道需要接收相机的应答）</param>
        public UDPSerial(string peerIP, ushort peerPort, ushort localPort, bool bIsRecv)
        {
            _PeerPort = peerPort;
            _PeerEP = new IPEndPoint(IPAddress.Parse(peerIP), peerPort);
            // The socket is bound on all interfaces, and one socket both sends and receives, so
            // replies to what it sends reach the receive thread.
            _Client = new UdpClient(new IPEndPoint(IPAddress.Any, localPort));
            // WriteDataBoardCast needs this setting to send to the broadcast address.
            _Client.EnableBroadcast = true;
            if (bIsRecv)
            {
                _RecvThread = new Thread(RecvThreadFun);
                _RecvThread.IsBackground = true;
                _RecvThread.Start();
            }
        }

        private void RecvThreadFun()
        {
            // Receive overwrites remote with each sender's endpoint, but no sender is filtered
            // out.
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = _Client.Receive(ref remote);
                }
                catch (SocketException)
                {
                    // 对端端口不可达等错误，继续接收
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // Disposing the client ends the receive thread.
                    return;
                }
                // Receive returns a new array for each datagram, so the data is passed on without
                // copying; the delegate is copied first so an unsubscribe between the check and
                // the call cannot null it.
                OnGetDataHandle handler = OnGetData;
                if (handler != null)
                    handler(data, data.Length);
            }
        }

        /// <summary>
        /// 发送到对端
        /// </summary>
        public void WriteData(byte[] data)
        {
            _Client.Send(data, data.Length, _PeerEP);
        }

        /// <summary>
        /// 在对端端口上广播
        /// </summary>
        public void WriteDataBoardCast(byte[] data)
        {
            // The datagram goes to the limited broadcast address on _PeerPort, regardless of the
            // peer address.
            _Client.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, _PeerPort));
        }
    }
}
