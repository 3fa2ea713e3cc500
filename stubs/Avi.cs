// Stand-in for the Windows AVIFile API (avifil32.dll): the entry points, constants and
// structures that AviManager calls, declared against avifil32.dll. On Windows they reach the
// system library; elsewhere the DLL is missing and the calls throw DllNotFoundException.
using System;
using System.Runtime.InteropServices;

namespace ZENDENO.DataActivity
{
    public class Avi
    {
        public const int OF_WRITE = 0x00000001;
        public const int OF_CREATE = 0x00001000;
        public const int AVIERR_OK = 0;
        /// <summary>
        /// mmioFOURCC('v', 'i', 'd', 's')
        /// </summary>
        public const int streamtypeVIDEO = 0x73646976;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RECT
        {
            public uint left;
            public uint top;
            public uint right;
            public uint bottom;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct AVISTREAMINFO
        {
            public int fccType;
            public int fccHandler;
            public int dwFlags;
            public int dwCaps;
            public short wPriority;
            public short wLanguage;
            public int dwScale;
            public int dwRate;
            public int dwStart;
            public int dwLength;
            public int dwInitialFrames;
            public int dwSuggestedBufferSize;
            public int dwQuality;
            public int dwSampleSize;
            public RECT rcFrame;
            public int dwEditCount;
            public int dwFormatChangeCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPINFOHEADER
        {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AVICOMPRESSOPTIONS
        {
            public int fccType;
            public int fccHandler;
            public int dwKeyFrameEvery;
            public int dwQuality;
            public int dwBytesPerSecond;
            public int dwFlags;
            public IntPtr lpFormat;
            public int cbFormat;
            public IntPtr lpParms;
            public int cbParms;
            public int dwInterleaveEvery;
        }

        [DllImport("avifil32.dll")]
        public static extern void AVIFileInit();

        [DllImport("avifil32.dll")]
        public static extern void AVIFileExit();

        [DllImport("avifil32.dll", CharSet = CharSet.Unicode)]
        public static extern int AVIFileOpen(ref int ppfile, string szFile, int uMode, int pclsidHandler);

        [DllImport("avifil32.dll")]
        public static extern int AVIFileRelease(int pfile);

        [DllImport("avifil32.dll")]
        public static extern int AVIFileCreateStream(int pfile, out IntPtr ppavi, ref AVISTREAMINFO psi);

        [DllImport("avifil32.dll")]
        public static extern int AVIMakeCompressedStream(out IntPtr ppsCompressed, IntPtr psSource, ref AVICOMPRESSOPTIONS lpOptions, int pclsidHandler);

        [DllImport("avifil32.dll")]
        public static extern int AVIStreamSetFormat(IntPtr pavi, int lPos, ref BITMAPINFOHEADER lpFormat, int cbFormat);

        [DllImport("avifil32.dll")]
        public static extern int AVIStreamWrite(IntPtr pavi, int lStart, int lSamples, IntPtr lpBuffer, int cbBuffer, int dwFlags, int dummy1, int dummy2);

        [DllImport("avifil32.dll")]
        public static extern int AVIStreamRelease(IntPtr pavi);
    }
}
