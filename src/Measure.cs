/*
 * Wraps one native temperature-measurement object from IMeasureSDK, created in the constructor and
 * identified by an integer handle that every property and method passes as its first argument.
 * Scalar properties use the backing field as a ref target: the getter has the SDK write into the
 * field and then returns it, and the setter stores the value locally and then pushes it to the
 * native object. The two array properties copy native memory into a fresh managed array on read,
 * and on write pin the caller's array and pass its address. Conversion methods come in pairs: the
 * short form passes -1 for emissivity and distance and turns failure into a fallback value, while
 * the long form returns the SDK status and writes the result through a ref parameter.
 */
using System;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 测温对象由于使用了非托管堆Heap，所以应尽量在程序的生命周期内完美释放。
    /// </summary>
    public class Measure
    {
        /// <summary>
        /// Handle returned by IMeasureSDK.InitMeasureObject. It is assigned only in the constructor
        /// and passed to every SDK call, so all state read or written through this wrapper belongs
        /// to that one native object.
        /// </summary>
        private int measureID;
        /// <summary>
        /// These backing fields are scratch targets for the getters rather than an independent
        /// cache. Each read overwrites the field with the SDK's value, so a locally stored setter
        /// value lasts only until the next get.
        /// </summary>
        private IMeasureSDK.TMeasureType _MeasureType;
        private short _MeasureFlter;
        private float _ManualAdjustT = 0;
        private string _IdentiStr;
        private short _K_F;
        private short _CorrectX0;
        private short _CorrectX1;
        private short _MaxMeasuLimit;
        private short _MinMeasuLimit;
        private short _Distance;
        private short _Humidity;
        private short _DefEmissivity;
        private short _ImageWidth;
        private short _ImageHeight;
        private short _BackgroundT;
        private short _CurShutterBaseT;
        private IMeasureSDK.ImgRect _BlackBodyRectArea;
        private float _BlackBodyT;
        private short _CurBaseT;
        private long _CurBaseIndex;
        private short _CurBaseAD;
        private short _AdjustAD;
        /// <summary>
        /// Shared by the ADArray getter and setter. After a get it holds the address the SDK
        /// reported. After a set it holds the address of the pinned caller array. Whichever ran
        /// last decides its value.
        /// </summary>
        private IntPtr _ADArrayPtr = IntPtr.Zero;
        /// <summary>
        /// Keeps the array last handed to the native side pinned, so the garbage collector cannot
        /// move it while the SDK holds its address. It is released when the next array is set.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle _ADArrayHandle;
        /// <summary>
        /// The initializers here only fix what the fields hold before the first get. The matching
        /// getters replace these values with the SDK's values.
        /// </summary>
        private bool _bAutoReloadPmsOnFltChg = false;
        private bool _bCorrectWithEmiss = false;
        private short _BinSaveContent = 0;
        private float _fComprADCoef = 0;
        private short _PointTAverADWidth = 0;
        private float _ADT_Coef = 0;
        private bool _bEnMancorrAuto = false;
        private float _BlackBody_CorrT = 0;



        public Measure()
        {
            // Each Measure instance asks the SDK for its own object, so two instances do not share
            // parameters or curve data.
            measureID = IMeasureSDK.InitMeasureObject();
        }
        /// <summary>
        /// 均匀物体发射出的热能量与物体本身温度的4次方成正比。常温下的物体，发射出的大部分是红外能量。
        /// 这部分能量非常有规律的大约扩展了4微米，而环境，人类活动，以及火焰，发射的热能量的强度与物体
        /// 温度的4次方成正比,由于这4微米相对比较纯净的波段，利于进行测量。
        /// </summary>
        public IMeasureSDK.TMeasureType MeasureType
        {
            // The int result of get_MeasureType is discarded. The property returns whatever the
            // field holds after the call, and every other scalar getter below follows the same
            // pattern.
            get { IMeasureSDK.get_MeasureType(measureID, ref _MeasureType); return _MeasureType; }
            // The field is assigned before put_MeasureType so the call passes the same value that
            // was stored. The SDK status from the put is not returned to the caller.
            set { _MeasureType = value; IMeasureSDK.put_MeasureType(measureID, _MeasureType); }
        }

        /// <summary>
        /// 类型标识码，与映射文件中的一个类型相对应。可用于处理多多机型设备的测温情况,必需在Initilize方法前赋值。
        /// </summary>
        public short MeasureFlter
        {
            get { IMeasureSDK.get_MeasureFlter(measureID, ref _MeasureFlter); return _MeasureFlter; }
            set { _MeasureFlter = value; IMeasureSDK.put_MeasureFlter(measureID, _MeasureFlter); }
        }

        /// <summary>
        /// 人为修改的温度修正值，在温度110-160范围有效。
        /// </summary>
        public float ManualAdjustT
        {
            get { IMeasureSDK.get_ManualAdjustT(measureID, ref _ManualAdjustT); return _ManualAdjustT; }
            set { _ManualAdjustT = value; IMeasureSDK.put_ManualAdjustT(measureID, _ManualAdjustT); }
        }

        /// <summary>
        /// 用于区分设备号的识别码。摄像机厂家硬件串号。
        /// </summary>
        public string IdentiStr
        {
            // The string goes to the SDK by ref and is read back into _IdentiStr. The getter
            // returns whatever the SDK left in that reference.
            get { IMeasureSDK.get_IdentiStr(measureID, ref _IdentiStr); return _IdentiStr; }
            set { _IdentiStr = value; IMeasureSDK.put_IdentiStr(measureID, _IdentiStr); }
        }

        /// <summary>
        /// 增益值，必需是两位整数
        /// </summary>
        public short K_F
        {
            get { IMeasureSDK.get_K_F(measureID, ref _K_F); return _K_F; }
            set { _K_F = value; IMeasureSDK.put_K_F(measureID, _K_F); }
        }

        /// <summary>
        /// AD值修正
        /// </summary>
        public short CorrectX0
        {
            get { IMeasureSDK.get_CorrectX0(measureID, ref _CorrectX0); return _CorrectX0; }
            set { _CorrectX0 = value; IMeasureSDK.put_CorrectX0(measureID, _CorrectX0); }
        }

        /// <summary>
        /// AD值修正
        /// </summary>
        public short CorrectX1
        {
            get { IMeasureSDK.get_CorrectX1(measureID, ref _CorrectX1); return _CorrectX1; }
            set { _CorrectX1 = value; IMeasureSDK.put_CorrectX1(measureID, _CorrectX1); }
        }

        /// <summary>
        /// 设置最大温度限制，0至65500
        /// </summary>
        public short MaxMeasuLimit
        {
            get { IMeasureSDK.get_MaxMeasuLimit(measureID, ref _MaxMeasuLimit); return _MaxMeasuLimit; }
            set { _MaxMeasuLimit = value; IMeasureSDK.put_MaxMeasuLimit(measureID, _MaxMeasuLimit); }
        }

        /// <summary>
        /// 设置最小温度限制，0至65500
        /// </summary>
        public short MinMeasuLimit
        {
            get { IMeasureSDK.get_MinMeasuLimit(measureID, ref _MinMeasuLimit); return _MinMeasuLimit; }
            set { _MinMeasuLimit = value; IMeasureSDK.put_MinMeasuLimit(measureID, _MinMeasuLimit); }
        }

        /// <summary>
        /// 被测物体到相机探头的距离，0至180，用于距离修正，以使环境温度的影响降至最低。
        /// </summary>
        public short Distance
        {
            get { IMeasureSDK.get_Distance(measureID, ref _Distance); return _Distance; }
            set { _Distance = value; IMeasureSDK.put_Distance(measureID, _Distance); }
        }

        /// <summary>
        /// 空气湿度，用于距离修正，以使环境温度的影响降至最低。
        /// </summary>
        public short Humidity
        {
            get { IMeasureSDK.get_Humidity(measureID, ref _Humidity); return _Humidity; }
            set { _Humidity = value; IMeasureSDK.put_Humidity(measureID, _Humidity); }
        }

        /// <summary>
        /// 默认发射率
        /// </summary>
        public short DefEmissivity
        {
            get { IMeasureSDK.get_DefEmissivity(measureID, ref _DefEmissivity); return _DefEmissivity; }
            set { _DefEmissivity = value; IMeasureSDK.put_DefEmissivity(measureID, _DefEmissivity); }
        }

        /// <summary>
        /// 温度数据矩阵宽
        /// </summary>
        public short ImageWidth
        {
            get { IMeasureSDK.get_ImageWidth(measureID, ref _ImageWidth); return _ImageWidth; }
            set { _ImageWidth = value; IMeasureSDK.put_ImageWidth(measureID, _ImageWidth); }
        }

        /// <summary>
        /// 温度数据矩阵高
        /// </summary>
        public short ImageHeight
        {
            get { IMeasureSDK.get_ImageHeight(measureID, ref _ImageHeight); return _ImageHeight; }
            set { _ImageHeight = value; IMeasureSDK.put_ImageHeight(measureID, _ImageHeight); }
        }


        /// <summary>
        /// 手动设定背景温度，在基准检查完之后再设定有效，用于计算反射时的温度，当使用手持测温枪时尤其要设定的准确。
        /// </summary>
        public short BackgroundT
        {
            get { IMeasureSDK.get_BackgroundT(measureID, ref _BackgroundT); return _BackgroundT; }
            set { _BackgroundT = value; IMeasureSDK.put_BackgroundT(measureID, _BackgroundT); }
        }

        /// <summary>
        /// 基准检查时的环境温度
        /// </summary>
        public short CurShutterBaseT
        {
            get { IMeasureSDK.get_CurShutterBaseT(measureID, ref _CurShutterBaseT); return _CurShutterBaseT; }
            set { _CurShutterBaseT = value; IMeasureSDK.put_CurShutterBaseT(measureID, _CurShutterBaseT); }
        }

        /// <summary>
        /// 闪写时黑体矩形区域，x、y、x2、y2
        /// </summary>
        public IMeasureSDK.ImgRect BlackBodyRectArea
        {
            get { IMeasureSDK.get_BlackBodyRectArea(measureID, ref _BlackBodyRectArea); return _BlackBodyRectArea; }
            set { _BlackBodyRectArea = value; IMeasureSDK.put_BlackBodyRectArea(measureID, _BlackBodyRectArea); }
        }


        /// <summary>
        /// 黑体温度
        /// </summary>
        public float BlackBodyT
        {
            get { IMeasureSDK.get_BlackBodyT(measureID, ref _BlackBodyT); return _BlackBodyT; }
            set { _BlackBodyT = value; IMeasureSDK.put_BlackBodyT(measureID, _BlackBodyT); }
        }

        /// <summary>
        /// 当前黑体（基准）温度
        /// </summary>
        public short CurBaseT
        {
            get { IMeasureSDK.get_CurBaseT(measureID, ref _CurBaseT); return _CurBaseT; }
            // This setter only updates the local field and makes no SDK call. The next get
            // overwrites the field with the native value, so an assignment here has no effect on
            // measurement.
            set { _CurBaseT = value; }//读取时赋值
        }

        /// <summary>
        /// 当前黑体（基准）下标
        /// </summary>
        public long CurBaseIndex
        {
            get { IMeasureSDK.get_CurBaseIndex(measureID, ref _CurBaseIndex); return _CurBaseIndex; }
            // As with CurBaseT, assigning only changes the local field, and the next read replaces
            // it with the SDK's index.
            set { _CurBaseIndex = value; }//读取时赋值
        }

        /// <summary>
        /// 当前黑体（基准）AD值
        /// </summary>
        public short CurBaseAD
        {
            get { IMeasureSDK.get_CurBaseAD(measureID, ref _CurBaseAD); return _CurBaseAD; }
            // Write-only-locally, like CurBaseT and CurBaseIndex. The native base AD value is
            // changed only by the SDK itself.
            set { _CurBaseAD = value; }//读取时赋值
        }

        /// <summary>
        /// 读取、写入曲线修正值AD
        /// </summary>
        public short AdjustAD
        {
            get { IMeasureSDK.get_AdjustAD(measureID, ref _AdjustAD); return _AdjustAD; }
            set { _AdjustAD = value; IMeasureSDK.put_AdjustAD(measureID, _AdjustAD); }
        }

        
        

        /// <summary>
        /// AD值矩阵，AD矩阵宽、高一般不一样（宽x高x2字节），有时矩阵宽、高又与Width、Height一样。
        /// </summary>
        public short[] ADArray
        {
            get
            {
                // The length reported by the SDK is an element count, and Marshal.Copy uses it as
                // such. For example, ADArrayLen = 19200 copies 19200 shorts, which is 38400 bytes.
                int ADArrayLen = 0;
                short[] retnValue = null;
                // The pointer is passed by ref, so _ADArrayPtr is overwritten by the SDK's
                // address. This happens even when a pinned array from an earlier set is still held
                // in _ADArrayHandle.
                IMeasureSDK.get_ADArray(measureID, ref _ADArrayPtr, ref ADArrayLen);
                // A zero pointer makes the property return null rather than an empty array.
                // Callers must check for null before indexing.
                if (_ADArrayPtr != IntPtr.Zero)
                {
                    retnValue = new short[ADArrayLen];
                    // The returned array is a managed copy. Editing it does not change the SDK's
                    // data, so changes must be written back through the setter.
                    System.Runtime.InteropServices.Marshal.Copy(_ADArrayPtr, retnValue, 0, ADArrayLen);
                }
                return retnValue;
            }
            set
            {
                // A null assignment is ignored. The previously pinned array stays pinned and
                // remains what the SDK was last given.
                if (value == null)
                    return;
                // The pointer comes from the caller's array, pinned until the next set, and the
                // length is passed as an element count, not bytes. The pointer is kept in the same
                // field the getter reuses, so the next read replaces it.
                System.Runtime.InteropServices.GCHandle oldHandle = _ADArrayHandle;
                // The new array is pinned and handed over before the old handle is freed. This way
                // the address the SDK last received always refers to a pinned array.
                _ADArrayHandle = System.Runtime.InteropServices.GCHandle.Alloc(value, System.Runtime.InteropServices.GCHandleType.Pinned);
                _ADArrayPtr = _ADArrayHandle.AddrOfPinnedObject();
                IMeasureSDK.put_ADArray(measureID, _ADArrayPtr, value.Length);
                // On the first assignment the handle field is still a default GCHandle with
                // IsAllocated false, so nothing is freed.
                if (oldHandle.IsAllocated)
                    oldHandle.Free();
            }
        }

        /// <summary>
        /// 当修改测温类型值时自动以类型值对模使校对型再重新加载Pms参数，前提是必需附设映射文件
        /// </summary>
        public bool bAutoReloadPmsOnFltChg
        {
            get { IMeasureSDK.get_bAutoReloadPmsOnFltChg(measureID, ref _bAutoReloadPmsOnFltChg); return _bAutoReloadPmsOnFltChg; }
            set { _bAutoReloadPmsOnFltChg = value; IMeasureSDK.put_bAutoReloadPmsOnFltChg(measureID, _bAutoReloadPmsOnFltChg); }
        }

        /// <summary>
        /// 根据发射率修正温度，镜头对温度的修正，这部分与镜头材质的发射率有关。
        /// </summary>
        public bool bCorrectWithEmiss
        {
            get { IMeasureSDK.get_bCorrectWithEmiss(measureID, ref _bCorrectWithEmiss); return _bCorrectWithEmiss; }
            set { _bCorrectWithEmiss = value; IMeasureSDK.put_bCorrectWithEmiss(measureID, _bCorrectWithEmiss); }
        }

     /// <summary>
     /// 初始化设备，完成曲线读取，修正，同时可对测温参数进行设定并测温。
     /// </summary>
     /// <param name="srcParam">从设备MEMORY读取到的原始参数</param>
     /// <param name="cuvDataFile">用于读取修正曲线重要参数，未知时一般可置空。</param>
     /// <returns>测温成功返回０，出错返回错误代码</returns>
        public int Initilize(IMeasureSDK.MeasuPms srcParam, string  cuvDataFile)
        {
            // This is a direct pass-through. The status code from the SDK is returned unchanged,
            // and srcParam and cuvDataFile go to the native side as given.
            return IMeasureSDK.Initilize(measureID, srcParam, cuvDataFile);
        }

        /// <summary>
        /// Fills the caller's MeasuPms through ref and returns the SDK status. Use this overload
        /// when a failed read must be detected.
        /// </summary>
        public int FastCatchPms(ref IMeasureSDK.MeasuPms reCatchPms)
        {
            return IMeasureSDK.FastCatchPms(measureID,ref reCatchPms );
        }

        /// <summary>
        /// 简单测温,缺省发射率、距离等信息。一次温度读取时间160-200ms,16380个点。
        /// </summary>
        /// <param name="ImgX">温度矩阵对应的下标X</param>
        /// <param name="ImgY">温度矩阵对应的下标Y</param>
        /// <returns>成功时返回温度值</returns>
        public float GetTemperature(short ImgX, short ImgY)
        {
            float retnValue = 0;
            int retnFlag = 0;
            // Passing -1 in the emissivity and distance slots is what separates this short form
            // from the five-argument overload, which forwards caller values in the same positions.
            retnFlag = IMeasureSDK.GetTemperature(measureID, ImgX, ImgY, -1, -1, ref retnValue);
            // Any nonzero status maps to 0. A failed read therefore looks the same as a genuine
            // 0-degree reading, and callers who must tell the two apart should use the overload
            // that returns the status.
            if (retnFlag == 0)
                return retnValue;
            else
                return 0;
        }
        
        /// <summary>
        /// 获取一点的温度，一次温度读取时间160-200ms,16380个点。
        /// </summary>
        /// <param name="ImgX">温度矩阵对应的下标X</param>
        /// <param name="ImgY">温度矩阵对应的下标Y</param>
        /// <param name="ObjEmiss">发射率</param>
        /// <param name="objDist">距离</param>
        /// <param name="objTemprature">温度</param>
        /// <returns>函数执行是否成功，如果不成功，retObjTemprature值无效</returns>
        public int GetTemperature(short ImgX, short ImgY, short ObjEmiss, short objDist, ref float ObjTemprature)
        {
            // The status code is returned as is. ObjTemprature is written by the SDK and should
            // only be used when the status is 0.
            return IMeasureSDK.GetTemperature(measureID, ImgX, ImgY, ObjEmiss, objDist, ref ObjTemprature);
        }
        
        /// <summary>
        /// 将给定的温度值转换为AD数值
        /// </summary>
        /// <param name="ObjTemprature">温度值</param>
        /// <returns>AD数值</returns>
        public short TempratureToAD(float ObjTemprature)
        {
            short retnValue = 0;
            int retnFlag = 0;
            // Same -1 defaults as the short GetTemperature. The result comes back through
            // retnValue.
            retnFlag = IMeasureSDK.TempratureToAD(measureID, ObjTemprature, -1, -1, ref retnValue);
            if (retnFlag == 0)
                return retnValue;
            else 
                return -32767;
        }
        
        /// <summary>
        /// 将给定的温度值转换为AD数值（充分考虑发射率、距离因素）
        /// </summary>
        /// <param name="ObjTemprature">温度值</param>
        /// <param name="ObjEmiss">发射率</param>
        /// <param name="objDist">距离</param>
        /// <param name="ObjADValue">AD数值</param>
        /// <returns>函数执行是否成功，如果不成功，retObjADValue值无效</returns>
        public int TempratureToAD(float ObjTemprature, short ObjEmiss, short objDist, ref short ObjADValue)
        {
            // Passes the caller's emissivity and distance through unchanged. ObjADValue is filled
            // by the SDK, and the returned status decides whether it holds a result.
            return IMeasureSDK.TempratureToAD(measureID, ObjTemprature, ObjEmiss, objDist, ref ObjADValue);
        }
        
        /// <summary>
        /// 根据传感器技术指标将AD数值转换为温度
        /// </summary>
        /// <param name="srcADValue">待转换的AD数值</param>
        /// <returns>返回温度数值</returns>
        public float ADValueToTempr(short srcADValue)
        {
            float retnValue = 0;
            int retnFlag = 0;
            // Inverse of the short TempratureToAD. Here a failure yields 0 degrees instead of an
            // AD sentinel.
            retnFlag = IMeasureSDK.ADValueToTempr(measureID, srcADValue, -1, -1, ref retnValue);
            if (retnFlag == 0)
                return retnValue;
            else
                return 0;
        }
        
        /// <summary>
        /// 根据传感器技术指标将AD数值（考虑发射率、距离因素）转换为温度。
        /// </summary>
        /// <param name="srcADValue">待转换的AD数值</param>
        /// <param name="ObjEmiss">发射率</param>
        /// <param name="objDist">距离</param>
        /// <param name="ObjTemprature">返回的温度</param>
        /// <returns>函数执行成功与否</returns>
        public int ADValueToTempr(short srcADValue, short ObjEmiss, short objDist, ref float ObjTemprature)
        {
            // Full-parameter form. The temperature arrives through ref and the SDK status is the
            // return value.
            return IMeasureSDK.ADValueToTempr(measureID, srcADValue, ObjEmiss, objDist, ref ObjTemprature);
        }
        
        /// <summary>
        /// 将指定单位的温度转换为另一单位的温度，如从摄氏到华氏
        /// </summary>
        /// <param name="srcUnit">原始温度单位</param>
        /// <param name="srcValue">原始温度数值</param>
        /// <param name="dstUnit">转换后的温度单位</param>
        /// <param name="retnDstValue">转换后的温度数值</param>
        /// <returns>是否转换成功</returns>
        public int ConvertTempr(IMeasureSDK.TemprUnit srcUnit, float srcValue, IMeasureSDK.TemprUnit dstUnit,ref float retnDstValue)
        {
            // The unit conversion happens inside the SDK for this object. retnDstValue holds a
            // result only when the returned status reports success.
            return IMeasureSDK.ConvertTempr(measureID,srcUnit,srcValue,dstUnit,ref retnDstValue );
        }

        /// <summary>
        /// 指定以二进制方式保存那些内容,可用的值参见TBinSaveContent常量
        /// </summary>
        public short BinSaveContent
        {
            // Follows the same read-then-return and store-then-push pattern as the other scalar
            // properties.
            get { IMeasureSDK.get_BinSaveContent(measureID, ref _BinSaveContent); return _BinSaveContent; }
            set { _BinSaveContent = value; IMeasureSDK.put_BinSaveContent(measureID, _BinSaveContent); }
        }

        /// <summary>
        /// 快速读取Pms参数
        /// </summary>
        /// <returns>读取到的参数</returns>
        public IMeasureSDK.MeasuPms FastCatchPms()
        {
            // Unlike the ref overload, this one discards the SDK status. A failed read returns a
            // newly constructed MeasuPms with whatever the SDK did or did not write into it.
            var retnValue = new IMeasureSDK.MeasuPms();
            IMeasureSDK.FastCatchPms(measureID, ref retnValue);
            return retnValue;
        }

        /// <summary>
        /// 中间过程变量值，勿设值。压缩因子,=20+lensK/72(0<=lensK<=5141)-72/lensK（230<=lensK<=5141）。
        /// </summary>
        public float fComprADCoef
        {
            // Both accessors talk to the SDK. Assigning here pushes the value to the native object
            // even though the summary says not to set it.
            get { IMeasureSDK.get_fComprADCoef(measureID, ref _fComprADCoef); return _fComprADCoef; }
            set { _fComprADCoef = value; IMeasureSDK.put_fComprADCoef(measureID, _fComprADCoef); }
        }

        /// <summary>
        /// 中间过程变量值，勿设值。测平均温度时取平均值的宽度,在GetTemperature方法中使用
        /// </summary>
        public short PointTAverADWidth
        {
            // Both accessors talk to the SDK. An assignment overwrites the native width value.
            get { IMeasureSDK.get_PointTAverADWidth(measureID, ref _PointTAverADWidth); return _PointTAverADWidth; }
            set { _PointTAverADWidth = value; IMeasureSDK.put_PointTAverADWidth(measureID, _PointTAverADWidth); }
        }

        /// <summary>
        /// 读取内部变量AD/T因子，此参数勿修改，当某基准值的AD值达最大值时重新计算一次。
        /// </summary>
        public float ADT_Coef
        {
            // Get-only, so _ADT_Coef is written only by the SDK through this getter.
            get { IMeasureSDK.get_ADT_Coef(measureID, ref _ADT_Coef); return _ADT_Coef; }
        }

        /// <summary>
        /// 读取和设置内部变量bEnMancorrAuto，是否自动调正。当现场环境温度高于30度时应设false,否则应设true。
        /// </summary>
        public bool bEnMancorrAuto
        {
            // The flag round-trips through the SDK like the other boolean properties. The local
            // field mirrors the last read or write.
            get { IMeasureSDK.get_bEnMancorrAuto(measureID, ref _bEnMancorrAuto); return _bEnMancorrAuto; }
            set { _bEnMancorrAuto = value; IMeasureSDK.put_bEnMancorrAuto(measureID, _bEnMancorrAuto); }
        }

        /// <summary>
        /// 黑错温度修正值，考虑镜头对黑体温度判断的影响，约0-25度之间。通装机时测试修正，并直接写入dll文件。
        /// 如果现场需修改，可写在控制文件中。逻辑判断优化曲线时有用
        /// </summary>
        public float BlackBody_CorrT
        {
            // Both accessors talk to the SDK. The field holds whichever value was read or written
            // last.
            get { IMeasureSDK.get_BlackBody_CorrT(measureID, ref _BlackBody_CorrT); return _BlackBody_CorrT; }
            set { _BlackBody_CorrT = value; IMeasureSDK.put_BlackBody_CorrT(measureID, _BlackBody_CorrT); }
        }

        /// <summary>
        /// 当前测温状态，只读
        /// </summary>
        public IMeasureSDK.MeasuStatus CurMeasuStatus
        {
            // Get-only. The status struct is refreshed from the SDK on each read into the field
            // declared just below.
            get { IMeasureSDK.get_CurMeasuStatus(measureID, ref _CurMeasuStatus); return _CurMeasuStatus; }
        }
        /// <summary>
        /// Backing field for CurMeasuStatus, used only as the ref target of get_CurMeasuStatus.
        /// </summary>
        IMeasureSDK.MeasuStatus _CurMeasuStatus;

        /// <summary>
        /// 环境温度
        /// </summary>
        public short EnvironmentT
        {
            // Same pattern as the other scalar properties. The value is read back into
            // _EnvironmentT before it is returned.
            get { IMeasureSDK.get_EnvironmentT(measureID, ref _EnvironmentT); return _EnvironmentT ; }
            set { _EnvironmentT = value; IMeasureSDK.put_EnvironmentT(measureID, _EnvironmentT); }
        }
        /// <summary>
        /// Backing field for EnvironmentT. It is overwritten on every get.
        /// </summary>
        short _EnvironmentT;

        /// <summary>
        /// 当前测温用的校正曲线AD值数组
        /// </summary>
        public short[] CurveData
        {
            get
            {
                // As in ADArray, the SDK reports an element count. For example, arrayLen = 256
                // produces a 256-element short array.
                int arrayLen = 0;
                // The ref pointer overwrites _CurveDataPtr, which the setter also uses to hold the
                // address of the pinned caller array.
                IMeasureSDK.get_CurveData(measureID, ref _CurveDataPtr, ref arrayLen);
                short[] retnValue = null;
                // A zero pointer yields null, so code that reads the curve must handle a missing
                // curve.
                if (_CurveDataPtr != IntPtr.Zero)
                {
                    retnValue = new short[arrayLen];
                    System.Runtime.InteropServices.Marshal.Copy(_CurveDataPtr, retnValue, 0, arrayLen);
                    return retnValue;
                }
                else
                    return null;
            }
            set
            {
                // Same hand-off as ADArray: the address of the pinned first element plus the
                // element count. Unlike ADArray there is no null check here, so a null value
                // throws.
                System.Runtime.InteropServices.GCHandle oldHandle = _CurveDataHandle;
                // The new array is pinned and passed before the previous handle is released. This
                // keeps the last address given to the SDK valid at every step.
                _CurveDataHandle = System.Runtime.InteropServices.GCHandle.Alloc(value, System.Runtime.InteropServices.GCHandleType.Pinned);
                _CurveDataPtr = _CurveDataHandle.AddrOfPinnedObject();
                IMeasureSDK.put_CurveData(measureID, _CurveDataPtr, value.Length);
                if (oldHandle.IsAllocated)
                    oldHandle.Free();
            }
        }
        /// <summary>
        /// Shared between the CurveData getter and setter. It holds whichever address, from the SDK
        /// or from the pinned array, was stored last.
        /// </summary>
        IntPtr _CurveDataPtr = IntPtr.Zero;
        /// <summary>
        /// Pins the array most recently assigned to CurveData. It stays allocated until the next
        /// assignment replaces it.
        /// </summary>
        System.Runtime.InteropServices.GCHandle _CurveDataHandle;
    }
}
