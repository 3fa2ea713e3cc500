/*
 * Polls a blackbody device over a TCP link from TCPSerial and publishes the temperature it
 * reports. The constructor pings the peer and, only on success, opens the link, subscribes to its
 * data callback and starts a background polling thread. Every five seconds that thread pings again
 * and sends a fixed request frame. Replies with the expected header are decoded into
 * blackTempreture and raised through OnBBTempreture. Stop sets b_isClosed, which the loop and both
 * handlers check, then ends the thread and closes the link.
 */
using System;
using System.Threading;
using System.Net.Sockets;


using ZENDENO.Serial;

namespace ZENDENO.DataActivity
{
    public class BlackBodyNetComm
    {
        public delegate void OnGetBBTempreturHandle(float BBTempretur);
        public event OnGetBBTempreturHandle OnBBTempreture = null;

        string peerip;
        //ping通对端IP地址，判断网络是否通畅
        private bool TestNetConnection(string ipAddress)
        {
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingReply res = null;
            try
            {
                // Timeout is 64 ms; any SystemException, such as a malformed address, counts as
                // unreachable.
                res = ping.Send(ipAddress, 64);
            }
            catch (System.SystemException e1)
            {
                Console.WriteLine(e1.ToString());
                return false;
            }
            finally
            {
                ping.Dispose();
            }
            return res != null && res.Status == System.Net.NetworkInformation.IPStatus.Success;
        }

        private Thread _openBlackbodySendThread = null;

        /// <summary>
        /// Set by Stop and read by the polling thread and receive handlers, which return or leave
        /// their loops once it is true.
        /// </summary>
        private bool b_isClosed = false;

        private ZENDENO.Serial.TCPSerial netserial = null;

        /// <summary>
        /// Fixed request frame written on each polling cycle.
        /// </summary>
        byte[] openCmdbuf = new byte[] { 0x01, 0x04, 0x03, 0xE8, 0x00, 0x02, 0xF1, 0xBB };
        byte[] closeCmdbuf = new byte[] { 0x01, 0x04, 0x03, 0xEB, 0x00, 0x02, 0xF1, 0xBB };


        private DateTime recvTime = DateTime.Now;

        public float blackTempreture = 0.0f;

        public BlackBodyNetComm(string peerIP, UInt16 peerport, UInt16 localport = 0)
        {
            // An unreachable peer leaves the object with neither connection nor thread, so Stop
            // finds both null.
            if (!TestNetConnection(peerIP))
                return;

            if (this.netserial == null)
            {
                this.netserial = new TCPSerial(peerIP, peerport, localport);
                this.netserial.OnGetData += new TCPSerial.OnGetDataHandle(OnSerialRecvDataHandle);
            }

            peerip = peerIP;
            this._openBlackbodySendThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.openBlackbodySendThread_Fun));
            this._openBlackbodySendThread.IsBackground = true;
            this._openBlackbodySendThread.Priority = ThreadPriority.Normal;
            this._openBlackbodySendThread.Start();
        }

        public void Stop()
        {
            this.b_isClosed = true;
            // Gives the polling thread, which checks the flag every 50 ms, time to leave its loop
            // before Abort.
            System.Threading.Thread.Sleep(100);

            if (_openBlackbodySendThread != null)
            {
                try
                {
                    _openBlackbodySendThread.Abort();
                }
                catch (System.SystemException e1)
                {
                    Console.WriteLine(e1.ToString());
                }
            }

            if (this.netserial != null)
            {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method.
                this.netserial.OnGetData -= new TCPSerial.OnGetDataHandle(OnSerialRecvDataHandle);
                netserial.Close();
            }

            if (_openBlackbodySendThread != null)
            {
                closeBlackbodySend();
                _openBlackbodySendThread = null;
            }

        }

        ~BlackBodyNetComm()
        {
            if (!this.b_isClosed)
                Stop();
        }

        private void openBlackbodySendThread_Fun()
        {

            while ((_openBlackbodySendThread != null) && !this.b_isClosed)
            {
                int tempi = 0;
                // 100 steps of 50 ms make a five-second wait while still noticing Stop within one
                // step.
                while ((tempi < 100) && !this.b_isClosed)
                {
                    System.Threading.Thread.Sleep(50);
                    if (!this.b_isClosed)
                        tempi++;
                }

                if ((_openBlackbodySendThread != null) && !this.b_isClosed)
                {
                    try
                    {
                        if (!TestNetConnection(peerip) && !this.b_isClosed)
                        {
                            // An unreachable peer skips the send and starts another five-second
                            // wait.
                            continue;
                        }

                        if (!this.b_isClosed && (this.netserial != null))
                            this.netserial.WriteData(openCmdbuf);
                    }
                    catch (System.SystemException e1)
                    {
                        Console.WriteLine(e1.ToString());
                    }
                }
            }
        }

        private void closeBlackbodySend()
        {

        }
        private void OnSerialRecvDataHandle(byte[] data, int datalength)
        {

            if (this.b_isClosed)
                return;

            recvTime = DateTime.Now;
            try
            {
                parsedata(data);
            }
            catch
            {

            }


        }
        private void parsedata(byte[] buffer)
        {

            if (this.b_isClosed)
                return;

            //收取黑体温度：
            if (buffer.Length > 9)
                return;

            // Only replies of at most nine bytes starting 0x01, 0x04, 0x04 are decoded.
            if ((buffer[0] == 0x01) && (buffer[1] == 0x04) && (buffer[2] == 0x04))
            {
                if (this.b_isClosed)
                    return;

                // Bytes 3 and 4 form a big-endian value in tenths: 0x01, 0x2C gives 300, so
                // blackTempreture becomes 30.0.
                int tempTemprature = buffer[3] * 256 + buffer[4];
                blackTempreture = tempTemprature/10.0f;

                try
                {
                    if (OnBBTempreture != null)
                        OnBBTempreture(blackTempreture);
                }
                catch
                { 
                }
            }
        }

    }
}
