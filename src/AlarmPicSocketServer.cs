using ZENDENO.DataProvider.InterfaceLayer;
using ZENDENO.HttpServerLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ZENDENO.DataActivity
{
  public class AlarmPicSocketServer
  {
    private static object alarmClientSocketListLock = new object();
    private TcpListener listener;
    private Thread listenThread;
    private Thread alarmlistenThread;
    private int GET_INFO = 101;
    private int GET_INFO_ACK = 102;
    private bool isServiceStart = false;
    private int port = 8006;
    private Socket sListener = (Socket) null;
    private int alarmPort = 8007;
    private Socket sAlarmListener = (Socket) null;
    public List<AlarmPicSocketServer.SocketParam> alarmClientSocketList = new List<AlarmPicSocketServer.SocketParam>();
    private byte[] alarmdataheader = new byte[4]
    {
      (byte) 170,
      (byte) 85,
      (byte) 0,
      (byte) 0
    };
    private string alalrmGroupName = (string) null;

    public bool StartService()
    {
      try
      {
        new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, "", -1).Demand();
        this.sListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        this.sListener.Bind((EndPoint) new IPEndPoint(IPAddress.Any, this.port));
        this.sListener.Listen(10);
        AsyncCallback callback = new AsyncCallback(this.AcceptCallback);
        this.sListener.BeginAccept(callback, (object) this.sListener);
      }
      catch (Exception ex)
      {
        return false;
      }
      this.StartAlarmService();
      return true;
    }

    public bool StartAlarmService()
    {
      try
      {
        new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, "", -1).Demand();
        if (this.sAlarmListener == null)
          this.sAlarmListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        if (this.sAlarmListener != null)
        {
          this.sAlarmListener.Bind((EndPoint) new IPEndPoint(IPAddress.Any, this.alarmPort));
          this.sAlarmListener.Listen(100);
          AsyncCallback callback = new AsyncCallback(this.AlarmAcceptCallback);
          this.sAlarmListener.BeginAccept(callback, (object) this.sAlarmListener);
        }
      }
      catch (Exception ex)
      {
        return false;
      }
      return true;
    }

    public bool StopService()
    {
      if (this.sListener != null)
      {
        this.sListener.Close();
        this.sListener = (Socket) null;
      }
      this.StopAlarmService();
      return true;
    }

    public bool StopAlarmService()
    {
      if (this.sAlarmListener != null)
      {
        this.sAlarmListener.Close();
        this.sAlarmListener = (Socket) null;
      }
      return true;
    }

    private void AcceptCallback(IAsyncResult ar)
    {
      Socket socket1 = (Socket) null;
      Socket socket2 = (Socket) null;
      try
      {
        byte[] buffer = new byte[1024];
        socket1 = (Socket) ar.AsyncState;
        socket2 = socket1.EndAccept(ar);
        AsyncCallback callback = new AsyncCallback(this.AcceptCallback);
        socket1.BeginAccept(callback, (object) socket1);
        socket2.NoDelay = true;
        socket2.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.ReceiveCallback), (object) new object[2]
        {
          (object) buffer,
          (object) socket2
        });
      }
      catch (Exception ex)
      {
      }
    }

    private void AlarmAcceptCallback(IAsyncResult ar)
    {
      Socket socket1 = (Socket) null;
      Socket socket2 = (Socket) null;
      try
      {
        byte[] buffer = new byte[1024];
        socket1 = (Socket) ar.AsyncState;
        socket2 = socket1.EndAccept(ar);
        AsyncCallback callback = new AsyncCallback(this.AlarmAcceptCallback);
        socket1.BeginAccept(callback, (object) socket1);
        socket2.NoDelay = true;        
        AlarmPicSocketServer.SocketParam socketParam = new AlarmPicSocketServer.SocketParam();
        socketParam.Handle = socket2;
        socketParam.nFlag = 0;
        Monitor.Enter(AlarmPicSocketServer.alarmClientSocketListLock);
        try
        {      
          if (this.alarmClientSocketList != null)
            this.alarmClientSocketList.Add(socketParam);
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.ToString());
        }
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
        socket2.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmReceiveCallback), (object) new object[2]
        {
          (object) buffer,
          (object) socket2
        });
      }
      catch (Exception ex)
      {
      }
    }

    private void ReceiveCallback(IAsyncResult ar)
    {
      try
      {
        object[] asyncState = new object[2];
        object[] objArray = (object[]) ar.AsyncState;
        byte[] numArray = (byte[]) objArray[0];
        Socket socket = (Socket) objArray[1];
        string str = string.Empty;
        int count = socket.EndReceive(ar);
        if (count >= 8)
        {
          int num1 = BitConverter.ToInt32(numArray, 0);
          int num2 = BitConverter.ToInt32(numArray, 4);
          if (num2 == this.GET_INFO)
          {
            byte[] package = this.GetPackage();
            if (package != null)
              socket.BeginSend(package, 0, package.Length, SocketFlags.None, new AsyncCallback(this.SendCallback), (object) socket);
          }
          socket.BeginReceive(numArray, 0, numArray.Length, SocketFlags.None, new AsyncCallback(this.ReceiveCallback), (object) objArray);
        }
        else
        {
          if (count > 0)
            return;
          socket.Close();
        }
      }
      catch (Exception ex)
      {
      }
    }

    private void AlarmReceiveCallback(IAsyncResult ar)
    {
      try
      {
        object[] asyncState = new object[2];
        var objArray = (object[]) ar.AsyncState;
        var numArray = (byte[]) objArray[0];
        Socket socket = (Socket) objArray[1];
        var str = string.Empty;
        int count = socket.EndReceive(ar);
        if (count >= 4)
        {
          if (numArray[0] == 170 && numArray[1] == 85)
          {
            short int16 = BitConverter.ToInt16(numArray, 2);
            var num = BitConverter.ToInt16(numArray, 4);
            if ((int) num == this.GET_INFO)
            {
              Monitor.Enter(AlarmPicSocketServer.alarmClientSocketListLock);
              try
              {
                for (int index = 0; index < this.alarmClientSocketList.Count; ++index)
                {
                  if ((object) socket == (object) this.alarmClientSocketList[index].Handle)
                  {
                    AlarmPicSocketServer.SocketParam socketParam = new AlarmPicSocketServer.SocketParam();
                    socketParam.Handle = socket;
                    socketParam.nFlag = (int) numArray[6];
                    this.alarmClientSocketList[index] = socketParam;
                  }
                }
              }
              catch (Exception ex)
              {
                Console.WriteLine(ex.ToString());
              }
              Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
            }
          }
          socket.BeginReceive(numArray, 0, numArray.Length, SocketFlags.None, new AsyncCallback(this.AlarmReceiveCallback), (object) objArray);
        }
        else
        {
          if (count > 0)
            return;
          socket.Close();
        }
      }
      catch (Exception ex)
      {
      }
    }

    private void SendCallback(IAsyncResult ar)
    {
      try
      {
        Socket asyncState = (Socket) ar.AsyncState;
        int num = asyncState.EndSend(ar);
      }
      catch (Exception ex)
      {
      }
    }

    private void AlarmSendCallback(IAsyncResult ar)
    {
      Socket asyncState = ar.AsyncState as Socket;
      if (asyncState == null)
        return;
      try
      {
        int num = asyncState.EndSend(ar);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.ToString());
      }
    }

    private byte[] GetPackage()
    {
      try
      {
        MemoryStream memoryStream = new MemoryStream();
        float networkTemperature = SingletonProvider<DeviceMgr>.Instance.CurrDev.VLCamera.BmpNetworkTemperature;
        byte[] bytes1 = BitConverter.GetBytes(this.GET_INFO_ACK);
        byte[] bytes2 = BitConverter.GetBytes(networkTemperature);
        byte[] buffer;
        using (MemoryStream memory = new MemoryStream())
        {
          if (SingletonProvider<DeviceMgr>.Instance.CurrDev.VLCamera.BmpNetworkData != null)
          {
            var bitmap = SingletonProvider<DeviceMgr>.Instance.CurrDev.VLCamera.BmpNetworkData;
            if (bitmap != null)
            {
              bitmap.Save((System.IO.Stream) memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          buffer = memory.ToArray();
        }
        int num = bytes1.Length + bytes2.Length + buffer.Length;
        byte[] bytes3 = BitConverter.GetBytes(num);
        memoryStream.Write(bytes3, 0, bytes3.Length);
        memoryStream.Write(bytes1, 0, bytes1.Length);
        memoryStream.Write(bytes2, 0, bytes2.Length);
        memoryStream.Write(buffer, 0, buffer.Length);
        return memoryStream.ToArray();
      }
      catch
      {
        return (byte[]) null;
      }
    }

    private byte[] GetAlarmPackage(SendPicData alarmData)
    {
      if (alarmData == null || alarmData.VLData == null || alarmData.IRData == null)
        return (byte[]) null;
      try
      {
        MemoryStream memoryStream = new MemoryStream();
        float maxTemper = alarmData.ScreenMaxT * 10f;
        float minTemper = alarmData.ScreenMinT * 10f;
        int maxValue = (int) maxTemper;
        int minValue = (int) minTemper;
        byte[] header = this.alarmdataheader;
        byte[] maxBytes = BitConverter.GetBytes(maxValue);
        byte[] minBytes = BitConverter.GetBytes(minValue);
        byte[] flagBytes = BitConverter.GetBytes(alarmData.AlarmFlag);
        byte[] vlBuffer;
        using (MemoryStream memory = new MemoryStream())
        {
          if (alarmData.VLData != null)
          {
            var bitmap = alarmData.VLData;
            if (bitmap != null)
            {
              bitmap.Save((System.IO.Stream) memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          vlBuffer = memory.ToArray();
        }
        byte[] vlLengthBytes = BitConverter.GetBytes(vlBuffer.Length);
        byte[] irBuffer;
        using (MemoryStream memory = new MemoryStream())
        {
          if (alarmData.IRData != null)
          {
            var bitmap = alarmData.IRData;
            if (bitmap != null)
            {
              bitmap.Save((System.IO.Stream) memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          irBuffer = memory.ToArray();
        }
        byte[] irLengthBytes = BitConverter.GetBytes(irBuffer.Length);
        memoryStream.Write(header, 0, header.Length);
        int num = maxBytes.Length + vlLengthBytes.Length + vlBuffer.Length + irLengthBytes.Length + irBuffer.Length + minBytes.Length + flagBytes.Length;
        byte[] lengthBytes = BitConverter.GetBytes(num);
        memoryStream.Write(lengthBytes, 0, lengthBytes.Length);
        memoryStream.Write(maxBytes, 0, maxBytes.Length);
        memoryStream.Write(irLengthBytes, 0, irLengthBytes.Length);
        memoryStream.Write(irBuffer, 0, irBuffer.Length);
        memoryStream.Write(vlLengthBytes, 0, vlLengthBytes.Length);
        memoryStream.Write(vlBuffer, 0, vlBuffer.Length);
        memoryStream.Write(flagBytes, 0, flagBytes.Length);
        memoryStream.Write(minBytes, 0, minBytes.Length);
        return memoryStream.ToArray();
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.ToString());
        return (byte[]) null;
      }
    }

    private byte[] GetAlarmPackage(AlarmData alarmData)
    {
      if (alarmData == null || alarmData.VLBmp == null || alarmData.IRBmp == null)
        return (byte[]) null;
      try
      {
        MemoryStream memoryStream = new MemoryStream();
        float maxTemper = alarmData.AlarmMaxTemper * 10f;
        float minTemper = alarmData.AlarmMinTemper * 10f;
        int maxValue = (int) maxTemper;
        int minValue = (int) minTemper;
        byte[] header = this.alarmdataheader;
        byte[] maxBytes = BitConverter.GetBytes(maxValue);
        byte[] minBytes = BitConverter.GetBytes(minValue);
        byte[] flagBytes = BitConverter.GetBytes(alarmData.AlarmFlag);
        byte[] vlBuffer;
        using (MemoryStream memory = new MemoryStream())
        {
          if (alarmData.VLBmp != null)
          {
            var bitmap = alarmData.VLBmp;
            if (bitmap != null)
            {
              bitmap.Save((System.IO.Stream) memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          vlBuffer = memory.ToArray();
        }
        byte[] vlLengthBytes = BitConverter.GetBytes(vlBuffer.Length);
        byte[] irBuffer;
        using (MemoryStream memory = new MemoryStream())
        {
          if (alarmData.IRBmp != null)
          {
            var bitmap = alarmData.IRBmp;
            if (bitmap != null)
            {
              bitmap.Save((System.IO.Stream) memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          irBuffer = memory.ToArray();
        }
        byte[] irLengthBytes = BitConverter.GetBytes(irBuffer.Length);
        memoryStream.Write(header, 0, header.Length);
        int num = maxBytes.Length + vlLengthBytes.Length + vlBuffer.Length + irLengthBytes.Length + irBuffer.Length + minBytes.Length + flagBytes.Length;
        byte[] lengthBytes = BitConverter.GetBytes(num);
        memoryStream.Write(lengthBytes, 0, lengthBytes.Length);
        memoryStream.Write(maxBytes, 0, maxBytes.Length);
        memoryStream.Write(irLengthBytes, 0, irLengthBytes.Length);
        memoryStream.Write(irBuffer, 0, irBuffer.Length);
        memoryStream.Write(vlLengthBytes, 0, vlLengthBytes.Length);
        memoryStream.Write(vlBuffer, 0, vlBuffer.Length);
        memoryStream.Write(flagBytes, 0, flagBytes.Length);
        memoryStream.Write(minBytes, 0, minBytes.Length);
        return memoryStream.ToArray();
      }
      catch
      {
        return (byte[]) null;
      }
    }

    public void SendAlarmPic(AlarmData alarmdata)
    {
      if (alarmdata.AlarmFlag != 0 && alarmdata.AlarmGroupName == this.alalrmGroupName)
        return;
      Monitor.Enter(AlarmPicSocketServer.alarmClientSocketListLock);
      if (this.alarmClientSocketList == null || this.alarmClientSocketList.Count == 0)
      {
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
      }
      else
      {
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
        byte[] buffer = this.GetAlarmPackage(alarmdata);
        if (buffer == null || buffer.Count<byte>() == 0)
          return;
        this.alalrmGroupName = alarmdata.AlarmGroupName;
        List<AlarmPicSocketServer.SocketParam> socketParamList = new List<AlarmPicSocketServer.SocketParam>();
        Monitor.Enter(AlarmPicSocketServer.alarmClientSocketListLock);
        try
        {
          foreach (AlarmPicSocketServer.SocketParam alarmClientSocket in this.alarmClientSocketList)
          {
            if (alarmClientSocket.Handle.Connected)
            {
              if (alarmClientSocket.nFlag == 1)
                continue;
              try
              {
                if (buffer != null)
                {
                  alarmClientSocket.Handle.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmSendCallback), (object) alarmClientSocket.Handle);
                }
              }
              catch (SystemException ex)
              {
                Console.WriteLine(ex.ToString());
              }
            }
            else
              socketParamList.Add(alarmClientSocket);
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.ToString());
        }
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
        if (socketParamList.Count<AlarmPicSocketServer.SocketParam>() <= 0)
          return;
        lock (AlarmPicSocketServer.alarmClientSocketListLock)
        {
          foreach (AlarmPicSocketServer.SocketParam item_0 in socketParamList)
            this.alarmClientSocketList.Remove(item_0);
        }
      }
    }

    public void SendVLAndIRPic(SendPicData alarmdata)
    {
      if (alarmdata.AlarmFlag != 0 && alarmdata.AlarmGroup == this.alalrmGroupName)
        return;
      Monitor.Enter(AlarmPicSocketServer.alarmClientSocketListLock);
      if (this.alarmClientSocketList == null || this.alarmClientSocketList.Count == 0)
      {
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
      }
      else
      {
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
        byte[] buffer = this.GetAlarmPackage(alarmdata);
        if (buffer == null || buffer.Count<byte>() == 0)
          return;
        this.alalrmGroupName = alarmdata.AlarmGroup;
        List<AlarmPicSocketServer.SocketParam> socketParamList = new List<AlarmPicSocketServer.SocketParam>();
        Monitor.Enter(AlarmPicSocketServer.alarmClientSocketListLock);
        try
        {
          foreach (AlarmPicSocketServer.SocketParam alarmClientSocket in this.alarmClientSocketList)
          {
            if (alarmClientSocket.Handle.Connected)
            {
              if (alarmClientSocket.nFlag != 1)
                continue;
              try
              {
                if (buffer != null)
                {
                  alarmClientSocket.Handle.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmSendCallback), (object) alarmClientSocket.Handle);
                }
              }
              catch (SystemException ex)
              {
                Console.WriteLine(ex.ToString());
              }
            }
            else
              socketParamList.Add(alarmClientSocket);
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.ToString());
        }
        Monitor.Exit(AlarmPicSocketServer.alarmClientSocketListLock);
        if (socketParamList.Count<AlarmPicSocketServer.SocketParam>() <= 0)
          return;
        lock (AlarmPicSocketServer.alarmClientSocketListLock)
        {
          foreach (AlarmPicSocketServer.SocketParam item_0 in socketParamList)
            this.alarmClientSocketList.Remove(item_0);
        }
      }
    }

    public struct SocketParam
    {
      public Socket Handle { get; set; }

      public int nFlag { get; set; }
    }
  }
}
