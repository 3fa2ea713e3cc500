using System.Timers;

using ZENDENO.Serial;


namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 红外、可见光和网络接收器接口
    /// </summary>
    public interface ITemprDetecting
    {
        /// <summary>
        /// The mediator this detector registers with. Send calls go through it to reach the other
        /// participants.
        /// </summary>
        ITemprDetectingMediator AbstraceTemperatureDetectingMediator { get; set; }
        /// <summary>
        /// 红外、可见光或网络接收器数据发送
        /// </summary>
        /// <remarks>
        /// 把红外、可见光或网络接收器数据分发到所有观察者
        /// </remarks>
        void Send(VideoType VideoType, TemprDetecting TemperatureDetecting);

        /// <summary>
        /// 红外、可见光或网络接收器数据接收
        /// </summary>
        /// <remarks>
        /// 接收红外、可见光或网络接收器数据
        /// 子类可重写去实现更复杂的接收任务
        /// </remarks>
        void Receive(TemprDetecting TemperatureDetecting);
    }
}
