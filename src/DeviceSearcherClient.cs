/*
 * Discovers devices over UDP on the loopback interface and runs visible-light face detection,
 * alongside plain data holders for camera, alarm and temperature values. DeviceSearcherClient
 * keeps one static socket bound to client port 28010 and one background receive thread.
 * StartScanVL stores a callback, makes sure the thread runs and sends the start-search text to
 * server port 38010. Each reply carrying the result header is unpacked into a tagDeviceInfo and
 * handed to that callback. FaceDetect keeps its detector handle and box buffer on the Device it is
 * given: Init must succeed before Detect does anything, and FDSDK_UnInit releases the handle so a
 * later Init can create a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;


namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Socket, thread, callback and mode state are all static, so every instance and the static
    /// methods share one socket and at most one receive thread; only the two dictionaries are per
    /// instance.
    /// </summary>
    public class DeviceSearcherClient
    {
        static Socket sock = null;
        static UInt16 serverport = 38010;
        static UInt16 clientport = 28010;
        /// <summary>
        /// Read only in dealwithCmd, where replies are unpacked only while this is false; each
        /// constructor call overwrites it for all instances, and StartScanVL forces it back to
        /// false.
        /// </summary>
        static bool isServer = false;
        /// <summary>
        /// Doubles as the run flag: the receive loop continues while this is non-null, and init
        /// starts a new thread only when it is null.
        /// </summary>
        static Thread receiveThread = null;
        /// <summary>
        /// Set by StartScanVL together with puser, which is passed unchanged to this callback for
        /// every decoded reply.
        /// </summary>
        public static PDEVICE_FIND_NOTIFY_V20 pDEVICE_FIND_NOTIFY_V20 = null;
        static IntPtr puser = IntPtr.Zero;
        static tagDeviceInfo DEVICEINFO = new tagDeviceInfo();
        /// <summary>
        /// Byte size of the marshalled tagDeviceInfo; a reply must hold the header plus at least
        /// this many bytes to be decoded.
        /// </summary>
        static int DEVICEINFOLEN = Marshal.SizeOf(DEVICEINFO);
        static string startSearchString = "#startSearch";
        static string resultSearchString = "#SearchResult";

        static IPEndPoint localEndPoint;
        public Dictionary<int, DeviceType> VldeviceTypeList = new Dictionary<int, DeviceType>();
        public Dictionary<int, DeviceStatus> VlDevicerStatusList = new Dictionary<int, DeviceStatus>();

        int bret_VLSearch = 0;
        /// <summary>
        /// Creates and binds the shared socket only if none exists yet, so a second instance reuses
        /// the first socket; init then starts the receive thread if it is not already running.
        /// </summary>
        public DeviceSearcherClient(bool _isServer = false)
        {
            isServer = _isServer;
            if (sock ==null)
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                localEndPoint = new IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), clientport);
                // ReuseAddress is set before Bind so the bind can succeed even when another socket
                // already holds the port.
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                sock.Bind(localEndPoint);
               
            }
          
            init();
        }
        /// <summary>
        /// Runs when any instance is collected and stops the shared thread for all of them.
        /// </summary>
        ~DeviceSearcherClient()
        {
            if (receiveThread != null)
            {
                receiveThread.Abort();
                receiveThread = null;
            }
        }
        /// <summary>
        /// Sends one datagram to the loopback address on the server port rather than a network
        /// broadcast; nothing is sent while localEndPoint is null, that is, before any socket has
        /// been created.
        /// </summary>
        public static void BroadcastMessage(byte[] data)
        {
            IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), serverport);
            if(localEndPoint !=null)
                sock.SendTo(data, serverEndPoint);
        }


        /// <summary>
        /// The callback and user pointer are stored and the receiver started before the request
        /// goes out, because dealwithCmd drops replies while no callback is set.
        /// </summary>
        public static void StartScanVL(PDEVICE_FIND_NOTIFY_V20 vlCB,IntPtr user)
        {
            isServer = false;
            pDEVICE_FIND_NOTIFY_V20 = vlCB;
            puser = user;
            init();
            
            // The request is the bare header text with no terminator, encoded with the default
            // encoding.
            byte[] data = Encoding.Default.GetBytes(startSearchString);
            if (localEndPoint != null)
                BroadcastMessage(data);
        }

        /// <summary>
        /// Blocks on ReceiveFrom, so after unInit clears receiveThread the loop only notices once
        /// the next datagram arrives; it then closes the socket and clears it so init builds a
        /// fresh one.
        /// </summary>
        public static void receiveThreadFun()
        {
            try
            {
                if (sock == null)
                {
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // When the socket was closed, it is rebound here on all interfaces rather than
                    // on loopback.
                    localEndPoint = new IPEndPoint(IPAddress.Any, clientport);
                    sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    sock.Bind(localEndPoint);

                }
               
                // Only seeds ReceiveFrom, which overwrites it with each sender's address; the
                // sender is not used further.
                EndPoint remoteEndPoint = localEndPoint;
                // One buffer is reused for every datagram; recv tells dealwithCmd how many of its
                // bytes came from the current one.
                byte[] data = new byte[1024];
                while (receiveThread != null)
                {
                    int recv = sock.ReceiveFrom(data, ref remoteEndPoint);
                    if (recv > 0)
                    {
                        dealwithCmd(data, recv);
                    }
                    else
                        Thread.Sleep(100);
                }
                sock.Close();
                sock = null;
            }
            catch (System.SystemException e)
            {
                Console.WriteLine("receiveThreadFun" + e.ToString());
                // The thread ends here, so the next init starts a new one.
                if (receiveThread == Thread.CurrentThread)
                    receiveThread = null;
            }
        }

        /// <summary>
        /// Only clears the thread reference; the loop exits and closes the socket after its
        /// blocking receive next returns.
        /// </summary>
        public static void unInit()
        {
           
            receiveThread = null;
        }

        /// <summary>
        /// Can be called repeatedly: it creates the socket if missing and starts a receive thread
        /// only when none is recorded.
        /// </summary>
        static void init()
        {
            if (sock == null)
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                localEndPoint = new IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), clientport);
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                sock.Bind(localEndPoint);

            }
            if (receiveThread != null)
                return;
            receiveThread = new Thread(receiveThreadFun);
            // A background thread, so its blocking receive does not keep the process alive.
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        /// <summary>
        /// Generic BinaryFormatter serializer paired with Bytes2Object(byte[]); the search packets
        /// use the marshalled-struct overloads instead.
        /// </summary>
        public static byte[] Object2Bytes(Object obj)
        {
            byte[] byts;
            using (MemoryStream stream = new MemoryStream())
            {
                //使用System.Runtime.Serialization.Formatters.Binary.BinaryFormatter二进制序列化对象。
                IFormatter iFormatter = new BinaryFormatter();
                iFormatter.Serialize(stream, obj);
                byts = stream.GetBuffer();
            }
            return byts;
        }

        //结构体转换成字节数组
        public static bool Object2Bytes(tagDeviceInfo obj,ref byte[] buff)
        {
            // Marshals the struct into a temporary unmanaged block of Marshal.SizeOf bytes, copies
            // those bytes into a new array and frees the block; buff is replaced only when true is
            // returned.
            int size = Marshal.SizeOf(obj);
            IntPtr structPtr = Marshal.AllocHGlobal(size);

            //创建一个由size 指定大小的byte类型的数组
            if (structPtr == IntPtr.Zero)
                return false;
            byte[] arr = new byte[size];
            //将结构体拷到分配好的内存空间
            if (arr == null)
                return false;
            //创建byte数组
            //将结构体转换byte数组

            Marshal.StructureToPtr(obj, structPtr, false);
            Marshal.Copy(structPtr, arr, 0, size);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            buff = arr;
            return true;
        }
        //byte数组转换结构体
        public static bool Bytes2Object(byte[] buff, ref  tagDeviceInfo dev)
        {
            // Needs at least SizeOf bytes and ignores any extra. The array is pinned so its
            // address stays fixed while PtrToStructure reads from it; dev is unchanged when false
            // is returned.
            int size = Marshal.SizeOf(dev);
            if ((buff == null) || (buff.Length < size))
                return false;
            else
            {
                GCHandle handle = GCHandle.Alloc(buff, GCHandleType.Pinned);
                //将byte数组转换为struct结构
                dev = (tagDeviceInfo)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(tagDeviceInfo));
                handle.Free();
                return true;
            }
        }
        public static Object Bytes2Object(byte[] buff)
        {
            Object obj;
            using (MemoryStream memStream = new MemoryStream(buff))
            {
                //使用System.Runtime.Serialization.Formatters.Binary.BinaryFormatter二进制反序列化对象。
                IFormatter iFormatter = new BinaryFormatter();
                obj = iFormatter.Deserialize(memStream);
            }
            return obj;
        }
        /// <summary>
        /// Builds a reply in the layout dealwithCmd expects: the 13-byte header text followed by
        /// DEVICEINFOLEN struct bytes. For a 100-byte struct the datagram is 113 bytes, sent to the
        /// server port.
        /// </summary>
        void SearchVLCameraCallBack(ref tagDeviceInfo  pDevInfo, IntPtr pUserData)
        {
            
            byte[] devbuff = null;
            Object2Bytes(pDevInfo, ref devbuff);
            byte[] headbuff = Encoding.Default.GetBytes(resultSearchString);
            // Sizes and offsets use the header's character count, which equals its byte count
            // because every header character is ASCII.
            byte[] sendbuff = new byte[resultSearchString.Count() + DEVICEINFOLEN];
            Array.Copy(headbuff, sendbuff, headbuff.Length);
            Array.Copy(devbuff, 0, sendbuff, resultSearchString.Count(), DEVICEINFOLEN);
            BroadcastMessage(sendbuff);

        }

        /// <summary>
        /// Decodes the buffer as text only to look for the header. The struct bytes are taken right
        /// after the 13 header bytes. Example with DEVICEINFOLEN 100: a datagram of 113 bytes or
        /// more is decoded from offsets 13 to 112, and a shorter one is dropped.
        /// </summary>
        static void dealwithCmd(byte[] data, int recv)
        {
            string tempstr = Encoding.Default.GetString(data).TrimEnd();
            // In server mode every incoming datagram is ignored here.
            if (isServer == false)
            {
                if (tempstr.Contains(resultSearchString))//服务器return的结果
                {
                    if (recv < resultSearchString.Count() + DEVICEINFOLEN)
                        return;
                    tagDeviceInfo temp = new tagDeviceInfo();
                    byte[] devbuff = new byte[DEVICEINFOLEN];
                    Array.Copy(data, resultSearchString.Count(), devbuff, 0, DEVICEINFOLEN);
                    bool ret = Bytes2Object(devbuff, ref temp);
                    if (ret == false)
                        return;
                    if (pDEVICE_FIND_NOTIFY_V20 != null)
                        pDEVICE_FIND_NOTIFY_V20(ref temp, puser);
                   
                   
                }
            }

        }
        
    }  
    /// <summary>
    /// Event payload with a camera's network, login and display settings; only Name has a default
    /// value.
    /// </summary>
    public class CameraPara : EventArgs
    {
        public string Name = "1234"; //其余参数对应Camera结构中的参数
        public string MacAddr;
        public string IpAddr;
        public string Gateway;
        public string Netmask;
        public int Port;
        public string Model;

        public string UserName;
        public string Password;

        public string PlayHandle;
        public int PaletteSelectedIndex;
    }
    public struct ImagePoint
    {
       /// <summary>
       /// Unsigned 16-bit coordinates, so each axis ranges from 0 to 65535.
       /// </summary>
       public  UInt16 X, Y;
        public ImagePoint(ushort x, ushort y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Face box with detector confidence and tracking identifiers; sorting orders boxes by
    /// confidence.
    /// </summary>
    public struct IRFaceRect : IComparable
    {
        public int nX;
        public int nY;
        public int nWidth;
        public int nHeight;
        public float fProbility;
        public UInt32 obj_id;
        public UInt32 track_id;
        public UInt32 frames_counter;



        /// <summary>
        /// Two boxes count as the same face when both obj_id and track_id match; position, size and
        /// confidence are not compared.
        /// </summary>
        bool isSameFace(IRFaceRect facetemp)
        {
            if (this.obj_id == facetemp.obj_id && this.track_id == facetemp.track_id)
                return true;
            return false;
        }
        /// <summary>
        /// Compares the other value to this one, reversing the usual order so a sort puts the
        /// highest fProbility first. Example: this 0.9 and other 0.5 gives 0.5.CompareTo(0.9) = -1,
        /// so this sorts ahead. A non-IRFaceRect argument throws on the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            IRFaceRect o = (IRFaceRect)obj;

            //Array筛选升序还是降序就是根据返回值是1还是-1来判断的。
            return o.fProbility.CompareTo(this.fProbility);
        }
    }
    /// <summary>
    /// Same highest-confidence-first ordering as IRFaceRect but without tracking identifiers;
    /// Detect fills FaceArray with these.
    /// </summary>
    public struct FaceRect : IComparable
    {
        public int nX;
        public int nY;
        public int nWidth;
        public int nHeight;
        public float fProbility;
        


        public int CompareTo(object obj)
        {
            FaceRect o = (FaceRect)obj;

            //Array筛选升序还是降序就是根据返回值是1还是-1来判断的。
            return o.fProbility.CompareTo(this.fProbility);
        }

    }

    /// <summary>
    /// Wraps the native visible-light detector, keeping its handle and result struct on the Device
    /// so they outlive this object.
    /// </summary>
    public class FaceDetect
    {

        private byte[] tempImg;
        private byte[] grayImg;
        private byte[] grayImg2;
        private int ImgWidth;
        private int ImgHeight;
        private IntPtr[] ptArray;
        private IntPtr pt;


        public bool isInitSucc = false;

        int srcWidth = StaticVaries.VLWidth, srcHeight = StaticVaries.VLHeight;
        private List<FaceRect> faceArray = new List<FaceRect>();

        Device device = null;
        /// <summary>
        /// Returns the live list, which Detect clears and refills on every call, so callers who
        /// want to keep results must copy them.
        /// </summary>
        public List<FaceRect> FaceArray
        {
            get { return faceArray; }
        }
        /// <summary>
        /// Unmanaged copy of tempImg handed to the native detector; allocated on the first Detect
        /// at the same size and reused afterwards.
        /// </summary>
        IntPtr ImgPtr = IntPtr.Zero;
        public FaceDetect(Device dev)
        {
            Init(dev,1280,960);   
        }

        /// <summary>
        /// Returns early when the device already holds a detector handle, leaving ImgWidth,
        /// ImgHeight and isInitSucc untouched.
        /// </summary>
        public bool Init(Device dev,int width,int height)
        {
            device = dev;
            if (device.vlfacedectorid != 0)
                return true;
          
            ImgWidth = width;
            ImgHeight = height;
            device.vlfacedectorid = VLFaceDetectDll.initdetector();
            // Space for 60 boxes is allocated only once per device; Detect passes this length as
            // the detector's capacity.
            if (device.VLAPIpstFacePos.bboxs == null)
            {
                device.VLAPIpstFacePos.bboxs = new VLFaceDetectDll.stRectPos[60];
                for (int i = 0; i < device.VLAPIpstFacePos.bboxs.Length; i++)
                    device.VLAPIpstFacePos.bboxs[i] = new VLFaceDetectDll.stRectPos();
            }

            // Face tracking is switched on for both the alarm handler and the device from the
            // local config, and the tracker is set up only when it is on.
            device.AlarmHandler.RepeatAlarmFaceTickoutflag = device._LocalDevConfig.FaceDetectRegion.IsStartFaceTrack;
            device._IsStartFaceTrack = device._LocalDevConfig.FaceDetectRegion.IsStartFaceTrack;
            if (device.AlarmHandler.RepeatAlarmFaceTickoutflag)
            {
                device.AlarmHandler.InitVLFaceTrack();
            }
            isInitSucc = true;
            return true;
         
        }
        /// <summary>
        /// 对可见光BMP数据（54字节文件头，每像素4字节，自下而上）做人脸检测，结果按源图坐标填入 FaceArray
        /// </summary>
        public void Detect(byte[] bmp)
        {
            if (!isInitSucc || bmp == null)
                return;
            // Both buffers are sized from ImgWidth and ImgHeight on first use and never resized.
            if (tempImg == null)
            {
                tempImg = new byte[ImgWidth * ImgHeight * 3];
                ImgPtr = Marshal.AllocHGlobal(tempImg.Length);
            }
            // 转为自上而下的BGR24
            for (int y = 0; y < ImgHeight; y++)
            {
                // BMP rows run bottom to top, so output row y comes from source row ImgHeight-1-y,
                // after the 54-byte header, at 4 bytes per pixel. At 1280x960, output row 0 starts
                // at 54 + 959*1280*4 = 4910134, and each pixel's fourth byte is dropped; bmp must
                // hold at least 54 + width*height*4 bytes.
                int src = 54 + (ImgHeight - 1 - y) * ImgWidth * 4;
                int dst = y * ImgWidth * 3;
                for (int x = 0; x < ImgWidth; x++, src += 4, dst += 3)
                {
                    tempImg[dst] = bmp[src];
                    tempImg[dst + 1] = bmp[src + 1];
                    tempImg[dst + 2] = bmp[src + 2];
                }
            }
            Marshal.Copy(tempImg, 0, ImgPtr, tempImg.Length);
            // The detector writes the box count into num and the boxes into bboxs of the device's
            // result struct.
            VLFaceDetectDll.APIdetecting(device.vlfacedectorid, ref device.VLAPIpstFacePos, ImgPtr, FaceThresh,
                ImgWidth, ImgHeight, device.VLAPIpstFacePos.bboxs.Length, device.nMinFaceSize);
            faceArray.Clear();
            // The count is capped at the buffer length, so at most 60 faces are copied even if num
            // is larger.
            for (int i = 0; i < device.VLAPIpstFacePos.num && i < device.VLAPIpstFacePos.bboxs.Length; i++)
            {
                VLFaceDetectDll.stRectPos box = device.VLAPIpstFacePos.bboxs[i];
                FaceRect rect = new FaceRect();
                rect.nX = (int)box.x;
                rect.nY = (int)box.y;
                rect.nWidth = (int)box.w;
                rect.nHeight = (int)box.h;
                rect.fProbility = box.prob;
                faceArray.Add(rect);
            }
        }

        /// <summary>
        /// 人脸检测阈值
        /// </summary>
        private const double FaceThresh = 0.7;

        /// <summary>
        /// Returns 0 in every case. A zero handle means no detector, so repeated calls do nothing
        /// and a later Init creates a new one.
        /// </summary>
        public int FDSDK_UnInit()
        {
            if (device.vlfacedectorid == 0)
                return 0;
            VLFaceDetectDll.uninitdetector(device.vlfacedectorid);
            device.vlfacedectorid = 0;
            return 0;
        }

      
    }

    class HttpSeverClass
    {
        public HttpSeverClass()
        {
        }
    }
    public class AlarmInfo
    {
        public float LowTemp;
        public float HighTemp;
        public int MaxAlarmNum;
        public float Sensitivity;
        public int DelayTime;
        public int OSDTransparent;
        public string StorePath;
    }
    /// <summary>
    /// Temperature reading at one pixel position.
    /// </summary>
    public class MouseTemp
    {
        public int X;
        public int Y;
        public float Temperature;
    }

    /// <summary>
    /// Image size with the temperature matrix carried as a single string.
    /// </summary>
    public class GetTempretureMatrix
    {
        public int IRWidth;
        public int IRHeigth;
        public string TempretureMatrix;
    }
    /// <summary>
    /// Two point lists, one from the IR image and one from the visible-light image.
    /// </summary>
    public class PointMatch
    {
        public List<PointM> IRMatchPoint;
        public List<PointM> VLMatchPoint;
    }
    public class PointM
    {
        public int X;
        public int Y;
    }
    /// <summary>
    /// One temperature-check record with environment readings and several temperature values.
    /// </summary>
    public class TempMap
    {
        public System.DateTime datetime;
        public int faceNum;
        public float envTemp;
        public int envHumidity;
        public float shellTemp;
        public float actualTemp;
        public float checkTemp;
        public float modifyTemp;
        public string banci;
    }

}
