/*
 * Holds one device's network settings from a device-search reply; the caller puts the
 * comma-separated reply in NetInfo and calls SetVal, which copies its fields by position.
 */
using System;

namespace ZENDENO.DataActivity
{
  /// <summary>
  /// 类名：ReplyNetworkEventArg
  /// 功能说明：搜索设备时，回复设备网络参数事件参数
  /// </summary>
  public class ReplyNetworkEventArg : EventArgs
  {
    public int DeviceIndex ;
    public string Model ;
    public string UserName ;
    public string PassWord ;
    public string Name ;
    public string MAC ;
    public string IPAddr;
    public string Gateway;
    public string Netmask;
    public string DNS;
    public string NetType;
    public int Port;
    public string NetInfo;

    public void SetVal()
    {
      if (string.IsNullOrEmpty(NetInfo)) return;

      string[] vals = NetInfo.Split(',');
      if (vals != null && vals.Length > 0)
      {
        // The reply needs at least eleven fields or indexing throws; field 2 is skipped, so
        // UserName and PassWord stay unset, and Port values above 65535 fail ushort parsing.
        DeviceIndex =int.Parse(vals[0]);
        Model = vals[1];
        Name = vals[3];
        IPAddr = vals[4];
        Port = ushort.Parse(vals[5]);
        Netmask = vals[6];
        Gateway = vals[7];
        DNS = vals[8];
        MAC =  vals[9];
        NetType= vals[10];
      }
    }

  }
}
