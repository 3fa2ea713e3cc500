/*
 * Wraps one visible-light network camera driven through the HCNetSDK device library and the
 * PlayCtrl playback library. OpenStream logs in and starts real play: FrameCallBack feeds a
 * playback port, and DrawFun paints temperature overlays on the video window. A 3-second timer
 * reopens the stream whenever realNetDataCount, the counter those callbacks bump, stops changing.
 * GetStream, GetVLStream and GetVLAlarmPic copy the port's current frame as BMP or JPEG into
 * unmanaged buffers and decode it into Bitmaps for live display, output and alarm snapshots.
 * Temperature points arrive through Receive and are mapped into this image by the matrix set
 * through TransformMatrix, so the point conversions return null and DrawFun paints nothing until
 * that matrix is assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using ZENDENO.HttpServerLib;
using System.Threading;
using ZENDENO.Serial;
using Emgu.CV;

namespace ZENDENO.DataActivity
{
  /// <summary>
  /// Instances are driven from two sides: SDK callbacks on native threads (FrameCallBack, DrawFun)
  /// and caller threads reading the frame properties. Shared state is guarded by several separate
  /// lock objects plus the monitor on the instance itself.
  /// </summary>
  public class VLCamera : IVLCamera,ITemprDetecting
  {
      #region /*测温实时数据处理部分*/
      /// <summary>
      /// Mediator through which temperature data is exchanged. It stays null until
      /// AbstraceTemperatureDetectingMediator is assigned, and Send dereferences it without a
      /// check, so Send throws NullReferenceException before that.
      /// </summary>
      ITemprDetectingMediator _ITemperatureDetectingMediator;

      public ITemprDetectingMediator AbstraceTemperatureDetectingMediator
      {
          get { return _ITemperatureDetectingMediator; }
          set { _ITemperatureDetectingMediator = value; }
      }
      /// <summary>
      /// Raised from the connection-check timer when no callback activity was counted. It forwards
      /// to the device's VLRefreshNoSignalUIThread delegate only when both Device and that delegate
      /// are set, and otherwise does nothing.
      /// </summary>
      public void NoSignalEventHandlerEvent()
      {
          if (this.Device != null)
          {
              if (this.Device.VLRefreshNoSignalUIThread != null)
                  this.Device.VLRefreshNoSignalUIThread();
          }
      }
      /// <summary>
      /// 向这个对象发送数据，用来接收显示图像叠加的温度信息数据
      /// </summary>
      /// <param name="VideoType"></param>
      /// <param name="TemperatureDetecting"></param>
      public void Send(VideoType VideoType, TemprDetecting TemperatureDetecting)
      {
          // All routing is left to the mediator and nothing is stored here, so _TD changes only
          // through Receive.
          AbstraceTemperatureDetectingMediator.Send(VideoType, TemperatureDetecting);
      }
      /// <summary>
      /// Latest temperature snapshot: the high-temperature points (TemprPoints), the
      /// low-temperature points (TemprPoints_LT), the area counts and the alarm switches, read by
      /// the drawing and grab methods below.
      /// </summary>
      TemprDetecting _TD;
      /// <summary>
      /// 接收图像叠加温度信息数据
      /// </summary>
      /// <param name="TemperatureDetecting"></param>
      public void Receive(TemprDetecting TemperatureDetecting)
      {
          // The reference is stored as is, with no copy, so later changes the sender makes to the
          // same object show up in the next overlay.
          _TD = TemperatureDetecting;
      } 
      #endregion

      #region/*字段与属性部分*/
      private Device _Device; 
      private CameraPara _CameraPara;//摄像机参数对象
      private int _ImgWidth;		   //图像宽度
      private int _ImgHeight;         //图像高度
      private byte[] _FrameData;      //视频源数据帧
      public Device Device
      {
          get { return _Device; }
          set { _Device = value; }
      }
      public CameraPara CameraPara
      {
          get { return _CameraPara; }
          set { _CameraPara = value; }
      }
      public int ImgWidth
      {
          get { return _ImgWidth; }
          set { _ImgWidth = value; }
      }
      public int ImgHeight
      {
          get { return _ImgHeight; }
          set { _ImgHeight = value; }
      }
      public byte[] FrameData
      {
          get { return _FrameData; }
          set { _FrameData = value; }
      }
      public TemprDetecting TemprDetecting
      {
          get { return _TD; } 
      }
      #endregion

      /// <summary>
      /// The source size comes from StaticVaries rather than from the camera. It fixes BufferSize
      /// and every grab buffer, so these values must match what the playback port delivers.
      /// </summary>
      public VLCamera(CameraPara cameraPara)
      {
          _CameraPara = cameraPara;
          _ImgWidth = StaticVaries.VLSrcWidth;
          _ImgHeight = StaticVaries.VLSrcHeight;
          _DrawObject = new DrawObject(VideoType.VL);
      }

     /// <summary>
     /// 实时图像显示有关的代码
     /// </summary>
      #region /*实时图像显示部分*/

      /// <summary>
      /// BmpFrameData的锁定对象，用来保证Bitmap对象的异步访问
      /// </summary>
      private object _BmpFrameDataObj = new Object();

      /// <summary>
      /// AlarmBmpFrameData的锁定对象，用来保证Bitmap对象的异步访问
      /// </summary>
      private object _AlarmBmpFrameDataObj = new Object();

      /// <summary>
      /// Exposes the lock taken around the _BmpFrameData swap in GetStream, so outside code can
      /// read that bitmap without racing the swap.
      /// </summary>
      public object BmpFrameDataObj
      {
          get { return _BmpFrameDataObj; }
      }
      /// <summary>
      /// Exposes the lock AlarmImgBrush holds while it copies the alarm snapshot.
      /// </summary>
      public object AlarmBmpFrameDataObj
      {
          get { return _AlarmBmpFrameDataObj; }
      }
      /// <summary>
      /// 缓存数据队列
      /// </summary>
      private Queue<Bitmap> _BmpFrameData_list = new Queue<Bitmap>();
      /// <summary>
      /// Independent copy of the latest live frame, rebuilt by GetStream after each successful grab
      /// under BmpFrameDataObj_BK. DrawFun copies from it for the picture box and the face-trace
      /// queue, so those consumers never touch _BmpFrameData itself.
      /// </summary>
      Bitmap _BmpFrameData_BK;
      /// <summary>
      /// 视频显示控件显示的图像拷贝，在实时更新刷新时进行更新
      /// </summary>
      public object _BmpFrameDataObj_BK = new Object();
      public Bitmap BmpFrameData_BK
      {
          get { return _BmpFrameData_BK; }
          set { _BmpFrameData_BK = value; }
      }
      public object BmpFrameDataObj_BK
      {
          get { return _BmpFrameDataObj_BK; }
      }
      /// <summary>
      /// getStreamCount receives realNetDataCount at each real grab. getStreamTime marks when the
      /// last grab started and drives the 30 ms throttle in GetStream.
      /// </summary>
      int getStreamCount = -1;//记录
      DateTime getStreamTime = System.DateTime.Now;
      /// <summary>
      /// 视频源Bitmap图像帧
      /// </summary>
      private Bitmap _BmpFrameData;
      public Bitmap BmpFrameData
      {
          get
          {
              // Takes the instance monitor, the same one Stop locks, so the shared ptrBmp buffer
              // cannot be freed in the middle of a grab made through this path. The empty catch
              // makes sure Monitor.Exit runs even when GetStream throws.
              Monitor.Enter(this); 
              try
              {
                  GetStream();
              }
              catch
              {
              } 
              Monitor.Exit(this);
              // GetStream's return value is ignored and the field is returned. After a failed or
              // throttled grab the caller gets the previous frame, or null before the first
              // success.
              return _BmpFrameData; 
          }
      }
      //用来传递报警抓图
      private Bitmap _AlarmHandlerBmpFrameData;
      public Bitmap AlarmHandlerBmpFrameData
      {
          get { return _AlarmHandlerBmpFrameData; }
      }

      
      /// <summary>
      /// 镜像之后的Bitmap图像帧
      /// </summary>
      private Bitmap _BmpFrameOutputData;
      public Bitmap BmpFrameOutputData
      {
          get
          {
              // Same pattern as BmpFrameData, but through GetVLStream, which has its own 40 ms
              // throttle and buffer and returns a frame carrying the temperature overlay.
              Monitor.Enter(this);
              try
              {
                  GetVLStream();
              }
              catch
              {
              }
              Monitor.Exit(this);
              return _BmpFrameOutputData;

          }
      }
      /// <summary>
      /// 报警抓拍图像
      /// </summary>
      private Bitmap _AlarmBmpFrameData;
      public Bitmap AlarmBmpFrameData
      {
          get
          {
              // There is no throttle here: every read performs a fresh grab and disposes the
              // bitmap returned by the previous read. A caller must copy the result before reading
              // this property again.
              Monitor.Enter(this);
              try
              {
                  GetVLAlarmPic();
              }
              catch
              {
              } 
              Monitor.Exit(this);
              return _AlarmBmpFrameData; 
          }
      }
      /// <summary>
      /// 没有指针绘制的报警图像
      /// </summary>
      private Bitmap _NoCursorAlarmBmpFrameData;
      public Bitmap NoCursorAlarmBmpFrameData
      {
          get { return _NoCursorAlarmBmpFrameData; }
          set
          {
              // Null is ignored, so once set the snapshot can be replaced but never cleared
              // through this setter.
              if (value != null)
              {
                  _NoCursorAlarmBmpFrameData = value;
              }
          }
      }

      TemprPoint[] _VLTemprPoints;

      /// <summary>
      /// 可见光红外图像融合均被
      /// </summary>
      public TemprPoint[] VLTemprPoints
      {
          get { return _VLTemprPoints; }
          set
          {
              // Same null-ignoring rule as NoCursorAlarmBmpFrameData: the array can be replaced
              // but not cleared.
              if (value != null)
              {
                  _VLTemprPoints = value;                  
              }
          }
      }
      /// <summary>
      /// 实时刷新图像的WPF显示画刷对象
      /// </summary>
      ImageBrush _ImgBrush = new ImageBrush();
      public ImageBrush ImgBrush
      {
          get
          {
              // Device must be set: the lock sits outside the try, so a null Device throws out of
              // the getter. Inside, reading BmpFrameData triggers a grab, limited to one per 30
              // ms.
              lock (Device.belrariaObj)
              {
                  try
                  {
                      // The copy gives the converter its own bitmap. When BmpFrameData is null the
                      // constructor throws, the exception is logged, and the brush keeps its
                      // previous ImageSource.
                      Bitmap BmpFrame = new Bitmap(BmpFrameData);
                      if (BmpFrame != null)
                      {
                          _ImgBrush.ImageSource = ImageTool.ToBitmapSource(BmpFrame);                          
                      }
                  }
                  catch (Exception ex)
                  {
                      Console.WriteLine(ex.ToString());
                  }
              }
              return _ImgBrush; 
          }
      }
      /// <summary>
      /// 报警帧图像显示控件画刷
      /// </summary>
      ImageBrush _AlarmImgBrush = new ImageBrush();
      public ImageBrush AlarmImgBrush
      {
          get
          {
              lock (AlarmBmpFrameDataObj)
              {
                  try
                  {
                      // Reading AlarmBmpFrameData captures a new alarm snapshot, so each read of
                      // this brush also grabs a frame. The local copy is taken because the next
                      // read of that property disposes the source bitmap.
                      using (Bitmap BmpFrame = new Bitmap(AlarmBmpFrameData))
                      {
                          if (BmpFrame != null)
                          {
                              _AlarmImgBrush.ImageSource = ImageTool.ToBitmapSource(BmpFrame);
                              BmpFrame.Dispose();
                          }
                      }
                  }

                  catch (Exception ex)
                  {
                      Console.WriteLine(ex.ToString());
                  }
              }
              return _AlarmImgBrush;
          }
      }
      /// <summary>
      /// 可见光到红外图像坐标转换标志
      /// </summary>
      public bool _TransformMatrixflag = false;
      /// <summary>
      /// 是否已经设置了坐标转换矩阵的访问
      /// </summary>
      public bool TransformMatrixflag
      {
          get { return _TransformMatrixflag; }
      }

      IntPtr _Data_24 = IntPtr.Zero;
      public IntPtr Data_24
      {
          get { return _Data_24; }
      }
      /// <summary>
      /// The conversions below read only rows 0 and 1, as an affine map: x' = m00*x + m01*y + m02
      /// and y' = m10*x + m11*y + m12. For example, with rows (2,0,10) and (0,2,20) the point
      /// (100,50) maps to (210,120).
      /// </summary>
      double[,] _TransformMatrix = new double[3, 3];
      /// <summary>
      /// 可见光到红外图像坐标转换矩阵
      /// </summary>
      public double[,] TransformMatrix
      {
          get
          {
              // Returns the live array, not a copy. Writing into it changes the mapping
              // immediately without touching _TransformMatrixflag.
              return _TransformMatrix;
          }
          set
          {
              // The flag is what enables every conversion and DrawFun's overlay. Array.Copy copies
              // nine elements in row-major order, so value must be a two-dimensional double array
              // holding at least nine elements, or Array.Copy throws.
              _TransformMatrixflag = true;
              Array.Copy(value, _TransformMatrix, 9);
          }
      }

      /// <summary>
      /// 红外到可见光图像坐标转换标志
      /// </summary>
      public bool _TransformMatrixflagVLtoIR = false;
      /// <summary>
      /// 是否已经设置了坐标转换矩阵的访问
      /// </summary>
      public bool TransformMatrixflagVLtoIR
      {
          get { return _TransformMatrixflagVLtoIR; }
      }
      double[,] _TransformMatrixVLtoIR = new double[3, 3];


      /// <summary>
      /// 红外到可见光图像坐标转换矩阵
      /// </summary>
      public double[,] TranformMatrixVLtoIR
      {
          get
          {
              return _TransformMatrixVLtoIR;
          }
          set
          {
              // Same copy rule as TransformMatrix, applied to the matrix for the opposite
              // direction.
              _TransformMatrixflagVLtoIR = true;
              Array.Copy(value, _TransformMatrixVLtoIR, 9);
          }
      }
      int getrgb24times = 0;
      /// <summary>
      /// Sets which grab format is tried first: 1 means BMP then JPEG, 2 means JPEG then BMP. A
      /// failure flips it, and GetStream, GetVLStream and GetVLAlarmPic share the flag, so one
      /// method's failure changes the order for the others.
      /// </summary>
      int getPicflag = 1;

      /// <summary>
      /// Unmanaged capture buffer shared by GetStream and GetVLAlarmPic and freed by Stop. It is
      /// allocated on first use with the size computed at that moment and is not reallocated if
      /// ImgWidth or ImgHeight change later.
      /// </summary>
      public IntPtr ptrBmp = IntPtr.Zero;
      /// <summary>
      /// Separate buffer for GetVLStream, so the output grab never overwrites the bytes GetStream
      /// is decoding.
      /// </summary>
      public IntPtr _OutputptrBmp = IntPtr.Zero;
      DateTime _OutputgetStreamTime = System.DateTime.Now;
      int _OutputgetStreamCount = -1;//记录
      byte[] OutputImgData = null;
      /// <summary>
      /// 报警抓拍图像
      /// </summary>
      private IntPtr _ptrAlarmBmp = IntPtr.Zero;      
      public IntPtr ptrAlarmBmp
      {
          get
          {
              // Returns the shared capture buffer, which is IntPtr.Zero before the first grab and
              // after Stop.
              return ptrBmp;
          }
      }
      /// <summary>
      /// 显示用的测温点
      /// </summary>
      TemprPoint[] MeasureTPs = null;
      object MeasureTPsobj = new object();
      bool _IsDrawMouseT = false;
      bool _IsDrawAD = false;
      /// <summary>
      /// _TemprPoint is in the source coordinates that TransformMatrix maps from, and _MouseStr is
      /// the text drawn there. Both are written by the setters below and read by Drawing and
      /// DrawFun.
      /// </summary>
      Point _TemprPoint = new Point(0, 0);
      string _MouseStr = "";

      /// <summary>
      /// 播放Handle
      /// </summary>
      private int _PlayHandle = -1;
      /// <summary>
      /// 播放通道
      /// </summary>
      int _lPort = -1;
      /// <summary>
      /// Holds the result of registering DrawFun in Preview. DrawFun draws the mouse text only
      /// while it is true.
      /// </summary>
      bool _isRegisterDraw = false;

      /// <summary>
      /// These setters are write-only, and the values take effect on the next Drawing or DrawFun
      /// call.
      /// </summary>
      public bool IsDrawMouseT
      {
          set
          {
              _IsDrawMouseT = value;
          }
      }
      public bool IsDrawAD
      {
          set
          {
              _IsDrawAD = value;
          }
      }
      public Point TemprPoint
      {
          set
          {
              _TemprPoint = value;
          }
      }
      public string MouseStr
      {
          set
          {
              _MouseStr = value;
          }
      }
      #endregion

      #region/*实时视频显示相关操作*/
      /// <summary>
      /// 停止实时刷新图像数据流
      /// </summary>
      public void Stop()
      {
          // Frees the shared capture buffer under the same monitor as the grabs that use it.
          // GetStream and GetVLAlarmPic allocate a new one on their next call.
          lock (this)
          {
              if (ptrBmp != System.IntPtr.Zero)
              {
                  System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrBmp);
                  ptrBmp = System.IntPtr.Zero;
              }
          }
          // Stopping the timer ends automatic reconnection, but the SDK session stays open;
          // CloseStream is what logs out.
          if (tmrCheckConnectionStatus != null)
          {
              tmrCheckConnectionStatus.Enabled = false;
          }
      }
      /// <summary>
      /// 停止网络播放
      /// </summary>
      public void CloseStream()
      {
          // The timer is stopped first so that its Elapsed handler, which calls OpenStream, cannot
          // reopen the stream during teardown.
          if (tmrCheckConnectionStatus != null) tmrCheckConnectionStatus.Enabled = false;   
         
          // When nothing is running only the timer is stopped, so Logout is not called for a
          // session that was never opened or is already closed.
          if (!_IsRunning) return;
          MeasureTPs = null;//用来显示测温点
          _IsRunning = false;
          Logout();
          // With _lPort at -1 the data callbacks stop feeding the playback port.
          _lPort = -1;
      }


      /// <summary>
      /// 获得当前显示画面
      /// 注：这个函数只支持P2P对接方式获取实时视频
      /// </summary>
      public void SnapPic()
      {

          // The buffer allows 1.5 bytes per pixel; for example, 1280x960 gives 1,843,200 bytes. It
          // belongs to this call alone and is freed on every path below.
          uint bufferSize = (uint)(_ImgWidth * _ImgHeight * 3 / 2);
          IntPtr ptrBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)bufferSize);
          UInt32 nSize = 0;
          bool nRet = false;
          // This needs a port that the data callback opened. nSize receives the byte count of the
          // JPEG actually written, and only that many bytes are copied out.
          nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, ptrBmp, bufferSize,
                                         ref nSize);
          if (nRet)
          {
              byte[] src = new byte[nSize];
              System.Runtime.InteropServices.Marshal.Copy(ptrBmp, src, 0, src.Length);
              using (MemoryStream srcStream = new MemoryStream(src))
              {
                  try
                  {
                      // The file name carries the time only to the second, so two snaps within the
                      // same second write to the same file.
                      using (Bitmap bmp = (Bitmap)Image.FromStream(srcStream))
                          bmp.Save(string.Format("C:\\TmpPic-{0}.jpg", System.DateTime.Now.ToString("yyyyMMdd HHmmss")));
                  }
                  catch
                  {
                      // A decode or save failure frees the buffer here and returns; the finally
                      // still closes the stream.
                      System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrBmp);
                      return;
                  }
                  finally
                  {
                      srcStream.Close();
                  }
              }
          }
          // Reached after a successful save and also when GetJPEG returned false.
          System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrBmp);
      }
      #endregion

      /// <summary>
      /// 网络输出图像帧的Bitmap对象
      /// </summary>
      Bitmap _BmpNetworkData;
      public Bitmap BmpNetworkData
      {
          get { return _BmpNetworkData; }
      }
      /// <summary>
      /// 网络输出视频帧图中心位置测温结果
      /// </summary>
      float _BmpNetworkTemperature;
      public float BmpNetworkTemperature
      {
          get { return _BmpNetworkTemperature; }
      }
      /// <summary>
      /// Does not grab: it clones the frame left by the last GetStream, so the caller owns its
      /// copy. temperature gets the first high-temperature point; with no frame or no points the
      /// method returns null and leaves temperature untouched.
      /// </summary>
      public Bitmap GetNetworkInfo(ref float temperature)
      {
          if (_BmpFrameData != null && _TD != null && _TD.TemprPoints != null && _TD.TemprPoints.Length != 0)
          {
              temperature = _TD.TemprPoints[0].Temperature;
              return (Bitmap)_BmpFrameData.Clone();
          }
          else
          {
              return null;
          }
      }
      private IDrawObject _DrawObject;
      public IDrawObject DrawObject
      {
          get { return _DrawObject; }
      }

      /// <summary>
      /// Runs on a thread-pool thread every 3 s. If realNetDataCount is unchanged since the
      /// previous tick, no data or draw callback ran in between. For example, 120 then 120 triggers
      /// a reconnect, while 80 then 120 only updates the snapshot.
      /// </summary>
      private void tmrCheckConnectionStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
          if (realNetDataCount == historyNetDataCount)//只要没有更新数据就ping不通
          {
                  NoSignalEventHandlerEvent();
                  // CloseStream already clears _IsRunning. OpenStream returns at once while that
                  // flag is true, so it must be false here for the reconnect to run.
                  if (_IsRunning)
                  {
                      CloseStream();
                      _IsRunning = false;
                  }
                  // Pausing the timer stops further ticks from starting another reconnect while
                  // OpenStream, with its ping and login, is still running. The timer is re-enabled
                  // afterwards whatever OpenStream returned.
                  if (tmrCheckConnectionStatus != null) tmrCheckConnectionStatus.Enabled = false;
                  OpenStream();//如果没有数据，重连
                  if (tmrCheckConnectionStatus != null && !tmrCheckConnectionStatus.Enabled) tmrCheckConnectionStatus.Enabled = true;                 
          } 

          historyNetDataCount = realNetDataCount;
      }
      /// <summary>
      /// 测试网络连接情况
      /// </summary>
      /// <param name="ipAddress"></param>
      private bool TestNetConnection(string ipAddress)
      {
          // Pings with a 64 ms timeout. An exception deriving from SystemException, such as a null
          // or malformed address or a PingException, gives false, and so does any reply other than
          // Success.
          System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
          System.Net.NetworkInformation.PingReply reply = null;
          try
          {
              reply = ping.Send(ipAddress, 64);
          }
          catch (SystemException ex)
          {
              Console.WriteLine(ex.ToString());
              return false;
          }
          return reply != null && reply.Status == System.Net.NetworkInformation.IPStatus.Success;          
      }

      #region/*实时视频数据流连接管理相关操作*/
      /// <summary>
      /// Created on the first OpenStream with a 3000 ms interval and left disabled. The data
      /// callbacks enable it once data arrives, and failed opens enable it to drive retries.
      /// </summary>
      System.Timers.Timer tmrCheckConnectionStatus;
      /// <summary>
      /// Activity counter bumped by FrameCallBack, VLDataCallBackFunc and DrawFun and wrapped back
      /// to 0 near 65535. The timer only checks whether it changed, so the wrap matters only if it
      /// lands exactly on the previous snapshot.
      /// </summary>
      int realNetDataCount = 0;
      int historyNetDataCount = 0;
      Bitmap _VLBmp;
      public Bitmap VLBmp
      {
          get { return _VLBmp; }
          set { _VLBmp = value; }
      }

      private bool _IsRunning;
      public bool IsRunning
      {
          get { return _IsRunning; }
      }
      private IntPtr _VLWndHandle;
      public IntPtr VLWndHandle
      {
          get { return _VLWndHandle; }
          set
          {
              // Used as the SDK play window in Preview, as the user value when DrawFun is
              // registered, and for GetClientRect in DrawFun, so it has to be set before
              // OpenStream.
              if (_VLWndHandle != value) _VLWndHandle = value;
          }
      }
      public int BufferSize
      {
          // A pixel count, not bytes. Grab buffers use BufferSize*4 + 54; for example, 1280x960
          // gives 4,915,254 bytes. The system-header handler passes BufferSize itself as the
          // playback stream buffer size.
          get { return ImgWidth * ImgHeight; }
      }
      /// <summary>
      /// Allocated on the first successful grab with the same size as the capture buffer. GetStream
      /// fills ImgData and VLImgData with identical bytes, and GetVLAlarmPic overwrites ImgData.
      /// </summary>
      private byte[] _ImgData;
      public byte[] ImgData
      {
          get { return _ImgData; }
          set { _ImgData = value; }
      }
      private byte[] _VLImgData;
      public byte[] VLImgData
      {
          get { return _VLImgData; }
          set { _VLImgData = value; }
      }

      /// <summary>
      /// Login handle, where -1 means login failed. The shutter command and the picture
      /// configuration use it, while the PTZ commands use _PlayHandle.
      /// </summary>
      private int _VLHandle;
      /// <summary>
      /// Held in a field so the delegate stays reachable for as long as the SDK may call
      /// FrameCallBack. A delegate known only to native code could otherwise be garbage-collected.
      /// </summary>
      private HCNetSDK.REALDATACALLBACK RealData;
      private bool Login()
      {
          // Pinging first lets an unreachable camera fail quickly without calling into the SDK;
          // OpenStream then falls back to the timer retry.
          if (TestNetConnection(_CameraPara.IpAddr))
          {
              HCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo;
              try
              {
                  // Init runs on every login attempt and is paired with the Cleanup at the end of
                  // Logout. Any exception from the native call counts as failure.
                  if (!HCNetSDK.NET_DVR_Init()) return false;
              }
              catch (Exception)
              {
                  return false;
              }
              DeviceInfo = new HCNetSDK.NET_DVR_DEVICEINFO_V30();
              _VLHandle = HCNetSDK.NET_DVR_Login_V30(_CameraPara.IpAddr, _CameraPara.Port, _CameraPara.UserName, _CameraPara.Password, ref DeviceInfo);
              return _VLHandle != -1;
          }
          else
          {
              return false;
          }
                  
      }

      /// <summary>
      /// Reads the device's channel 1 picture configuration, sets the channel-name and OSD display
      /// flags, and writes it back. Nothing is written if the read fails, the unmanaged buffer is
      /// freed in both cases, and the method does nothing without a valid login handle.
      /// </summary>
      private void SetPictureConfig(bool showChanName, bool showOsd)
      {
          if (_VLHandle >= 0)
          {
              HCNetSDK.NET_DVR_PICCFG_V30 struPicCfg;
              struPicCfg = new HCNetSDK.NET_DVR_PICCFG_V30();
              int size = Marshal.SizeOf(typeof(HCNetSDK.NET_DVR_PICCFG_V30));
              IntPtr ptrStruPicCfg = Marshal.AllocHGlobal(size);
              // The SDK exchanges the structure through a raw pointer, so it is marshalled into an
              // unmanaged block of exactly its marshalled size, and that size is also passed as
              // the buffer length.
              Marshal.StructureToPtr(struPicCfg, ptrStruPicCfg, false);
              uint status = 0;
              bool ret = HCNetSDK.NET_DVR_GetDVRConfig(_VLHandle, HCNetSDK.NET_DVR_GET_PICCFG_V30, 1, ptrStruPicCfg, (uint)size, ref status);
              if (ret)
              {
                  struPicCfg = (HCNetSDK.NET_DVR_PICCFG_V30)Marshal.PtrToStructure(ptrStruPicCfg, typeof(HCNetSDK.NET_DVR_PICCFG_V30));
                  struPicCfg.dwShowChanName = showChanName == true ? (uint)1 : (uint)0;
                  struPicCfg.dwShowOsd = showOsd == true ? (uint)1 : (uint)0;
                  // Position and format fields are set only when the OSD is turned on; otherwise
                  // they keep what the device returned.
                  if (showOsd)
                  {                      
                      struPicCfg.wOSDTopLeftX = 30;
                      struPicCfg.wOSDTopLeftY = 20;
                      struPicCfg.byOSDType = 2;
                      struPicCfg.byDispWeek = 1;
                      struPicCfg.byOSDAttrib = 4;
                  }
                  

                  Marshal.StructureToPtr(struPicCfg, ptrStruPicCfg, false);
                  bool ret1 = HCNetSDK.NET_DVR_SetDVRConfig(_VLHandle, HCNetSDK.NET_DVR_SET_PICCFG_V30, 1, ptrStruPicCfg, (uint)size);
                  if (ret1)
                  {
                      Console.Write("Set Picture Config Success!");
                  }
                  else
                  {
                      Console.Write("Set Picture Config Fail!");
                  }
              }
              Marshal.FreeHGlobal(ptrStruPicCfg);
          }
      }

      /// <summary>
      /// Turns channel name and OSD off, then starts real play with no window and no data callback.
      /// If a play handle already exists it is reused, and the call still reports success.
      /// </summary>
      private bool PreviewEX()
      {
          this.SetPictureConfig(false, false);
          HCNetSDK.NET_DVR_PREVIEWINFO playInfo;
          playInfo = new HCNetSDK.NET_DVR_PREVIEWINFO();
          playInfo.hPlayWnd = IntPtr.Zero;
          playInfo.lChannel = 1;
          playInfo.dwStreamType = 0;
          playInfo.dwLinkMode = 0;
          playInfo.dwDisplayBufNum = 2;
          if (_PlayHandle < 0)
          {
              _PlayHandle = HCNetSDK.NET_DVR_RealPlay_V40(_VLHandle, ref playInfo, null, IntPtr.Zero);
          }
          return _PlayHandle != -1;
      }
      /// <summary>
      /// Called by the SDK on its own thread for every data block. The timer is never null here,
      /// because OpenStream creates it before Preview registers this callback.
      /// </summary>
      private void FrameCallBack(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser)
      {          
          this.realNetDataCount++;
          // Wrap example: at 65534 the increment gives 65535, which is reset to 0.
          if (realNetDataCount >= 65535) realNetDataCount = 0;
          if (!tmrCheckConnectionStatus.Enabled)
          {
              tmrCheckConnectionStatus.Enabled = true;
          }
          // The system header comes first and opens a playback port; stream blocks are fed only
          // once a valid port exists.
          switch (dwDataType)
          {
              case HCNetSDK.NET_DVR_SYSHEAD:
                  // This replaces the port index Preview got from NET_DVR_GetRealPlayerIndex with
                  // a newly allocated one.
                  if (!PlayCtrl.PlayM4_GetPort(ref _lPort))
                  {
                      break;
                  }
                  if (dwBufSize > 0)
                  {
                      //第一次回调的是系统头，将获取的播放库port号赋值给全局port，下次回调数据时即使用此port号播放
                      //设置流播放模式，0-实时流播放，1-文件流播放
                      if (!PlayCtrl.PlayM4_SetStreamOpenMode(_lPort, 0))
                      {
                          break;
                      }

                      //打开流接口
                      if (!PlayCtrl.PlayM4_OpenStream(_lPort, pBuffer, dwBufSize, (uint)BufferSize))
                      {
                          // On open or play failure the port is set to -1, so later blocks are not
                          // fed to it.
                          _lPort = -1;
                          break;
                      }
                      //设置硬解码模式（默认为软件解码模式）:
                      if (!PlayCtrl.PlayM4_SetDisplayBuf(_lPort, 1))
                      {
                      }
                      //启动视频解码
                      if (!PlayCtrl.PlayM4_Play(_lPort, IntPtr.Zero))
                      {
                          _lPort = -1;
                      }
                  }
                  break;


              case HCNetSDK.NET_DVR_STREAMDATA:
              case HCNetSDK.NET_DVR_AUDIOSTREAMDATA:
              case HCNetSDK.NET_DVR_STD_VIDEODATA:
              case HCNetSDK.NET_DVR_STD_AUDIODATA:
                  if ((dwBufSize > 0) && (_lPort != -1))
                  {
                      // The return value is not checked, so a rejected block is dropped;
                      // VLDataCallBackFunc instead retries up to five times.
                      bool re = PlayCtrl.PlayM4_InputData(_lPort, pBuffer, dwBufSize);
                  }
                  break;
          }
          // Any callback, even one for an unhandled data type, marks the stream as running.
          _IsRunning = true;
      }
      /// <summary>
      /// Does nothing and returns false while a stream is already running. Otherwise it logs in and
      /// previews, and on failure leaves the timer enabled so Elapsed retries every 3 s.
      /// </summary>
      public bool OpenStream()
      {
          if (_IsRunning) return false;//如果已经打开视频流，这里并不执行任何操作
          if (tmrCheckConnectionStatus == null)
          {
              tmrCheckConnectionStatus = new System.Timers.Timer(3000);//每3秒检查一下是否获取了图像数据，如果没有获取，则有可能视频没有打开，这个时候重新打开视频流
              tmrCheckConnectionStatus.Elapsed += new System.Timers.ElapsedEventHandler(tmrCheckConnectionStatus_Elapsed);
              tmrCheckConnectionStatus.Enabled = false;
          }
          if (Login())
          {
              if (Preview())
              {
                  _IsRunning = true;
              }
              else
              {
                  // A failed preview or login leaves the timer running, so Elapsed retries
                  // OpenStream every 3 seconds. The login of a failed preview is released first.
                  Logout();
                  tmrCheckConnectionStatus.Enabled = true;//开启连接检查机制
              }
          }
          else
          {
              // A failed login, including a failed ping, also leaves the timer on for a retry.
              tmrCheckConnectionStatus.Enabled = true;//开启连接检查机制
          }
          // FrameCallBack may already have set _IsRunning on its own thread; the return value
          // reflects the flag at this moment.
          return _IsRunning;
      }

      /// <summary>
      /// 命令的实现
      /// </summary>
      /// <param name="dwCmd"></param>
      /// <param name="param"></param>
      /// <returns></returns>
      public object SendCmd(CmdKey dwCmd, params byte[] param)
      {
          // Commands are sent only while a play handle exists; otherwise nothing happens. The
          // return value is always null, and command keys without a case are ignored.
          if (_PlayHandle > -1)
          {
              switch (dwCmd)
              {
                  case CmdKey.Zoom_In: //"ZOOM_IN":变倍调节,变倍调进
                      HCNetSDK.NET_DVR_PTZControl(_PlayHandle, HCNetSDK.ZOOM_IN, 0);
                      break;
                  case CmdKey.Zoom_Out: //"ZOOM_OUT":变倍调节,变倍调出
                      HCNetSDK.NET_DVR_PTZControl(_PlayHandle, HCNetSDK.ZOOM_OUT, 0);
                      break;
                  case CmdKey.Zoom_Stop: //"ZOOM_STOP":停止变倍调节
                      // Stop is the same ZOOM_IN command with 1 in the argument that holds 0 when
                      // zooming starts. FocusStop does the same with FOCUS_FAR.
                      HCNetSDK.NET_DVR_PTZControl(_PlayHandle, HCNetSDK.ZOOM_IN, 1);
                      break;

                  case CmdKey.FocusFar:
                      HCNetSDK.NET_DVR_PTZControl(_PlayHandle, HCNetSDK.FOCUS_FAR, 0);
                      break;
                  case CmdKey.FocusNear:
                      HCNetSDK.NET_DVR_PTZControl(_PlayHandle, HCNetSDK.FOCUS_NEAR, 0);
                      break;
                  case CmdKey.FocusStop:
                      HCNetSDK.NET_DVR_PTZControl(_PlayHandle, HCNetSDK.FOCUS_FAR, 1);
                      break;
                  case CmdKey.FocusAuto:
                      HCNetSDK.NET_DVR_ControlAutoFocus(_PlayHandle);
                      break;
                  case CmdKey.Shutter:
                      // Unlike the other commands, this one uses the login handle.
                      HCNetSDK.NET_DVR_ShutterCompensation(_VLHandle);
                      break;
                  case CmdKey.Palette:
                      break;
                  case CmdKey.TILT_UP:
                      // The direction commands pass param[0] and the constant 7 to the SDK. param
                      // must hold at least one byte, or indexing throws IndexOutOfRangeException.
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.TILT_UP, param[0], 7);
                      break;
                  case CmdKey.TILT_DOWN:
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.TILT_DOWN, param[0], 7);
                      break;
                  case CmdKey.PAN_LEFT:
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.PAN_LEFT, param[0], 7);
                      break;
                  case CmdKey.PAN_RIGHT:
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.PAN_RIGHT, param[0], 7);
                      break;
                  case CmdKey.UP_LEFT: //"UP_LEFT":云台以SS的速度上左移动
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.UP_LEFT, param[0], 7);
                      break;
                  case CmdKey.UP_RIGHT: //"UP_RIGHT":云台以SS的速度上右移动
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.UP_RIGHT, param[0], 7);
                      break;
                  case CmdKey.DOWN_LEFT: //"DOWN_LEFT":云台以SS的速度下左移动
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.DOWN_LEFT, param[0], 7);
                      break;
                  case CmdKey.DOWN_RIGHT: //"DOWN_RIGHT":云台以SS的速度下右移动
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.DOWN_RIGHT, param[0], 7);
                      break;
                  case CmdKey.STOP:
                      // STOP reuses the PAN_LEFT command with the caller's byte.
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.PAN_LEFT, param[0], 7);
                      break;
                  case CmdKey.CLE_PRESET:
                      // Preset numbers come from a single byte, so only 0 to 255 can be addressed;
                      // the byte is turned into a uint through its decimal string.
                      HCNetSDK.NET_DVR_PTZPreset(_PlayHandle, HCNetSDK.CLE_PRESET, Convert.ToUInt32(param[0].ToString()));
                      break;
                  case CmdKey.SET_PRESET:
                      HCNetSDK.NET_DVR_PTZPreset(_PlayHandle, HCNetSDK.SET_PRESET, Convert.ToUInt32(param[0].ToString()));
                      break;          
                  case CmdKey.GOTO_PRESET:
                      HCNetSDK.NET_DVR_PTZPreset(_PlayHandle, HCNetSDK.GOTO_PRESET, Convert.ToUInt32(param[0].ToString()));
                      break;
                  case CmdKey.WIPER_PWRON:
                      HCNetSDK.NET_DVR_PTZControlWithSpeed(_PlayHandle, HCNetSDK.WIPER_PWRON, Convert.ToUInt32(param[0].ToString()), 7);
                      break;                  
              }
          }
          return null;
      }


      /// <summary>
      /// Starts real play in VLWndHandle with one display buffer and FrameCallBack as the data
      /// callback, then registers DrawFun to paint overlays on that window.
      /// </summary>
      private bool Preview()
      {
          HCNetSDK.NET_DVR_PREVIEWINFO playInfo;
          playInfo = new HCNetSDK.NET_DVR_PREVIEWINFO();
          playInfo.hPlayWnd = VLWndHandle;
          playInfo.lChannel = 1;
          playInfo.dwStreamType = 0;
          playInfo.dwLinkMode = 0;
          playInfo.dwDisplayBufNum = 1;

          RealData = new HCNetSDK.REALDATACALLBACK(FrameCallBack);

          _PlayHandle = HCNetSDK.NET_DVR_RealPlay_V40(_VLHandle, ref playInfo, RealData, IntPtr.Zero);
          if (_PlayHandle != -1)
          {
              //获取播放库_lPort号，用于播放库解码及显示等相关操作
              _lPort = HCNetSDK.NET_DVR_GetRealPlayerIndex(_PlayHandle);

              HCNetSDK.DRAWFUN drawFunc = new HCNetSDK.DRAWFUN(DrawFun);
              
              // The GCHandle keeps the draw delegate alive while the SDK holds a pointer to it.
              GCHandle drawFuncHandle = GCHandle.Alloc(drawFunc);
              // The window handle is passed as the user value that comes back as dwUser in
              // DrawFun.
              _isRegisterDraw = HCNetSDK.NET_DVR_RigisterDrawFun(_PlayHandle, drawFunc, (uint)VLWndHandle);

          }

          return _PlayHandle != -1;
      }

      /// <summary>
      /// An alternative data callback to FrameCallBack. The counter is post-incremented, so the old
      /// value is compared. Every non-header block, of any type, is fed with up to five attempts
      /// and a 2 ms sleep after each failure, so a block waits about 10 ms at most.
      /// </summary>
      private void VLDataCallBackFunc(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser)
      {
          if (realNetDataCount++ >= 65535)
          {
              realNetDataCount = 0;
          }
          if (!tmrCheckConnectionStatus.Enabled)
          {
              tmrCheckConnectionStatus.Enabled = true;
          }
          switch (dwDataType)
          {
              case HCNetSDK.NET_DVR_SYSHEAD:
                  if (dwBufSize > 0)
                  {
                      //第一次回调的是系统头，将获取的播放库port号赋值给全局port，下次回调数据时即使用此port号播放
                      //获取流播放端口
                      if (!PlayCtrl.PlayM4_GetPort(ref _lPort))
                      {
                          break;
                      }
                      //设置流播放模式，0-实时流播放，1-文件流播放
                      if (!PlayCtrl.PlayM4_SetStreamOpenMode(_lPort, 0))
                      {
                          break;
                      }

                      //打开流接口
                      if (!PlayCtrl.PlayM4_OpenStream(_lPort, pBuffer, dwBufSize, (uint)(_ImgWidth * _ImgHeight)))
                      {
                          // Here a failed open keeps the port number instead of resetting it to
                          // -1.
                          break;
                      }
                      //设置硬解码模式（默认为软件解码模式）:
                      if (!PlayCtrl.PlayM4_SetDisplayBuf(_lPort, 1))
                      {
                      }
                      //启动视频解码
                      if (!PlayCtrl.PlayM4_Play(_lPort, IntPtr.Zero))
                      {
                          break;
                      }
                  }
                  break;

              case HCNetSDK.NET_DVR_STREAMDATA:
                  if ((dwBufSize > 0) && (_lPort != -1))
                  {
                      //控制输入视频数据流
                      for (int i = 0; i < 5; i++)
                      {
                          if (!PlayCtrl.PlayM4_InputData(_lPort, pBuffer, dwBufSize))
                          {
                              Thread.Sleep(2);
                          }
                          else break;
                      }
                  }
                  break;
              default:                  
                  if (dwBufSize > 0 && _lPort != -1)
                  {
                      //控制输入视频数据流
                      for (int i = 0; i < 5; i++)
                      {
                          if (!PlayCtrl.PlayM4_InputData(_lPort, pBuffer, dwBufSize))
                          {
                              Thread.Sleep(2);
                          }
                          else break;
                      }
                  }
                  break;
          }
          _IsRunning = true;
      }
      /// <summary>
      /// Releases the playback side first (stop, close stream, free port), then the network side
      /// (stop real play, log out), and finally the SDK itself. The stored handles are passed as
      /// they are, even when they are -1.
      /// </summary>
      private void Logout()
      {
          PlayCtrl.PlayM4_Stop(_lPort);
          PlayCtrl.PlayM4_CloseStream(_lPort);
          PlayCtrl.PlayM4_FreePort(_lPort);
          HCNetSDK.NET_DVR_StopRealPlay(_PlayHandle);
          HCNetSDK.NET_DVR_Logout_V30(_VLHandle);
          HCNetSDK.NET_DVR_Cleanup();
      }
      #endregion

      #region /*红外到可见光图像中的坐标转换*/
      /// <summary>
      /// Returns null when there is no input or no matrix has been set. Each point keeps its values
      /// and colors, while its position is mapped by TransformMatrix, clamped to 0..1280 and
      /// 0..960, and rescaled to VLShowWidth by VLShowHeight.
      /// </summary>
      public TemprPoint[] GetTransformVLCoordinate(TemprPoint[] srcTPs)
      {
          if (srcTPs == null || !_TransformMatrixflag)
          {
              return null;
          }
          lock (MeasureTPsobj)
          {
              MeasureTPs = new TemprPoint[srcTPs.Length];
              for (int i = 0; i < srcTPs.Length; i++)
              {
                  MeasureTPs[i].ADValue = srcTPs[i].ADValue;
                  MeasureTPs[i].Temperature = srcTPs[i].Temperature;
                  double x = _TransformMatrix[0, 0] * srcTPs[i].Pt.X + _TransformMatrix[0, 1] * srcTPs[i].Pt.Y + _TransformMatrix[0, 2];
                  double y = _TransformMatrix[1, 0] * srcTPs[i].Pt.X + _TransformMatrix[1, 1] * srcTPs[i].Pt.Y + _TransformMatrix[1, 2];
                  // Example: with rows (0.5,0,100) and (0,0.5,50), the point (320,240) maps to
                  // (260,170), and on a 640x480 display it becomes (130,85). A mapped x of -15
                  // clamps to 0, and one of 1500 clamps to 1280, which is the full display width.
                  if (x < 0) x = 0;
                  if (y < 0) y = 0;
                  if (x > 1280) x = 1280;
                  if (y > 960) y = 960;
                  // The int cast truncates toward zero, so 130.9 becomes 130.
                  MeasureTPs[i].Pt.X = (int)(x * StaticVaries.VLShowWidth / 1280);
                  MeasureTPs[i].Pt.Y = (int)(y * StaticVaries.VLShowHeight / 960);
                  MeasureTPs[i].TemperatureColor = srcTPs[i].TemperatureColor;
                  MeasureTPs[i].CrossColor = srcTPs[i].CrossColor;
                  MeasureTPs[i].FontColor = srcTPs[i].FontColor;
              }
          }
          return MeasureTPs;
      }

      #endregion

      #region /*可见光视频帧数据的获取及更新*/
      bool _IsFullScreen = false;
      public bool IsFullScreen
      {
          get { return _IsFullScreen; }
          set { _IsFullScreen = value; }
      }
      int _DrawWidth = 0;
      public int DrawWidth
      {
          get { return _DrawWidth; }
          set { _DrawWidth = value; }
      }
      int _DrawHeight = 0;
      public int DrawHeight
      {
          get { return _DrawHeight; }
          set { _DrawHeight = value; }
      }
      /// <summary>
      /// Concatenates the two sets into one new array: srcTPs1 first, then srcTPs2 offset by its
      /// length, each point converted as in the single-array overload. One null input is skipped,
      /// and null comes back only when both are null or the matrix is unset. Example: 3 points and
      /// 2 points give 5, with the second set at indices 3 and 4.
      /// </summary>
      private TemprPoint[] GetTransformVLCoordinate(TemprPoint[] srcTPs1, TemprPoint[] srcTPs2)
      {
          if ((srcTPs1 == null && srcTPs2 == null) || !_TransformMatrixflag) return null;
          int Num = 0;
          if (srcTPs1 != null) Num += srcTPs1.Length;
          if (srcTPs2 != null) Num += srcTPs2.Length;
          lock (MeasureTPsobj)
          {
              MeasureTPs = new TemprPoint[Num];
              int lastCount = 0;
              if (srcTPs1 != null)
              {
                  for (int i = 0; i < srcTPs1.Length; i++)
                  {
                      MeasureTPs[i].ADValue = srcTPs1[i].ADValue;
                      MeasureTPs[i].Temperature = srcTPs1[i].Temperature;
                      double x = _TransformMatrix[0, 0] * srcTPs1[i].Pt.X + _TransformMatrix[0, 1] * srcTPs1[i].Pt.Y + _TransformMatrix[0, 2];
                      double y = _TransformMatrix[1, 0] * srcTPs1[i].Pt.X + _TransformMatrix[1, 1] * srcTPs1[i].Pt.Y + _TransformMatrix[1, 2];
                      if (x < 0) x = 0;
                      if (y < 0) y = 0;
                      if (x > 1280) x = 1280;
                      if (y > 960) y = 960;
                      MeasureTPs[i].Pt.X = (int)(x * StaticVaries.VLShowWidth / 1280);
                      MeasureTPs[i].Pt.Y = (int)(y * StaticVaries.VLShowHeight / 960);
                      MeasureTPs[i].TemperatureColor = srcTPs1[i].TemperatureColor;
                      MeasureTPs[i].CrossColor = srcTPs1[i].CrossColor;
                      MeasureTPs[i].FontColor = srcTPs1[i].FontColor;
                  }
                  lastCount = srcTPs1.Length;
              }
              if (srcTPs2 != null)
              {
                  for (int i = 0; i < srcTPs2.Length; i++)
                  {
                      MeasureTPs[i + lastCount].ADValue = srcTPs2[i].ADValue;
                      MeasureTPs[i + lastCount].Temperature = srcTPs2[i].Temperature;
                      double x = _TransformMatrix[0, 0] * srcTPs2[i].Pt.X + _TransformMatrix[0, 1] * srcTPs2[i].Pt.Y + _TransformMatrix[0, 2];
                      double y = _TransformMatrix[1, 0] * srcTPs2[i].Pt.X + _TransformMatrix[1, 1] * srcTPs2[i].Pt.Y + _TransformMatrix[1, 2];
                      if (x < 0) x = 0;
                      if (y < 0) y = 0;
                      if (x > 1280) x = 1280;
                      if (y > 960) y = 960;
                      MeasureTPs[i + lastCount].Pt.X = (int)(x * StaticVaries.VLShowWidth / 1280);
                      MeasureTPs[i + lastCount].Pt.Y = (int)(y * StaticVaries.VLShowHeight / 960);
                      MeasureTPs[i + lastCount].TemperatureColor = srcTPs2[i].TemperatureColor;
                      MeasureTPs[i + lastCount].CrossColor = srcTPs2[i].CrossColor;
                      MeasureTPs[i + lastCount].FontColor = srcTPs2[i].FontColor;
                  }
              }
          }
          return MeasureTPs;
      }
      /// <summary>
      /// Paints onto _BmpFrameData in place without grabbing: first the merged temperature points,
      /// then the mouse text when enabled. Every exception is swallowed.
      /// </summary>
      public void Drawing()
      {
          if (_DrawObject != null && _BmpFrameData != null)
          {
              try
              {
                  if (_TD != null && _TD.TemprPoints != null)
                  {
                      _DrawObject.Drawing(_BmpFrameData, GetTransformVLCoordinate(_TD.TemprPoints, _TD.TemprPoints_LT));
                  }
                  if (_IsDrawMouseT && _MouseStr != "")
                  {
                      // The mouse point goes through the matrix and an int cast only, with no
                      // clamping or rescaling to the display size.
                      Point vlPoint = new Point((int)(_TransformMatrix[0, 0] * _TemprPoint.X + _TransformMatrix[0, 1] * _TemprPoint.Y + _TransformMatrix[0, 2]),
                          (int)(_TransformMatrix[1, 0] * _TemprPoint.X + _TransformMatrix[1, 1] * _TemprPoint.Y + _TransformMatrix[1, 2]));
                      _DrawObject.Drawing(_BmpFrameData, _MouseStr, vlPoint);
                  }
              }
              catch { }
          }
      }
      /// <summary>
      /// Paints the same point overlay onto a caller-supplied bitmap, without the mouse text.
      /// Without a matrix the conversion yields null, and that null is passed on to DrawObject.
      /// </summary>
      public void Drawing(Bitmap bitmap)
      {
          if (_DrawObject != null && bitmap != null)
          {
              try
              {
                  if (_TD != null && _TD.TemprPoints != null)
                  {
                      _DrawObject.Drawing(bitmap, GetTransformVLCoordinate(_TD.TemprPoints, _TD.TemprPoints_LT));
                  }
              }
              catch { }
          }
      }
      
      /// <summary>
      /// Draw callback that the SDK invokes with the video window's device context. It counts as
      /// activity for the reconnect timer but paints nothing until a matrix has been set.
      /// </summary>
      public void DrawFun(int lRealHandle, IntPtr hDc, uint dwUser)
      {
          if (!_IsRunning)
              return;
          if (realNetDataCount++ >= 65535)
          {
              realNetDataCount = 0;
          }
          if (!TransformMatrixflag) return;//用于判断是否需要追踪可见光红外的坐标转换矩阵            
          System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHdc(hDc);
          try
          {
              if (!_IsFullScreen)
              {
                  // The window size is measured once and cached. In full screen it is not
                  // measured, and the DrawWidth and DrawHeight last set from outside are used.
                  if (_DrawWidth == 0 || _DrawHeight == 0)
                  {
                      ImageTool.RECT rc = new ImageTool.RECT();
                      ImageTool.GetClientRect(_VLWndHandle, out rc);
                      _DrawWidth = (int)(rc.Right - rc.Left);
                      _DrawHeight = (int)(rc.Bottom - rc.Top);
                  }
              }
          }
          catch (SystemException ex)
          {
              Console.WriteLine(ex.ToString());
          }
          try
          {
              if (_IsRunning && _TD != null && _TD.TemprPoints != null)
              {
                  bool flag = false;
                  // The flag is raised only when alarming is on and the first point is flagged;
                  // then up to min(_HighTemprAreaNum, 3) points are drawn, otherwise only the
                  // first. Example: 5 points with an area count of 4 draw 3 when alarming and 1
                  // when not.
                  if (_TD.IsOpenAlarm) if (_TD.TemprPoints[0].AlarmFlag > 0) flag = true;
                  int Num = 1;
                  if (flag) Num = Math.Min(this._TD._HighTemprAreaNum, 3);
                  if (_IsRunning && _TD.TemprPoints.Length != 0)
                  {
                      for (int i = 0; i < _TD.TemprPoints.Length && i < Num; i++)
                      {
                          string strd = string.Format("{0}℃", _TD.TemprPoints[i].Temperature.ToString("0.0"));
                          int x0 = _TD.TemprPoints[i].Pt.X;
                          int y0 = _TD.TemprPoints[i].Pt.Y;
                          float x1 = (float)(_TransformMatrix[0, 0] * x0 + _TransformMatrix[0, 1] * y0 + _TransformMatrix[0, 2]);
                          float y1 = (float)(_TransformMatrix[1, 0] * x0 + _TransformMatrix[1, 1] * y0 + _TransformMatrix[1, 2]);
                          // Points mapped outside 0..1280 by 0..960 are skipped, and points inside
                          // are scaled to the window. For example, (640,480) in an 800x600 window
                          // lands at (400,300).
                          if (x1 < 0 || y1 < 0 || x1 > 1280 || y1 > 960) continue;
                          x1 = x1 * _DrawWidth / 1280;
                          y1 = y1 * _DrawHeight / 960;
                          if(flag) ImageTool.DrawTemprInfoAndCursor(graphics, ImageTool.BrushB, ImageTool.BrushW, ImageTool.PenVLB, ImageTool.Font14, strd, x1, y1, 16, _DrawWidth, _DrawHeight, true);
                          else ImageTool.DrawTemprInfoAndCursor(graphics, ImageTool.BrushB, ImageTool.BrushW, ImageTool.PenVLB, ImageTool.Font14, strd, x1, y1, 16, _DrawWidth, _DrawHeight, true);
                      }
                  }
              }
          }
          catch (Exception ex)
          {
              Console.WriteLine(ex.ToString());
          }
          try
          {
              // Low-temperature points are drawn only while IsOpenAlarm_LT is on, with the same
              // count rule using _LowTemprAreaNum. Flagged points use the BrushCY and PenVLCY set,
              // and the rest use BrushG and PenVLG.
              if (_IsRunning && _TD != null && _TD.IsOpenAlarm_LT && _TD.TemprPoints_LT != null)
              {
                  bool flag = false;
                  if (_TD.IsOpenAlarm_LT) if (_TD.TemprPoints_LT[0].AlarmFlag > 0) flag = true;
                  int Num = 1;
                  if (flag) Num = Math.Min(this._TD._LowTemprAreaNum, 3);
                  if (_IsRunning && _TD.TemprPoints_LT.Length != 0)
                  {
                      for (int i = 0; i < _TD.TemprPoints_LT.Length && i < Num; i++)
                      {
                          string strd = string.Format("{0}℃", _TD.TemprPoints_LT[i].Temperature.ToString("0.0"));
                          float x0 = _TD.TemprPoints_LT[i].Pt.X;
                          float y0 = _TD.TemprPoints_LT[i].Pt.Y;
                          float x1 = (float)(_TransformMatrix[0, 0] * x0 + _TransformMatrix[0, 1] * y0 + _TransformMatrix[0, 2]);
                          float y1 = (float)(_TransformMatrix[1, 0] * x0 + _TransformMatrix[1, 1] * y0 + _TransformMatrix[1, 2]);
                          x1 = x1 * _DrawWidth / 1280;
                          y1 = y1 * _DrawHeight / 960;
                          if (x1 < 0 || y1 < 0 || x1 > 1280 || y1 > 960) continue;
                          if (flag) ImageTool.DrawTemprInfoAndCursor(graphics, ImageTool.BrushCY, ImageTool.BrushW, ImageTool.PenVLCY, ImageTool.Font14, strd, x1, y1, 16, _DrawWidth, _DrawHeight, true);
                          else ImageTool.DrawTemprInfoAndCursor(graphics, ImageTool.BrushG, ImageTool.BrushW, ImageTool.PenVLG, ImageTool.Font14, strd, x1, y1, 16, _DrawWidth, _DrawHeight, true);
                      }
                  }
              }
          }
          catch (Exception ex)
          {
              Console.WriteLine(ex.ToString());
          }
          try
          {
              // The mouse text is drawn only when DrawFun registration succeeded and the point has
              // positive coordinates. A mapped position inside the bounds is scaled to the window,
              // while one outside is drawn unscaled.
              if (_isRegisterDraw && _IsDrawMouseT && _MouseStr != "")
              {
                  string strd = _MouseStr;
                  float x0 = _TemprPoint.X;
                  float y0 = _TemprPoint.Y;
                  if (x0 > 0 && y0 > 0)
                  {
                      double x1 = _TransformMatrix[0, 0] * x0 + _TransformMatrix[0, 1] * y0 + _TransformMatrix[0, 2];
                      double y1 = _TransformMatrix[1, 0] * x0 + _TransformMatrix[1, 1] * y0 + _TransformMatrix[1, 2];
                      if (x1 >= 0 && y1 >= 0 && x1 <= 1280 && y1 <= 960)
                      {
                          x1 = x1 * _DrawWidth / 1280;
                          y1 = y1 * _DrawHeight / 960;
                      }
                      ImageTool.DrawTemprInfoAndCursor(graphics, ImageTool.BrushWF, ImageTool.BrushBL, ImageTool.PenW, ImageTool.Font12, strd, (float)x1, (float)y1, ImageTool.CursorW, _DrawWidth, _DrawHeight, true);
                  }
              }
          }
          catch (Exception ex)
          {
              Console.WriteLine(ex.ToString());
          }         
          graphics.Dispose();
          // && binds tighter than ||, so this reads: the picture box is open, or face tracking is
          // active during an alarm. The second half needs Device to be set.
          if (_Device != null && _Device.VLPictureBoxOpenFlag || Device._AlarmHandler.IsAlarming && Device._IsStartFace && Device._IsStartFaceTrack && Device._AlarmHandler.EnterTraceFaceListFlag)
          {
              // Reading BmpFrameData runs GetStream, at most once per 30 ms, which refreshes
              // _BmpFrameData_BK for the copies below.
              Bitmap btp = BmpFrameData;
              try
              {
                  // While the picture box is open it gets a fresh copy on every draw callback.
                  if (_Device.VLPictureBox != null && _Device.VLPictureBoxOpenFlag) _Device.VLPictureBox.Image = new Bitmap(_BmpFrameData_BK);
              }
              catch (SystemException ex)
              {
                  System.Console.WriteLine(ex.ToString());
              }
              
              if (Device._AlarmHandler.IsAlarming && Device._IsStartFace && Device._IsStartFaceTrack && Device._AlarmHandler.EnterTraceFaceListFlag)
              {
                  if (_BmpFrameData_BK != null)
                  {
                      lock (BmpFrameDataObj_BK)
                      {
                          // The copy is made under BmpFrameDataObj_BK so that GetStream cannot
                          // replace the backup in the middle of the copy; the queue receives that
                          // copy.
                          Bitmap traceBmp = new Bitmap(_BmpFrameData_BK);
                          try
                          {
                              if (traceBmp != null)
                              {
                                  Device._AlarmHandler.EnterVLTraceDataQueue(traceBmp);
                              }
                          }
                          catch (SystemException ex)
                          {
                              System.Console.WriteLine(ex.ToString());
                          }
                      }
                  }
              }              
          }
      }

      #endregion
      /// <summary>
        /// 获取视频流_用于获取可见光视频图像组件“VLImgVLCamera”，实时刷新显示
        /// </summary>
        /// <returns></returns>
        /// 
        /// 
      public Bitmap GetStream()
      {
          TimeSpan ts = DateTime.Now - getStreamTime;
          // Throttle: a call within 30 ms of the last grab returns the cached frame. With the last
          // grab at t, a call at t+20 ms reuses it and one at t+35 ms grabs. A zero or negative
          // interval, from the same clock tick or a clock change, grabs anyway.
          if (ts.TotalMilliseconds <= 30 && ts.TotalMilliseconds > 0)
          {
              return _BmpFrameData;
          }
          if (!_IsRunning)return null;
          // The time is stamped before the grab, so a failed grab also blocks new grabs for the
          // next 30 ms.
          getStreamTime = System.DateTime.Now;
          getStreamCount = realNetDataCount; 
          
          uint bufferSize = (uint)(BufferSize * 4 + 54);
          if (ptrBmp == System.IntPtr.Zero)
          {
              ptrBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)bufferSize);
          }
          UInt32 nSize = 0;
          bool nRet = false;
          switch (getPicflag)
          {
              case 1:
                  // Example: a BMP failure switches getPicflag to 2 and tries JPEG at once. Later
                  // calls then start with JPEG until a JPEG grab fails.
                  nRet = PlayCtrl.PlayM4_GetBMP(_lPort, ptrBmp, bufferSize,
                                                ref nSize);
                  if (!nRet)
                  {
                      getPicflag = 2;
                      nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, ptrBmp, bufferSize,
                                                     ref nSize);
                  }
                  break;
              case 2:
                  nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, ptrBmp, bufferSize,
                                         ref nSize);
                  if (!nRet)
                  {
                      getPicflag = 1;
                      nRet = PlayCtrl.PlayM4_GetBMP(_lPort, ptrBmp, bufferSize,
                                                    ref nSize);
                  }
                  break;
          }          
          if (nRet)
          {
              if (ImgData == null)
              {
                  ImgData = new byte[ImgWidth * ImgHeight * 4 + 54];
              }
              if (VLImgData == null)
              {
                  VLImgData = new byte[ImgWidth * ImgHeight * 4 + 54];
              }
              MemoryStream srcStream = null;
              try
              {
                  // The whole buffer length is copied, not just nSize. Image.FromStream reads the
                  // format from the data, so the same code handles BMP and JPEG.
                  System.Runtime.InteropServices.Marshal.Copy(ptrBmp, ImgData, 0, ImgData.Length);
                  System.Runtime.InteropServices.Marshal.Copy(ptrBmp, VLImgData, 0, VLImgData.Length);
                  using (srcStream = new MemoryStream(ImgData))
                  {
                      Bitmap bmp = (Bitmap)Image.FromStream(srcStream);   

                      lock (BmpFrameDataObj)
                      {

                          try
                          {
                              // The previous bitmap is replaced here, not disposed, so readers
                              // that still hold it keep their reference.
                              _BmpFrameData = bmp;                              
                          }
                          catch(Exception ex)
                          {
                              Console.WriteLine(ex.ToString());
                          }
                         
                      }
                      if (_BmpFrameData != null)
                      {
                          lock (BmpFrameDataObj_BK)
                          {
                              try
                              {
                                  // The backup is a new Bitmap copy, so users of _BmpFrameData_BK
                                  // are independent of later swaps of _BmpFrameData.
                                  if( _BmpFrameData != null ) _BmpFrameData_BK = new Bitmap(_BmpFrameData);
                              }
                              catch (Exception ex)
                              {
                                  Console.WriteLine(ex.ToString());
                              }
                          }
                      }                      
                      srcStream.Close();
                      srcStream.Dispose();
                  }
              }
              catch (Exception ex)
              {
                  Console.WriteLine(ex.ToString());
              }
              finally
              {
              }
          }
          else return null;
          DeleteObject(ptrBmp);
          return _BmpFrameData;
      }
      /// <summary>
      /// 获取镜像视频帧图像数据
      /// 用于视频服务器终端视频上墙
      /// </summary>
      /// <returns></returns>
      public Bitmap GetVLStream()
      {
          TimeSpan ts = DateTime.Now - _OutputgetStreamTime;
          if (ts.TotalMilliseconds <= 40 && ts.TotalMilliseconds > 0)
          {
              return _BmpFrameOutputData;
          }
          if (!_IsRunning) return null;
          _OutputgetStreamTime = System.DateTime.Now;
          _OutputgetStreamCount = realNetDataCount;
          uint bufferSize = (uint)(BufferSize * 4 + 54);
          if (_OutputptrBmp == System.IntPtr.Zero)
          {
              _OutputptrBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)bufferSize);
          }
          UInt32 nSize = 0;
          bool nRet = false;
          switch (getPicflag)
          {
              case 1:
                  nRet = PlayCtrl.PlayM4_GetBMP(_lPort, _OutputptrBmp, bufferSize,
                                           ref nSize);
                  if (!nRet)
                  {
                      uint pp = PlayCtrl.PlayM4_GetLastError(_lPort);
                      getPicflag = 2;
                      nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, _OutputptrBmp, bufferSize,
                                                     ref nSize);
                  }
                  break;
              case 2:
                  nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, _OutputptrBmp, bufferSize,
                                                 ref nSize);
                  if (!nRet)
                  {
                      uint pp = PlayCtrl.PlayM4_GetLastError(_lPort);
                      getPicflag = 1;
                      nRet = PlayCtrl.PlayM4_GetBMP(_lPort, _OutputptrBmp, bufferSize,
                                                    ref nSize);
                  }
                  break;
          }          
          if (nRet)
          {
              if (OutputImgData == null)
              {
                  OutputImgData = new byte[ImgWidth * ImgHeight * 4 + 54];
              }
              try
              {
                  System.Runtime.InteropServices.Marshal.Copy(_OutputptrBmp, OutputImgData, 0, OutputImgData.Length);
                  using (MemoryStream srcStream = new MemoryStream(OutputImgData))
                  {
                      Bitmap bmp = (Bitmap)Image.FromStream(srcStream);
                      lock (BmpFrameDataObj_BK)
                      {
                          try
                          {
                              _BmpFrameOutputData = bmp;
                              // The overlay is painted only when a snapshot exists and the matrix
                              // is set. It runs under BmpFrameDataObj_BK, the lock GetStream uses
                              // for the backup copy.
                              if (_BmpFrameOutputData != null && _TD != null && TransformMatrixflag) _DrawObject.Drawing(_BmpFrameOutputData, GetTransformVLCoordinate(_TD.TemprPoints, _TD.TemprPoints_LT));
                          }
                          catch (Exception ex)
                          {

                              Console.WriteLine(ex.ToString());
                          }

                      }
                      srcStream.Close();
                      srcStream.Dispose();
                  }
              }

              catch (Exception ex)
              {
                  Console.WriteLine(ex.ToString());
              }
              finally
              {
              }
          }
          else return null;
          DeleteObject(ptrBmp);
          
          return _BmpFrameOutputData;
      }
      /// <summary>
      /// 从视频服务器_获取报警抓拍图像
      /// </summary>
      /// <returns></returns>
      public Bitmap GetVLAlarmPic()
      {
          if (!_IsRunning)return null;          
          uint bufferSize = (uint)(BufferSize * 4 + 54);
          if (ptrBmp == System.IntPtr.Zero)
          {
              ptrBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)bufferSize);
          }
          UInt32 nSize = 0;
          bool nRet = false;
          switch (getPicflag)
          {
              case 1:
                  nRet = PlayCtrl.PlayM4_GetBMP(_lPort, ptrBmp, bufferSize,
                                         ref nSize);
                  if (!nRet)
                  {
                      uint pp = PlayCtrl.PlayM4_GetLastError(_lPort);
                      getPicflag = 2;
                      nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, ptrBmp, bufferSize,
                                                     ref nSize);
                  }
                  break;
              // In this method a JPEG failure does not fall back to BMP; the call returns null.
              case 2:
                  nRet = PlayCtrl.PlayM4_GetJPEG(_lPort, ptrBmp, bufferSize,
                                         ref nSize);
                  break;
          }          
          if (nRet)
          {
              if (ImgData == null)
              {
                  ImgData = new byte[ImgWidth * ImgHeight * 4 + 54];
              }
              MemoryStream srcStream = null;
              try
              {
                  System.Runtime.InteropServices.Marshal.Copy(ptrBmp, ImgData, 0, ImgData.Length);

                  using (srcStream = new MemoryStream(ImgData))
                  {
                      try
                      {
                          // The previous alarm snapshot is disposed before decoding, so any
                          // reference to it obtained earlier becomes unusable.
                          if(_AlarmBmpFrameData != null)_AlarmBmpFrameData.Dispose();
                          _AlarmBmpFrameData = (Bitmap)Image.FromStream(srcStream);
                          // With face detection on, the raw points are drawn with the extra true
                          // argument and no coordinate conversion; otherwise the merged, converted
                          // points are drawn. Device must be set, or the resulting exception is
                          // caught and logged.
                          if (_AlarmBmpFrameData != null && _TD != null)
                              if (_Device.isOpenFaceDetect)
                                  _DrawObject.Drawing(_AlarmBmpFrameData, _TD.TemprPoints, true);
                              else
                                  _DrawObject.Drawing(_AlarmBmpFrameData, GetTransformVLCoordinate(_TD.TemprPoints, _TD.TemprPoints_LT));
                      }
                      catch (Exception ex)
                      {
                          Console.WriteLine(ex.ToString());
                      }                  

                      srcStream.Close();
                      srcStream.Dispose();
                  }
              }

              catch (Exception ex)
              {
                  Console.WriteLine(ex.ToString());
              }
              finally
              {
              }
          }
          else return null;
          DeleteObject(ptrBmp);
          return _AlarmBmpFrameData;
      }
      /// <summary>
      /// Platform invoke of the GDI DeleteObject function, which releases a GDI object handle and
      /// returns false when the handle is not valid.
      /// </summary>
      [DllImport("gdi32.dll")]
      protected static extern bool DeleteObject(IntPtr hObject);
  }
}
