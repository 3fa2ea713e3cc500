/*
 * Binds the native face detector in yolo_cpp_dll.dll through StdCall imports: initdetector returns
 * an int, the detecting, tracking and IOU calls take an int id, and uninitdetector takes one to
 * release. Results come back in APIstObjPos, a fixed block of 60 boxes plus state words.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENDENO.DataActivity
{
    public class IRFaceDetectDll
    {
        public const int WAIT = 0;
        public const int DETECT = 1;
        public const int TRACK = 2;
        const string yolo_cpp_dll_path = "yolo_cpp_dll.dll";
        static string configurationFilename = "face-yolov3-tiny.cfg";
        static string weightsFilename = "face-yolov3-tiny_599000.weights";
        /// <summary>
        /// Default arguments are compiled into each call site, so initdetector() passes the literal
        /// cfg and weights names and gpu 0.
        /// </summary>
        [DllImport(yolo_cpp_dll_path, EntryPoint = "initdetector", CallingConvention = CallingConvention.StdCall)]
        public static extern int initdetector(string configurationFilename = "face-yolov3-tiny.cfg", string weightsFilename = "face-yolov3-tiny_599000.weights", int gpu = 0);
        [DllImport(yolo_cpp_dll_path, EntryPoint = "uninitdetector", CallingConvention = CallingConvention.StdCall)]
        public static extern void uninitdetector(int id);
        public struct stRectPos
        {
            public UInt32 x;
            public UInt32 y;
            public UInt32 w;
            public UInt32 h;
            public float prob;
        }
        public struct APIstObjPos
        {
            public UInt32 curState;
            /// <summary>
            /// Marshalled inline as exactly 60 stRectPos, so a managed array passed to native code
            /// must hold 60 elements or marshalling fails.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60, ArraySubType = UnmanagedType.Struct)]
            public stRectPos[] bboxs;
            public int num;
            public UInt32 nextState;
        }
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APIdetecting", CallingConvention = CallingConvention.StdCall)]
        public static extern void APIdetecting(int id, ref APIstObjPos APIpstFacePos, IntPtr pucIrImg, float thresh, int nWidth, int nHeight, int nNum);
        /// <summary>
        /// The previous frame state goes by value and the current one by ref, so only the current
        /// state is written back.
        /// </summary>
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APItrackingNew", CallingConvention = CallingConvention.StdCall)]
        public static extern void APItrackingNew(int id, IntPtr pucIrImg, APIstObjPos APIpre_frame_state, ref APIstObjPos APIcur_frame_state, bool isAdd, int nWidth, int nHeight);
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APIcompareIOU", CallingConvention = CallingConvention.StdCall)]
        public static extern bool APIcompareIOU(int id, stRectPos APItbox, APIstObjPos APIframe_state, float thresh);
    }
}
