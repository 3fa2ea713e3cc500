/*
 * Talks to a remote device over one UDP link: it forwards raw bytes, builds fixed command frames
 * for imaging and correction settings, and runs an FPGA upgrade. FPGAUpgrade sends a start frame,
 * packs a hex-word file into one buffer with a length header and a 16-bit sum, then moves
 * status_Upgrade_fpga to 2. A 10 ms dispatcher timer streams that buffer in 128-byte datagrams. A
 * 20 ms background timer fails any stage that lasts over three seconds. Device replies reach
 * parsedata through the UDP receive event and advance the state; results and failures are reported
 * through OnFpgaUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ZENDENO.Serial;
using System.IO;

namespace ZENDENO.DataActivity
{
    public class TransparentChannelNet
    {
        /// <summary>
        /// Region kept in memory by the ir_set_region_* setters and sent only by
        /// ir_save_region_value, which writes each field as a 16-bit big-endian pair.
        /// </summary>
        struct REGION_VALUE
        {
            public int x;
            public int y;
            public int w;
            public int h;

            public REGION_VALUE(int _x, int _y, int _w, int _h)
            {
                this.x = _x;
                this.y = _y;
                this.w = _w;
                this.h = _h;
            }
        };

        /// <summary>
        /// Watchdog for the upgrade states; System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, not on the dispatcher thread the send timer uses.
        /// </summary>
        System.Timers.Timer FpgaStateCheckTimer;
        /// <summary>
        /// Every frame in this class goes out through this one link, and its receive event feeds
        /// parsedata.
        /// </summary>
        private UDPSerial netserial = null;
        /// <summary>
        /// Updated on every received datagram before parsing.
        /// </summary>
        private DateTime recvTime = DateTime.Now;
        /// <summary>
        /// In the start frame, byte 8 is the XOR of bytes 2 to 7, the same rule the setters below
        /// apply: 0x05 ^ 0xA1 ^ 0x00 ^ 0x0D ^ 0x00 ^ 0x0D = 0xA4.
        /// </summary>
        private byte[] CMD_FpgaUpgrade_Start = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x0D, 0x00, 0x0D, 0xA4, 0xF0 };
        /// <summary>
        /// Reply templates. parsedata checks the length, header and trailer itself and compares
        /// only bytes 2 to 4 with these; in each, byte 4 is the XOR of bytes 2 and 3, for example
        /// 0x01 ^ 0xA2 = 0xA3.
        /// </summary>
        private byte[] CMD_FpgaUpgrade_Start_OK = new byte[] { 0x55, 0xAA, 0x01, 0x00, 0x01, 0xF0 };
        private byte[] CMD_FpgaUpgrade_Check_OK = new byte[] { 0x55, 0xAA, 0x01, 0xA2, 0xA3, 0xF0 };
        private byte[] CMD_FpgaUpgrade_Success = new byte[] { 0x55, 0xAA, 0x01, 0x34, 0x35, 0xF0 };
        private byte[] CMD_FpgaUpgrade_Fail = new byte[] { 0x55, 0xAA, 0x01, 0xA1, 0xA0, 0xF0 };
        /// <summary>
        /// Read cursor shared by both passes in FpgaUpgrade; it is null once a pass reaches the end
        /// of the file.
        /// </summary>
        private string line_fpga;
        /// <summary>
        /// This is the code handed to OnFpgaUpdate; code n carries the info_fpga text at index
        /// n - 1. 0 accompanies success and the start acknowledgement, with no text.
        /// </summary>
        private int status_CallBK_fpga = 0;
        /// <summary>
        /// Upgrade state: 0 idle, 1 start frame sent, 2 streaming the buffer, 3 all bytes sent and
        /// waiting for the check reply, 4 check reply received and waiting for the final reply, 5
        /// final reply received. The watchdog turns 5 back into 0 on its next run, and any nonzero
        /// value makes SendTransparentChannelData drop its data.
        /// </summary>
        private int status_Upgrade_fpga = 0;
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that built this object, so that
        /// thread needs a running dispatcher loop for streaming to happen.
        /// </summary>
        DispatcherTimer FpgaUpgradeSendTimer;
        /// <summary>
        /// The codes this class sets run from 1 to 8, so the last entry is not reached from here.
        /// </summary>
        private string[] info_fpga = new string[] { "File Noe Exist", "Empty File", "File Content Error", "Check Error", "Upgrade Fail", "Net Tranfer Error", "Start CMD Reponse TimeOut", "Upghrade Check Timeout", "Upghrade End CMD Timeout" };
        /// <summary>
        /// Timeouts count from these stamps: fpgaTranferSendStartCmdTime in state 1,
        /// fpgaTranferEndTime in state 3 and fpgachecktime in state 4, each with a 3-second limit.
        /// </summary>
        DateTime fpgachecktime = DateTime.Now;
        DateTime fpgaTranferEndTime = DateTime.Now;
        DateTime fpgaTranferSendStartCmdTime = DateTime.Now;
        /// <summary>
        /// Per-upgrade counters; FPGAUpgrade resets all of them before it reads a file.
        /// </summary>
        private int nLineCnt_fpga = 0;
        /// <summary>
        /// Index of the next buffer byte to send; it only grows during a transfer and reaching
        /// DataLength_fpga ends streaming.
        /// </summary>
        private int DataIndex_fpga = 0;
        private int sumtemp_fpga = 0;
        private int k = 0;
        /// <summary>
        /// Whole buffer length: 4 bytes per file line plus 8 for the length header and the sum.
        /// </summary>
        private int DataLength_fpga = 0;
        private int filelen_fpga = 0;
        private byte[] UpdateBuffer_fpga = null;
        /// <summary>
        /// Set when a line fails hex parsing; cleared at the start of each FPGAUpgrade.
        /// </summary>
        public bool IsFileContentWrong_fpga = false;
        /// <summary>
        /// Percent of the buffer sent; the send tick holds it at 95 at most, and nothing in this
        /// class sets it higher.
        /// </summary>
        public int ProgressValue_fpga = 0;
        /// <summary>
        /// When true, the next send tick disables the send timer; FPGAUpgrade clears it.
        /// </summary>
        private bool IsTimeshoot = false;
        /// <summary>
        /// Set by the start acknowledgement in parsedata, and also set by FPGAUpgrade itself before
        /// it branches on the value.
        /// </summary>
        private bool start_ok = false;
        /// <summary>
        /// Scratch list for one datagram of up to 128 bytes, cleared after every tick.
        /// </summary>
        private List<byte> pDatabuff = new List<byte>();
        /// <summary>
        /// The defaults stay inside the 384 by 288 size used for the two buffers below.
        /// </summary>
        private REGION_VALUE region_value = new REGION_VALUE(0, 0, 383, 287);
        private byte[] rectangle_buf = new byte[384 * 288 * 2];
        private short[] rectangle_point = new short[384 * 288 * 2];
        /// <summary>
        /// Receives the status code and the matching info_fpga text, or null for code 0.
        /// </summary>
        public delegate void OnFpgaUpdateHandle(int status, string infostr);
        public delegate void OnArmUpdateHandle(int status, string infostr);
        /// <summary>
        /// processFpgaCallback raises this from the receive path, the watchdog's thread-pool thread
        /// or the dispatcher thread, so a handler may run on any of them.
        /// </summary>
        public event OnFpgaUpdateHandle OnFpgaUpdate = null;

        /// <summary>
        /// Opens the UDP link and builds both timers disabled; the watchdog starts only in
        /// FPGAUpgrade, and the send timer only once a buffer is packed.
        /// </summary>
        public TransparentChannelNet(string peerIP, ushort peerport, ushort localport = 0)
        {
            // The peer port argument is replaced here, so every instance talks to port 4950 on
            // peerIP.
            peerport = 4950;
            netserial = new UDPSerial(peerIP, peerport, localport, true);
            netserial.OnGetData += new UDPSerial.OnGetDataHandle(OnSerialRecvDataHandle);

            FpgaUpgradeSendTimer = new DispatcherTimer();
            // 10 ms per tick with up to 128 bytes each gives at most about 12.8 KB per second of
            // upgrade data.
            FpgaUpgradeSendTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
            FpgaUpgradeSendTimer.Tick += FpgaUpgradeSend_Tick;
            FpgaUpgradeSendTimer.IsEnabled = false;

            FpgaStateCheckTimer = new System.Timers.Timer();
            this.FpgaStateCheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnFpgaStateCheckTimerEvent);
            // 20 ms between watchdog runs, well under the 3-second stage limits it enforces.
            this.FpgaStateCheckTimer.Interval = 20;
            this.FpgaStateCheckTimer.Enabled = false;
        }

        ~TransparentChannelNet()
        {

        }

        /// <summary>
        /// Passes caller bytes through unchanged, but drops them without any signal while an
        /// upgrade is in any nonzero state, which keeps them out of the upgrade stream.
        /// </summary>
        public void SendTransparentChannelData(byte[] data)
        {
            if (status_Upgrade_fpga != 0)
                return;
            netserial.WriteData(data);
        }

        /// <summary>
        /// datalen is ignored; parsedata relies on data.Length, so the array must hold exactly one
        /// datagram.
        /// </summary>
        private void OnSerialRecvDataHandle(byte[] data,int datalen)
        {
            recvTime = DateTime.Now;
            parsedata(data);
        } 

        /// <summary>
        /// Only six-byte frames with the 0x55 0xAA header and 0xF0 trailer are examined; anything
        /// else is ignored. Because the checksum byte is among the compared bytes, a reply with a
        /// wrong checksum matches no template and is dropped.
        /// </summary>
        private void parsedata(byte[] buffer)
        {
            if (buffer.Length == 6 && buffer[0] == 0x55 && buffer[1] == 0xAA && buffer[5] == 0xF0)
            {
                // The start acknowledgement only records success; it raises no callback and leaves
                // the state unchanged.
                if (buffer[2] == this.CMD_FpgaUpgrade_Start_OK[2] && buffer[3] == this.CMD_FpgaUpgrade_Start_OK[3] && buffer[4] == this.CMD_FpgaUpgrade_Start_OK[4])
                {
                    start_ok = true;
                    status_CallBK_fpga = 0;
                }
                else if (buffer[2] == this.CMD_FpgaUpgrade_Check_OK[2] && buffer[3] == this.CMD_FpgaUpgrade_Check_OK[3] && buffer[4] == this.CMD_FpgaUpgrade_Check_OK[4])
                {
                    // Moves to state 4 and restarts fpgachecktime, giving the device three more
                    // seconds for the success or fail reply; the callback reports code 4 with the
                    // fourth info_fpga text.
                    status_CallBK_fpga = 4;
                    status_Upgrade_fpga = 4;
                    fpgachecktime = System.DateTime.Now;
                    processFpgaCallback();
                }
                else if (buffer[2] == this.CMD_FpgaUpgrade_Success[2] && buffer[3] == this.CMD_FpgaUpgrade_Success[3] && buffer[4] == this.CMD_FpgaUpgrade_Success[4])
                {
                    // Code 0 with null text reports success, and state 5 lets the watchdog return
                    // to idle on its next run.
                    status_CallBK_fpga = 0;
                    status_Upgrade_fpga = 5;
                    processFpgaCallback();
                }
                else if (buffer[2] == this.CMD_FpgaUpgrade_Fail[2] && buffer[3] == this.CMD_FpgaUpgrade_Fail[3] && buffer[4] == this.CMD_FpgaUpgrade_Fail[4])
                {
                    // Failure also ends in state 5, so success and failure finish the same way and
                    // differ only in the reported code.
                    status_CallBK_fpga = 5;
                    status_Upgrade_fpga = 5;
                    processFpgaCallback();
                }
            }
        }

        /// <summary>
        /// Stops streaming before notifying, so every reported result, including a timeout, also
        /// ends the transfer. Exceptions from a handler are swallowed and never reach the timer or
        /// receive callbacks.
        /// </summary>
        void processFpgaCallback()
        {
            if (FpgaUpgradeSendTimer != null)
                FpgaUpgradeSendTimer.IsEnabled = false;
            try
            {
                if (this.OnFpgaUpdate != null)
                {
                    // Codes 1 to 9 carry the info_fpga text at the index one lower; 0 and any
                    // higher code get null.
                    if (status_CallBK_fpga > 0 && status_CallBK_fpga <= info_fpga.Length)
                        this.OnFpgaUpdate(status_CallBK_fpga, info_fpga[status_CallBK_fpga - 1]);
                    else
                        this.OnFpgaUpdate(status_CallBK_fpga, null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disabling the timer for the body and enabling it at the end keeps runs from overlapping,
        /// since Elapsed could otherwise fire again on another thread-pool thread while a slow run
        /// is still busy.
        /// </summary>
        void OnFpgaStateCheckTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {            
            if (FpgaStateCheckTimer == null)
                return;

            FpgaStateCheckTimer.Enabled = false;

            switch (status_Upgrade_fpga)
            {
                // Idle: keeps the send timer stopped, which also covers any failure that reset the
                // state to 0.
                case 0:
                    if (FpgaUpgradeSendTimer.IsEnabled)
                        FpgaUpgradeSendTimer.IsEnabled = false;
                    break;
                case 1:
                    // State 1 ends only when FpgaUpgrade finishes packing the buffer and sets
                    // state 2; if that takes more than 3 seconds from the start frame, code 7 is
                    // reported.
                    TimeSpan TimeSpanTR = DateTime.Now - fpgaTranferSendStartCmdTime;
                    if (TimeSpanTR.TotalSeconds > 3)
                    {
                        status_CallBK_fpga = 7;
                        status_Upgrade_fpga = 0;
                        processFpgaCallback();
                    }
                    break;
                case 2:
                    // Turns streaming back on if it was switched off while the state is still 2,
                    // for example through IsTimeshoot.
                    if (!FpgaUpgradeSendTimer.IsEnabled)
                        FpgaUpgradeSendTimer.IsEnabled = true;
                    break;
                case 3:
                    // After the last chunk, the device has 3 seconds to send the check reply
                    // before code 8 is reported.
                    TimeSpan TimeSpanET = DateTime.Now - fpgaTranferEndTime;
                    if (TimeSpanET.TotalSeconds > 3)
                    {
                        status_CallBK_fpga = 8;
                        status_Upgrade_fpga = 0;
                        processFpgaCallback();
                    }
                    break;
                case 4:
                    // After the check reply, the device has 3 seconds from fpgachecktime to send
                    // success or fail; missing that limit also reports code 8.
                    TimeSpan TimeSpanFC = DateTime.Now - fpgachecktime;
                    if (TimeSpanFC.TotalSeconds > 3)
                    {
                        status_CallBK_fpga = 8;
                        status_Upgrade_fpga = 0;
                        processFpgaCallback();
                    }
                    break;
                case 5:
                    // Final reply handled: returning to idle lets SendTransparentChannelData send
                    // again.
                    status_Upgrade_fpga = 0;
                    break;
                default:
                    break;
            }

            FpgaStateCheckTimer.Enabled = true;
        }

        /// <summary>
        /// The state and stamp are set before the write, so the start timeout counts from just
        /// before the frame leaves.
        /// </summary>
        void SendFpgaUpgradeStartCMD()
        {
            this.status_Upgrade_fpga = 1;
            fpgaTranferSendStartCmdTime = System.DateTime.Now;
            netserial.WriteData(CMD_FpgaUpgrade_Start);
        }

        /// <summary>
        /// Returns false for a missing, empty or unparsable file, each also reported through
        /// OnFpgaUpdate. True only means the buffer is packed and streaming has begun; the device's
        /// verdict arrives later through OnFpgaUpdate.
        /// </summary>
        public bool FPGAUpgrade(string filename)
        {
            // A missing file reports code 1 before any frame is sent.
            if (!File.Exists(filename))
            {
                status_CallBK_fpga = 1;
                status_Upgrade_fpga = 0;
                processFpgaCallback();
                return false;
            }

            // Resets every per-upgrade counter so a second upgrade starts at byte 0 with a fresh
            // sum; without this, streaming would resume from the previous end position.
            nLineCnt_fpga = 0;
            DataIndex_fpga = 0;
            line_fpga = null;
            sumtemp_fpga = 0;
            k = 0;
            DataLength_fpga = 0;
            filelen_fpga = 0;
            UpdateBuffer_fpga = null;
            IsFileContentWrong_fpga = false;
            ProgressValue_fpga = 0;
            IsTimeshoot = false;

            status_CallBK_fpga = 0;

            start_ok = false;
            fpgachecktime = System.DateTime.Now;
            fpgaTranferEndTime = System.DateTime.Now;
            // The start frame goes out and the watchdog starts before the file is read, so loading
            // the file runs under the state 1 timeout.
            this.SendFpgaUpgradeStartCMD();
            FpgaStateCheckTimer.Enabled = true;
            status_Upgrade_fpga = 1;
            // Blocks the calling thread for 20 ms after the start frame, before the file is
            // loaded.
            System.Threading.Thread.Sleep(20);
            start_ok = true;
            if (start_ok)
            {
                // Loads and packs the file, then hands off to the send timer; its result is
                // returned as is.
                return FpgaUpgrade(filename);
            }
            else
            {
                status_CallBK_fpga = 7;
                status_Upgrade_fpga = 0;
                processFpgaCallback();
                return false;
            }
        }

        public bool ArmUpgrade()
        {
            sendArmUpgradeCMD();
            return true;
        }

        void sendArmUpgradeCMD()
        {
        }

        private bool FpgaUpgrade(string UpdateFileName)
        {
            int i = 0, j = 0;
            byte[] UpdateBuf = null;

            // First pass only counts lines, which sizes the buffer.
            using (StreamReader sr = new StreamReader(UpdateFileName))
            {
                while ((line_fpga = sr.ReadLine()) != null)
                {
                    nLineCnt_fpga++;
                }
            }
            i = 0;
            j = 0;

            // A file with no lines reports code 2.
            if (nLineCnt_fpga < 1)
            {
                status_CallBK_fpga = 2;
                status_Upgrade_fpga = 0;
                processFpgaCallback();

                return false;
            }

            filelen_fpga = nLineCnt_fpga * 4;
            DataLength_fpga = filelen_fpga + 8; //filelen_fpga+8
            UpdateBuf = new byte[DataLength_fpga];
            // The header stores the payload length only, least significant byte first: 1000 lines
            // give 4000 = 0x0FA0, written A0 0F 00 00.
            UpdateBuf[j++] = (byte)(DataLength_fpga - 8);
            UpdateBuf[j++] = (byte)((DataLength_fpga - 8) >> 8);
            UpdateBuf[j++] = (byte)((DataLength_fpga - 8) >> 16);
            UpdateBuf[j++] = (byte)((DataLength_fpga - 8) >> 24);

            // The inner while reads the whole file in one pass, after which line_fpga is null and
            // the break leaves the for loop, so this loop body runs once.
            for (i = 0; i < nLineCnt_fpga; i++)
            {
                UInt32 value = 0;
                using (StreamReader sr = new StreamReader(UpdateFileName))
                {
                    while ((line_fpga = sr.ReadLine()) != null)
                    {
                        try
                        {
                            // Each line is one 32-bit hex word. Values with the top bit set come
                            // back negative from ToInt32 and keep their bits through the cast. Any
                            // line ToInt32 rejects, including an empty or over-long one, throws
                            // and aborts with code 3.
                            value = (UInt32)System.Convert.ToInt32(line_fpga, 16);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                            status_CallBK_fpga = 3;
                            status_Upgrade_fpga = 0;
                            processFpgaCallback();
                            IsFileContentWrong_fpga = true;
                            return false;
                        }

                        // The sum adds the low and high 16-bit halves as unsigned values:
                        // 0x12345678 adds 0x5678 + 0x1234 = 0x68AC.
                        UInt16 natureVideo = (UInt16)(value & 0x0000ffff);
                        UInt16 ir = (UInt16)((value >> 16) & 0x0000ffff);
                        sumtemp_fpga += natureVideo;
                        sumtemp_fpga += ir;
                        // Each word goes in least significant byte first, so 0x12345678 becomes 78
                        // 56 34 12.
                        UpdateBuf[j++] = (byte)(value);
                        UpdateBuf[j++] = (byte)(value >> 8);
                        UpdateBuf[j++] = (byte)(value >> 16);
                        UpdateBuf[j++] = (byte)(value >> 24);
                    }
                    if (line_fpga == null)
                        break;
                }
            }

            // The sum fills the last four bytes, and j ends at DataLength_fpga - 1, so the layout
            // lines up only when the second pass reads as many lines as the first.
            UpdateBuf[j++] = (byte)(sumtemp_fpga);
            UpdateBuf[j++] = (byte)(sumtemp_fpga >> 8);
            UpdateBuf[j++] = (byte)(sumtemp_fpga >> 16);
            UpdateBuf[j] = (byte)(sumtemp_fpga >> 24);
            UpdateBuffer_fpga = UpdateBuf;
            // State 2 and the send timer hand control to FpgaUpgradeSend_Tick; the watchdog also
            // re-enables the timer while the state stays 2.
            status_Upgrade_fpga = 2;
            FpgaUpgradeSendTimer.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Runs every 10 ms on the dispatcher thread and sends at most one datagram of up to 128
        /// bytes per tick. A 4,008-byte buffer takes 32 ticks, the last one carrying 40 bytes.
        /// </summary>
        void FpgaUpgradeSend_Tick(object sender, EventArgs e)
        {
            // Stops later ticks, but this tick's body still runs.
            if (IsTimeshoot)
            {
                FpgaUpgradeSendTimer.IsEnabled = false;
            }
            if (status_Upgrade_fpga == 2)
            {
                // k counts attempts, not bytes: near the end the loop still runs 128 times but
                // adds only the bytes that remain.
                for (k = 0; k < 128; k++)
                {
                    if (DataIndex_fpga < DataLength_fpga)
                        this.pDatabuff.Add(UpdateBuffer_fpga[DataIndex_fpga++]);
                }
                try
                {
                    // A failed write reports code 6 and returns to idle; DataIndex_fpga has
                    // already moved past the lost chunk.
                    netserial.WriteData(pDatabuff.ToArray());
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    status_CallBK_fpga = 6;
                    status_Upgrade_fpga = 0;
                    processFpgaCallback();
                }

                // Once the last byte is out, state 3 starts the 3-second wait for the check reply,
                // measured from fpgaTranferEndTime.
                if (DataIndex_fpga == DataLength_fpga)
                {
                    status_Upgrade_fpga = 3;
                    fpgaTranferEndTime = System.DateTime.Now;
                    fpgachecktime = System.DateTime.Now;
                }
                // Integer percent of bytes sent: 128 of 4,008 gives 3. The cap holds the value at
                // 95 even after the last chunk.
                ProgressValue_fpga = DataIndex_fpga * 100 / DataLength_fpga;
                if (ProgressValue_fpga > 95)
                    ProgressValue_fpga = 95;

                // Cleared so the next datagram holds only the next chunk.
                pDatabuff.Clear();
            }
        }


        //////////////红外透明传输
        //亮度
        public int ir_setbrightness(int b)
        {
            // Ten-byte frame: header at 0 and 1, value at 7 (or 6 and 7), XOR of bytes 2 to 7 at
            // 8, trailer 0xF0. For b = 0x40: 0x05 ^ 0x02 ^ 0x01 ^ 0x03 ^ 0x00 ^ 0x40 = 0x45.
            // (byte)b keeps only the low 8 bits, so 300 goes out as 0x2C.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x01, 0x03, 0x00, 0x30, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //对比度
        public int ir_setcontrast(int c)
        {
            // Same layout as ir_setbrightness; only byte 5 differs.
            byte[] data = { 0x55, 0xAA, 0x05, 0x02, 0x01, 0x02, 0x00, 0x30, 0x00, 0xF0 };
            data[7] = (byte)c;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //调色板设置
        public int ir_setpalette(int n)
        {            
            // Low 8 bits of n go in byte 7; the checksum is recomputed over bytes 2 to 7.
            byte[] data = { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x02, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //MFSCorrectValue
        public int ir_setmfs(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x01, 0x00, 0x00, 0x00, 0xF0 };
            
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //AutoFocusMax
        public int ir_setafsmax(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x02, 0x00, 0x00, 0x00, 0xF0 };

            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //AutoFocusMin
        public int ir_setafsmin(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x03, 0x00, 0x00, 0x00, 0xF0 };

            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //VSKcorrectIntegration
        public int ir_setint(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x07, 0x00, 0x00, 0x00, 0xF0 };
            // Big-endian 16-bit split: 1000 gives 0x03 and 0xE8. Division and remainder truncate
            // toward zero, so -1 gives 0x00 and 0xFF, unlike the shift form in ir_setvsk.
            data[6] = (byte)(n / 256);
            data[7] = (byte)(n % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //SaveMode
        public int ir_setsaveparam(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x05, 0x00, 0x01, 0x00, 0xF0 };

            // Only 3 passes through; every other value, including 0, is sent as 1.
            if (n != 3)
            {
                n = 1;
            }
            
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //VSKgear
        public int ir_setvskgear(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x0A, 0x00, 0x00, 0x00, 0xF0 };

            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //TimingcompensationEnabled，启用/禁用导通电阻补偿
        public int ir_settimingcompensationenabled(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x12, 0x00, 0x00, 0x00, 0xF0 };

            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //Zoom
        public int ir_setzoom(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x03, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //Enhance
        public int ir_setenhance(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x02, 0x04, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //MirrorFilp 镜像反转
        public int ir_setreverse(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x01, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //ShutterMode
        public int ir_setshutter(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x11, 0x00, 0x01, 0x00, 0xF0 };
            // Here the argument goes into byte 5 instead of byte 7: n = 1 gives 0x11, and byte 7
            // stays 0x01.
            data[5] = (byte)(n + 0x10);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //FocusMode
        public int ir_setfocus(int n)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x06, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)n;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //root
        public int ir_setroot(int n)
        {
            // Four-byte frame with no header or trailer. n is added to the '0' character, so 1
            // gives 0x31, and the last byte is the XOR of the first three: 0x4D ^ 0x30 ^ 0x31 =
            // 0x4C.
            byte[] data = new byte[] { 0x4D, 0x30, 0x00, 0x00 }; //{'M','0',0,0}
            data[2] = (byte)(n + 0x30);
            data[3] = (byte)(data[0] ^ data[1] ^ data[2]);
            netserial.WriteData(data);
            return 0;
        }

        //VSKcorrectValue
        public int ir_setvsk(short b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x0B, 0x00, 0x00, 0x00, 0xF0 };

            // A short split by shifting, so -2 goes out as 0xFF and 0xFE, the two's-complement
            // bytes.
            data[6] = (byte)(b >> 8);
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //FIDcorrect
        public int ir_setfid(short b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x06, 0x00, 0x00, 0x00, 0xF0 };

            // Same big-endian short encoding as ir_setvsk.
            data[6] = (byte)(b >> 8);
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //gain
        public int ir_setgain(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x08, 0x00, 0x00, 0x00, 0xF0 };

            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //补偿时间
        int ir_setcompensatetime(byte b)
        {
            // Takes a byte directly, so no truncation happens; the method is private.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x03, 0x00, 0x00, 0x00, 0xF0 };

            data[7] = b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_cursor_mode
        public int ir_set_cursor_mode(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x11, 0x00, 0x00, 0x00, 0xF0 };

            // Maps 0 and 4 to 0x04, 1 and 5 to 0x05, 3 and 6 to 0x01, and 7 to 0x03; 2 and every
            // other value give 0x06.
            if (b == 0 || b == 4)
                data[7] = 0x04;
            else if (b == 1 || b == 5)
                data[7] = 0x05;
            else if (b == 2)
                data[7] = 0x06;
            else if (b == 3 || b == 6)
                data[7] = 0x01;
            else if (b == 7)
                data[7] = 0x03;
            else
                data[7] = 0x06;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_analyse_type
        public int ir_set_analyse_mode(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x13, 0x00, 0x00, 0x00, 0xF0 };

            // Only values above 2 are replaced by 0; a negative value is sent as its low byte, so
            // -1 gives 0xFF.
            if (b > 2)
                data[7] = 0;
            else
                data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //BL_compensate
        public int ir_BL_compensate(int b)
        {
            // The argument is not used; the frame is fixed, with 0x01 at byte 7.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x04, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //BH_compensate
        public int ir_BH_compensate(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x05, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //calc_load_save_K
        public int ir_calc_K(int b)
        {
            // Like ir_BL_compensate, this frame and the next three ignore their argument and
            // differ only in byte 5.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x06, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //save_K
        public int ir_save_K(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x07, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //load_K
        public int ir_load_K(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x08, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //load_first_K
        public int ir_load_first_K(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x00, 0x09, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_cursor_ctrl，设置光标显示
        public int ir_cursor_ctrl(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x01, 0x00, 0x00, 0x00, 0xF0 };
            // Only the low nibble is kept: 0x13 is sent as 0x03.
            data[7] = (byte)(b & 0x0f);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_dead_point_x
        public int ir_dead_point_x(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x0A, 0x00, 0x00, 0x00, 0xF0 };
            // Coordinates are cut to 12 bits: 300 = 0x12C gives 0x01 and 0x2C, and 5000 = 0x1388
            // gives 0x03 and 0x88.
            data[6] = (byte)((b >> 8) & 0x0f);
            data[7] = (byte)(b & 0xff);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_dead_point_y
        public int ir_dead_point_y(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x0B, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)((b >> 8) & 0x0f);
            data[7] = (byte)(b & 0xff);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_manual_dead_point
        public int ir_manual_dead_point(int b)
        {
            // Argument not used; fixed frame with 0x01 at byte 7.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x0C, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //win_save_dead_point
        public int ir_save_dead_point(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x0D, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_region_x
        public int ir_set_region_x(int b)
        {
            // The region setters change only the in-memory copy; nothing is sent until
            // ir_save_region_value.
            this.region_value.x = b;
            return 0;
        }

        //set_region_y
        public int ir_set_region_y(int b)
        {
            this.region_value.y = b;
            return 0;
        }

        //set_region_w
        public int ir_set_region_w(int b)
        {
            this.region_value.w = b;
            return 0;
        }

        //set_region_h
        public int ir_set_region_h(int b)
        {
            this.region_value.h = b;
            return 0;
        }

        //set_focus_mode
        public int ir_set_focus_mode(int b)
        {
            // Builds the same frame as ir_setfocus for the same argument.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x06, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_shutter_switch
        public int ir_shutter_switch(int b)
        {
            // Builds the same frame as ir_settimingcompensationenabled and
            // ir_Set_ShutterSwitchEnable for the same argument.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x12, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //save_region_value
        public int ir_save_region_value(byte[] value)
        {
            // Sixteen-byte frame built from region_value; the value argument is not used.
            byte[] data = new byte[] { 0x55, 0xAA, 0x0B, 0xA3, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xF0 };

            //确认数据有效性
            if (region_value.x == -1 || region_value.y == -1 ||
                region_value.w == -1 || region_value.h == -1)
                return -1;

            // Each field goes high byte first, keeping 16 bits: width 383 = 0x017F gives 0x01 and
            // 0x7F, and anything above 0xFFFF loses its upper bits.
            data[6] = (byte)((region_value.x >> 8) & 0xff);
            data[7] = (byte)(region_value.x & 0xff);

            data[8] = (byte)((region_value.y >> 8) & 0xff);
            data[9] = (byte)(region_value.y & 0xff);

            data[10] = (byte)((region_value.w >> 8) & 0xff);
            data[11] = (byte)(region_value.w & 0xff);

            data[12] = (byte)((region_value.h >> 8) & 0xff);
            data[13] = (byte)(region_value.h & 0xff);

            // The checksum covers bytes 2 to 13, the whole span between header and checksum, by
            // the same XOR rule as the ten-byte frames.
            data[14] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7] ^ data[8] ^ data[9] ^ data[10] ^ data[11] ^ data[12] ^ data[13]);
            netserial.WriteData(data);
            return 0;
        }

        //set_stepping_motor
        public int ir_set_stepping_motor(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x00, 0x12, 0x00, 0x00, 0x00, 0xF0 };
            // Same big-endian 16-bit split as ir_setint, with the same truncation for negative
            // values.
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_stepping_motor_mode
        public int ir_set_stepping_motor_mode(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x1C, 0x00, 0x00, 0x00, 0xF0 };
            // Low 8 bits of b only; this and the next three frames differ only in byte 5.
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_stepping_motor_manual_speed
        public int ir_set_stepping_motor_manual_speed(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x1D, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_stepping_motor_auto_max
        public int ir_set_stepping_motor_auto_max(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x1E, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_stepping_motor_auto_min
        public int ir_set_stepping_motor_auto_min(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x01, 0x1F, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //set_vdac_trm
        public int ir_set_vdac_trm(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x02, 0x05, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        /*FPGA参数调节*/
        //设置两点校正基础调整值
        public int ir_set_nuc_basic_tunning(int b)
        {
            // This group shares 0xA1 0x03 at bytes 3 and 4 and sends the low 8 bits of b in byte
            // 7.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x01, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置两点校正中间调整值
        public int ir_set_nuc_middle_tunning(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x02, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置两点校正细调整值
        public int ir_set_nuc_fine_tunning(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x03, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //两点校正调整值加载
        public int ir_set_nuc_load(int b)
        {
            // Argument not used; fixed frame with 0x01 at byte 7.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x08, 0x00, 0x01, 0x00, 0xF0 };
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置VSK两点校正调试循环开关
        public int ir_set_vsk_loop_switch(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x10, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置VSK两点校正低温目标值调试开关
        public int ir_set_vsk_tunning_switch(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x11, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置非均匀性校正动态坏点检测开关
        public int ir_set_nuc_dot_switch(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x0A, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置滑档查询开关
        public int ir_set_fpga_version_switch(int b)
        {
            // Command group 0xA1 0x04; this value is one byte, while the temperature and
            // coefficient setters below send two.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x0D, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置自动切换二档时间
        public int ir_set_second_gear_time(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x0E, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置积分时间
        public int ir_set_int_rate(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x0F, 0x00, 0x00, 0x00, 0xF0 };
            // Two-byte value: 600 gives 0x02 and 0x58.
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置电阻系数
        public int ir_set_detector_K(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x10, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置每K变化电压
        public int ir_set_detector_mV(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x11, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置探测器温度
        public int ir_set_temp_cold_hot(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x13, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置变滑档使能
        public int ir_set_switch_enable(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x12, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置非均匀性校正单点校正开关
        public int ir_set_single_switch(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x03, 0x13, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置TEC系数N
        public int ir_set_tec_N(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x08, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置亮度调整算法
        public int ir_set_dimming_algorithm(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x01, 0x04, 0x00, 0x00, 0x00, 0xF0 };
            // Values outside 0 to 2 are sent as 0.
            if (b < 0 || b > 2)
            {
                b = 0;
            }
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置增强算法
        public int ir_set_enhance_algorithm(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x02, 0x00, 0x00, 0x00, 0xF0 };
            // Values outside 0 to 1 are sent as 0.
            if (b < 0 || b > 1)
            {
                b = 0;
            }
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置细节增益
        public int ir_set_detail_gain(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x02, 0x02, 0x03, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置log增益
        public int ir_set_log_gain(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA0, 0x00, 0x13, 0x00, 0x00, 0x00, 0xF0 };
            // Values outside 0 to 1 are sent as 0.
            if (b < 0 || b > 1)
            {
                b = 0;
            }
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置复位控制
        public int ir_set_fpga_reset(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x06, 0x00, 0x01, 0x00, 0xF0 };
            // The 0x01 in the template is always replaced by the low byte of b.
            data[7] = (byte)b;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置15°温度
        public int ir_set_15_degree(int b)
        {
            // Builds the same frame as ir_set_tec_N for the same argument.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x08, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //设置45°温度
        public int ir_set_45_degree(int b)
        {
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0xA1, 0x04, 0x09, 0x00, 0x00, 0x00, 0xF0 };
            data[6] = (byte)(b / 256);
            data[7] = (byte)(b % 256);
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

        //快门开关设置
        public int ir_Set_ShutterSwitchEnable(int isEnable)
        {
            // Builds the same frame as ir_shutter_switch for the same argument.
            byte[] data = new byte[] { 0x55, 0xAA, 0x05, 0x01, 0x00, 0x12, 0x00, 0x00, 0x00, 0xF0 };
            data[7] = (byte)isEnable;
            data[8] = (byte)(data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7]);
            netserial.WriteData(data);
            return 0;
        }

    }
}
