/*
 * Drives a serial device with fixed 9-byte command frames and watches incoming bytes for one
 * specific 9-byte reply. OpenSerialPort sets up the port as 8 data bits, one stop bit and no
 * parity, opens it, and attaches the receive handler. The Send methods write their frame only
 * while the port is open. Received bytes are added to a shared list and scanned for the reply
 * frame; a match sets SerialConnectTag. Call OpenSerialPort before sending, since writes on a
 * closed port are dropped silently.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
namespace ZENDENO.DataActivity
{
    public class SerialPortClass
    {
        private SerialPort sp = new SerialPort();
        string spName = "COM1";
        int spBaudRate = 19200;

        public bool SerialPortIsOpen = false; //检测串口是否打开
        public bool SerialConnectTag = false; //检测串口连接是否正常
        private List<Byte> buffer = new List<Byte>(4096);
        public SerialPortClass( )
        {
        }
        public bool OpenSerialPort(string portName, int baudRate, bool RtsEnable)
        {
            // An already open port is reported as open without applying the new name, baud rate or
            // RTS setting.
            if (sp.IsOpen)
            {
                return true;
            }
            else
            {
                spName = portName;
                spBaudRate = baudRate;
                sp.PortName = portName;
                sp.BaudRate = baudRate;
                sp.DataBits = 8;

                sp.StopBits = StopBits.One;
                sp.Parity = Parity.None;
                sp.ReadBufferSize = 4096;
                sp.ReadTimeout = -1;
                sp.WriteBufferSize = 2048;
                sp.WriteTimeout = -1;
                sp.RtsEnable = RtsEnable;
                // Open failures are caught here, so the caller learns the outcome only from the
                // returned flag.
                try
                {
                    if (!sp.IsOpen)
                    {
                        sp.Open();
                    }
                }
                catch
                {
                }

                SerialPortIsOpen = sp.IsOpen;
                //添加event handler，先移除上次打开时加上的
                sp.DataReceived -= new SerialDataReceivedEventHandler(sp_DataReceived);
                sp.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
                return SerialPortIsOpen;
            }
        }
        public bool CloseSerialPort()
        {
            if (sp.IsOpen)
            {
                sp.Close();
            }
            SerialPortIsOpen = sp.IsOpen;
            return SerialPortIsOpen;
        }
        /// <summary>
        /// Each command is a complete frame written as is, with no length or checksum computed at
        /// send time.
        /// </summary>
        private byte[] irResetPower = { 0x55, 0xAA, 0x01, 0x03, 0x01, 0x01, 0x02, 0x00, 0xF0 };
        private byte[] vlResetPower = { 0x55, 0xAA, 0x01, 0x03, 0x01, 0x01, 0x01, 0x03, 0xF0 };
        private byte[] deviceConnect = { 0x55, 0xAA, 0x01, 0x03, 0x02, 0x01, 0x00, 0x01, 0xF0 };
        public void SendIRResetPower()
        {
            SendCommand(this.irResetPower);
        }

        public void SendVLResetPower()
        {
            SendCommand(this.vlResetPower);
        }

        public void SendDeviceConnect()
        {
            SendCommand(this.deviceConnect);
        }

        /// <summary>
        /// Raised on a serial port worker thread, not the thread that opened the port.
        /// </summary>
        private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            int readCount = sp.BytesToRead;
            byte[] readBuffer = new byte[readCount];
            sp.Read(readBuffer, 0, readCount);
            buffer.AddRange(readBuffer);
            // A byte-by-byte resync: bytes 00 55 AA 01 03 03 01 00 00 F0 first drop the 00, then
            // match and remove nine bytes. Fewer than nine leftover bytes wait for the next event.
            while (buffer.Count >= 9)
            {
                if ((buffer[0] == 0x55) && (buffer[1] == 0xAA) &&
                    (buffer[2] == 0x01) && (buffer[3] == 0x03) &&
                    (buffer[4] == 0x03) && (buffer[5] == 0x01) &&
                    (buffer[6] == 0x00) && (buffer[7] == 0x00) && (buffer[8] == 0xF0))
                {
                    // Only ever set to true in this class; nothing shown clears it.
                    SerialConnectTag = true;
                    buffer.RemoveRange(0, 9);
                }
                else
                {
                    buffer.RemoveAt(0);
                }
            }
        }

        private void SendCommand(byte[] command)
        {
            // Commands sent while the port is closed are discarded without error.
            if (sp.IsOpen)
            {
                sp.Write(command, 0, command.Length);
            }
        }
    }
}
