/*
 * Binds a second native face detector, yolo_cpp_dll_VL.dll, whose handle is a ulong rather than an
 * int. The parameterless initdetector overload supplies fixed relative model paths and GPU 0, and
 * uninitdetector takes the value it returns. Detection fills APIstObjPos with a block of 60 boxes.
 * APIdetectingROI also takes x and y point arrays, and its managed overload pins two int arrays so
 * their addresses stay valid for the native call.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENDENO.DataActivity
{
    public class VLFaceDetectDll
    {
        public const int WAIT = 0;
        public const int DETECT = 1;
        public const int TRACK = 2;
        const string staFilename = "192.168.1.64_01_20180829113522686_7.mp4";
        const string staOutfilename = "result.avi";
        const string staModel_folder = "model\\";
        const string staNet12_definition = "model\\det1-memory.prototxt";
        const string staNet12_weights = "model\\det1.caffemodel";
        const string staNet12_stitch_definition = "model\\det1-memory-stitch.prototxt";
        /// <summary>
        /// The stitch net reuses the net12 weights file; only its definition file differs.
        /// </summary>
        const string staNet12_stitch_weights = "model\\det1.caffemodel";
        const string staNet24_definition = "model\\det2-memory.prototxt";
        const string staNet24_weights = "model\\det2.caffemodel";
        const string staNet48_definition = "model\\det3-memory.prototxt";
        const string staNet48_weights = "model\\det3.caffemodel";
        const string staNetLoc_definition = "model\\det4-memory.prototxt";
        const string staNetLoc_weights = "model\\det4.caffemodel";
        const int stagpu_id = 0;

        const string yolo_cpp_dll_path = "yolo_cpp_dll_VL.dll";
        [DllImport(yolo_cpp_dll_path, EntryPoint = "initdetector", CallingConvention = CallingConvention.StdCall)]
        public static extern ulong initdetector(string net12_definition, string net12_weights, string net12_stitch_definition, string net12_stitch_weights, string net24_definition, string net24_weights, string net48_definition, string net48_weights, string netLoc_definition, string netLoc_weights, int gpu_id);
        /// <summary>
        /// Lets callers skip the ten model paths by forwarding the constants in the order the
        /// native export expects, with GPU 0.
        /// </summary>
        public static ulong initdetector()
        {            
            return initdetector(staNet12_definition, staNet12_weights, staNet12_stitch_definition, staNet12_stitch_weights, staNet24_definition, staNet24_weights, staNet48_definition, staNet48_weights, staNetLoc_definition, staNetLoc_weights, stagpu_id);
        }

        [DllImport(yolo_cpp_dll_path, EntryPoint = "uninitdetector", CallingConvention = CallingConvention.StdCall)]
        public static extern void uninitdetector(ulong id);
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
            /// Same fixed 60-element inline array as the IR detector: allocate exactly 60 entries
            /// before passing the struct to native code.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60, ArraySubType = UnmanagedType.Struct)]
            public stRectPos[] bboxs;
            public int num;
            public UInt32 nextState;
        }
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APIcompareIOU", CallingConvention = CallingConvention.StdCall)]
        public static extern bool APIcompareIOU(ulong id, stRectPos APItbox, ref APIstObjPos APIframe_state, float thresh);
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APIdetecting", CallingConvention = CallingConvention.StdCall)]
        public static extern void APIdetecting(ulong id, ref APIstObjPos APIpstFacePos, IntPtr pucIrImg, double thresh, int nWidth, int nHeight, int nNum,int nMinFaceSize =50);
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APItrackingNew", CallingConvention = CallingConvention.StdCall)]
        public static extern void APItrackingNew(ulong id, IntPtr pucIrImg, ref APIstObjPos APIpre_frame_state, ref APIstObjPos APIcur_frame_state, bool isAdd, int nWidth, int nHeight);
        [DllImport(yolo_cpp_dll_path, EntryPoint = "APIdetectingROI", CallingConvention = CallingConvention.StdCall)]
        public static extern void APIdetectingROI(ulong id, ref APIstObjPos APIpstFacePos, IntPtr pucIrImg, double thresh, int nWidth, int nHeight, int nNum, int nMinFaceSize, IntPtr x, IntPtr y, int nPointNum, int nCutWidth = 400, int nCutHeight = 400);
        /// <summary>
        /// Managed overload taking int arrays; nPointNum is passed through as given, not derived
        /// from x.Length or y.Length, and the cut size defaults to 400 by 400.
        /// </summary>
        public static void APIdetectingROI(ulong id, ref APIstObjPos APIpstFacePos, IntPtr pucIrImg, double thresh, int nWidth, int nHeight, int nNum, int nMinFaceSize,int[] x, int[] y, int nPointNum, int nCutWidth = 400, int nCutHeight = 400)
        {
            // Pinning keeps the garbage collector from moving the arrays while native code reads
            // them through the raw addresses.
            GCHandle hx = GCHandle.Alloc(x, GCHandleType.Pinned);
            GCHandle hy = GCHandle.Alloc(y, GCHandleType.Pinned);
            try
            {
                IntPtr px = hx.AddrOfPinnedObject();
                IntPtr py = hy.AddrOfPinnedObject();
                APIdetectingROI(id, ref  APIpstFacePos, pucIrImg, thresh, nWidth, nHeight, nNum, nMinFaceSize, px, py, nPointNum, nCutWidth, nCutHeight);
            }
            finally
            {
                // Freed in finally so both pins are released even if the native call throws; a
                // pinned handle left alive would keep the arrays fixed in the heap.
                hx.Free();
                hy.Free();
            }
        }

        }
}
