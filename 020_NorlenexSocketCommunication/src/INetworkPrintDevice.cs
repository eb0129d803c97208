/*
 * Declares the contract shared by the TCP and UDP print-device transports: start or stop
 * listening, push received bytes through DataCallback, and send commands with timed reads whose
 * wait the implementations count in milliseconds.
 */
namespace Norlenex.SocketCommunication
{
    /// <summary>
    /// Socket协议类型
    /// </summary>
    public interface INetworkPrintDevice
    {
        void Start();

        void Stop(bool isDispose=true);
        event NewworkDataCallbackHandler DataCallback;

        byte[] WriteAndReadData(byte[] vData, bool IsReturn, int WaitTime = 1000);

        bool WriteData(byte[] writeData, int WaitTime = 1000);
        void ClearReadChannel();

        byte[] ReadData(int WaitTime = 1000);

        void Close(bool needDisposed = false, bool isAppExit = false);

    }

    //新数据到达委托回调
    public delegate void NewworkDataCallbackHandler(byte[] data);


}
