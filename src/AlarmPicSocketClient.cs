/*
 * Sends one alarm snapshot per TCP connection to the alarm-record server named in
 * SystemConfig.xml. The constructor reads the server IP and port, writing a default config from
 * embedded resources when the file is absent. SendAlarmPicToServer writes a fixed 1024-byte,
 * semicolon-separated text header followed by the JPEG image, then closes the connection.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZENDENO.DataProvider.AccessLayer.LocalConfig;
using ZENDENO.DataProvider.Properties;
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 告警图片管理服务端客户端
    /// </summary>
    public class AlarmPicSocketClient
    {
        const int headLen = 1024;
        const int bufferSize = 8192;
        SystemConfig _SysCfg = null;
        string _IP = string.Empty;
        int _Port = -1;
        string _LocalName = string.Empty;
        SystemConfigInterface _SysCfgIntf = null;
        public AlarmPicSocketClient()
        {
            // _SysCfg is null at this point in every construction, so the config file is read each
            // time an instance is created.
            if (_SysCfg == null)
            {
                // A missing file is first created from the bundled default, so the reader below
                // has a file to open.
                if (!File.Exists("SystemConfig.xml"))
                {
                    File.AppendAllText("SystemConfig.xml", Resource.SystemConfig);
                }
                _SysCfgIntf = new SystemConfigInterface("SystemConfig.xml");
                _SysCfg = _SysCfgIntf.devceconfig;
            }
            _IP = _SysCfg.Network.IP;
            _Port = _SysCfg.Network.Port;
        }

        /// <summary>
        /// 对告警数据打包发送到服务器
        /// </summary>
        /// <param name="alarmPicInfo"></param>
        /// <returns></returns>
        public int SendAlarmPicToServer(AlarmPicInfo alarmPicInfo)
        {
            TcpClient _tcpClient = new TcpClient();
            try
            {
                IPAddress _serverAddress = IPAddress.Parse(_IP);
                _tcpClient.Connect(_serverAddress, _Port);
            }
            catch
            {
                //告警记录服务器未起来
                _tcpClient.Close();
                // -1 means the connection could not be made (unparsable IP text or no server
                // listening); 1 means the data was written.
                return -1;
            }
            if (string.IsNullOrEmpty(alarmPicInfo._DeviceName))
                alarmPicInfo._DeviceName = _LocalName;
            NetworkStream networkStream = _tcpClient.GetStream();
            // Five fields, each followed by ';', for example "D01;Cam;38.5;10;<time>;", with the
            // time formatted as yyyy-MM-dd HH:mm:ss.
            string head = string.Format("{0};{1};{2};{3};{4};",
                            alarmPicInfo._DeviceNum, //设备编号
                            alarmPicInfo._DeviceName, //设备名
                            alarmPicInfo._AlarmTemptr,//告警温度
                             alarmPicInfo._RecordTime,//录制时长
                             DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")  //告警时间
                            );
            // The header is zero-padded to exactly headLen bytes, so the image always starts at
            // byte offset 1024; a UTF-8 header over 1024 bytes makes Array.Copy throw.
            byte[] headArray = new byte[headLen];
            byte[] _headBytes = System.Text.Encoding.UTF8.GetBytes(head);
            Array.Copy(_headBytes, headArray, _headBytes.Length);
            using (MemoryStream writerStream = new MemoryStream())
            {
                writerStream.Write(headArray, 0, headArray.Length);
                alarmPicInfo._AlarmPic.Save(writerStream, ImageFormat.Jpeg);
                byte[] _picDataArray = writerStream.ToArray();
                // Header and image go out in a single write of the combined buffer.
                networkStream.Write(_picDataArray, 0, _picDataArray.Length);
                networkStream.Close();
            }
            _tcpClient.Close();
            return 1;
        }

        public struct AlarmPicInfo
        {
            public Bitmap _AlarmPic;
            public string _DeviceName;
            public string _DeviceNum;
            public string _AlarmTemptr;
            public string _RecordTime;
        }
    }
}
