/*
 * Carries the data sent or saved for one alarm snapshot: identifiers, screen maximum and minimum
 * temperatures, capture and handling times, device address and group, match data, flags, and
 * infrared and visible-light images. Three of the bitmap setters store a clone, so later changes
 * to the caller's bitmap do not reach this object; VLData instead scales the image down when
 * AlarmHandler.Scale is above 1 and otherwise keeps the caller's reference. All image and
 * byte-array setters ignore null.
 */
using System;
using System.Drawing;
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 存储报警时保存的数据
    /// </summary>
    public class SendPicData
    {
        //----------------------------------初始化-------------------------------------------------
        private Font _SmallFont = new Font("Arial", 8.9f);
        private Font _LargeFont = new Font("Arial", 21F);
        private int _AlarmId;
        private float _ScreenMaxT;
        private float _ScreenMinT;
        private DateTime _SnatchTime;
        private string _AlarmDeviceIP;
        private int _DeviceId;      
        private string _PictureFileName;
        private DateTime _HandleTime;
        private int _HandleFlag;
        private string _AlarmGroup;
        private Measure _Measure;
        private int _AlarmFlag = 0;
        private int _TypeFlag = 0;

        private Bitmap _IRData;
        private Bitmap _VLData;
        private Bitmap _IRBmpData;
        private Bitmap _VLBmpData;
        private byte[] _VLDataNoScale;
        private byte[] _IRDataNoScale;
        

         
        #region 通用类参数
 
        /// <summary>
        /// 报警id
        /// </summary>
        public int AlarmId
        {
            // Scalar setters here skip equal values, which has the same effect as assigning them.
            get { return _AlarmId; }
            set
            {
                if (value == this._AlarmId) return;
                this._AlarmId = value;
            }
        }
        /// <summary>
        /// 屏幕最高温
        /// </summary>
        public float ScreenMaxT
        {
            get { return _ScreenMaxT; }
            set
            {
                if (value == this._ScreenMaxT) return;
                this._ScreenMaxT = value;
            }
        }
        /// <summary>
        /// 屏幕最低温
        /// </summary>
        public float ScreenMinT
        {
            get { return _ScreenMinT; }
            set
            {
                if (value == this._ScreenMinT) return;
                this._ScreenMinT = value;
            }
        }
        /// <summary>
        /// 报警抓拍时间
        /// </summary>
        public DateTime SnatchTime
        {
            get { return _SnatchTime; }
            set
            {
                if (value == this._SnatchTime) return;
                this._SnatchTime = value;
            }
        }
        /// <summary>
        /// 报警设备IP
        /// </summary>
        public string AlarmDeviceIP
        {
            get { return _AlarmDeviceIP; }
            // This setter has no equality check and accepts null, so assigning null clears the
            // address.
            set { this._AlarmDeviceIP = value; }
        }
         /// <summary>
         /// 报警设备Id
         /// </summary>
        public int DeviceId { get { return _DeviceId; } set
        {
            if (value == this._DeviceId) return;
            this._DeviceId = value;
        } }
        /// <summary>
        /// 图像文件名
        /// </summary>
        public string PictureFileName
        {
            get { return _PictureFileName; }
            set
            {
                if (value == this._PictureFileName) return;
                this._PictureFileName = value;
            }
        }
        /// <summary>
        /// 报警处理时间
        /// </summary>
        public DateTime HandleTime
        {
            get { return _HandleTime; }
            set
            {
                if (value == this._HandleTime) return;
                this._HandleTime = value;
            }
        }
        /// <summary>
        /// 报警处理标志
        /// </summary>
        public int HandleFlag
        {
            get { return _HandleFlag; }
            set
            {
                if (value == this._HandleFlag) return;
                this._HandleFlag = value;
            }
        }
        /// <summary>
        /// 报警组名
        /// </summary>
        public string AlarmGroup
        {
            get { return _AlarmGroup; }
            set
            {
                if (value == this._AlarmGroup) return;
                this._AlarmGroup = value;
            }
        }
        /// <summary>
        /// No null check here, so null clears the match data.
        /// </summary>
        public Measure Measure { get { return this._Measure; } set { this._Measure = value; } }
        #endregion

        /// <summary>
        /// 保存一个标志位，决定发送数据的类型
        /// </summary>
        public int AlarmFlag
        {
            get { return _AlarmFlag; }
            set
            {
                if (value == this._AlarmFlag) return;
                this._AlarmFlag = value;
            }
        }
        public int TypeFlag
        {
            get { return _TypeFlag; }
            set
            {
                if (value == this._TypeFlag) return;
                this._TypeFlag = value;
            }
        }
        #region 通用类图像属性
        /// <summary>
        /// 红外图像
        /// </summary>
        public Bitmap IRData
        {
            get {                
                return _IRData; }
            set
            {
                if (value == null) return;
                // Bitmap.Clone gives this object its own copy, so drawing on the caller's bitmap
                // afterward leaves the stored image unchanged.
                this._IRData = (Bitmap)value.Clone();
            }
        }
        /// <summary>
        /// 可见光图像
        /// </summary>
        public Bitmap VLData
        {
            get { return _VLData; }
            set
            {
                if (value == null) return;
                // With Scale 1 or less the bitmap is stored as given, without cloning, so it stays
                // shared with the caller.
                if (AlarmHandler.Scale > 1)
                {
                    // Integer division truncates: a 1920 by 1080 image with Scale 2 becomes 960 by
                    // 540, and with Scale 3 a 1000-pixel width becomes 333.
                    int w = value.Width / AlarmHandler.Scale;
                    int h = value.Height / AlarmHandler.Scale;
                    // The clone, not the caller's bitmap, is handed to ImageTool.GetThumbnailImage
                    // with the reduced size and a 24-bit RGB pixel format, and the returned bitmap
                    // is what gets stored.
                    Bitmap _bmp = (Bitmap)value.Clone();
                    _VLData = ImageTool.GetThumbnailImage(_bmp, w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                }
                else
                    _VLData = value;
            }
        }
        /// <summary>
        /// 红外数据图像
        /// </summary>
        public Bitmap IRBmpData
        {
            get { return _IRBmpData; }
            set
            {
                if (value == null) return;
                // Cloned like IRData, so the stored infrared data image is independent of the
                // caller's bitmap.
                this._IRBmpData = (Bitmap)value.Clone();
            }
        }
        /// <summary>
        /// 可见光数据图像
        /// </summary>
        public Bitmap VLBmpData
        {
            get { return _VLBmpData; }
            set
            {
                if (value == null) return;
                this._VLBmpData = (Bitmap)value.Clone();
            }
        }

        public byte[] VLDataNoScale
        {
            get { return _VLDataNoScale; }
            set
            {
                if (value == null) return;
                // Byte arrays are kept by reference, unlike the cloned bitmaps, so changes the
                // caller makes to the array show here too.
                _VLDataNoScale = value;
            }
        }
        public byte[] IRDataNoScale
        {
            get { return _IRDataNoScale; }
            set
            {
                if (value == null) return;
                _IRDataNoScale = value;
            }
        }
        #endregion

    }
}
