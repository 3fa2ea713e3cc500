// Stand-in for the visible-light camera's network SDK (HCNetSDK, a native DLL on Windows).
// The camera is not rebuilt: login, preview, configuration and PTZ calls answer as on success
// (handles from 0, true), so the project's code goes on; the data callback is never called.
using System;

namespace ZENDENO.DataActivity
{
    public class HCNetSDK
    {
        #region 常量
        public const uint NET_DVR_GET_PICCFG_V30 = 1;
        public const uint NET_DVR_SET_PICCFG_V30 = 2;

        public const uint NET_DVR_SYSHEAD = 1;
        public const uint NET_DVR_STREAMDATA = 2;
        public const uint NET_DVR_AUDIOSTREAMDATA = 3;
        public const uint NET_DVR_STD_VIDEODATA = 4;
        public const uint NET_DVR_STD_AUDIODATA = 5;

        /// <summary>
        /// These PTZ and preset numbers belong to this stub; the real HCNetSDK uses other command
        /// codes for the same names.
        /// </summary>
        public const uint ZOOM_IN = 1;
        public const uint ZOOM_OUT = 2;
        public const uint FOCUS_NEAR = 3;
        public const uint FOCUS_FAR = 4;
        public const uint TILT_UP = 5;
        public const uint TILT_DOWN = 6;
        public const uint PAN_LEFT = 7;
        public const uint PAN_RIGHT = 8;
        public const uint UP_LEFT = 9;
        public const uint UP_RIGHT = 10;
        public const uint DOWN_LEFT = 11;
        public const uint DOWN_RIGHT = 12;
        public const uint WIPER_PWRON = 13;

        public const uint SET_PRESET = 1;
        public const uint CLE_PRESET = 2;
        public const uint GOTO_PRESET = 3;
        #endregion

        public delegate void REALDATACALLBACK(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);
        public delegate void DRAWFUN(int lRealHandle, IntPtr hDc, uint dwUser);

        public struct NET_DVR_DEVICEINFO_V30
        {
        }

        public struct NET_DVR_PICCFG_V30
        {
            public uint dwShowChanName;
            public uint dwShowOsd;
            public ushort wOSDTopLeftX;
            public ushort wOSDTopLeftY;
            public byte byOSDType;
            public byte byDispWeek;
            public byte byOSDAttrib;
        }

        public struct NET_DVR_PREVIEWINFO
        {
            public IntPtr hPlayWnd;
            public int lChannel;
            public uint dwStreamType;
            public uint dwLinkMode;
            public uint dwDisplayBufNum;
        }

        private static int _NextHandle = 0;

        public static bool NET_DVR_Init() { return true; }
        public static bool NET_DVR_Cleanup() { return true; }

        public static int NET_DVR_Login_V30(string ip, int port, string userName, string password, ref NET_DVR_DEVICEINFO_V30 deviceInfo)
        {
            // The address and credentials are ignored, and deviceInfo is left untouched. Login and
            // real-play handles share one counter, whereas the real SDK checks the login and
            // returns -1 on failure.
            return _NextHandle++;
        }

        public static bool NET_DVR_Logout_V30(int userId) { return true; }

        public static bool NET_DVR_GetDVRConfig(int userId, uint command, int channel, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned)
        {
            // Reports the whole buffer as returned but writes nothing into it, so callers read
            // back what the buffer already held. The real SDK fills it with the device's settings.
            bytesReturned = outBufferSize;
            return true;
        }

        public static bool NET_DVR_SetDVRConfig(int userId, uint command, int channel, IntPtr inBuffer, uint inBufferSize) { return true; }

        public static int NET_DVR_RealPlay_V40(int userId, ref NET_DVR_PREVIEWINFO previewInfo, REALDATACALLBACK callback, IntPtr pUser)
        {
            return _NextHandle++;
        }

        public static bool NET_DVR_StopRealPlay(int realHandle) { return true; }
        public static int NET_DVR_GetRealPlayerIndex(int realHandle) { return realHandle; }
        public static bool NET_DVR_RigisterDrawFun(int realHandle, DRAWFUN drawFun, uint user) { return true; }
        public static bool NET_DVR_PTZControl(int realHandle, uint command, uint stop) { return true; }
        public static bool NET_DVR_PTZControlWithSpeed(int realHandle, uint command, uint stop, uint speed) { return true; }
        public static bool NET_DVR_PTZPreset(int realHandle, uint command, uint presetIndex) { return true; }
        public static bool NET_DVR_ControlAutoFocus(int realHandle) { return true; }
        public static bool NET_DVR_ShutterCompensation(int userId) { return true; }
    }
}
