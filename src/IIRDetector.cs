using ZENDENO.Serial;
using System;
using System.Drawing;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 红外模块接口
    /// </summary>
    public interface IIRDetector:ITemprDetecting
    {
        #region 属性
        /// <summary>
        /// 设备物理信息
        /// </summary>
        Device device { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        int DevID { get; }
        /// <summary>
        /// 相机参数
        /// </summary>
        CameraPara CameraPara { get; set; }       
        /// <summary>
        /// 探测器核心类型
        /// </summary>
        DetectorType DetectorType { get; set; }
        /// <summary>
        /// 每帧数据宽
        /// </summary>
        int ImgWidth { get; set; }
        /// <summary>
        /// 每帧数据高
        /// </summary>
        int ImgHeight { get; set; }
        /// <summary>
        /// 每帧数据数组
        /// </summary>
        byte[] FrameData { get; set; }

        /// <summary>
        /// 校准参数数组，参数全部上传后进行参数二分法校正
        /// </summary>
        short[] ParaLine { get; set; }
        /// <summary>
        /// 缓存温测滤波数组，经过手动滤波和自动滤波，以及测温类型的计算处理后得到最终显示的温度数组
        /// </summary>
        short[] MeasureData { get; set; }
        /// <summary>
        /// 当前滤波因子，最终计算出当前滤波因子，计算平滑度
        /// </summary>
        short CurrFilter { get; set; }
        /// <summary>
        /// 环境温度
        /// </summary>
        float EnvironmentT { get; set; }
        /// <summary>
        /// Set when a new Y16 frame has arrived. Consumers use it to detect updated data.
        /// </summary>
        bool Y16FrameDataFlag { get; set; }//指示接收数据已更新
        float ShutterT { get; set; }
        /// <summary>
        /// Shutter temperature at the previous shutter event, kept for comparison with ShutterT.
        /// </summary>
        float StartShutterT { get; set; }//上次快门温度
        short VSK { get; set; }//调焦AD值
        /// <summary>
        /// FID maps each focus position to an integer between its minimum and maximum.
        /// </summary>
        short FID { get; set; }//当前焦点位置的一个标志，在画图函数里面，可知道每一个焦点位置对应从FID最小值到FID最大值的一个整数值
        int GAIN { get; set; }//增益
        int INTS { get; set; }//积分时间
        short CenterAD { get; set; }//焦点中心AD值
        short CenterXValue { get; set; }//虎口中心AD值
        float DetectorTemp { get; set; }//探测器温度
        int VDACValue { get; set; }//TEC电压
        /// <summary>
        /// 05 means cooling and 04 means heating; other values are not named here.
        /// </summary>
        int TECNValue { get; set; } //表示TEC的当前状态(05=制冷,04-加热)
        int Emiss { get;set; }//目标辐射率



        /// <summary>
        /// 测温接口
        /// </summary>
        TemprDetecting TD { get; }
        /// <summary>
        /// 曲线数组
        /// </summary>
        short[] curveData { get; }
        /// <summary>
        /// 曲线数组数据更新标志
        /// </summary>
        bool CurveDataFlag { get; }
        
        /// <summary>
        /// 图像
        /// </summary>
        Bitmap BmpFrameData { get; set; } //显示在客户端的就是这个数据，计算处理温度数据得到的一帧显示数据，一帧的640*480的24是色图片数据
        /// <summary>
        /// A separate bitmap for alarm use, so alarm snapshots do not share the display bitmap.
        /// </summary>
        Bitmap AlarmBmpFrameData { get; }//用于报警的Bmp
        
        /// <summary>
        /// Lock object for BmpFrameData. Callers must hold it while reading or replacing the
        /// bitmap.
        /// </summary>
        object BmpFrameDataObj { get; }//显示在客户端的就是这个数据，计算处理温度数据得到的一帧显示数据，一帧的640*480的24是色图片数据
        /// <summary>
        /// Lock object that guards the Y16 frame data.
        /// </summary>
        object Y16FrameDataObj { get; }
     
        /// <summary>
        /// 用于保留的原图
        /// </summary>
        Bitmap BmpFrameData_BK { get; set; }

        /// <summary>
        /// Lock object for BmpFrameData_BK.
        /// </summary>
        object BmpFrameDataObj_BK { get; }
   
        /// <summary>
        /// 红外输出图片
        /// </summary>
        Bitmap BmpFrameData_Out { get; set; }//一帧的640*480的2.4色图片数据

        /// <summary>
        /// Lock object for BmpFrameData_Out.
        /// </summary>
        object BmpFrameDataObj_Out { get; }

       
     

        /// <summary>
        /// WPF brush holding the current infrared image for display.
        /// </summary>
        System.Windows.Media.ImageBrush ImgBrush { get; }

     


        /// <summary>
        /// 是否获取探测数据中
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// 是否需要计算并显示温度
        /// </summary>
        bool IsDrawMouseT { set; }


        /// <summary>
        /// 是否绘制AD值
        /// </summary>
        bool IsDrawAD { set; }

        #endregion

        #region 事件
        /// <summary>
        /// 处理通讯端数据完成
        /// 处理报警显示图像
        /// </summary>
        event EventHandler OnMeasureFilterChanged;       
        #endregion

        #region 接口方法
        /// <summary>
        /// 打开视频流
        /// </summary>
        bool OpenStream();        
    
        /// <summary>
        /// 执行获取视频流 
        /// </summary>
        /// <returns>每帧视频数据</returns>
        System.Drawing.Bitmap GetStream();

         /// <summary>
         /// Builds a snapshot bitmap from a caller-supplied raw buffer instead of the live stream.
         /// </summary>
         Bitmap GetStreamSnap(byte[] buffer);
           /// <summary>
        /// 执行红外项目命令
        /// </summary>
        /// <param name="dwCmd">命令</param>
        /// <param name="param">命令参数1</param>
        object SendCmd(CmdKey dwCmd, params byte[] param);//红外项目的命令控制模块

        /// <summary>
        /// 显示图像
        /// </summary>
        void Drawing();

        /// <summary>
        /// measureUpdated tells the renderer whether MeasureData changed since the last draw.
        /// </summary>
        void Drawing(bool measureUpdated);
       
             
        /// <summary>
        /// 关闭视频流
        /// </summary>
        void CloseStream();     
        /// <summary>
        /// 停止取流
        /// </summary>
        void Stop();

        /// <summary>
        /// 高温点，插值获得测温点的温度值
        /// </summary>
        Point TemprPoint { set; }

        //设置鼠标点处的温度值字符串
        string MouseStr { set; }

        /// <summary>
        /// 第几帧数据
        /// </summary>
        ulong FrameDataNum { get;}


        /// <summary>
        /// Raw frame bytes kept for saving an infrared snapshot.
        /// </summary>
        byte[] FrameDataToSnapIRPic { get; }
        #endregion

        /// <summary>
        /// Triggers shutter correction; ShutterT and StartShutterT change with it.
        /// </summary>
        void Shutter();
        /// <summary>
        /// True or false picks near or far focus. Focus keeps moving until focusStop is called.
        /// </summary>
        void focus(bool nearorfar);
        void focusStop();
        /// <summary>
        /// index selects a colour palette.
        /// </summary>
        void SetColorBar(int index);



    }


}
