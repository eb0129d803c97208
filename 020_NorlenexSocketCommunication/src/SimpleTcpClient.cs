/*
 * Wraps a TcpClient that talks to a network print device, offering blocking command/reply
 * exchanges, plain writes and reads, a background receive loop that raises DataCallback, and an
 * IUsbDevice face that turns empty reads into null. ConnectToServer opens the link and arms a
 * five-second timer whose Elapsed handler writes a heartbeat frame under objWritedLock, the same
 * lock that serialises WriteAndReadData and WriteData. With auto-reconnect enabled, a failed
 * heartbeat or a dead link starts one background task that retries ConnectToServer with doubling
 * delays and raises ConnectionLost once if every attempt fails. WriteAndReadData and Start stop
 * the heartbeat so its frames do not interleave with their traffic.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using norlenex.USB;
using Utils;

namespace Norlenex.SocketCommunication
{
    /// <summary>
    /// TCP transport for a print device: command/reply exchanges, a heartbeat every five seconds
    /// and optional reconnection with back-off when the link drops. A network printer's client
    /// stands where a USB printer's device does (USBPrinter.UsbDevice): a read that gets nothing
    /// gives null there, as from the USB device.
    /// </summary>
    public class SimpleTcpClient:INetworkPrintDevice, IUsbDevice
    {
        private TcpClient client = null;
        private NetworkStream stream = null;
        /// <summary>
        /// Guards _isReconnecting so that at most one reconnect task runs at a time.
        /// </summary>
        private readonly object _reconnectLock = new object();
        /// <summary>
        /// Retry count and first delay for the reconnect back-off; the delay doubles on each
        /// attempt.
        /// </summary>
        private const int MaxReconnectAttempts = 3;
        private const int ReconnectBaseDelayMs = 1000;
        /// <summary>
        /// Off until SetAutoReconnectEnabled(true) and cleared by Close; the reconnect task checks
        /// it before and after each back-off sleep, so turning it off ends retries early.
        /// </summary>
        private bool _autoReconnectEnabled;
        private bool _isReconnecting;
        /// <summary>
        /// Set once ConnectionLost has been raised, so a run of failed reconnects raises it only
        /// once; a successful ConnectToServer clears it.
        /// </summary>
        private bool _connectionLostRaised;
        /// <summary>
        /// Serialises every write to the stream: heartbeat ticks, WriteAndReadData and WriteData.
        /// </summary>
        private object objWritedLock = new object();
        /// <summary>
        /// ReadData takes this lock, which is separate from objWritedLock.
        /// </summary>
        private object objReadLock = new object();
        /// <summary>
        /// Heartbeat timer. Its Elapsed handler is attached on the first successful connect, and it
        /// fires every 5000 ms until stopped.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(5000);
        private const int HeartbeatInterval = 5000;
        /// <summary>
        /// Keeps reconnects from attaching the Elapsed handler again, which would send one
        /// heartbeat per attached handler on each tick.
        /// </summary>
        private bool _heartbeatHandlerAttached;
        private string serverIp = string.Empty;//服务端IP
        /// <summary>
        /// Port kept as a string. ConnectToServer stores the port it was given here, and the
        /// reconnect path parses it back.
        /// </summary>
        private string remotePort = "6000";
        private Thread _receiveThread = null;
        public bool IsListening { get; protected set; }
        public SimpleTcpClient(string serverIp, string remotePort)
        {
            this.serverIp = serverIp;
            this.remotePort = remotePort;
        }
        private byte[] bufferReceive;//接收数据缓冲区
        /// <summary>
        /// Cached link state: set by ConnectToServer and cleared by failed exchanges.
        /// IsConnectionAlive and WriteData test it before touching the stream.
        /// </summary>
        private bool connected = false;
        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }
        public string ServerIp
        {
            get
            {
                return serverIp;
            }
            set
            {
                serverIp = value;
            }
        }
        //数据到达委托事件
        public event NewworkDataCallbackHandler DataCallback;
        public event EventHandler ConnectionLost;
        public string RemotePort
        {
            get
            {
                return remotePort;
            }
            set
            {
                remotePort = value;
            }
        }



        /// <summary>
        /// 初始化tcpclient连接服务器
        /// </summary>
        /// <param name="server">中心IP</param>
        /// <param name="remotePort">中心端口</param>
        public bool ConnectToServer(string server, int remotePort)
        {
            // Tears down any earlier client first, so calling this again, as the reconnect task
            // does, replaces the link.
            try
            {
                // The timer is stopped so no heartbeat tick writes to the stream while it is being
                // replaced.
                StopHeartbeat();

                if (client != null)
                {
                    try
                    {
                        stream?.Close();
                        client.Close();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }

                    stream = null;
                    client = null;
                }

                // A blank or null server keeps the stored serverIp.
                if (!string.IsNullOrWhiteSpace(server))
                {
                    serverIp = server;
                }

                this.remotePort = remotePort.ToString();
                client = new TcpClient();
                // BeginConnect plus a bounded wait gives the connect a timeout; on timeout,
                // connected is cleared and false is returned.
                var connectResult = client.BeginConnect(serverIp, remotePort, null, null);
                //5秒超时
                if (!connectResult.AsyncWaitHandle.WaitOne(HeartbeatInterval))
                {
                    connected = false;
                    return false;
                }

                // EndConnect rethrows a connect failure such as a refused connection, and the
                // outer catch turns that into false.
                client.EndConnect(connectResult);
                stream = client.GetStream();
                connected = client.Connected;

                if (!_heartbeatHandlerAttached)
                {
                    timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                    timer.AutoReset = true; //每到指定时间Elapsed事件是触发一次（false），还是一直触发（true）
                    _heartbeatHandlerAttached = true;
                }
                StartHeartbeat();
                // Success re-arms ConnectionLost so a later failed reconnect run can raise it
                // again.
                _connectionLostRaised = false;
                return connected;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                connected = false;
                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread on every tick. Under objWritedLock it either starts a
        /// reconnect for a dead link or writes a fixed three-byte heartbeat frame; a failed write
        /// is treated as a lost link.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (objWritedLock)
            {
                if (!IsConnectionAlive())
                {
                    connected = false;
                    TryReconnectAfterDisconnect();
                    return;
                }
                try
                {
                    byte[] b = new byte[] { 0xff, 0x16, 0xaa };
                    stream.Write(b, 0, b.Length);
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                    connected = false;
                    TryReconnectAfterDisconnect();
                }
            }
        }

        /// <summary>
        /// 开启心跳
        /// </summary>
        public void StartHeartbeat()
        {
            if(timer!=null)
            {
                timer.Start();
            }
        }

        public void StopHeartbeat()
        {
            if(timer!=null)
            {
                timer.Stop();
            }
        }
        
        /// <summary>
        /// Used by Stop(true). It stops the heartbeat and closes the socket, but unlike Close it
        /// leaves _autoReconnectEnabled and the connected flag as they were.
        /// </summary>
        private void CloseTcpClient()
        {
            try
            {
                if (client != null)
                {
                    StopHeartbeat();
                    client.Client.Shutdown(SocketShutdown.Both);
                    client.Close();
                    client.Client.Dispose();
                    client = null;
                    stream?.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 发送数据并读取返回数据
        /// </summary>
        public byte[] WriteAndReadData(byte[] vData, bool IsReturn, int WaitTime)
        {
            // Stopping the heartbeat first keeps its frames out of this exchange. It is restarted
            // before each return that follows the lock.
            StopHeartbeat();
            var result = new byte[0];
            try
            {
                // Drains bytes already waiting, such as a late reply, so the read below sees only
                // the answer to vData.
                ClearReadChannel();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                MarkDisconnected();
                return result;
            }
            lock (objWritedLock)
            {
                // A dead link returns an empty array without writing. The restarted heartbeat's
                // next tick then starts a reconnect if that is enabled.
                if (!IsConnectionAlive())
                {
                    StartHeartbeat();
                    return result;
                }
                try
                {
                    int SleepTime = 10;
                    int CountTime = 0;//等待超时时间计数器
                    // With IsReturn false, the method restarts the heartbeat and returns right
                    // after the write.
                    stream.Write(vData, 0, vData.Length);
                    if (!IsReturn)
                    {
                        StartHeartbeat();
                        return new byte[0];
                    }
                    // Polls every 10 ms until the first chunk arrives or WaitTime ms have passed;
                    // with WaitTime 1000 that is at most 100 sleeps. Only the first Read is
                    // returned, up to 1024 bytes, so any rest of a longer reply stays in the
                    // stream for the next ClearReadChannel to drop.
                    int readLen = 0;
                    while (CountTime < WaitTime && readLen <= 0)
                    {
                        if (stream.DataAvailable)
                        {
                            var buffer = new byte[1024];
                            readLen = stream.Read(buffer, 0, buffer.Length);
                            result = new byte[readLen];
                            Array.Copy(buffer, result, readLen);
                        }
                        if (readLen <= 0)
                        {
                            CountTime += SleepTime;
                            Thread.Sleep(SleepTime);
                        }
                    }
                }
                catch (IOException ex)
                {
                    LogUtil.Log(ex);
                    MarkDisconnected();
                }
                catch (SocketException ex)
                {
                    LogUtil.Log(ex);
                    MarkDisconnected();
                }
                catch (ObjectDisposedException ex)
                {
                    LogUtil.Log(ex);
                    MarkDisconnected();
                }
            }
            StartHeartbeat();//开始心跳检测
            return result;
        }

        /// <summary>
        /// A check without I/O: the cached flag and objects come first, then TcpClient.Connected,
        /// which reports the state as of the last socket operation, so a silently vanished peer
        /// shows up only after a failed write or read.
        /// </summary>
        private bool IsConnectionAlive()
        {
            if (!connected || stream == null || client == null)
            {
                return false;
            }
            try
            {
                return client.Client != null && client.Connected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only clears the flag. The socket stays as it is until the next ConnectToServer or Close
        /// replaces it.
        /// </summary>
        private void MarkDisconnected()
        {
            connected = false;
        }

        public void SetAutoReconnectEnabled(bool enabled)
        {
            _autoReconnectEnabled = enabled;
            // Disabling also clears _isReconnecting so a later enable can start a task at once; a
            // task already running sees the flag off at its next check and stops.
            if (!enabled)
            {
                lock (_reconnectLock)
                {
                    _isReconnecting = false;
                }
            }
        }

        private void TryReconnectAfterDisconnect()
        {
            if (!_autoReconnectEnabled)
            {
                return;
            }
            // The check-and-set of _isReconnecting under _reconnectLock lets only the first caller
            // through, and the task's finally block clears it again.
            lock (_reconnectLock)
            {
                if (_isReconnecting)
                {
                    return;
                }
                _isReconnecting = true;
            }
            // Runs on a pool thread, so the back-off sleeps (7 s in all, plus connect waits) do
            // not hold up the timer callback, which still holds objWritedLock.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (!_autoReconnectEnabled)
                    {
                        return;
                    }
                    var reconnected = ExecuteReconnectWithBackoff();
                    if (reconnected)
                    {
                        _connectionLostRaised = false;
                        return;
                    }
                    // If retries were turned off meanwhile, or the event was already raised for
                    // this outage, nothing is reported.
                    if (!_autoReconnectEnabled || _connectionLostRaised)
                    {
                        return;
                    }
                    _connectionLostRaised = true;
                    ConnectionLost?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    lock (_reconnectLock)
                    {
                        _isReconnecting = false;
                    }
                }
            });
        }

        private bool ExecuteReconnectWithBackoff()
        {
            int parsedPort;
            // A stored port that cannot be parsed falls back to 9020 instead of failing the
            // reconnect.
            if (!int.TryParse(remotePort, out parsedPort))
            {
                parsedPort = 9020;
            }
            for (var attempt = 0; attempt < MaxReconnectAttempts; attempt++)
            {
                if (!_autoReconnectEnabled)
                {
                    return false;
                }
                // Example: attempt 0 sleeps 1000 << 0 = 1000 ms, attempt 1 sleeps 2000 ms and
                // attempt 2 sleeps 4000 ms. Each attempt may add up to 5000 ms of connect wait, so
                // a full failed run lasts about 7 to 22 seconds.
                Thread.Sleep(ReconnectBaseDelayMs * (1 << attempt));
                if (!_autoReconnectEnabled)
                {
                    return false;
                }
                // On success, ConnectToServer has already replaced the old client and restarted
                // the heartbeat.
                if (ConnectToServer(serverIp, parsedPort))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="writeData"></param>
        /// <returns></returns>
        public bool WriteData(byte[] writeData, int WaitTime)
        {
            // Shares objWritedLock with the heartbeat and with exchanges, so frames from different
            // callers do not interleave. It checks only the cached flag, and a failed write
            // returns false without clearing it.
            lock (objWritedLock)
            {
                if (!connected)
                {
                    return false;
                }
                try
                {
                    stream.Write(writeData, 0, writeData.Length);
                }
                catch (Exception)
                {

                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        public byte[] ReadData(int WaitTime)
        {
            // Uses the same 10 ms polling as WriteAndReadData. It returns the first chunk read, up
            // to 1024 bytes, or an empty array once WaitTime ms pass with nothing; WaitTime 500
            // allows 50 empty polls.
            int SleepTime = 10;
            int CountTime = 0;//等待超时时间计数器
            byte[] buffer = new byte[] { };
            lock (objReadLock)
            {
                int readLen = 0;//回复数据的长度
                while (CountTime < WaitTime && readLen <= 0)
                {
                    if (stream.DataAvailable)
                    {
                        var readBuffer = new byte[1024];
                        readLen = stream.Read(readBuffer, 0, readBuffer.Length);
                        buffer = new byte[readLen];
                        Array.Copy(readBuffer, buffer, readLen);
                    }
                    if (readLen <= 0)
                    {
                        CountTime += SleepTime;
                        Thread.Sleep(SleepTime);
                    }
                }
            }

            return buffer;

        }

        /// <summary>
        /// tcpclient持续接收
        /// </summary>
        public void Start()
        {
            // The heartbeat stays stopped while listening; Stop(false) restarts it.
            StopHeartbeat();

            // The IsListening guard keeps a second call from starting a second reader on the same
            // stream.
            if(IsListening)
            {
                return;
            }
            IsListening = true;

            // A background thread, so it does not keep the process alive on exit.
            _receiveThread = new Thread(ReceiveData);
            _receiveThread.IsBackground = true;
            _receiveThread.Start();
        }

        /// <summary>
        /// Loops on DataAvailable. It ends when IsListening is cleared, when the stream field is
        /// null, or when a read throws, as it does after the client is closed.
        /// </summary>
        private void ReceiveData()
        {
            var buffer = new byte[1024];
            var readLen = 0;
            var result = new byte[] { };
            try
            {
                while (stream != null && IsListening)
                {
                    if (stream.DataAvailable)
                    {
                        // The 200 ms pause lets more of a burst arrive, so it is read and reported
                        // as one chunk of up to 1024 bytes.
                        Thread.Sleep(200);
                        buffer = new byte[1024];
                        readLen = stream.Read(buffer, 0, buffer.Length);
                        result = new byte[readLen];
                        Array.Copy(buffer, result, readLen);
                        if (readLen > 0 && DataCallback != null)
                        {
                            DataCallback(result);
                        }
                    }
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("网络流错误: {0}", e.Message);

            }
            catch (ObjectDisposedException)
            {
                // 流已被关闭
                Console.WriteLine("网络流已被释放");
            }
            catch (Exception e)
            {
                // 处理其他可能的异常
                Console.WriteLine("接收数据时发生错误: {0}", e.Message);
            }
            finally
            {
                // Only the thread that Start created last clears the flag, so an old loop that
                // ends after Stop and a new Start does not halt the new one.
                if (_receiveThread == Thread.CurrentThread)
                {
                    IsListening = false;
                }
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            Stream readStream = (Stream)ar.AsyncState;
            int readLen = readStream.EndRead(ar);
            byte[] recv = new byte[readLen];
            Array.Copy(bufferReceive, recv, readLen);
            if (readLen > 0)
            {
                Array.Copy(bufferReceive, recv, readLen);

                if (DataCallback != null && IsListening)
                {
                    DataCallback(recv);
                }
            }
            readStream.BeginRead(bufferReceive, 0, bufferReceive.Length, new AsyncCallback(ReadCallback), readStream);
        }
        /// <summary>
        /// 停止读操作
        /// </summary>
        public void Stop(bool isDispose = true)
        {
            // Clearing IsListening ends the receive loop at its next check. Stop(true) closes the
            // socket; Stop(false) keeps it and resumes the heartbeat that Start stopped.
            IsListening = false;
            try
            {
                if (isDispose)
                {
                    CloseTcpClient();
                }
                else
                {
                    StartHeartbeat();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            // Auto-reconnect is turned off first, so later heartbeat ticks and reconnect checks do
            // not reopen the link being closed.
            _autoReconnectEnabled = false;
            try
            {
                if (client != null)
                {
                    client.Client.Shutdown(SocketShutdown.Both);
                    client.Close();
                    client.Client.Dispose();
                    client = null;
                    StopHeartbeat();
                    stream?.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// The IUsbDevice members map the USB device contract onto this client: the server address
        /// serves as the path, and reads and exchanges pass through NullIfEmpty.
        /// </summary>
        string IUsbDevice.Path => serverIp;
        public string DeviceId { get; set; }
        /// <summary>
        /// The USB handler is wrapped as value.Invoke. Removal builds an equal delegate with the
        /// same target and method, so unsubscribing through this interface detaches it.
        /// </summary>
        event USBDataCallbackHandler IUsbDevice.DataCallback { add { DataCallback += value.Invoke; } remove { DataCallback -= value.Invoke; } }
        /// <summary>
        /// Opens with the stored address and port. int.Parse throws on a non-numeric port, unlike
        /// the reconnect path, which falls back.
        /// </summary>
        bool IUsbDevice.Open() => ConnectToServer(serverIp, int.Parse(remotePort));
        string IUsbDevice.GetLastError() => string.Empty;
        bool IUsbDevice.Write(byte[] data, int writeTimeOut) => WriteData(data, writeTimeOut);
        byte[] IUsbDevice.Read(int readTimeOut) => NullIfEmpty(ReadData(readTimeOut));
        byte[] IUsbDevice.WriteAndRead(byte[] command, int readTimeOut) => NullIfEmpty(WriteAndReadData(command, true, readTimeOut));
        byte[] IUsbDevice.SyncReadData(int readTimeOut) => NullIfEmpty(ReadData(readTimeOut));
        void IUsbDevice.CloseSomething() { }
        /// <summary>
        /// ReadData and WriteAndReadData give an empty array on timeout; this turns that, and null,
        /// into null.
        /// </summary>
        private static byte[] NullIfEmpty(byte[] data) => data != null && data.Length > 0 ? data : null;

        /// <summary>
        /// 删除缓冲区
        /// </summary>
        public void ClearReadChannel()
        {
            // Does nothing on a dead link. Otherwise it reads into one reused 1024-byte buffer and
            // discards the data until nothing is waiting; a read error clears connected.
            if (!IsConnectionAlive())
            {
                return;
            }
            var buffer = new byte[1024];
            try
            {
                while (stream != null && stream.DataAvailable)
                {
                    var readLen = stream.Read(buffer, 0, buffer.Length);
                    if (readLen <= 0)
                    {
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                MarkDisconnected();
            }
        }

    }
}
