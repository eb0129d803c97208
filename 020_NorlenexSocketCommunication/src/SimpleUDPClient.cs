/*
 * Wraps a UdpClient bound to a local port for a network print device. Incoming datagrams reach
 * DataCallback either through a dedicated thread doing blocking receives (StartReceThread,
 * RecvThread) or through a BeginReceive chain (Start, ReceiveCallback), and both paths record the
 * sender in groupEp. WriteAndReadData sends a datagram, either to an explicit endpoint or to
 * groupEp, and can wait for one reply datagram under objWritedLock, with the socket's receive
 * timeout bounding the wait. CloseUdpClient tears the socket down and nulls client, and Start and
 * WriteAndReadData create a new one when they find it null.
 */
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System;

namespace Norlenex.SocketCommunication
{
    public class SimpleUDPClient: INetworkPrintDevice
    {
        Thread receThread = null;//声明线程  

        UdpClient client = null;

        /// <summary>
        /// Sender of the latest datagram taken by RecvThread or ReceiveCallback; the overload of
        /// WriteAndReadData without an endpoint replies to it.
        /// </summary>
        IPEndPoint groupEp = null;

        public event NewworkDataCallbackHandler DataCallback;
        public bool IsListening { get; protected set; }

        /// <summary>
        /// Lets only one send-and-wait exchange run at a time.
        /// </summary>
        private object objWritedLock = new object();
        int udpPort = 6000;
        //创建接收数据的客户端对象  
        public SimpleUDPClient(string udpPort)
        {
            CloseUdpClient();
            this.udpPort = Convert.ToInt32(udpPort);
            // Binds to all local addresses on the given port. Convert.ToInt32 throws on a
            // non-numeric port, and binding throws if the port is already taken.
            client = new UdpClient(new IPEndPoint(IPAddress.Any, Convert.ToInt32(udpPort)));
        }

        public static uint IPToUint(string ipAddress)
        {
            string[] p = ipAddress.Trim().Split(new Char[] { '.' });
            byte[] b = new byte[4];
            for (int i = 0; i < p.Length; i++)
            {
                b[i] = byte.Parse(p[i]);
            }
            Array.Reverse(b);
            return BitConverter.ToUInt32(b, 0);
        }

        public int UdpPort
        {
            get { return udpPort; }
            set { udpPort = value; }
        }
        /// <summary>
        /// UDP持续接收
        /// </summary>
        public void StartReceThread()
        {
            // The previous receive thread is ended before a new one starts.
            FreeReceThread();

            receThread = new Thread(new ParameterizedThreadStart(RecvThread));
            receThread.IsBackground = true;
            receThread.Start(udpPort);
        }

