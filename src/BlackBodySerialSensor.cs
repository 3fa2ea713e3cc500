/*
 * Polls a black-body temperature sensor over a serial port and reports readings through events.
 * The constructor opens the port and starts a two-second timer. Each tick sends a fixed request
 * frame. The port's receive handler collects reply bytes into a shared buffer, cuts out seven-byte
 * frames that start 01 04 02, checks their Modbus CRC and converts each to a temperature. The tick
 * and the receive handler lock the same port object, so a send and a parse do not run together.
 * Time stamps of the last reply drive the sensor-online flag and its status event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Timers;

namespace ZENDENO.DataActivity
{

    public class BlackBodySerialSensor
    {
        public enum SensorType { Unknown=0, BlackBodyRealTemperature, BlackBodyMonitorTemperature }

        /// <summary>
        /// Capacity of the reply reassembly buffer, and the largest chunk taken from the port in
        /// one read.
        /// </summary>
        private const int databufferMaxlen = 2000;

        /// <summary>
        /// In the shown code this dictionary serves only as the lock object in
        /// sendGetSerialSensorCmd.
        /// </summary>
        public Dictionary<int, SensorType> sensorTypeList = new Dictionary<int, SensorType>();
        /// <summary>
        /// Reset on each tick and on each valid reply; sendGetSerialSensorCmd compares it against
        /// 1200 seconds.
        /// </summary>
        private DateTime msgTime = DateTime.Now;
        /// <summary>
        /// Reset whenever bytes arrive or a valid frame is parsed; a gap of 120 seconds or more
        /// makes the tick clear SensorFlag.
        /// </summary>
        private DateTime recvTime = DateTime.Now;

        public System.Timers.Timer SerialSensorTimer = null;

        //定义黑体实际温度委托
        public delegate void getBlackBodyRealTemperatureCallbk(float BlackBodyRealT, bool status);
        /// <summary>
        /// Raised with the converted temperature and true for each frame that passes the CRC check,
        /// and with 0 and false from the stale branch of sendGetSerialSensorCmd.
        /// </summary>
        public event getBlackBodyRealTemperatureCallbk onGetBlackBodyRealTemperatureCallbk = null;

        public delegate void getBlackBodyMonitorTemperatureCallbk(float BlackBodyMonitorT, bool status);
        public event getBlackBodyMonitorTemperatureCallbk onGetBlackBodyMonitorTemperatureCallbk = null;

        //定义传感器状态委托
        public delegate void SensorStatusCallbk(bool flag);
        /// <summary>
        /// Raised only when SensorFlag changes, with its new value; Close clears the flag without
        /// raising it.
        /// </summary>
        public event SensorStatusCallbk OnSensorStatusCallbk = null;

        #region property declaration 
        SerialPort _Com = new SerialPort();
        Byte[] getBlackBodyRealTemperatureCmd = { 0x01, 0x04, 0x00, 0x00, 0x00, 0x01, 0x31, 0xCA };
        Byte[] getBlackBodyMonitorTemperatureCmd = System.Text.Encoding.ASCII.GetBytes("AA030000000003");
        /// <summary>
        /// Mirrors whether OpenSerialPort left the port open; the receive handler checks it before
        /// and during parsing, so a closing port stops frame processing.
        /// </summary>
        bool _SerialPortOpened = false;
        /// <summary>
        /// Set true by a valid reply and false by 120 s of silence or by Close; the status event
        /// fires on each change.
        /// </summary>
        public bool SensorFlag = false;
        #endregion

        /// <summary>
        /// The result of OpenSerialPort is not checked; the timer starts either way, and ticks send
        /// only while the port is open.
        /// </summary>
        public BlackBodySerialSensor(int portNum)
        {
            OpenSerialPort(portNum);
            //启动数据采集定时
            SerialSensorTimer = new System.Timers.Timer();
            SerialSensorTimer.Elapsed += new ElapsedEventHandler(SerialSensor_Tick);
            SerialSensorTimer.Interval = 2000;    //执行间隔时间,单位为毫秒  
            SerialSensorTimer.Enabled = true;
        }
        /// <summary>
        /// Finalizer that stops the polling timer and closes the port if it is still open.
        /// </summary>
        ~BlackBodySerialSensor()
        {
            if (SerialSensorTimer != null)
            {
                SerialSensorTimer.Enabled = false;
                SerialSensorTimer.Stop();
                SerialSensorTimer = null;
            }
            if (_Com != null && _Com.IsOpen)
            {
                _Com.Close();
            }
        }

        /// <summary>
        ///串口发送获取数据指令
        /// </summary>
        public void sendGetSerialSensorCmd()
        {
            // Tries to reopen a closed port; an exception from Open is not caught in this method
            // and propagates to the caller.
            if (!_Com.IsOpen)
            {
                _Com.Open();
            }

            if (!_Com.IsOpen) return;
            lock (sensorTypeList)
            {
                // The type is fixed to the real-temperature case, so each switch below takes only
                // its first branch.
                SensorType sensorType = SensorType.BlackBodyRealTemperature;
                // If neither a tick nor a reply has refreshed msgTime for 1200 seconds, listeners
                // get a failure report of (0, false) instead of a new request being sent. When
                // this is reached through the tick, msgTime was set just before the call, so the
                // request branch runs.
                if ((DateTime.Now - msgTime).TotalSeconds >= 1200)
                {
                    try
                    {
                        switch (sensorType)
                        {
                            //采集传感器 设备实际温度
                            case SensorType.BlackBodyRealTemperature:
                                if (onGetBlackBodyRealTemperatureCallbk != null) onGetBlackBodyRealTemperatureCallbk(0, false);
                                break;
                            //采集传感器 设备监控温度
                            case SensorType.BlackBodyMonitorTemperature:
                                if (onGetBlackBodyMonitorTemperatureCallbk != null) onGetBlackBodyMonitorTemperatureCallbk(0, false);
                                break;
                        }
                    }
                    catch (SystemException sex)
                    {
                        Console.WriteLine(sex.ToString());
                    }
                }
                else
                {
                    switch (sensorType)
                    {
                        case SensorType.BlackBodyRealTemperature:
                            sendGetBlackBodyRealTemperatureCmd();
                            break;
                        case SensorType.BlackBodyMonitorTemperature:
                            sendGetBlackBodyMonitorTemperatureCmd();
                            break;
                    }
                }

            }
        }
        /// <summary>
        /// 定时执行传感器采集 定时器
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        static int index = 0;
        /// <summary>
        /// Runs on a thread-pool thread. The timer is disabled for the whole handler and re-enabled
        /// at the end, so ticks do not overlap and the next one comes two seconds after this one
        /// finishes.
        /// </summary>
        private void SerialSensor_Tick(object source, ElapsedEventArgs e)
        {
            SerialSensorTimer.Enabled = false;
            try
            {
                // Example: if the last bytes arrived 130 s ago and SensorFlag is true, the flag
                // drops to false and the status event fires once; later ticks find it already
                // false and stay quiet.
                if ((DateTime.Now - recvTime).TotalSeconds >= 120)
                {
                    if (SensorFlag == true)
                    {
                        SensorFlag = false;
                        try
                        {
                            if (OnSensorStatusCallbk != null) OnSensorStatusCallbk(SensorFlag);
                        }
                        catch (SystemException sex)
                        {
                            Console.WriteLine(sex.ToString());
                        }
                    }
                }
                if (_Com.IsOpen)
                {
                    // Same lock as the receive handler, so the request is written while no reply
                    // is being parsed.
                    lock (_Com)
                    {
                        msgTime = DateTime.Now;
                        sendGetSerialSensorCmd();
                    }
                }
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
            }
            SerialSensorTimer.Enabled = true;
        }
        //计算16位CRC的函数
        private UInt16 CRC16_XMODEM(Byte[] puchMsg)
        {
            UInt16 wCRCin = 0x0000; //crc的初值 xmodem是以0x0000验算
            UInt16 wCPoly = 0x1021; // 根据公式得到的G(x) = x^16+x^12+x^5+1
            int cLen = puchMsg.Length;
            Byte wChar = 0;
            int i = 0;
            Byte[] crc16ccittTable = new Byte[2];

            // Each byte is XOR-ed into the high eight bits, then eight left shifts apply the
            // polynomial whenever bit 15 was set before the shift.
            while (cLen-- > 0)
            {
                wChar = puchMsg[i++];
                wCRCin ^= (UInt16)(wChar << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((wCRCin & 0x8000) == 0x8000) //最高位为1
                        wCRCin = (UInt16)((wCRCin << 1) ^ wCPoly);
                    else
                        wCRCin = (UInt16)(wCRCin << 1);
                }
            }
            return (wCRCin);
        }
        /// <summary>
        /// Modbus CRC-16 over the first n bytes: starts at 0xFFFF, XORs each byte into the low end
        /// and shifts right eight times, applying the reflected polynomial 0xA001 whenever a 1 bit
        /// drops out. dealwithCmd passes highFirst false, so the low byte comes first, as in a
        /// Modbus frame.
        /// </summary>
        private Byte[] CRC16_Modbus(Byte[] frame, int n, bool highFirst)
        {
            UInt16 CRC = 0xFFFF;
            int i, j;
            for (i = 0; i < n; i++)
            {
                CRC ^= frame[i];//暂存简易CRC校验值
                for (j = 0; j < 8; j++)
                {
                    UInt16 CRC_Flag;
                    CRC_Flag = (UInt16)(CRC & 0x0001);
                    CRC >>= 1;
                    if (CRC_Flag != 0) CRC ^= 0xA001;
                }
            }
            Byte[] Lo_Hi = new Byte[2];
            if (highFirst)      //输出格式为高位CRC码在前
            {
                Lo_Hi[0] = (byte)((CRC >> 8) & 0xff);    //高位置
                Lo_Hi[1] = (byte)(CRC & 0xff);
            }
            else               //输出格式低位CRC码在前
            {
                Lo_Hi[0] = (byte)(CRC & 0xff);
                Lo_Hi[1] = (byte)((CRC >> 8) & 0xff);    //高位置
            }
            return Lo_Hi;
        }
        /// <summary>
        /// Reads the four characters right after the last newline as hexadecimal digits, most
        /// significant first, and returns their 16-bit value. 65535 marks a missing newline or a
        /// non-hex character, and an input of FFFF yields the same value. Example: bytes \n 1 A 2 F
        /// give 1*4096 + 10*256 + 2*16 + 15 = 6703.
        /// </summary>
        private UInt16 ConvertASCIIToInt(byte[] ASCII, int len)
        {
            int sIndex = Array.FindLastIndex<byte>(ASCII, hrid => hrid == (byte)'\n');//查找\n CHARS的索引

            if (sIndex == -1)//没有找到字符\n
                return 65535;
            else
            {
                UInt32 HB1 = 0;
                UInt32 HB2 = ConvertASCIIToInt(ASCII[1 + sIndex]);
                UInt32 HB3 = ConvertASCIIToInt(ASCII[2 + sIndex]);
                UInt32 LB1 = ConvertASCIIToInt(ASCII[3 + sIndex]);
                UInt32 LB2 = ConvertASCIIToInt(ASCII[4 + sIndex]);

                if (HB2 != 0xFFFFFFFF && HB3 != 0xFFFFFFFF && LB1 != 0xFFFFFFFF && LB2 != 0xFFFFFFFF)
                {
                    HB1 = (UInt16)(HB2 * 256 * 16 + HB3 * 256 + LB1 * 16 + LB2);
                    return (UInt16)(HB1);
                }
                else        //存在无效字符，直接返回错误
                {
                    return 65535;
                }
            }
        }
        /// <summary>
        /// Maps one ASCII hex digit of either case to 0 to 15; any other byte gives 0xFFFFFFFF,
        /// which the caller treats as invalid.
        /// </summary>
        private UInt32 ConvertASCIIToInt(byte b)
        {

            if (b >= '0' && b <= '9')
                return (UInt16)(b - '0');
            else if (b >= 'A' && b <= 'F')
                return (UInt16)(b - 'A' + 10);
            else if (b >= 'a' && b <= 'f')
                return (UInt16)(b - 'a' + 10);
            else
                return 0xFFFFFFFF;
        }

        /// <summary>
        /// Returns false without opening when no ports exist or COM{portNum} is not among them.
        /// Parity 'N' gives None, 'O' Odd and any other char Even. A stopBit of 1 gives one stop
        /// bit, and any other value gives two.
        /// </summary>
        public bool OpenSerialPort(int portNum, int baudRate = 9600, char parity = 'O', Byte dataBit = 8, Byte stopBit = 1)
        {
            _Com.PortName = string.Format("COM{0}", portNum);
            string[] allPorts = SerialPort.GetPortNames();
            if (allPorts == null || allPorts.Length == 0)
            {
                return false;
            }

            bool foundPort = false;
            for (int i = 0; i < allPorts.Length; i++)
            {
                if (allPorts[i] == _Com.PortName)
                {
                    foundPort = true;
                    break;
                }
            }

            if (!foundPort)
            {
                return false;
            }

            try
            {
                // Closes an open port first, so it is reconfigured and reopened with the settings
                // below.
                if (_Com.IsOpen) _Com.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }

            _Com.BaudRate = baudRate;
            _Com.DataBits = dataBit;
            _Com.StopBits = (stopBit == 1 ? StopBits.One : StopBits.Two);
            _Com.Parity = ('N' == parity ? Parity.None : ('O' == parity ? Parity.Odd : Parity.Even));
            _Com.ReadBufferSize = 4096;
            _Com.WriteBufferSize = 4096;
            // -1 is an infinite timeout, so Write blocks until the data is sent.
            _Com.WriteTimeout = -1;
            _Com.DtrEnable = true;       //这两个赋值为true时，串口调试工具无法捕获到数据，可能是操作系统自动将该两个管脚置为true且不受软件控制，
            _Com.RtsEnable = true;
            //订阅事件
            _Com.DataReceived += _Com_DataReceived;
            try
            {
                if (!_Com.IsOpen) _Com.Open();
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
                return false;
            }
            _SerialPortOpened = _Com.IsOpen;
            return _SerialPortOpened;

        }
        //关闭采集定时器和串口
        public void Close()
        {
            // All the work depends on the timer still existing, so a second Close does nothing.
            // SensorFlag is cleared without the status event. The port is released, and _Com set
            // to null, only if it was open.
            if (SerialSensorTimer != null)
            {
                SerialSensorTimer.Stop();
                SerialSensorTimer.Enabled = false;
                SensorFlag = false;
                SerialSensorTimer = null;
                if (_Com.IsOpen)
                {
                    _Com.Close();
                    _Com.DataReceived -= _Com_DataReceived;
                    _SerialPortOpened = false;
                    _Com = null;
                }
            }
        }
        //关闭串口
        public void CloseSerialPort()
        {
            // Closes the port but leaves the timer running; ticks then skip sending because they
            // check IsOpen first. Clearing _SerialPortOpened before Close makes a receive handler
            // that is already running stop at its next check.
            if (_Com.IsOpen)
            {
                _Com.DataReceived -= _Com_DataReceived;
                _SerialPortOpened = false;//关闭接收线程标志
                _Com.Close();
            }
        }
        /// <summary>
        /// Validates and decodes one reply frame at the start of buf. Bytes 0 to 4 are covered by
        /// the Modbus CRC, which is stored low byte first in bytes 5 and 6. A CRC mismatch returns
        /// false, with no event and no time-stamp update.
        /// </summary>
        bool dealwithCmd(Byte[] buf, int n)
        {
            Byte[] verifyval = CRC16_Modbus(buf, 5, false);
            if (verifyval[0] != buf[5] || verifyval[1] != buf[6])
            {
                return false;
            }
            // The register is byte 3 (high) and byte 4 (low), scaled as raw / 100 * 1.5 - 50 and
            // rounded to one decimal through a string. Example for the frame 01 04 02 00 52: raw
            // 0x0052 = 82, and 0.82 * 1.5 - 50 = -48.77, reported as -48.8.
            string sBlackBodyT = ((((buf[4] | (buf[3] << 8)) / 100f * 1.5) -50) ).ToString("F1");//有效数字 F1 代表保留一位小数
            if (onGetBlackBodyRealTemperatureCallbk != null) onGetBlackBodyRealTemperatureCallbk(float.Parse(sBlackBodyT) , true);
            msgTime = DateTime.Now;
            recvTime = DateTime.Now;
            // Only the change from offline to online raises the status event.
            if (!SensorFlag)
            {
                SensorFlag = true;
                if (OnSensorStatusCallbk != null) OnSensorStatusCallbk(SensorFlag);
            }
            return true;
        }
        /// <summary>
        /// 处理串口接收到的字符串 
        /// 1   黑体实际温度    "01 04 02 00 52 D8 17"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        byte[] databuffer = new byte[databufferMaxlen];
        /// <summary>
        /// Count of unparsed bytes at the front of databuffer, carried between receive events so a
        /// frame split across reads is joined back together.
        /// </summary>
        int bufferdatalen = 0;
        bool GetT1;
        bool GetT2;
        bool GetW3;
        bool IsChangeTimer = false;
        public float m_WindSpeed = 0.0f;
        /// <summary>
        /// Runs on the port's receive thread. It appends new bytes to databuffer, then repeatedly
        /// finds the 01 04 02 header, moves it to index 0, passes those seven bytes to dealwithCmd
        /// and shifts the rest down. A frame that fails its CRC is still removed, so parsing moves
        /// on to the next header.
        /// </summary>
        private void _Com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!_SerialPortOpened) return;
            lock (_Com)
            {
                // At most one buffer's worth is read; the rest waits in the port for the next pass.
                int n = Math.Min(_Com.BytesToRead, databufferMaxlen);
                byte[] readBuffer = new byte[n];
                _Com.Read(readBuffer, 0, n);
                if (!_SerialPortOpened) return;
                // If the new bytes would not fit, everything buffered is dropped first. Example:
                // 1990 bytes held plus 20 read gives 2010 > 2000, so the buffer restarts with just
                // the 20 new bytes.
                if (n + bufferdatalen > databufferMaxlen) bufferdatalen = 0;
                // Any received bytes, valid or not, count as activity for the 120-second timeout.
                recvTime = DateTime.Now;
                Array.Copy(readBuffer, 0, databuffer, bufferdatalen, n);
                bufferdatalen += n;
                int start = 0;
                int totallen = bufferdatalen;
                if (!_SerialPortOpened) return;
                while (_SerialPortOpened && totallen >= 7)
                {
                    bool headerFound = false;
                    // Scans for the header while at least seven bytes remain from start. Example:
                    // ten bytes with no header stop the scan at start 4 with totallen 6, so the
                    // last six bytes are kept and a header split across reads can be found after
                    // the next read.
                    while (_SerialPortOpened && (start <= bufferdatalen - 7))
                    {
                        if (databuffer[start] == 0x01 && databuffer[start + 1] == 0x04 && databuffer[start + 2] == 0x02)
                        {
                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < 7; i++)
                            {
                                sb.AppendLine(Convert.ToString(databuffer[i], 8));
                            }
                            headerFound = true;
                            n = databuffer[start + 1];          //从第2个字节读取功能码
                            break;
                        }
                        start++; totallen--;
                    }
                    // Moves the header, or the unscanned tail, to index 0, so dealwithCmd and
                    // later reads work from the start of the buffer.
                    if (start != 0)
                    {
                        Array.Copy(databuffer, start, databuffer, 0, totallen);
                        bufferdatalen = totallen;
                        start = 0;
                    }
                    // Leaves a partial frame or a tail without a header in place for the next
                    // receive event.
                    if (bufferdatalen < 7 || !headerFound) return;
                    dealwithCmd(databuffer, 7);
                    // Shifts any bytes after this frame down to index 0 for the next pass of the
                    // outer loop.
                    if (totallen != 7)
                    {
                        Array.Copy(databuffer, start + 7, databuffer, 0, totallen - 7);
                    }
                    bufferdatalen -= 7;
                    totallen -= 7;
                }
            }
        }
        // 发送指令(new)
        private void SendSerialData(Byte[] data)
        {
            // Write errors are only logged, so a failed send shows up as a missing reply and,
            // after 120 seconds, as the sensor going offline.
            try
            {
                if (_Com.IsOpen)
                {
                    _Com.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #region 发送黑体温度指令
        /// <summary>
        /// Reopens a closed port first; if that fails, the error is logged and nothing is sent.
        /// </summary>
        public void sendGetBlackBodyRealTemperatureCmd()
        {
            try
            {
                if (!_Com.IsOpen)
                {
                    _Com.Open();
                }
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
                return;
            }
            if (_Com.IsOpen)
            {
                SendSerialData(getBlackBodyRealTemperatureCmd);
            }
        }

        /// <summary>
        /// Same pattern as the real-temperature request, but writes the ASCII command bytes
        /// instead.
        /// </summary>
        public void sendGetBlackBodyMonitorTemperatureCmd()
        {
            try
            {
                if (!_Com.IsOpen)
                {
                    _Com.Open();
                }
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
                return;
            }
            if (_Com.IsOpen)
            {
                SendSerialData(getBlackBodyMonitorTemperatureCmd);
            }
        }
        #endregion
    }
}
