// Stand-in for the infrared camera's network SDK (NetMTCoreSDKNew, a native DLL on Windows).
// The camera is not rebuilt: each call answers as the camera would on success (a device type,
// login and session ids, 0 for done), so the project's code goes on; no frame is ever delivered.
using System;
using System.Text;

namespace ZENDENO.DataActivity
{
    public class NetMTCoreSDKNew
    {
        public enum GD_MTC_IRDeviceType
        {
            DEVICE_TYPE_UNKNOWN = 0,
            NET,
            NETHS,
            ZS02B640x480HS,
        }

        public enum PULL_DATA_TYPE
        {
            PULL_DATA_TYPE_Y16_ONLY = 0,
            PULL_DATA_TYPE_H264_AND_Y16,
        }

        public struct GD_MTC_IRDeviceInfo
        {
            public string IpAddress;
            public GD_MTC_IRDeviceType DevType;
            public int ImgWidth;
            public int ImgHeight;
        }

        public struct GD_MTC_CALLBACK_Y16Info
        {
            public int ImgWidth;
            public int ImgHeight;
            public IntPtr Y16Data;
            public int Y16DataLen;
        }

        public struct GD_MTC_CALLBACK_RGBInfo
        {
            public int ImgWidth;
            public int ImgHeight;
            public IntPtr RGBData;
            public int RGBDataLen;
        }

        public struct GD_MTC_CALLBACK_LinkStateInfo
        {
        }

        public delegate int PROCESS_RGB_CB(ref GD_MTC_CALLBACK_RGBInfo info, IntPtr pUser);
        public delegate int PROCESS_Y16_CB(ref GD_MTC_CALLBACK_Y16Info info, IntPtr pUser);
        public delegate int PROCESS_LinkState_CB(ref GD_MTC_CALLBACK_LinkStateInfo info, IntPtr pUser);

        public struct GD_MTC_IRLinkInfo
        {
            public Delegate DrawFunCB;
            public PROCESS_RGB_CB RGBCB;
            public Delegate H264CB;
            public PROCESS_Y16_CB Y16CB;
            public PROCESS_LinkState_CB LinkStateCB;
            public Delegate AlarmCB;
            public Delegate SnapCB;
            public PULL_DATA_TYPE nPullDataType;
        }

        private static int _NextLoginId = 0;
        private static int _NextSessionId = 100;

        public static int GD_MTC_SDK_Init() { return 0; }

        public static int GD_MTC_SDK_GetDeviceType(string ip, ref GD_MTC_IRDeviceType type)
        {
            // The type is always NET whatever the address, while the library reports the camera's
            // own type.
            type = GD_MTC_IRDeviceType.NET;
            return 0;
        }

        public static int GD_MTC_SDK_Login(GD_MTC_IRDeviceInfo info, IntPtr pUser) { return _NextLoginId++; }
        public static int GD_MTC_SDK_Logout(int loginId) { return 0; }

        public static int GD_MTC_SDK_OpenStream(int loginId, ref GD_MTC_IRLinkInfo linkInfo, int palette, int frames, IntPtr pUser)
        {
            return _NextSessionId++;
        }

        public static int GD_MTC_SDK_CloseStream(int sessionId) { return 0; }
        public static int GD_MTC_SDK_setY16FramePerSecond(int loginId, int frames, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_Shutter(int loginId, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_DisableShutter(int loginId, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_SetShutterTime(int loginId, int time, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_FocusNear(int loginId, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_FocusFar(int loginId, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_FocusStop(int loginId, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_SetPalette(int sessionId, int index, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_SetBrightness(int sessionId, int value) { return 0; }
        public static int GD_MTC_SDK_SetContrast(int sessionId, int value) { return 0; }
        /// <summary>
        /// The builder is left unchanged, so no version text comes back.
        /// </summary>
        public static int GD_MTC_SDK_GetSDKVersion(int sessionId, StringBuilder version, IntPtr pUser) { return 0; }
        public static int GD_MTC_SDK_SetImageFlip(int sessionId, int flag) { return 0; }
        public static int GD_MTC_SDK_saveB2(int sessionId, IntPtr pUser) { return 0; }
    }
}
