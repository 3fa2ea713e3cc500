/*
 * Records the device's infrared and visible streams to separate AVI files on a background thread.
 * StartRecord sets a volatile flag and starts the loop. Every 40 ms (1000 / 25) the loop takes the
 * current IR and VL bitmaps from _AviFileArgs under the device's lock. WriteFrame appends each to
 * its stream's file, opening a new dated file on the first frame and whenever the open one reaches
 * AFileRecordTimeSecord seconds. StopRecord clears the flag and waits up to a second, and the loop
 * closes both files as it exits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 报警录像：录像线程把设备送入 _AviFileArgs 的红外和可见光帧写入
    /// {VideoSavePath}\{DevID}\yyyy-MM-dd 下的AVI文件，每个文件最长 AFileRecordTimeSecord 秒
    /// </summary>
    public class RecordAvi
    {
        /// <summary>
        /// 录像帧率
        /// </summary>
        private const int FrameFreq = 25;

        private Device _Device;
        private Thread _RecordThread = null;
        /// <summary>
        /// Volatile because StartRecord and StopRecord write it on the caller's thread while the
        /// loop reads it each pass.
        /// </summary>
        private volatile bool _Recording = false;
        /// <summary>
        /// One open file per stream; null between files, so WriteFrame opens a new one.
        /// </summary>
        private AviManager _IRAvi = null;
        private AviManager _VLAvi = null;

        /// <summary>
        /// 待写入的帧
        /// </summary>
        public AviFileArgs _AviFileArgs = new AviFileArgs();

        public RecordAvi(Device device)
        {
            _Device = device;
        }

        /// <summary>
        /// 是否正在录像
        /// </summary>
        public bool Recording
        {
            get { return _Recording; }
        }

        /// <summary>
        /// 开始录像
        /// </summary>
        public bool StartRecord()
        {
            // A second call while recording does nothing; the method returns true in every case.
            if (_Recording)
                return true;
            _Recording = true;
            _RecordThread = new Thread(RecordThreadFun);
            _RecordThread.IsBackground = true;
            _RecordThread.Start();
            return true;
        }

        /// <summary>
        /// 停止录像并关闭文件
        /// </summary>
        public void StopRecord()
        {
            _Recording = false;
            if (_RecordThread != null)
            {
                // Waits at most one second; if the loop is still writing, the reference is dropped
                // and the thread closes its files on its own.
                _RecordThread.Join(1000);
                _RecordThread = null;
            }
        }

        private void RecordThreadFun()
        {
            try
            {
                while (_Recording)
                {
                    Bitmap ir, vl;
                    // Both frames are read under the device's lock so they are taken as a pair.
                    lock (_Device.belrariaObj)
                    {
                        ir = _AviFileArgs.IR;
                        vl = _AviFileArgs.VL;
                    }
                    WriteFrame(ref _IRAvi, ir, "IR");
                    WriteFrame(ref _VLAvi, vl, "VL");
                    // The sleep adds to the write time, so the real rate falls below 25 frames per
                    // second.
                    Thread.Sleep(1000 / FrameFreq);
                }
            }
            catch (Exception ee)
            {
                // Any error ends recording and clears the flag; the files are closed after either
                // kind of exit.
                Console.WriteLine("RecordAvi " + ee.ToString());
                _Recording = false;
            }
            if (_IRAvi != null)
                _IRAvi.ScopeStop();
            if (_VLAvi != null)
                _VLAvi.ScopeStop();
            _IRAvi = null;
            _VLAvi = null;
        }

        /// <summary>
        /// 写入一帧，首帧或文件超时时新建文件
        /// </summary>
        private void WriteFrame(ref AviManager avi, Bitmap bmp, string type)
        {
            // Takes ownership of the bitmap and disposes it on every path past this check.
            if (bmp == null)
                return;
            // With a limit of 60 s, a file opened at 10:00:00 is closed by the first frame at or
            // after 10:01:00, and that frame starts the next file.
            if (avi != null && (DateTime.Now - avi.recordStartTime).TotalSeconds >= AviManager.AFileRecordTimeSecord)
            {
                avi.ScopeStop();
                avi = null;
            }
            if (avi == null)
            {
                // Files go to VideoSavePath\DevID\yyyy-MM-dd as HH_mm_ss_IR.avi or
                // HH_mm_ss_VL.avi, stamped when each file is opened.
                string dir = String.Format("{0}\\{1}\\{2}", _Device.LocalDeviceConfig.StorePara.VideoSavePath, _Device.DevID, DateTime.Now.ToString("yyyy-MM-dd"));
                Directory.CreateDirectory(dir);
                string file = String.Format("{0}\\{1}_{2}.avi", dir, DateTime.Now.ToString("HH_mm_ss"), type);
                avi = new AviManager();
                // If the file cannot be started the frame is dropped, and the next frame tries
                // again.
                if (!avi.ScopeStartAVI(bmp, file, bmp.Width, bmp.Height, FrameFreq))
                {
                    avi = null;
                    bmp.Dispose();
                    return;
                }
            }
            avi.ScopeAFrame(bmp);
            bmp.Dispose();
        }
    }
}