        /// <summary>
        /// 持续回调
        /// </summary>
        /// <param name="obj"></param>
        private void RecvThread(object obj)
        {
            try
            {
                // The client from the constructor is closed and recreated here on the port passed
                // as obj, with address reuse and broadcast enabled.
                CloseUdpClient();
                if (client == null)
                {
                    client = new UdpClient(new IPEndPoint(IPAddress.Any, Convert.ToInt32(obj.ToString())));
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    client.EnableBroadcast = true;     //允许发送和接收广播信息包
                }
                // receThread is this thread while it runs, so the loop ends only through an
                // exception, such as the abort from FreeReceThread or a closed client; the catch
                // logs it.
                while (receThread.IsAlive)
                {
                    if (client != null)
                    {
                        // Receive blocks until a datagram arrives and writes its sender into
                        // groupEp.
                        byte[] data = client.Receive(ref groupEp);
                        if (data.Length == 0)
                            continue;
                        DataCallback?.Invoke(data);
                        // Pauses 100 ms after each delivered datagram; datagrams that arrive
                        // meanwhile wait in the socket buffer.
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex);
            }

        }

        /// <summary>
        /// 使用UDP协议传输数据包并接收返回数据
        /// </summary>
        /// <param name="remoteEP">目标地址</param>
        /// <param name="vData">数据包</param>
        /// <param name="IsReturn">是否需要返回数据</param>
        /// <param name="WaitTime">等待超时时间</param>
        /// <returns>返回数据</returns>
        public byte[] WriteAndReadData(IPEndPoint remoteEP, byte[] vData, bool IsReturn, int WaitTime)
        {  
            byte[] result = { };
            lock (objWritedLock)
            {
                int SleepTime = 10;
                int CountTime = 0;//等待超时时间计数器
                //创建接收数据的客户端对象  
                {
                    // Without a client, a new one is bound to local port 8080 and used for both
                    // the send and the reply.
                    if (client == null)
                        client = new UdpClient(new IPEndPoint(IPAddress.Any, 8080));
                    client.Send(vData, vData.Length, remoteEP);
                    //无需返回
                    if (!IsReturn)
                    {
                        return result;
                    }
                    int recvLen = 0;//回复数据的长度
                    // Because CountTime < WaitTime, the timeout set on each pass is never 0, which
                    // the socket would take as no timeout. Example: with WaitTime 1000 the first
                    // wait is up to 1000 ms; a zero-length datagram adds 10 ms, so the next wait
                    // is up to 990 ms.
                    while (CountTime < WaitTime && recvLen <= 0)
                    {
                        IPEndPoint sendIEP = null;
                        // Receive waits at most the rest of WaitTime for a datagram.
                        client.Client.ReceiveTimeout = WaitTime - CountTime;
                        byte[] buffer;
                        try
                        {
                            buffer = client.Receive(ref sendIEP);
                        }
                        catch (SocketException)
                        {
                            // A timeout surfaces as a SocketException and ends the wait with the
                            // empty result.
                            break;
                        }
                        //回复数据的长度
                        recvLen = buffer.Length;
                        // The first non-empty datagram from any sender is taken as the reply.
                        if (buffer.Length != 0)
                        {
                            result = new byte[recvLen];
                            Array.Copy(buffer, result, recvLen);
                        }
                        else
                        {
                            if (recvLen <= 0)
                            {
                                CountTime += SleepTime;
                                Thread.Sleep(SleepTime);
                            }
                        }
                    }
                }
            }
            return result;
        }

        private void CloseUdpClient()
        {
            try
            {
                if (client != null)
                {
                    // Shutdown on a UDP socket can throw SocketException; it is ignored so the
                    // close still goes ahead.
                    try
                    {
                        client.Client.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException)
                    {
                    }
                    client.Client?.Close();
                    client.Client?.Dispose();
                    client.Close();
                    // Nulling client lets Start and WriteAndReadData create a fresh one later, and
                    // makes ReceiveCallback return early.
                    client = null;
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 释放UDP接收线程
        /// </summary>
        public void FreeReceThread()
        {
            // If Abort throws, the catch waits for the thread with Join instead.
            try
            {
                if (receThread != null)
                {
                    receThread.Abort();
                    receThread = null;
                }
            }
            catch (Exception)
            {
                receThread.Join();
            }
        }

        /// <summary>
        /// 停止UDP接收
        /// </summary>
        public void Stop(bool isDispose = true)
        {
            // Clearing IsListening stops ReceiveCallback from delivering data; RecvThread does not
            // check this flag. With isDispose the client is closed, which ends the pending
            // BeginReceive with an exception the callback catches.
            IsListening = false;
            try
            {
                if (isDispose)
                {
                    CloseUdpClient();
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        public void Start()
        {
            // A call while IsListening is set does nothing.
            if(IsListening)
            {
                return;
            }
            if (client == null)
            {
                client = new UdpClient(udpPort);
            }
            // The endpoint goes in as async state and is reused by each EndReceive to receive the
            // sender's address.
            var ipEndPoint = new IPEndPoint(IPAddress.Any, 0);
            IsListening = true;
            client.BeginReceive(new AsyncCallback(ReceiveCallback), ipEndPoint);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            // Reads client once into a local so a concurrent CloseUdpClient that nulls the field
            // does not affect this call; a null client ends the chain.
            var udp = client;
            if (udp == null)
            {
                return;
            }
            try
            {
                var ipEndPoint = (IPEndPoint)ar.AsyncState;
                var receiveBytes = udp.EndReceive(ar, ref ipEndPoint);
                groupEp = ipEndPoint;
                if (DataCallback != null && IsListening)
                {
                    DataCallback(receiveBytes);
                }
                // Re-arms the receive after each datagram, even while IsListening is off, so the
                // chain runs until the socket is closed or throws.
                udp.BeginReceive(new AsyncCallback(ReceiveCallback), ipEndPoint);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                Utils.LogUtil.Log(ex);
            }
        }

        public byte[] WriteAndReadData(byte[] vData, bool IsReturn, int WaitTime)
        {
            byte[] result = { };
            lock (objWritedLock)
            {
                int SleepTime = 10;
                int CountTime = 0;//等待超时时间计数器
                //创建接收数据的客户端对象  
                {
                    // Same send-and-wait as the endpoint overload, differing only in the
                    // destination.
                    if (client == null)
                        client = new UdpClient(new IPEndPoint(IPAddress.Any, 8080));
                    // Sends to groupEp, the sender of the last datagram received (by RecvThread
                    // or after Start); before any datagram there is none and Send throws.
                    client.Send(vData, vData.Length, groupEp);
                    //无需返回
                    if (!IsReturn)
                    {
                        return result;
                    }
                    int recvLen = 0;//回复数据的长度
                    // Same remaining-time wait as the other overload; a SocketException, such as a
                    // timeout, leaves the result empty.
                    while (CountTime < WaitTime && recvLen <= 0)
                    {
                        IPEndPoint sendIEP = null;
                        // Receive waits at most the rest of WaitTime for a datagram.
                        client.Client.ReceiveTimeout = WaitTime - CountTime;
                        byte[] buffer;
                        try
                        {
                            buffer = client.Receive(ref sendIEP);
                        }
                        catch (SocketException)
                        {
                            break;
                        }
                        //回复数据的长度
                        recvLen = buffer.Length;
                        if (buffer.Length != 0)
                        {
                            result = new byte[recvLen];
                            Array.Copy(buffer, result, recvLen);
                        }
                        else
                        {
                            if (recvLen <= 0)
                            {
                                CountTime += SleepTime;
                                Thread.Sleep(SleepTime);
                            }
                        }
                    }
                }
            }
            return result;
        }

        public bool WriteData(byte[] writeData, int WaitTime)
        {
            return false;
        }

        public byte[] ReadData(int WaitTime)
        {
            return new byte[0];
        }

        public void ClearReadChannel()
        {
        }
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
        }
    }
}
