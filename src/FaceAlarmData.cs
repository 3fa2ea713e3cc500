/*
 * Pairs a face rectangle with its alarm temperature and a point, and orders instances by that
 * temperature.
 */
using System;
namespace ZENDENO.DataActivity
{
    public class FaceAlarmData:IComparable
    {
        private FaceRect _FaceRect = new FaceRect();
        public FaceRect FaceRect
        {
            get
            {
                return _FaceRect;
            }
            set
            {
                _FaceRect.nX = value.nX;
                _FaceRect.nY = value.nY;
                _FaceRect.nWidth = value.nWidth;
                _FaceRect.nHeight = value.nHeight;
                _FaceRect.fProbility = value.fProbility;
            }
        }
        public float AlarmTemp;
        public PointEx tp = new PointEx();
        public int CompareTo(object obj)
        {
            FaceAlarmData other = (FaceAlarmData)obj;
            // Comparing other to this reverses the order, so sorting puts the highest AlarmTemp
            // first; a non-FaceAlarmData argument throws on the cast.
            return other.AlarmTemp.CompareTo(this.AlarmTemp);
        }
    }
}
