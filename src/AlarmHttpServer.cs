/*
 * Serves an HTTP control interface for thermal and visible-light devices on top of HttpServer.
 * POST bodies are matched by keyword, their parameters are parsed, and the matching public event
 * is raised so subscribers can act on the devices. GET requests serve static files from
 * ServerRoot. Replies are JSON built from the shared Result field, or from public data fields such
 * as _TempretureMatrix and _MouseTemp, serialized after the event returns. Device-targeted
 * commands turn a DeviceIP into a slot number through DevMg.DeviceList and read the latest frames
 * under one lock shared by OnPost and OnDoPost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ZENDENO.HttpServerLib;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Emgu.CV;
using ZENDENO.DataActivity;
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// One Result instance is reused by every request, so its status and message stay in place
    /// until a later branch overwrites them.
    /// </summary>
    public class AlarmHttpServer : HttpServer
    {
        #region 数据成员
        /// <summary>
        /// Device registry given to the constructor; getInfo and the alarm setters search
        /// DeviceList and each device's DeviceIP array to turn an IP string into a slot number.
        /// </summary>
        private DeviceMgr DevMg = null;//设备类
        /// <summary>
        /// Shared reply object, not recreated per request: branches set status "0" with 接收成功 on
        /// success and "1" with 接收失败 on failure before serializing it.
        /// </summary>
        private Result result = new Result();
       
        public SendPicData _NowWholeData = new SendPicData();//报警信息和图像数据
        /// <summary>
        /// Replaced by the deserialized AlarmInfo parameter on every SetHighAlarm or SetLowAlarm
        /// request; both branches write this one field and pass it to their event.
        /// </summary>
        private AlarmInfo AlarmInfo = new AlarmInfo();//报警信息
        
        /// <summary>
        /// Serialized as the GetMouseTemp reply right after GetMouseTempEvent returns, so the reply
        /// carries whatever the handlers stored here synchronously, or the previous value if
        /// nothing was stored.
        /// </summary>
        public MouseTemp _MouseTemp = new MouseTemp();//鼠标点测温结果

        /// <summary>
        /// Serialized as the GetTempretureMatrix reply after GetTempretureMatrixEvent returns; its
        /// contents depend entirely on what handlers wrote into it.
        /// </summary>
        public GetTempretureMatrix _TempretureMatrix = new GetTempretureMatrix();//实时温度矩阵

        /// <summary>
        /// Overwritten by each ImgAdjust request with the deserialized VLMatchPoint JSON and then
        /// handed to SetImgAdjustEvent.
        /// </summary>
        public PointMatch _PointMatch = new PointMatch();//图像对准点

        /// <summary>
        /// Lock object only; it serializes frame reads and Base64 encoding for getInfo across
        /// OnPost and OnDoPost.
        /// </summary>
        private object JsonDataGetInfo = new object();

        private BlackParam BlackParamData = new BlackParam();//黑体框参数
       
        private RecordParam RecordParamData = new RecordParam();//录像参数
        #endregion 数据成员

        #region 初始化函数
        /// <summary>
        /// 初始化http 服务 
        /// </summary>
        /// <param name="ipAddress">ip 地址</param>
        /// <param name="port">端口</param>
        public AlarmHttpServer(string ipAddress, int port,DeviceMgr _DevMgr) : base(ipAddress, port)
        {
            // Only the device manager is kept here; the base constructor receives the address and
            // port.
            DevMg = _DevMgr;
        }
        #endregion 初始化函数

        #region Http接收事件
        /// <summary>
        /// 重新测温url
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<string, string, string> ReMeasureTEvent;

        /// <summary>
        /// 获取温度矩阵
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate GetTempretureMatrixEvent;

        /// <summary>
        /// 是否继续录像
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<int, string> RecordEvent;

        /// <summary>
        /// 设置黑体框
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<int, int, int,int,float> SetBlackBodyEvent;

        /// <summary>
        /// 增加设备
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<string,string> AddDeviceEvent;

        //设置高温报警信息
        public event DelegateBaseClass.BaseTypeDelegate<AlarmInfo> SetHighAlarmInfoEvent;

        //设置低温报警信息
        public event DelegateBaseClass.BaseTypeDelegate<AlarmInfo> SetLowAlarmInfoEvent;

        //设置红外仪调焦
        public event DelegateBaseClass.BaseTypeDelegate<bool, bool> SetInfraredFocusEvent;

        //设置鼠标点测温
        public event DelegateBaseClass.BaseTypeDelegate<int, int> GetMouseTempEvent;

        //设置快门
        public event DelegateBaseClass.BaseTypeDelegate<int> SetShutterEvent;

        //设置色标
        public event DelegateBaseClass.BaseTypeDelegate<int> SetColorBarEvent;

        //设置图像对准
        public event DelegateBaseClass.BaseTypeDelegate<PointMatch> SetImgAdjustEvent;

        //获取实时信息
        public event DelegateBaseClass.BaseTypeDelegate<string> HttpGetInfoEvent;

        //设置报警开关
        public event DelegateBaseClass.BaseTypeDelegate<int, int, int> HttpSetAlarmOpenOrCloseEvent;

        //设置高温报警范围
        public event DelegateBaseClass.BaseTypeDelegate<float, float, int> HttpSetHighAlarmRangeEvent;

        //设置低温报警范围
        public event DelegateBaseClass.BaseTypeDelegate<float, float, int> HttpSetLowAlarmRangeEvent;
        #endregion Http接收事件


        #region POST请求
        #region Server请求
        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="request"></param>
        public override void OnPost(HttpRequest request)
        {
            // Each keyword check below is a separate if, not an else-if, so a body containing
            // several keywords runs several branches and the last matching branch decides
            // result_Json; if none match, result_Json is still null when the response is built.
            string result_Json = null;
            HttpResponse response;
            if (request.content.Contains("ReMeasureT"))
            {
                string IPAddress = null;
                string ReMeasureT = null;
                string MeasureT = null;

                // Params can be null when the body carried no parameters; every value then stays
                // null and the request is answered with status 1.
                if (request.Params != null)
                {
                    request.Params.TryGetValue("IPAddress", out IPAddress);
                    request.Params.TryGetValue("ReMeasureT", out ReMeasureT);
                    request.Params.TryGetValue("MeasureT", out MeasureT);
                }

                //判断获取数值是否正确
                if (IPAddress != null && ReMeasureT != null && MeasureT != null)
                {
                    result.status = "0";
                    result.message = "接收成功";

                    // The reply only confirms that all three parameters were present; the values
                    // are passed on as raw strings and the handler's outcome is not reflected in
                    // the reply.
                    if (ReMeasureTEvent != null)
                    {
                        ReMeasureTEvent(IPAddress, ReMeasureT,MeasureT);
                    }
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            // No parameters are read here: the event is raised first, then _TempretureMatrix is
            // serialized, so without a subscriber the reply returns the field's last contents.
            if (request.content.Contains("GetTempretureMatrix"))
            {
                if (GetTempretureMatrixEvent != null)
                {
                    GetTempretureMatrixEvent();

                }
                result_Json = ConvertJsonData(_TempretureMatrix);
            }

            // The match is a plain substring test, so any content containing "Record" enters this
            // branch.
            if (request.content.Contains("Record"))
            {
                string Type = null;
                string FilePath = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("Type", out Type);
                    request.Params.TryGetValue("FilePath", out FilePath);
                }

                //判断获取数值是否正确
                if (Type != null && FilePath != null)
                {
                    // Type must be an integer string; int.Parse throws FormatException for text
                    // such as "on", which leaves OnPost before any response is sent and before the
                    // shared Result is touched.
                    int Flag = int.Parse(Type);
                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (RecordEvent != null)
                    {
                        RecordEvent(Flag, FilePath);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            if (request.content.Contains("SetBlackBody"))
            {
                string X = null;
                string Y = null;
                string Width = null;
                string Height = null;
                string Temperature = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("X", out X);
                    request.Params.TryGetValue("Y", out Y);
                    request.Params.TryGetValue("Width", out Width);
                    request.Params.TryGetValue("Height", out Height);
                    request.Params.TryGetValue("Temperature", out Temperature);
                }

                //判断获取数值是否正确
                if (X != null && Y != null && Width!= null && Height != null && Temperature != null)
                {
                    // All four ints are parsed before status is set, so one bad value, for example
                    // Width "12.5", throws at int.Parse and the branch stops with the shared
                    // Result unchanged.
                    int X_Data = int.Parse(X);
                    int Y_Data = int.Parse(Y);
                    int Width_Data = int.Parse(Width);
                    int Height_Data = int.Parse(Height);
                    // float.Parse uses the current culture, so the decimal separator in
                    // Temperature must match the machine's locale; "36.5" fails where the comma is
                    // the separator.
                    float Temperature_Data = float.Parse(Temperature);
                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (SetBlackBodyEvent != null)
                    {
                        SetBlackBodyEvent(X_Data,Y_Data,Width_Data,Height_Data, Temperature_Data);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            // Both addresses are passed through as strings with no format check; only their
            // presence decides the status.
            if (request.content.Contains("AddDevice"))
            {
                string InfraredIP = null;
                string VisibleLightIP = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("InfraredIP", out InfraredIP);
                    request.Params.TryGetValue("VisibleLightIP", out VisibleLightIP);
                }

                //判断获取数值是否正确
                if (InfraredIP != null && VisibleLightIP != null)
                {
                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (AddDeviceEvent != null)
                    {
                        AddDeviceEvent(InfraredIP, VisibleLightIP);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            if (request.content.Contains("SetHighAlarm"))
            {
                // This local string shadows the AlarmInfo field, which is why the field is reached
                // through this. below.
                string AlarmInfo = null;
                
                if (request.Params != null)
                {
                    request.Params.TryGetValue("AlarmInfo", out AlarmInfo);
                }

                //判断获取数值是否正确
                if (AlarmInfo!=null)
                {
                    // ConvertJsonToObject uses only the field's runtime type, so the old AlarmInfo
                    // is replaced by a new object, not merged with the incoming JSON; malformed
                    // JSON throws here without a catch.
                    this.AlarmInfo = (ZENDENO.DataActivity.AlarmInfo)ConvertJsonToObject(AlarmInfo, this.AlarmInfo);
                  
                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (SetHighAlarmInfoEvent != null)
                    {
                        SetHighAlarmInfoEvent(this.AlarmInfo);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            // Same flow as SetHighAlarm but raises SetLowAlarmInfoEvent; both branches overwrite
            // the same AlarmInfo field, so the last request of either kind wins.
            if (request.content.Contains("SetLowAlarm"))
            {
                string AlarmInfo = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("AlarmInfo", out AlarmInfo);
                }

                //判断获取数值是否正确
                if (AlarmInfo != null)
                {
                    this.AlarmInfo = (ZENDENO.DataActivity.AlarmInfo)ConvertJsonToObject(AlarmInfo, this.AlarmInfo);

                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (SetLowAlarmInfoEvent != null)
                    {
                        SetLowAlarmInfoEvent(this.AlarmInfo);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            
            if (request.content.Contains("SetInfraredFocus"))
            {
                string NearOrFar = null;
                string Stop = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("NearOrFar", out NearOrFar);
                    request.Params.TryGetValue("Stop", out Stop);
                }

                //判断获取数值是否正确
                if (NearOrFar != null && Stop != null)
                {
                    // bool.Parse accepts only "true" or "false" with letter case ignored; "1" or
                    // "0" throws FormatException.
                    bool NearOrFar_Data = bool.Parse(NearOrFar);
                    bool Stop_Data = bool.Parse(Stop);
                    result.status = "0";
                    result.message = "接收成功";
                   
                    #region 处理程序
                    if (SetInfraredFocusEvent != null)
                    {
                        SetInfraredFocusEvent(NearOrFar_Data, Stop_Data);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            if (request.content.Contains("GetMouseTemp"))
            {
                string X = null;
                string Y = null;
               

                if (request.Params != null)
                {
                    request.Params.TryGetValue("X", out X);
                    request.Params.TryGetValue("Y", out Y);
                }

                //判断获取数值是否正确
                if (X != null && Y != null)
                {
                    // X and Y are parsed as ints and passed in that order; the reply is built from
                    // _MouseTemp after the handlers return.
                    int X_Data = int.Parse(X);
                    int Y_Data = int.Parse(Y);
                    if (GetMouseTempEvent != null)
                    {
                        GetMouseTempEvent(X_Data,Y_Data);
                    }

                    // On success the reply is the _MouseTemp object rather than a Result, so
                    // clients receive a different JSON shape for success and failure.
                    result_Json = ConvertJsonData(_MouseTemp);
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                    result_Json = ConvertJsonData(result);
                }
            }

            //快门
            if (request.content.Contains("SetShutter"))
            {
                string Seconds = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("Seconds", out Seconds);
                }

                //判断获取数值是否正确
                if (Seconds != null)
                {
                    // Seconds must be an integer string; a non-numeric value throws before the
                    // status is set.
                    int Seconds_Data = int.Parse(Seconds);
                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (SetShutterEvent != null)
                    {
                        SetShutterEvent(Seconds_Data);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            //色标
            if (request.content.Contains("SetColorBar"))
            {
                string ColorBarIndex = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("ColorBarIndex", out ColorBarIndex);
                }

                //判断获取数值是否正确
                if (ColorBarIndex != null)
                {
                    // The index is forwarded as parsed; no range check against the available color
                    // bars is made here.
                    int ColorBar_Data = int.Parse(ColorBarIndex);
                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (SetColorBarEvent != null)
                    {
                        SetColorBarEvent(ColorBar_Data);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }

            //对准
            if (request.content.Contains("ImgAdjust"))
            {
                string VLMatchPoint = null;

                if (request.Params != null)
                {
                    request.Params.TryGetValue("VLMatchPoint", out VLMatchPoint);
                }

                //判断获取数值是否正确
                if (VLMatchPoint != null)
                {
                    // VLMatchPoint is a JSON string deserialized into a new PointMatch that
                    // replaces _PointMatch before the event sees it.
                    this._PointMatch = (PointMatch)ConvertJsonToObject(VLMatchPoint, this._PointMatch);

                    result.status = "0";
                    result.message = "接收成功";
                    #region 处理程序
                    if (SetImgAdjustEvent != null)
                    {
                        SetImgAdjustEvent(this._PointMatch);
                    }
                    #endregion
                }
                else
                {
                    result.status = "1";
                    result.message = "接收失败";
                }
                result_Json = ConvertJsonData(result);
            }
            // This command reads request.JsonData instead of Params, and it writes no Result; when
            // nothing matches, the reply keeps whatever result_Json already holds.
            if (request.content.Contains("getInfo"))
            {
                if (request.JsonData != null)
                {
                    int index = 0;
                    GetInfo _getinfo = new GetInfo();
               
                    // A body that fails to deserialize is swallowed by the empty catch, and the
                    // freshly constructed GetInfo is used instead.
                    try
                    {
                        _getinfo = (GetInfo)ConvertJsonToObject(request.JsonData, _getinfo);
                    }
                    catch 
                    { 
                    };

                    if (_getinfo.DeviceIP!="")
                    {

                        // Every device and each of its three DeviceIP slots are compared; index
                        // ends as the slot j of the last match, not the device position. For
                        // example, DeviceIP {"a","b","c"} on any device and a request for "b"
                        // gives index 1.
                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {


                            for (int j = 0; j < 3; j++)
                            {

                                if (DevMg.DeviceList[i].DeviceIP[j] == _getinfo.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                       

                        // Frame reads and encoding happen under JsonDataGetInfo, so concurrent
                        // getInfo requests from OnPost and OnDoPost take turns on the frame
                        // bitmaps.
                        lock(JsonDataGetInfo)
                        {
                    
                    // The slot picks the device: 1 reads DeviceList[0] and 2 reads DeviceList[1];
                    // index 0 (no match, or a match in slot 0) sends nothing from here.
                    if (index==1)
                    {
                               SendInfo _sendInfo=new SendInfo();

                               // The reply carries the infrared and visible frames as Base64 JPEG
                               // plus the temperature of the infrared data's maximum point.
                               _sendInfo.infraredimg = BitmapToBase64String(DevMg.DeviceList[0].IRDetector.BmpFrameData);

                        _sendInfo.visibleimg = BitmapToBase64String(DevMg.DeviceList[0].VLCamera.BmpFrameData);

                       
                        _sendInfo.temperature = DevMg.DeviceList[0]._IRDetector.TD.MaxTemprPoint.Temperature;

                        result_Json = ConvertJsonData(_sendInfo);
                    }
                    if (index == 2)
                    {
                        SendInfo _sendInfo = new SendInfo();

                        _sendInfo.infraredimg = BitmapToBase64String(DevMg.DeviceList[1].IRDetector.BmpFrameData);

                        _sendInfo.visibleimg = BitmapToBase64String(DevMg.DeviceList[1].VLCamera.BmpFrameData);

                        
                        _sendInfo.temperature = DevMg.DeviceList[1]._IRDetector.TD.MaxTemprPoint.Temperature;

                        result_Json = ConvertJsonData(_sendInfo);
                    }
                    
                        }




                    }
                }
            }
            if (request.content.Contains("setAlarmOpenOrClose"))
            {
                // index stays 0 unless a DeviceIP slot 1 or 2 matches, and 0 is treated as not
                // found below.
                int index=0;
                if (request.JsonData!=null)
                
                {
                    MSSendSWData _SWData = new MSSendSWData();
                   
                    try
                    {
                       
                        _SWData = (MSSendSWData)ConvertJsonToObject(request.JsonData, _SWData);

                    }
                    catch { };
                    // When JsonData is null this whole block is skipped, and the reply repeats
                    // whatever status the shared Result last held.
                    if (_SWData.DeviceIP != "")
                    {
                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {

                                if (DevMg.DeviceList[i].DeviceIP[j] == _SWData.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                        // A match in slot 0 also leaves index at 0, so such an address is answered
                        // with status 1 just like an unknown one.
                        if (index != 0)
                        {
                            result.status = "0";
                            result.message = "接收成功";
                            // Raised without a null check, so a subscriber must be attached before
                            // this request arrives, or a NullReferenceException leaves OnPost with
                            // no response sent.
                            this.HttpSetAlarmOpenOrCloseEvent(_SWData.OpenAlarmFlag, _SWData.OpenLowAlarmFlag, index);
                        }
                        else
                        {
                            result.status = "1";
                            result.message = "接收失败";
                        }


                    }
                      
                }
                result_Json = ConvertJsonData(result);
            }

            if (request.content.Contains("setHighAlarmRange"))
            {
                int index = 0;
                if (request.JsonData != null)
                {
                    HighAlarmRange _HighAlarmRange = new HighAlarmRange();

                    try
                    {
                        _HighAlarmRange = (HighAlarmRange)ConvertJsonToObject(request.JsonData, _HighAlarmRange);

                    }
                    catch
                    { };

                    // Unlike the alarm switch, the index test below sits outside this check, so an
                    // empty DeviceIP still reaches it with index 0 and gets status 1.
                    if (_HighAlarmRange.DeviceIP != "")
                    {

                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (DevMg.DeviceList[i].DeviceIP[j] == _HighAlarmRange.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                    }
                        if (index != 0)
                        {
                            // Arguments are the low bound, the high bound, then the slot index;
                            // the event is raised without a null check before status is set.
                            this.HttpSetHighAlarmRangeEvent(_HighAlarmRange.HighAlarmTemp_L, _HighAlarmRange.HighAlarmTemp_H, index);
                            result.status = "0";
                            result.message = "接收成功";
                        }
                        else
                        {
                            result.status = "1";
                            result.message = "接收失败";
                        }
                    }
                
                result_Json = ConvertJsonData(result);
            }

            if (request.content.Contains("setLowAlarmRange"))
            {
                int index = 0;
                if (request.JsonData != null)
                {
                    LowAlarmRange _LowAlarmRange = new LowAlarmRange();

                    try
                    {
                        _LowAlarmRange = (LowAlarmRange)ConvertJsonToObject(request.JsonData, _LowAlarmRange);

                    }
                    catch
                    { };

                    // Same lookup as the high range; only the event and the field names differ.
                    if (_LowAlarmRange.DeviceIP != "")
                    {
                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (DevMg.DeviceList[i].DeviceIP[j] == _LowAlarmRange.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                    }
                    if (index != 0)
                    {
                        // Low range bounds are passed as low then high, followed by the matched
                        // slot; a subscriber is required because there is no null check.
                        this.HttpSetLowAlarmRangeEvent(_LowAlarmRange.LowAlarmTemp_L, _LowAlarmRange.LowAlarmTemp_H, index);
                        result.status = "0";
                        result.message = "接收成功";
                    }
                    else
                    {
                        result.status = "1";
                        result.message = "接收失败";
                    }
                }

                result_Json = ConvertJsonData(result);
            }
          
            // Every POST reply is sent with status 200 and a text/html content type; success or
            // failure is carried only in the JSON status field or in the payload shape.
            response = new HttpResponse(result_Json, Encoding.UTF8);
            response.StatusCode = "200";
            response.Content_Type = "text/html; charset=UTF-8";
            response.Server = "ExampleServer";
            // The base class writes the response to the connection handler that delivered this
            // request.
            ProcessResponse(request.Handler, response);
        }
         /// <summary>
        /// 监听模式
        /// </summary>
        /// <param name="request"></param>
        /// <param name="URL"></param>
        /// <param name="ClientRequest"></param>
        /// <returns></returns>
        public override string OnDoPost(string request,string URL, HttpListenerRequest ClientRequest)
        {
            // Listener-mode counterpart of OnPost for getInfo and the three alarm commands:
            // request is the body text, URL selects the command, and the returned string becomes
            // the reply; a URL matching none of them returns the empty string.
            string result_Json = "";
            //请求实时数据
           
            if (URL.Contains("getInfo"))
            {
                
                // An empty body skips the branch, and the reply stays empty unless a later branch
                // writes one.
                if (request != "")
                {
                    int index = 0;
                    GetInfo _getinfo = new GetInfo();

                    try
                    {
                        _getinfo = (GetInfo)ConvertJsonToObject(request, _getinfo);
                    }
                    catch
                    {
                    };

                    // The slot lookup repeats the one in OnPost: the last matching slot among all
                    // devices wins.
                    if (_getinfo.DeviceIP != "")
                    {

                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {


                            for (int j = 0; j < 3; j++)
                            {

                                if (DevMg.DeviceList[i].DeviceIP[j] == _getinfo.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                       

                        lock (JsonDataGetInfo)
                        {
                            // With exactly one device, any non-zero slot reads DeviceList[0]; with
                            // more devices, slot 1 maps to DeviceList[0] and slot 2 to
                            // DeviceList[1].
                            if (DevMg.DeviceList.Count() == 1 && index!=0)
                            {
                                SendInfo _sendInfo = new SendInfo();

                                // Each frame is first copied into a new Bitmap, and the copy is
                                // what gets JPEG-encoded.
                                Bitmap irBmp = new Bitmap(DevMg.DeviceList[0].IRDetector.BmpFrameData);
                                Bitmap vlBmp = new Bitmap(DevMg.DeviceList[0].VLCamera.BmpFrameData);
                                _sendInfo.infraredimg = BitmapToBase64String(irBmp);
                                _sendInfo.visibleimg = BitmapToBase64String(vlBmp);
                                _sendInfo.temperature = DevMg.DeviceList[0]._IRDetector.TD.MaxTemprPoint.Temperature;

                                result_Json = ConvertJsonData(_sendInfo);
                            }
                            else
                            {
                                if (index == 1)
                                {
                                    SendInfo _sendInfo = new SendInfo();

                                    Bitmap irBmp = new Bitmap(DevMg.DeviceList[0].IRDetector.BmpFrameData);
                                    Bitmap vlBmp = new Bitmap(DevMg.DeviceList[0].VLCamera.BmpFrameData);
                                    _sendInfo.infraredimg = BitmapToBase64String(irBmp);
                                    _sendInfo.visibleimg = BitmapToBase64String(vlBmp);
                                    _sendInfo.temperature = DevMg.DeviceList[0]._IRDetector.TD.MaxTemprPoint.Temperature;

                                    result_Json = ConvertJsonData(_sendInfo);
                                }
                                if (index == 2)
                                {
                                    SendInfo _sendInfo = new SendInfo();

                                    Bitmap irBmp = new Bitmap(DevMg.DeviceList[1].IRDetector.BmpFrameData);
                                    Bitmap vlBmp = new Bitmap(DevMg.DeviceList[1].VLCamera.BmpFrameData);
                                    _sendInfo.visibleimg = BitmapToBase64String(vlBmp);

                                    _sendInfo.infraredimg = BitmapToBase64String(irBmp);


                                    _sendInfo.temperature = DevMg.DeviceList[1]._IRDetector.TD.MaxTemprPoint.Temperature;

                                    result_Json = ConvertJsonData(_sendInfo);
                                }
                            }
                        }




                    }
                }
            }
           
            // Mirrors the OnPost alarm switch, with the same slot-0 rule and the same need for a
            // subscriber.
            if (URL.Contains("setAlarmOpenOrClose"))
            {
                int index = 0;
                if (request != "")
                {
                    MSSendSWData _SWData = new MSSendSWData();

                    try
                    {

                        _SWData = (MSSendSWData)ConvertJsonToObject(request, _SWData);

                    }
                    catch { };
                    if (_SWData.DeviceIP != "")
                    {
                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {

                                if (DevMg.DeviceList[i].DeviceIP[j] == _SWData.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                        // A non-zero slot means the address was found in slot 1 or 2 of some
                        // device.
                        if (index != 0)
                        {
                            result.status = "0";
                            result.message = "接收成功";
                            this.HttpSetAlarmOpenOrCloseEvent(_SWData.OpenAlarmFlag, _SWData.OpenLowAlarmFlag, index);
                        }
                        else
                        {
                            result.status = "1";
                            result.message = "接收失败";
                        }
                    }
                }
                result_Json = ConvertJsonData(result);
            } 
            
            // High range through the listener: same lookup, event arguments and status rules as in
            // OnPost.
            if (URL.Contains("setHighAlarmRange"))
            {
                int index = 0;
                if (request!=null)
                {
                    HighAlarmRange _HighAlarmRange = new HighAlarmRange();

                    try
                    {
                        _HighAlarmRange = (HighAlarmRange)ConvertJsonToObject(request, _HighAlarmRange);

                    }
                    catch
                    { };
                    if (_HighAlarmRange.DeviceIP != "")
                    {
                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (DevMg.DeviceList[i].DeviceIP[j] == _HighAlarmRange.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                    }
                    if (index != 0)
                    {
                        this.HttpSetHighAlarmRangeEvent(_HighAlarmRange.HighAlarmTemp_L, _HighAlarmRange.HighAlarmTemp_H, index);
                        result.status = "0";
                        result.message = "接收成功";
                    }
                    else
                    {
                        result.status = "1";
                        result.message = "接收失败";
                    }
                }

                result_Json = ConvertJsonData(result);
            }

            // Low range through the listener; an empty body leaves the shared Result as it was and
            // serializes it anyway.
            if (URL.Contains("setLowAlarmRange"))
            {
                int index = 0;
                if (request != "")
                {
                    LowAlarmRange _LowAlarmRange = new LowAlarmRange();

                    try
                    {
                        _LowAlarmRange = (LowAlarmRange)ConvertJsonToObject(request, _LowAlarmRange);

                    }
                    catch
                    { };

                    if (_LowAlarmRange.DeviceIP != "")
                    {
                        for (int i = 0; i < DevMg.DeviceList.Count(); i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (DevMg.DeviceList[i].DeviceIP[j] == _LowAlarmRange.DeviceIP)
                                {
                                    index = j;
                                }
                            }
                        }
                    }
                    if (index != 0)
                    {
                        
                        this.HttpSetLowAlarmRangeEvent(_LowAlarmRange.LowAlarmTemp_L, _LowAlarmRange.LowAlarmTemp_H, index);
                        result.status = "0";
                        result.message = "接收成功";
                    }
                    else
                    {
                        result.status = "1";
                        result.message = "接收失败";
                    }
                }

                result_Json = ConvertJsonData(result);
            }


            // Later matching branches overwrite earlier ones, as in OnPost.
            return result_Json;
           
        }
        /// <summary>
        /// 字典转list
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="a">true:键；false:值</param>
        /// <returns></returns>
        public List<string> ConvertDicToList(Dictionary<string,string> dic,bool a)
        {
            // Returns the keys when a is true and the values when it is false, each in the
            // dictionary's enumeration order; an empty dictionary gives an empty list.
            List<string> stringList = new List<string>();
            if (a)
            {
                foreach (string key in dic.Keys)
                {
                    stringList.Add(key);
                }
            }
            else
            {
                foreach (string value in dic.Values)
                {
                    stringList.Add(value);
                }
            }
            return stringList;
        }
       /// <summary>
       /// 将bitmap转换为Base64发送到服务器
       /// </summary>
       /// <param name="bmp">图像</param>
       /// <returns></returns>
        private string BitmapToBase64String(Bitmap bmp)
       {
           // The bitmap is encoded as JPEG in memory, the bytes are copied out and Base64-encoded;
           // every 3 bytes become 4 characters, so a 30,000-byte JPEG yields 40,000 characters.
           string result = "";
           
           using (MemoryStream ms = new MemoryStream())
           {
               bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
               byte[] arr = new byte[ms.Length];
               // Save leaves the stream position at the end, so it is reset before Read, or no
               // bytes would be copied.
               ms.Position = 0;
               ms.Read(arr, 0, (int)ms.Length);
               ms.Close();
               result = Convert.ToBase64String(arr);
           }
           return result;
       }
       /// <summary>
       ///将对象转为json格式字符串
       /// </summary>
       /// <param name="Json"></param>
       /// <returns></returns>
      #region 数据转换
        public string ConvertJsonData(object Json)
        {
            // Newtonsoft serializes public fields and properties with default settings, so null
            // members appear as null in the JSON.
            return JsonConvert.SerializeObject(Json);
        }

        public object ConvertObject(string JsonData)
        {
            // Without a target type, JSON objects come back as JObject and arrays as JArray.
            return JsonConvert.DeserializeObject(JsonData);
        }

        public object ConvertJsonToObject(string JsonData,object obj)
        {
            // Only obj's runtime type is used as the target; obj itself is not filled, and a null
            // obj throws NullReferenceException before deserializing.
            return JsonConvert.DeserializeObject(JsonData,obj.GetType());
        }
        #endregion
        #endregion Server请求
        #endregion POST请求

        #region GET请求服务
        /// <summary>
        /// GET服务
        /// </summary>
        /// <param name="request"></param>
        public override void OnGet(HttpRequest request)
        {
            //所有访问采用GET
            if (request.Method == "GET")
            {
                // The URL's slashes become backslashes and each "\.." sequence is removed, so
                // "/a/../b.html" becomes "\a\b.html" before being appended to ServerRoot.
                string URL = request.URL;
                //字符转化并且去除相对目录
                URL = URL.Replace("/", "\\").Replace("\\..", "");
                //字符中含有 “.” 则为文件
                string extension = Path.GetExtension(URL);
                // A path without an extension is treated as a folder and gets index.html appended:
                // "/docs/" becomes "\docs\index.html", while "/docs" becomes "\docsindex.html".
                string localPath = string.Empty;

                if (extension != "")
                {
                    localPath = this.ServerRoot + URL;
                }
                else
                {
                    localPath = this.ServerRoot + URL + "index.html";
                }

                // Whether the file lies inside the root and whether it exists are both decided in
                // ResponseWithFile, which answers 404 otherwise.
                HttpResponse response = ResponseWithFile(localPath);
                ProcessResponse(request.Handler, response);
            }

        }
        /// <summary>
        /// 枚举目录文件
        /// </summary>
        public override void OnListFiles()
        {
           

        }

        /// <summary>
        /// 读文件，构造HTTP响应
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private HttpResponse ResponseWithFile(string fileName)
        {
            HttpResponse response;
            //检查文件类型
            string extension = Path.GetExtension(fileName);

            //通过文件类型，转换ContentType
            string contentType = base.GetContentType(extension);

            // A path that resolves outside ServerRoot and a missing file both get the same 404
            // page, so the two cases cannot be told apart from outside.
            if (!IsInsideServerRoot(fileName) || !File.Exists(fileName))
            {
                response = new HttpResponse("<html><body><h1>404 - Not Found</h1></body></html>", Encoding.UTF8);
                response.StatusCode = "404";
                response.Content_Type = "text/html";
                response.Server = "ExampleServer";

            }
            else
            {
                // Get a Stream
                response = new HttpResponse(File.ReadAllBytes(fileName), Encoding.UTF8);

                response.StatusCode = "200";
                response.Content_Type = contentType;
                response.Server = "ExampleServer";
            }

            return response;
        }

        /// <summary>
        /// 判断文件是否位于服务根目录内
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsInsideServerRoot(string fileName)
        {
            try
            {
                // The root gets exactly one trailing backslash before normalizing, so "C:\www"
                // does not prefix-match "C:\www2\x"; GetFullPath also resolves any ".." left in
                // fileName, and the comparison ignores case.
                string root = Path.GetFullPath((this.ServerRoot ?? string.Empty).TrimEnd('\\', '/') + "\\");
                string full = Path.GetFullPath(fileName);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath rejects, such as ones with invalid characters, count as
                // outside the root and end in a 404.
                return false;
            }
        }
        #endregion GET服务

        #region 数据结构

        /// <summary>
        /// 报警函数
        /// </summary>
        public class AlarmParam
        {
            public List<AlarmListParam> AlarmList;
            public string infraredimg;
            public string visibleimg;
            public string alarmtime;   //报警时间
        }
        /// <summary>
        /// 报警点列表
        /// </summary>
        public class AlarmListParam
        {
            /// <summary>
            /// The temperature is kept as text while the coordinates are ints.
            /// </summary>
            public string Temp;      //温度
            public int  X;       //坐标横坐标
            public int  Y;       //坐标纵坐标    
        }
        /// <summary>
        /// 黑体框
        /// </summary>
        public class BlackParam
        {
            public int X;            
            public int Y;            
            public int Width;        
            public int Height;       
        }
        /// <summary>
        /// 录像
        /// </summary>
        public class RecordParam
        {
            public int Type;        
            public string FilePath;  
        }
        /// <summary>
        /// 返回结果
        /// </summary>
        public class Result
        {
            /// <summary>
            /// "0" for success and "1" for failure in every branch that sets it; message holds the
            /// matching Chinese text.
            /// </summary>
            public string status;  
            public string message;

        }
        #endregion 数据结构
    }
}
