namespace Fresh.Reading
{
    /// <summary>
    /// The calls that a reader session makes on a reader's driver. The handle is the one that the
    /// open call hands back.
    /// </summary>
    public interface IWrapper
    {
        byte[] BuzzerOnParameter { get; }
        byte[] BuzzerOffParameter { get; }
        byte[] DefaultParameter { get; }

        int OpenNetPort(int port, string ip, ref byte address, ref int handle);
        int OpenComPort(int port, ref byte address, byte baud, ref int handle);
        int CloseNetPort(int port);
        int CloseComPort(int port);
        int SetWorkMode(ref byte address, byte[] parameter, int handle);
        int SetRelay(ref byte address, byte relayStatus, int handle);
        int SetPowerDbm(ref byte address, byte powerDbm, int handle);
        int GetReaderInformation(ref byte address, byte[] info, ref byte powerDbm, int handle);
        Result Inventory(ref byte address, byte[] codes, ref int length, ref int count, int handle);
        int ReadCard_G2(ref byte address, byte[] epc, byte mem, byte wordPtr, byte num, byte[] password, byte maskAddress, byte maskLength, byte maskFlag, byte[] data, byte epcLength, ref int errorCode, int handle);
    }
}
