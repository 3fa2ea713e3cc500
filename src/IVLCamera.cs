using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using ZENDENO.Serial;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 可见光模块接口
    /// </summary>
    public interface IVLCamera:ITemprDetecting
    {
        #region 属性
        /// <summary>
        /// 设备物理信息
        /// </summary>
        Device Device { get; set; }
        /// <summary>
        /// 相机参数
        /// </summary>
        CameraPara CameraPara { get; set; }
        /// <summary>
        ///每帧数据宽
        /// </summary>
        int ImgWidth { get; set; }
        /// <summary>
        ///每帧数据高
        /// </summary>
        int ImgHeight { get; set; }
        /// <summary>
        /// 每帧可见光视频数组
        /// </summary>
        byte[] FrameData { get; set; }
        /// <summary>
        /// 温度数据
        /// </summary>
        TemprDetecting TemprDetecting { get; }
        /// <summary>
        /// 图片二进制数据
        /// </summary>
        byte[]  ImgData { get; set; }
        /// <summary>
        /// Data_24数据指针
        /// </summary>
        IntPtr Data_24 { get; }
        /// <summary>
        /// Read-only: the camera owns the display bitmap. Lock BmpFrameDataObj while using it.
        /// </summary>
        System.Drawing.Bitmap BmpFrameData { get; }
        object BmpFrameDataObj { get; }
        /// <summary>
        /// 用于保留的原图
        /// </summary>
        Bitmap BmpFrameData_BK { get; set; }
        /// <summary>
        /// 用于保留的原图锁和安全队列
        /// </summary>
        object BmpFrameDataObj_BK { get; }


        /// <summary>
        /// Processed output bitmap, separate from the display and backup copies.
        /// </summary>
        Bitmap BmpFrameOutputData { get; }

        Bitmap AlarmBmpFrameData { get; }

        /// <summary>
        /// 用于报警的原图锁和安全队列
        /// </summary>
        object AlarmBmpFrameDataObj { get; }

        /// <summary>
        /// Alarm image without the cursor overlay, so saved alarm pictures show no mouse marker.
        /// </summary>
        Bitmap NoCursorAlarmBmpFrameData { get; set; }

        /// <summary>
        /// Measurement points already in visible-light coordinates, for example the result of
        /// GetTransformVLCoordinate.
        /// </summary>
        TemprPoint[] VLTemprPoints {get; set;}

        /// <summary>
        /// 红外光谱到可见光谱的坐标测温点转换
        /// </summary>
        /// <param name="TemprPoints">红外光谱测温点</param>
        /// <returns>可见光谱测温点</returns>
        TemprPoint[] GetTransformVLCoordinate(TemprPoint[] TemprPoints);

        /// <summary>
        /// 紫红色图像，矩阵变换后的可见光图像，中间数据
        /// </summary>
        System.Windows.Media.ImageBrush ImgBrush { get; }//正确的
        /// <summary>
        /// Shows the same image as the output box, so alarm views match what the user sees.
        /// </summary>
        System.Windows.Media.ImageBrush AlarmImgBrush { get; }//用于报警的图像刷，与Picoutbox一模一样显示
        /// <summary>
        /// TransformMatrix is only valid for coordinate conversion when this flag is true.
        /// </summary>
        bool TransformMatrixflag { get; }
        double[,] TransformMatrix {set;get;}
        /// <summary>
        /// The reverse visible-to-infrared matrix has its own validity flag.
        /// </summary>
        bool TransformMatrixflagVLtoIR { get; }
        double[,] TranformMatrixVLtoIR { get; set; }
        bool IsRunning { get; }
        /// <summary>
        /// Native window handle that visible-light video renders into.
        /// </summary>
        IntPtr VLWndHandle { get; set; }
        #endregion

        #region 方法
        /// <summary>
        /// 打开视频流
        /// </summary>
        bool OpenStream();


        /// <summary>
        /// Pointer to a pinned copy of the alarm bitmap. It stays valid only while that copy is
        /// pinned.
        /// </summary>
        IntPtr ptrAlarmBmp{get;}//Pin的所有一份，用于报警
        byte[] VLImgData { get; set; }
        

        /// <summary>
        /// 执行获取视频流 
        /// </summary>
        /// <returns>每帧视频数据</returns>
        System.Drawing.Bitmap GetStream();
        /// <summary>
        /// Returns a bitmap intended for alarm pictures, separate from GetStream.
        /// </summary>
        System.Drawing.Bitmap GetVLAlarmPic();
        /// <summary>
        /// 处理视频流，在Picbox绘制
        /// </summary>
        void Drawing();
        
        /// <summary>
        /// 执行可见光项目命令
        /// </summary>
        /// <param name="dwCmd">命令</param>
        /// <param name="param">命令参数1</param>
        object SendCmd( CmdKey dwCmd, params byte[] param);//可见光部分的命令控制

        /// <summary>
        /// 关闭视频流
        /// </summary>
        void CloseStream();

        /// <summary>
        /// 停止获取视频流
        /// </summary>
        void Stop();


        /// <summary>
        /// Captures a still picture from the visible-light stream.
        /// </summary>
        void SnapPic();

        /// <summary>
        /// Visible-light bitmap received over the network port, as opposed to the local stream.
        /// </summary>
        Bitmap BmpNetworkData { get;}//网口的可见光的位图数据

        //网口可见光温测
        float BmpNetworkTemperature { get;}


        /// <summary>
        /// 是否显示鼠标处温度字符串
        /// </summary>
        bool IsDrawMouseT { set; }

        /// <summary>
        /// 是否绘制并显示辅助AD值和环境温度
        /// </summary>
        bool IsDrawAD { set; }

        /// <summary>
        /// 温度点
        /// </summary>
        System.Drawing.Point TemprPoint { set; }

        /// <summary>
        /// 测温点或线上输出图片的鼠标事件消息,计算显示鼠标处温度值
        /// </summary>
        string MouseStr { set; }

        /// <summary>
        /// 指定渲染图片
        /// </summary>
        /// <param name="bitmap"></param>
        void Drawing(Bitmap bitmap);

        /// <summary>
        /// Target drawing size. It can differ from ImgWidth and ImgHeight, for example in full
        /// screen.
        /// </summary>
        int DrawHeight { get; set; }
        int DrawWidth { get; set; }
        bool IsFullScreen { get; set; }
        /// <summary>
        /// 绘制方法
        /// </summary>
        IDrawObject DrawObject { get; }
        #endregion
    }
}
