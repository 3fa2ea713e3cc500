using System.Collections.Generic;
using System.Drawing;

namespace ZENDENO.DataActivity
{
  /// <summary>
  /// Holds at most three pending frames per stream; writes drop the oldest frame so a slow reader
  /// never builds a backlog.
  /// </summary>
  public class AviFileArgs
  {
    public Queue<Bitmap> _IRFrameQueue = new Queue<Bitmap>();
    public Bitmap _IR = null;
    /// <summary>  
    /// IRframe 队列
    /// </summary>  
    public Bitmap IR
    {
      get
      {
        // A read returns null until two or more frames are queued, so the newest frame is always
        // left behind.
        if (_IRFrameQueue.Count > 1)
          return _IRFrameQueue.Dequeue();
        else
          return null;
      }
      set
      {
        _IR = value;
        // With three queued, the oldest is dropped and disposed before adding, keeping the queue
        // at three.
        if (_IRFrameQueue.Count > 2)
        {
          _IRFrameQueue.Dequeue().Dispose();
        }
        _IRFrameQueue.Enqueue(_IR);
      }
    }

    /// <summary>  
    /// 温度点数组
    /// </summary>  
    public TemprPoint[] _TemprPoint;

    private IDrawObject _DrawObject = new DrawObject(VideoType.VL);

    /// <summary>  
    /// 可见光frame 队列
    /// </summary>  
    public Queue<Bitmap> _VLFrameQueue = new Queue<Bitmap>();
    public Bitmap _VL = null;
    /// <summary>  
    /// VLframe 队列
    /// </summary>  
    public Bitmap VL
    {
      get
      {
        if (_VLFrameQueue.Count > 1)
          return _VLFrameQueue.Dequeue();
        else
          return null;
      }
      set
      {
        _VL = value;
        if (_VLFrameQueue.Count > 2)
        {
          _VLFrameQueue.Dequeue().Dispose();
        }
        _VLFrameQueue.Enqueue(_VL);
      }
    }
  }
}
