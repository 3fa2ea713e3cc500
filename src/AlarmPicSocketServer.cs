/*
 * Runs two TCP servers for camera clients. One answers a request with the current network bitmap
 * and its temperature; the other keeps a list of alarm subscribers and pushes packets carrying a
 * visible and an infrared image to them. StartService opens both listeners and StopService closes
 * both. Each accept callback re-arms itself and starts a per-client receive loop. The subscriber
 * list is shared between the alarm receive loop and the two push methods, and every access to it
 * goes through alarmClientSocketListLock. A subscriber's nFlag decides which of the two push
 * methods reaches it.
 */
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
  /// <summary>
  /// Callers must call StartService before anything is served. SendAlarmPic and SendVLAndIRPic can
  /// be called from any thread, because they take the same lock as the accept and receive
  /// callbacks.
  /// </summary>
  public class AlarmPicSocketServer
  {
    /// <summary>
    /// Guards alarmClientSocketList across accept callbacks, receive callbacks and the two push
    /// methods. It is static, so all instances of the class share one lock.
    /// </summary>
    private static object alarmClientSocketListLock = new object();
    private TcpListener listener;
    private Thread listenThread;
    private Thread alarmlistenThread;
    /// <summary>
    /// Request code 101, read from the request socket and the alarm socket. GET_INFO_ACK (102) is
    /// written as the first field after the length in replies to request clients.
    /// </summary>
    private int GET_INFO = 101;
    private int GET_INFO_ACK = 102;
    private bool isServiceStart = false;
    private int port = 8006;
    private Socket sListener = null;
    private int alarmPort = 8007;
    private Socket sAlarmListener = null;
    /// <summary>
    /// Alarm subscribers in accept order. SocketParam is a struct, so an entry has to be replaced
    /// as a whole to change it.
    /// </summary>
    public List<SocketParam> alarmClientSocketList = new List<SocketParam>();
    /// <summary>
    /// Written unchanged at the start of every alarm packet. The alarm receive loop accepts only
    /// messages whose first two bytes match this header's first two bytes.
    /// </summary>
    private byte[] alarmdataheader = new byte[4]
    {
      170,
      85,
      0,
      0
    };
    /// <summary>
    /// Group name of the last alarm packet that was built. When AlarmFlag is non-zero, a repeat of
    /// the same group is not sent again.
    /// </summary>
    private string alarmGroupName = null;

    /// <summary>
    /// Returns false only if the request listener fails. The alarm listener is started afterwards,
    /// and its result is not used for the return value.
    /// </summary>
    public bool StartService()
    {
      try
      {
        // If the demand is not granted it throws, the catch turns that into a false return, and no
        // socket is created.
        new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, "", -1).Demand();
        this.sListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        this.sListener.Bind(new IPEndPoint(IPAddress.Any, this.port));
        // A backlog of 10 pending connections on port 8006. Accepting then continues through
        // AcceptCallback, which re-arms itself.
        this.sListener.Listen(10);
        AsyncCallback callback = new AsyncCallback(this.AcceptCallback);
        this.sListener.BeginAccept(callback, this.sListener);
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
        // StopAlarmService sets the field to null, so after a stop a new socket is created here. A
        // second start without a stop reuses the bound socket, Bind throws, and the method returns
        // false.
        if (this.sAlarmListener == null)
          this.sAlarmListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        if (this.sAlarmListener != null)
        {
          this.sAlarmListener.Bind(new IPEndPoint(IPAddress.Any, this.alarmPort));
          // Port 8007 with a backlog of 100.
          this.sAlarmListener.Listen(100);
          AsyncCallback callback = new AsyncCallback(this.AlarmAcceptCallback);
          this.sAlarmListener.BeginAccept(callback, this.sAlarmListener);
        }
      }
      catch (Exception ex)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Closing a listener makes its pending BeginAccept complete with an exception. The accept
    /// callback swallows it, which ends that accept loop. Client sockets that are already open stay
    /// open.
    /// </summary>
    public bool StopService()
    {
      if (this.sListener != null)
      {
        this.sListener.Close();
        this.sListener = null;
      }
      this.StopAlarmService();
      return true;
    }

    public bool StopAlarmService()
    {
      if (this.sAlarmListener != null)
      {
        this.sAlarmListener.Close();
        this.sAlarmListener = null;
      }
      return true;
    }

    /// <summary>
    /// BeginAccept is re-armed before the new client is set up, so a fault with one client does not
    /// stop later connections from being accepted.
    /// </summary>
    private void AcceptCallback(IAsyncResult ar)
    {
      Socket serverSocket = null;
      Socket clientSocket = null;
      try
      {
        byte[] buffer = new byte[1024];
        serverSocket = (Socket) ar.AsyncState;
        clientSocket = serverSocket.EndAccept(ar);
        AsyncCallback callback = new AsyncCallback(this.AcceptCallback);
        serverSocket.BeginAccept(callback, serverSocket);
        clientSocket.NoDelay = true;
        // Each client gets its own 1024-byte buffer. The buffer and the socket travel together as
        // an object[] state that ReceiveCallback unpacks.
        clientSocket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.ReceiveCallback), new object[2]
        {
          buffer,
          clientSocket
        });
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Same as AcceptCallback, but the client is also registered in alarmClientSocketList before
    /// its receive loop starts.
    /// </summary>
    private void AlarmAcceptCallback(IAsyncResult ar)
    {
      Socket serverSocket = null;
      Socket clientSocket = null;
      try
      {
        byte[] buffer = new byte[1024];
        serverSocket = (Socket) ar.AsyncState;
        clientSocket = serverSocket.EndAccept(ar);
        AsyncCallback callback = new AsyncCallback(this.AlarmAcceptCallback);
        serverSocket.BeginAccept(callback, serverSocket);
        clientSocket.NoDelay = true;        
        // A new subscriber starts with nFlag 0, so SendAlarmPic reaches it until it sends a
        // request that sets the flag to 1.
        SocketParam socketParam = new SocketParam();
        socketParam.Handle = clientSocket;
        socketParam.nFlag = 0;
        Monitor.Enter(alarmClientSocketListLock);
        try
        {      
          if (this.alarmClientSocketList != null)
            this.alarmClientSocketList.Add(socketParam);
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.ToString());
        }
        Monitor.Exit(alarmClientSocketListLock);
        // This loop only updates nFlag. Disconnected subscribers are dropped later by the push
        // methods when they find Handle.Connected false.
        clientSocket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmReceiveCallback), new object[2]
        {
          buffer,
          clientSocket
        });
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Handles one read from a request client. It answers GET_INFO, then queues the next read on
    /// the same buffer, so this callback runs again and the loop continues.
    /// </summary>
    private void ReceiveCallback(IAsyncResult ar)
    {
      try
      {
        object[] state = (object[]) ar.AsyncState;
        byte[] buffer = (byte[]) state[0];
        Socket socket = (Socket) state[1];
        int count = socket.EndReceive(ar);
        // A command needs at least 8 bytes. A read of 0 bytes means the peer closed, so the socket
        // is closed. A read of 1 to 7 bytes returns without queuing another read, which ends this
        // client's loop without closing the socket.
        if (count >= 8)
        {
          // Bytes 4 to 7 are read as an Int32 in host byte order. Bytes 0 to 3 are not checked.
          int command = BitConverter.ToInt32(buffer, 4);
          if (command == this.GET_INFO)
          {
            byte[] package = this.GetPackage();
            if (package != null)
              socket.BeginSend(package, 0, package.Length, SocketFlags.None, new AsyncCallback(this.SendCallback), socket);
          }
          // The next read overwrites the buffer from offset 0. Nothing from earlier reads is kept,
          // so each read is parsed on its own.
          socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.ReceiveCallback), state);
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

    /// <summary>
    /// Lets an alarm subscriber set its nFlag. A message with the expected lead bytes and command
    /// 101 stores byte 6 as the flag.
    /// </summary>
    private void AlarmReceiveCallback(IAsyncResult ar)
    {
      try
      {
        object[] state = (object[]) ar.AsyncState;
        byte[] buffer = (byte[]) state[0];
        Socket socket = (Socket) state[1];
        int count = socket.EndReceive(ar);
        // The gate here is 4 bytes, while the fields read below reach byte 6. A 0-byte read closes
        // the socket, and a short non-empty read ends the loop, as in ReceiveCallback.
        if (count >= 4)
        {
          if (buffer[0] == 170 && buffer[1] == 85)
          {
            // On this socket the command is a 16-bit value at offset 4, unlike the 32-bit value
            // read in ReceiveCallback.
            short command = BitConverter.ToInt16(buffer, 4);
            if (command == this.GET_INFO)
            {
              Monitor.Enter(alarmClientSocketListLock);
              try
              {
                for (int index = 0; index < this.alarmClientSocketList.Count; ++index)
                {
                  if (socket == this.alarmClientSocketList[index].Handle)
                  {
                    // A new struct is built and written back into the list, because changing a
                    // copy taken from the list would not update the stored entry.
                    SocketParam socketParam = new SocketParam();
                    socketParam.Handle = socket;
                    socketParam.nFlag = buffer[6];
                    this.alarmClientSocketList[index] = socketParam;
                  }
                }
              }
              catch (Exception ex)
              {
                Console.WriteLine(ex.ToString());
              }
              Monitor.Exit(alarmClientSocketListLock);
            }
          }
          socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmReceiveCallback), state);
        }
        else
        {
          // The closed socket stays in alarmClientSocketList until a push method sees that it is
          // no longer connected.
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
        Socket socket = (Socket) ar.AsyncState;
        socket.EndSend(ar);
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Completes an alarm push. Failures are logged and not retried, and the subscriber stays in
    /// the list.
    /// </summary>
    private void AlarmSendCallback(IAsyncResult ar)
    {
      Socket socket = ar.AsyncState as Socket;
      if (socket == null)
        return;
      try
      {
        socket.EndSend(ar);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.ToString());
      }
    }

    /// <summary>
    /// Reply layout, in host byte order: int length, int GET_INFO_ACK, float temperature, then the
    /// JPEG bytes. It returns null on any exception, and ReceiveCallback then sends nothing.
    /// </summary>
    private byte[] GetPackage()
    {
      try
      {
        MemoryStream memoryStream = new MemoryStream();
        // If CurrDev or VLCamera is null, this throws and the method returns null.
        float networkTemperature = SingletonProvider<DeviceMgr>.Instance.CurrDev.VLCamera.BmpNetworkTemperature;
        byte[] ackBytes = BitConverter.GetBytes(this.GET_INFO_ACK);
        byte[] temperatureBytes = BitConverter.GetBytes(networkTemperature);
        byte[] buffer;
        using (MemoryStream memory = new MemoryStream())
        {
          if (SingletonProvider<DeviceMgr>.Instance.CurrDev.VLCamera.BmpNetworkData != null)
          {
            var bitmap = SingletonProvider<DeviceMgr>.Instance.CurrDev.VLCamera.BmpNetworkData;
            if (bitmap != null)
            {
              bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          buffer = memory.ToArray();
        }
        // The length counts everything after itself. For a 1000-byte JPEG it is 4 + 4 + 1000 =
        // 1008, and the packet is 1012 bytes. With no bitmap the JPEG part is empty and the length
        // is 8.
        int length = ackBytes.Length + temperatureBytes.Length + buffer.Length;
        byte[] lengthBytes = BitConverter.GetBytes(length);
        memoryStream.Write(lengthBytes, 0, lengthBytes.Length);
        memoryStream.Write(ackBytes, 0, ackBytes.Length);
        memoryStream.Write(temperatureBytes, 0, temperatureBytes.Length);
        memoryStream.Write(buffer, 0, buffer.Length);
        return memoryStream.ToArray();
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Builds an alarm packet from SendPicData. The layout is the same as the AlarmData overload,
    /// so both push methods produce one wire format.
    /// </summary>
    private byte[] GetAlarmPackage(SendPicData alarmData)
    {
      if (alarmData == null || alarmData.VLData == null || alarmData.IRData == null)
        return null;
      try
      {
        MemoryStream memoryStream = new MemoryStream();
        // Temperatures are sent as tenths in an int. The cast truncates toward zero, so 36.57
        // gives 365 and -1.25 gives -12.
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
              bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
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
              bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          irBuffer = memory.ToArray();
        }
        byte[] irLengthBytes = BitConverter.GetBytes(irBuffer.Length);
        memoryStream.Write(header, 0, header.Length);
        // This counts every field after the length. It is the four 4-byte ints (max, IR length, VL
        // length, min), plus both JPEGs, plus the size of AlarmFlag's type. With a 3000-byte IR
        // image and a 2000-byte VL image it is 5016 plus the flag size.
        int length = maxBytes.Length + vlLengthBytes.Length + vlBuffer.Length + irLengthBytes.Length + irBuffer.Length + minBytes.Length + flagBytes.Length;
        byte[] lengthBytes = BitConverter.GetBytes(length);
        memoryStream.Write(lengthBytes, 0, lengthBytes.Length);
        // Field order on the wire differs from the order in which the fields are summed: max, IR
        // length and IR image, VL length and VL image, flag, min. Receivers rely on this order.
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
        return null;
      }
    }

    /// <summary>
    /// The same layout as the SendPicData overload, fed from the AlarmData alarm fields. It returns
    /// null if either bitmap is missing or if encoding throws.
    /// </summary>
    private byte[] GetAlarmPackage(AlarmData alarmData)
    {
      if (alarmData == null || alarmData.VLBmp == null || alarmData.IRBmp == null)
        return null;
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
              bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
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
              bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
          }
          irBuffer = memory.ToArray();
        }
        byte[] irLengthBytes = BitConverter.GetBytes(irBuffer.Length);
        memoryStream.Write(header, 0, header.Length);
        int length = maxBytes.Length + vlLengthBytes.Length + vlBuffer.Length + irLengthBytes.Length + irBuffer.Length + minBytes.Length + flagBytes.Length;
        byte[] lengthBytes = BitConverter.GetBytes(length);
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
        return null;
      }
    }

    /// <summary>
    /// Pushes an AlarmData packet to every connected subscriber whose nFlag is not 1. It then
    /// removes subscribers that are found disconnected.
    /// </summary>
    public void SendAlarmPic(AlarmData alarmdata)
    {
      // A flagged alarm from the group that was sent last is dropped. An alarm with AlarmFlag 0
      // always goes ahead, whatever its group.
      if (alarmdata.AlarmFlag != 0 && alarmdata.AlarmGroupName == this.alarmGroupName)
        return;
      Monitor.Enter(alarmClientSocketListLock);
      if (this.alarmClientSocketList == null || this.alarmClientSocketList.Count == 0)
      {
        Monitor.Exit(alarmClientSocketListLock);
      }
      else
      {
        // The lock is released while the JPEGs are encoded, so slow encoding does not block
        // accepts or receives. Subscribers added in the meantime still get this packet in the loop
        // below.
        Monitor.Exit(alarmClientSocketListLock);
        byte[] buffer = this.GetAlarmPackage(alarmdata);
        if (buffer == null || buffer.Length == 0)
          return;
        // This is set only after a packet is built. A failed build leaves the old group in place,
        // so the next alarm from the same group is not suppressed.
        this.alarmGroupName = alarmdata.AlarmGroupName;
        List<SocketParam> socketParamList = new List<SocketParam>();
        Monitor.Enter(alarmClientSocketListLock);
        try
        {
          foreach (SocketParam alarmClientSocket in this.alarmClientSocketList)
          {
            // Disconnected entries are collected here and removed after the loop, because the list
            // cannot be changed while foreach is enumerating it.
            if (alarmClientSocket.Handle.Connected)
            {
              // Subscribers that set nFlag to 1 get SendVLAndIRPic packets instead of these.
              if (alarmClientSocket.nFlag == 1)
                continue;
              try
              {
                if (buffer != null)
                {
                  alarmClientSocket.Handle.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmSendCallback), alarmClientSocket.Handle);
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
        Monitor.Exit(alarmClientSocketListLock);
        // Remove compares SocketParam by its field values, so it deletes the first entry with the
        // same socket and flag.
        if (socketParamList.Count <= 0)
          return;
        lock (alarmClientSocketListLock)
        {
          foreach (SocketParam socketParam in socketParamList)
            this.alarmClientSocketList.Remove(socketParam);
        }
      }
    }

    /// <summary>
    /// The mirror of SendAlarmPic for SendPicData. It reaches only connected subscribers with nFlag
    /// 1, and uses the same group suppression, the same alarmGroupName and the same cleanup.
    /// </summary>
    public void SendVLAndIRPic(SendPicData alarmdata)
    {
      if (alarmdata.AlarmFlag != 0 && alarmdata.AlarmGroup == this.alarmGroupName)
        return;
      Monitor.Enter(alarmClientSocketListLock);
      if (this.alarmClientSocketList == null || this.alarmClientSocketList.Count == 0)
      {
        Monitor.Exit(alarmClientSocketListLock);
      }
      else
      {
        Monitor.Exit(alarmClientSocketListLock);
        byte[] buffer = this.GetAlarmPackage(alarmdata);
        if (buffer == null || buffer.Length == 0)
          return;
        this.alarmGroupName = alarmdata.AlarmGroup;
        List<SocketParam> socketParamList = new List<SocketParam>();
        Monitor.Enter(alarmClientSocketListLock);
        try
        {
          foreach (SocketParam alarmClientSocket in this.alarmClientSocketList)
          {
            if (alarmClientSocket.Handle.Connected)
            {
              if (alarmClientSocket.nFlag != 1)
                continue;
              try
              {
                if (buffer != null)
                {
                  alarmClientSocket.Handle.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.AlarmSendCallback), alarmClientSocket.Handle);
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
        Monitor.Exit(alarmClientSocketListLock);
        if (socketParamList.Count <= 0)
          return;
        lock (alarmClientSocketListLock)
        {
          foreach (SocketParam socketParam in socketParamList)
            this.alarmClientSocketList.Remove(socketParam);
        }
      }
    }

    /// <summary>
    /// One subscriber, holding its socket and its nFlag. As a struct it is copied on every read
    /// from the list.
    /// </summary>
    public struct SocketParam
    {
      public Socket Handle { get; set; }

      /// <summary>
      /// 0 when a client connects. Afterwards it holds byte 6 of the subscriber's last accepted
      /// request. A value of 1 selects SendVLAndIRPic, and any other value selects SendAlarmPic.
      /// </summary>
      public int nFlag { get; set; }
    }
  }
}
