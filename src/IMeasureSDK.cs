/*
 * Declares a flat P/Invoke binding to the native MeasureObjectSDK.dll, which works out
 * temperatures from thermal image data. Every entry uses the Cdecl convention and returns an int
 * status, and all but InitMeasureObject take an int id as the first argument. Calibration and
 * environment settings are get_/put_ pairs: getters read through ref parameters and setters write
 * by value. MeasuPms bundles the same settings so Initilize and FastCatchPms can pass them in one
 * struct. GetTemperature, TempratureToAD, ADValueToTempr and ConvertTempr convert between pixels,
 * raw AD values, temperatures and units, and the class keeps no managed state of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Holds only static imports; the DLL is loaded by name on the first call, so
    /// MeasureObjectSDK.dll must be reachable through the process's DLL search order or that call
    /// throws DllNotFoundException.
    /// </summary>
    public class IMeasureSDK
    {
        // Methods
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_bAutoReloadPmsOnFltChg(int id, ref bool pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_bCorrectWithEmiss(int id, ref bool pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_bEnMancorrAuto(int id, ref bool pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_AdjustAD(int id, ref short pVal);
        /// <summary>
        /// Array getters return two values through ref: a native pointer in newVal and a count in
        /// datelen; the caller copies the data out of that pointer, for example with Marshal.Copy,
        /// before using it.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ADArray(int id, ref IntPtr newVal, ref int datelen);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_BackgroundT(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_BinSaveContent(int id, ref short pVal);
        /// <summary>
        /// ImgRect goes by ref here, so the native side writes all four fields of the caller's
        /// struct in place.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_BlackBodyRectArea(int id, ref ImgRect pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_BlackBodyT(int id, ref float pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CorrectX0(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CorrectX1(int id, ref short pVal);
        /// <summary>
        /// get_CurBaseAD, get_CurBaseIndex, get_CurBaseT and get_CurMeasuStatus have no put_
        /// counterpart here, and neither do get_ManBodyCorrT, get_ManBodyCorrTable or get_ADT_Coef,
        /// so through this class these values can only be read.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CurBaseAD(int id, ref short pVal);
        /// <summary>
        /// This is the only getter whose out value is a C# long, which is always 8 bytes wide.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CurBaseIndex(int id, ref long pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CurBaseT(int id, ref short pVal);
        /// <summary>
        /// MeasuStatus is int-backed, so the native side writes into a 4-byte slot; a value other
        /// than 0, 1 or 2 arrives as an unnamed enum value rather than raising an error.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CurMeasuStatus(int id, ref MeasuStatus pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CurShutterBaseT(int id, ref short pVal);
        /// <summary>
        /// Same pointer-plus-length pattern as get_ADArray: pVal receives the native address and
        /// datalen the count.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_CurveData(int id, ref IntPtr pVal, ref int datalen);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_Distance(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_EnvironmentT(int id, ref short pVal);
        /// <summary>
        /// ExtendProp travels as a raw pointer in both directions, so its contents are opaque to
        /// managed code and must be marshalled by hand.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ExtendProp(int id, ref IntPtr pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_fComprADCoef(int id, ref float pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_DefEmissivity(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_Humidity(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_IdentiStr(int id, ref string pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ImageHeight(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ImageWidth(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_K_F(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ManBodyCorrT(int id, ref float pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ManBodyCorrTable(int id, ref IntPtr newVal, ref int datelen);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ManualAdjustT(int id, ref float pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_MaxMeasuLimit(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_MeasureFlter(int id, ref short pVal);
        /// <summary>
        /// TMeasureType's named values start at 1, so a zero read back here is still a legal enum
        /// value but matches no name.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_MeasureType(int id, ref TMeasureType pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_MinMeasuLimit(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_PointTAverADWidth(int id, ref short pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_ResuTUnit(int id, ref TemprUnit pVal);
        /// <summary>
        /// MeasuPms is passed by value, so the whole struct is copied for the call and the caller's
        /// copy is never changed; cuvDataFile is marshalled as an ANSI string by default.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Initilize(int id, MeasuPms srcParam,string cuvDataFile);
        /// <summary>
        /// Setters take the new value by value and mirror the getter of the same name and, where
        /// one exists, a MeasuPms field.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_bAutoReloadPmsOnFltChg(int id, bool newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_bCorrectWithEmiss(int id, bool newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_bEnMancorrAuto(int id, bool newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_AdjustAD(int id, short newVal);
        /// <summary>
        /// put_ADArray and put_CurveData expect an unmanaged address and a count, so a managed
        /// array has to be pinned, as VLFaceDetectDll.APIdetectingROI does with GCHandle, or copied
        /// to unmanaged memory for the duration of the call.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_ADArray(int id, IntPtr newVal, int datelen);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_BackgroundT(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_BinSaveContent(int id, short newVal);
        /// <summary>
        /// Passed by value here, so the native side receives a copy of all four 8-byte fields.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_BlackBodyRectArea(int id, ImgRect newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_BlackBodyT(int id, float newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_CorrectX0(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_CorrectX1(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_CurShutterBaseT(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_CurveData(int id, IntPtr pVal, int datalen);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_Distance(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_EnvironmentT(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_ExtendProp(int id, IntPtr newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_fComprADCoef(int id, float newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_DefEmissivity(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_Humidity(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_IdentiStr(int id, string newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_ImageHeight(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_ImageWidth(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_K_F(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_ManualAdjustT(int id, float newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_MaxMeasuLimit(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_MeasureFlter(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_MeasureType(int id, TMeasureType newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_MinMeasuLimit(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_PointTAverADWidth(int id, short newVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int put_ResuTUnit(int id, TemprUnit newVal);

        /// <summary>
        /// These three follow the same get_/put_ pattern; only get_ADT_Coef lacks a setter.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]        
        public static extern int get_ADT_Coef(int id,ref float pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]        
        public static extern int get_BlackBody_CorrT(int id,ref float pVal);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]        
        public static extern int put_BlackBody_CorrT(int id,float newVal);

        // Operation
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitMeasureObject();

        /// <summary>
        /// CloseMeasureObject takes an id, while InitMeasureObject, just above, is the only entry
        /// taking none.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CloseMeasureObject(int id);
        
        /// <summary>
        /// Unlike Initilize, FastCatchPms takes MeasuPms by ref, so the native side can fill the
        /// caller's struct in place.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FastCatchPms(int id,ref MeasuPms reCatchPms);
        
        /// <summary>
        /// Reads the temperature at pixel (ImgX, ImgY) for the given emissivity and distance, which
        /// are shorts like DefEmissivity and Distance in MeasuPms, and returns it through
        /// ObjTemprature.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTemperature(int id,short ImgX, short ImgY, short ObjEmiss, short objDist, ref float ObjTemprature);
        /// <summary>
        /// TempratureToAD and ADValueToTempr are the two directions of one mapping between a float
        /// temperature and a short AD value; both take emissivity and distance.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TempratureToAD(int id,float ObjTemprature, short ObjEmiss, short objDist, ref short ObjADValue);
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ADValueToTempr(int id,short srcADValue, short ObjEmiss, short objDist, ref float ObjTemprature);

        /// <summary>
        /// Maps srcValue from srcUnit to dstUnit, for example CelsiurScale to KelvinScale, and
        /// writes the result into retnDstValue.
        /// </summary>
        [DllImport("MeasureObjectSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConvertTempr(int id,TemprUnit srcUnit, float srcValue, TemprUnit dstUnit, ref float retnDstValue);


        // Nested Types
        public struct ImgRect
        {
            /// <summary>
            /// C# structs default to sequential layout, so these four 8-byte fields are marshalled
            /// in declared order: left, right, top, bottom.
            /// </summary>
            public long left;
            public long right;
            public long top;
            public long bottom;
        }
        /// <summary>
        /// Each field has a matching get_/put_ pair (MeasuType's is get_/put_MeasureType), so the
        /// struct and the single calls describe the same settings; layout is sequential, so field
        /// order and sizes have to line up with the native struct.
        /// </summary>
        public struct MeasuPms
        {
            public short MeasureFlter;
            /// <summary>
            /// An int-backed enum occupying 4 bytes; default(MeasuPms) leaves it at 0, which
            /// matches no TMeasureType name.
            /// </summary>
            public TMeasureType MeasuType;
            public short K_F;
            public short CorrectX0;
            public short CorrectX1;
            public short MaxMeasuLimit;
            public short MinMeasuLimit;
            public short Distance;
            public short Humidity;
            public short DefEmissivity;
            public short ImageWidth;
            public short ImageHeight;
            public short BackgroundT;
            public ImgRect BlackBodyRectArea;
            public float BlackBodyT;
            public short AdjustAD;
            public float ManualAdjustT;
            public TemprUnit ResuTUnit;
            /// <summary>
            /// As a struct field, bool is marshalled by default as a 4-byte Win32 BOOL, not 1 byte.
            /// </summary>
            public bool bEnMancorrAuto;
            public short CurShutterBaseT;
            public short EnvironmentT;
            public short PointTAverADWidth;
            public float fComprADCoef;
        }
        /// <summary>
        /// Members take the values 0, 1 and 2 in declared order.
        /// </summary>
        public enum MeasuStatus
        {
            MeasureNotInit,
            MeasureNormal,
            MeasureAbormal
        }
        /// <summary>
        /// Numbering starts at 1, so 0 is not a named mode.
        /// </summary>
        public enum TMeasureType
        {
            MeasureThrShutter = 1,
            MeasureThrBlackBody = 2
        }
        /// <summary>
        /// Members are 0, 1 and 2 in declared order; used by ResuTUnit and by both unit arguments
        /// of ConvertTempr.
        /// </summary>
        public enum TemprUnit
        {
            CelsiurScale,
            FahrenheitScale,
            KelvinScale
        }
    }
}
