// Stand-in for the visible-light camera's player library (PlayCtrl, a native DLL on Windows).
// Port and stream calls answer as on success; as no stream data ever arrives, there is no
// decoded picture, so the BMP and JPEG grabs answer false.
using System;

namespace ZENDENO.DataActivity
{
    public class PlayCtrl
    {
        private static int _NextPort = 0;

        public static bool PlayM4_GetPort(ref int port)
        {
            port = _NextPort++;
            return true;
        }

        public static bool PlayM4_FreePort(int port) { return true; }
        public static bool PlayM4_SetStreamOpenMode(int port, uint mode) { return true; }
        public static bool PlayM4_OpenStream(int port, IntPtr fileHead, uint headSize, uint bufferPoolSize) { return true; }
        public static bool PlayM4_CloseStream(int port) { return true; }
        public static bool PlayM4_SetDisplayBuf(int port, uint frameNum) { return true; }
        public static bool PlayM4_Play(int port, IntPtr hWnd) { return true; }
        public static bool PlayM4_Stop(int port) { return true; }
        public static bool PlayM4_InputData(int port, IntPtr buffer, uint size) { return true; }

        public static bool PlayM4_GetBMP(int port, IntPtr bmpBuffer, uint bufferSize, ref uint bmpSize)
        {
            bmpSize = 0;
            return false;
        }

        public static bool PlayM4_GetJPEG(int port, IntPtr jpegBuffer, uint bufferSize, ref uint jpegSize)
        {
            jpegSize = 0;
            return false;
        }

        public static uint PlayM4_GetLastError(int port) { return 0; }
    }
}
