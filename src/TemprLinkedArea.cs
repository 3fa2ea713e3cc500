/*
 * Temperature statistics for one linked image area, comparable by mean temperature.
 */
using System;

namespace ZENDENO.DataActivity
{
  public struct TemprLinkedArea : IComparable
  {
    public float MaxTemp;
    public float MinTemp;
    public float MeanTemp;
    public short MeanAD;
    public PointEx ptMaxTempImg;
    public PointEx ptMinTempImg;
    public PointEx ptCentroidImg;
    public PointEx ptLowCentroidImg;
    public int iAreaPiexNum;

    int IComparable.CompareTo(object obj)
    {
      TemprLinkedArea target =(TemprLinkedArea) obj;
      // Comparing the other area against this one reverses the order, so sorting puts the highest
      // mean first.
      return target.MeanTemp.CompareTo(MeanTemp);
    }
  }
}
