/*
 * Starts the alarm picture server and the alarm HTTP server, creates one device channel for each
 * infrared/visible camera address pair on the command line, then blocks until Ctrl+C and shuts
 * everything down. HTTP events are wired to handlers that act either on the current device, which
 * is the channel added last, or on a channel chosen by a 1-based index. Settings changes are
 * written straight to that device's local config file. Shared state lives in static fields: the
 * device manager singleton, the two servers and the shared infrared address array.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using ZENDENO.DataActivity;
using ZENDENO.DataProvider.AccessLayer.LocalConfig;
using ZENDENO.DataProvider.InterfaceLayer;
using ZENDENO.DataProvider.Properties;

namespace ZENDENO.Start
{
    /// <summary>
    /// 启动程序：报警图片服务、HTTP服务和每对相机的设备通道
    /// 用法：ZENDENO.Start.exe 地址 端口 [红外相机IP 可见光相机IP]...
    /// </summary>
    class Program
    {
        /// <summary>
        /// 可见光相机登录参数
        /// </summary>
        private const int VLPort = 8000;
        private const string VLUserName = "admin";
        private const string VLPassword = "";

        /// <summary>
        /// The manager comes from SingletonProvider, so any other code that asks it for DeviceMgr
        /// gets this same manager.
        /// </summary>
        private static DeviceMgr _DevMgr = SingletonProvider<DeviceMgr>.Instance;
        private static AlarmPicSocketServer _PicServer = new AlarmPicSocketServer();
        private static AlarmHttpServer _HttpServer;
        /// <summary>
        /// 各通道的红外相机地址，第j项为通道j，所有设备共用
        /// </summary>
        private static string[] _DeviceIP = new string[3];

        static int Main(string[] args)
        {
            // Main needs the address and port plus zero or more complete camera pairs; three
            // arguments, for example, are rejected.
            if (args.Length < 2 || args.Length % 2 != 0)
            {
                Console.WriteLine("usage: ZENDENO.Start.exe <address> <port> [<IR camera IP> <VL camera IP>]...");
                return 1;
            }
            // 代码中既有相对当前目录也有相对程序目录的路径
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            if (!_PicServer.StartService())
                Console.WriteLine("alarm picture service could not start");
            _HttpServer = new AlarmHttpServer(args[0], int.Parse(args[1]), _DevMgr);
            ConnectHttpEvents();
            // Calling Start() with no argument selects socket mode.
            _HttpServer.Start();
            // Arguments 2 and 3 form the first channel, 4 and 5 the second, and so on.
            for (int i = 2; i < args.Length; i += 2)
                AddChannel(args[i], args[i + 1]);
            Console.WriteLine("HTTP API on {0}:{1}, alarm pictures on 8006/8007; Ctrl+C stops", args[0], args[1]);

            ManualResetEvent exit = new ManualResetEvent(false);
            // Setting Cancel keeps the process alive after Ctrl+C so the shutdown steps below run;
            // the handler only releases the main thread.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; exit.Set(); };
            exit.WaitOne();

            // The HTTP server stops first, so no new events reach devices while they are being
            // removed.
            _HttpServer.Stop();
            _PicServer.StopService();
            _DevMgr.RemoveAllDevice();
            return 0;
        }

        /// <summary>
        /// 创建一个设备通道并打开
        /// </summary>
        private static void AddChannel(string irIP, string vlIP)
        {
            // Ids start at 1 and follow the device count, so the second channel uses
            // DeviceConfig-2.xml.
            int id = _DevMgr.DeviceList.Count + 1;
            string configPath = String.Format("DeviceConfig-{0}.xml", id);
            if (!File.Exists(configPath))
                File.AppendAllText(configPath, Resource.DeviceConfig);
            LCDeviceConfigInterface localConfig = new LCDeviceConfigInterface(configPath);

            CameraPara irPara = new CameraPara();
            irPara.IpAddr = irIP;
            CameraPara vlPara = new CameraPara();
            vlPara.IpAddr = vlIP;
            vlPara.Port = VLPort;
            vlPara.UserName = VLUserName;
            vlPara.Password = VLPassword;

            Device device = new Device(id, irPara, vlPara, localConfig, true);
            device._AlarmHandler.alarmPicSocketServer = _PicServer;
            _DeviceIP[device.DevID] = irIP;
            // Every device gets the same array, so an address written for one channel is visible
            // to all of them.
            device.DeviceIP = _DeviceIP;
            device.ChangePicEventHandler += isShow => Console.WriteLine("Device {0} palette {1}", device.DevID, isShow);
            _DevMgr.AddDevice(device);
            // Each new channel becomes the current device, so handlers that act on CurrDev target
            // the most recently added one.
            _DevMgr.CurrDev = device;
            device.OpenDevice();
            if (device._IsStartFace)
                device.StartFaceDetect();
            // The wireless blackbody link is set up only when the local config gives an address
            // for it.
            if (!String.IsNullOrEmpty(localConfig.devceconfig.BlackBodyWifi.IP))
                device.InitBlackBodyWifi();
        }

        /// <summary>
        /// 第index个通道（从1开始）
        /// </summary>
        private static Device Channel(int index)
        {
            // Index 0, negative values and values past the count give null, and the calling
            // handlers then do nothing; index 2 returns DeviceList[1].
            return index >= 1 && index <= _DevMgr.DeviceList.Count ? _DevMgr.DeviceList[index - 1] : null;
        }

        private static void SaveLocalConfig(Device device)
        {
            // Every local-settings handler below ends with this call, so a change is written to
            // the file as soon as it is applied.
            device.UpdateDeviceSettingParam();
            device._LocalDevConfigIntf.Save(device.LocalDeviceConfig);
        }

        private static void ConnectHttpEvents()
        {
            // Channels can also be added at runtime through the HTTP API, which uses the same path
            // as the command line.
            _HttpServer.AddDeviceEvent += AddChannel;
            _HttpServer.ReMeasureTEvent += (ip, reMeasureT, measureT) =>
            {
                // Unlike most of these handlers, this one matches by infrared address, so every
                // channel with that address is updated.
                foreach (Device device in _DevMgr.DeviceList)
                    if (device._IRDetectorPara.IpAddr == ip)
                        device.ReMeasureTEvent(reMeasureT, measureT);
            };
            // The shutter, colour bar, focus and recording handlers act only on the current device
            // and are ignored when there is none.
            _HttpServer.SetShutterEvent += seconds => { if (_DevMgr.CurrDev != null) _DevMgr.CurrDev.openShutter(seconds); };
            _HttpServer.SetColorBarEvent += index => { if (_DevMgr.CurrDev != null) _DevMgr.CurrDev.IRDetector.SetColorBar(index); };
            _HttpServer.SetInfraredFocusEvent += (nearOrFar, stop) =>
            {
                if (_DevMgr.CurrDev == null)
                    return;
                if (stop)
                    _DevMgr.CurrDev.IRDetector.focusStop();
                else
                    _DevMgr.CurrDev.IRDetector.focus(nearOrFar);
            };
            _HttpServer.RecordEvent += (type, filePath) =>
            {
                if (_DevMgr.CurrDev == null)
                    return;
                // Type 1 starts recording; any other value stops it.
                if (type == 1)
                    _DevMgr.CurrDev.StartRecord();
                else
                    _DevMgr.CurrDev.StopRecord();
            };
            _HttpServer.GetMouseTempEvent += (x, y) =>
            {
                // The coordinates are stored even when there is no device, and the previous
                // temperature is then left in place.
                _HttpServer._MouseTemp.X = x;
                _HttpServer._MouseTemp.Y = y;
                if (_DevMgr.CurrDev != null)
                    _HttpServer._MouseTemp.Temperature = _DevMgr.CurrDev.IRDetector.TD.GetTemperature((short)x, (short)y).Value;
            };
            _HttpServer.GetTempretureMatrixEvent += () =>
            {
                if (_DevMgr.CurrDev == null)
                    return;
                TemprDetecting td = _DevMgr.CurrDev.IRDetector.TD;
                StringBuilder matrix = new StringBuilder();
                // Values are written in row-major order with one decimal place: a 2x2 image gives
                // "t(0,0),t(1,0),t(0,1),t(1,1)", and TrimEnd drops the final comma.
                for (int y = 0; y < StaticVaries.IRHeight; y++)
                    for (int x = 0; x < StaticVaries.IRWidth; x++)
                        matrix.Append(td.GetTemperature((short)x, (short)y).Value.ToString("0.0")).Append(',');
                _HttpServer._TempretureMatrix.IRWidth = StaticVaries.IRWidth;
                _HttpServer._TempretureMatrix.IRHeigth = StaticVaries.IRHeight;
                _HttpServer._TempretureMatrix.TempretureMatrix = matrix.ToString().TrimEnd(',');
            };
            _HttpServer.SetBlackBodyEvent += (x, y, width, height, temperature) =>
            {
                Device device = _DevMgr.CurrDev;
                if (device == null)
                    return;
                LocalDevConfig.BlackBodySection blackBody = device.LocalDeviceConfig.MeasurePara.BlackBody;
                // The region is converted from origin and size to edges: x 10, y 20, width 30,
                // height 40 give Left 10, Top 20, Right 40 and Bottom 60.
                blackBody.Left = x;
                blackBody.Top = y;
                blackBody.Right = x + width;
                blackBody.Bottom = y + height;
                blackBody.Temperature = temperature;
                device.UpdateIMeasureBlackBodySettingParam();
                SaveLocalConfig(device);
            };
            _HttpServer.SetHighAlarmInfoEvent += info =>
            {
                Device device = _DevMgr.CurrDev;
                if (device == null)
                    return;
                LocalDevConfig.AlarmParaSection alarm = device.LocalDeviceConfig.AlarmPara;
                // LowTemp goes to grade One and HighTemp to grade Four.
                alarm.Grade.One = info.LowTemp;
                alarm.Grade.Four = info.HighTemp;
                alarm.Permit.AlarmTargetNum = info.MaxAlarmNum;
                alarm.Permit.TemperatureCursorAlpha = info.OSDTransparent;
                alarm.Sensibility.Value = (int)info.Sensitivity;
                alarm.AlarmTime.StartAlarmDelayTime = info.DelayTime;
                // A null StorePath keeps the saved picture folder.
                if (info.StorePath != null)
                    device.LocalDeviceConfig.StorePara.PictureSavePath = info.StorePath;
                SaveLocalConfig(device);
            };
            _HttpServer.SetLowAlarmInfoEvent += info =>
            {
                Device device = _DevMgr.CurrDev;
                if (device == null)
                    return;
                // The low-temperature handler sets the matching fields of the _LT section but has
                // no delay time or store path.
                LocalDevConfig.AlarmParaLTSection alarm = device.LocalDeviceConfig.AlarmPara_LT;
                alarm.Grade_LT.One = info.LowTemp;
                alarm.Grade_LT.Four = info.HighTemp;
                alarm.Permit_LT.AlarmTargetNum = info.MaxAlarmNum;
                alarm.Permit_LT.TemperatureCursorAlpha = info.OSDTransparent;
                alarm.Sensibility_LT.Value = (int)info.Sensitivity;
                SaveLocalConfig(device);
            };
            _HttpServer.HttpSetAlarmOpenOrCloseEvent += (openAlarm, openLowAlarm, index) =>
            {
                Device device = Channel(index);
                if (device == null)
                    return;
                // Any nonzero value enables the alarm, and zero disables it.
                device.LocalDeviceConfig.AlarmPara.Permit.Alarm = openAlarm != 0;
                device.LocalDeviceConfig.AlarmPara_LT.Permit_LT.Alarm = openLowAlarm != 0;
                SaveLocalConfig(device);
            };
            _HttpServer.HttpSetHighAlarmRangeEvent += (low, high, index) =>
            {
                Device device = Channel(index);
                if (device == null)
                    return;
                device.LocalDeviceConfig.AlarmPara.Grade.One = low;
                device.LocalDeviceConfig.AlarmPara.Grade.Four = high;
                SaveLocalConfig(device);
            };
            _HttpServer.HttpSetLowAlarmRangeEvent += (low, high, index) =>
            {
                Device device = Channel(index);
                if (device == null)
                    return;
                device.LocalDeviceConfig.AlarmPara_LT.Grade_LT.One = low;
                device.LocalDeviceConfig.AlarmPara_LT.Grade_LT.Four = high;
                SaveLocalConfig(device);
            };
            _HttpServer.SetImgAdjustEvent += match =>
            {
                Device device = _DevMgr.CurrDev;
                // Both lists need at least three points; any extra points are ignored.
                if (device == null || match.IRMatchPoint == null || match.VLMatchPoint == null
                    || match.IRMatchPoint.Count < 3 || match.VLMatchPoint.Count < 3)
                    return;
                var net = device.NetDeviceConfig;
                // Match point 0 pairs infrared Point4 with visible Point1, point 1 pairs Point5
                // with Point2, and point 2 pairs Point6 with Point3.
                net.IR_MATCH.Point4.X = match.IRMatchPoint[0].X;
                net.IR_MATCH.Point4.Y = match.IRMatchPoint[0].Y;
                net.IR_MATCH.Point5.X = match.IRMatchPoint[1].X;
                net.IR_MATCH.Point5.Y = match.IRMatchPoint[1].Y;
                net.IR_MATCH.Point6.X = match.IRMatchPoint[2].X;
                net.IR_MATCH.Point6.Y = match.IRMatchPoint[2].Y;
                net.VL_MATCH.Point1.X = match.VLMatchPoint[0].X;
                net.VL_MATCH.Point1.Y = match.VLMatchPoint[0].Y;
                net.VL_MATCH.Point2.X = match.VLMatchPoint[1].X;
                net.VL_MATCH.Point2.Y = match.VLMatchPoint[1].Y;
                net.VL_MATCH.Point3.X = match.VLMatchPoint[2].X;
                net.VL_MATCH.Point3.Y = match.VLMatchPoint[2].Y;
                device._NetDevConfigIntf.Save(net);
                device.UpdateDeviceConfig();
                // 配置文件上传到相机，再下载回来更新红外/可见光变换矩阵
                device.UpLoadDeviceConfig();
                device.updateCurves();
            };
        }
    }
}
