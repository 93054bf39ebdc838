/*
 * Passes each IWrapper call unchanged to the static UhfReader driver, so every instance talks to
 * the same driver. Only Inventory converts its answer: its int status becomes a Result. That
 * conversion only holds while Result's values equal the driver's status codes.
 */
using ReaderSdk;

namespace Fresh.Reading
{
    /// <summary>
    /// Passes each call to the reader's driver, with the work modes that the models share.
    /// </summary>
    public class ReaderWrapper : IWrapper
    {
        /// <summary>
        /// These parameters are two bytes, and only the second byte tells buzzer on (1) from off
        /// (0). Each getter returns the same array every time, so writing into it changes what
        /// every later SetWorkMode call gets.
        /// </summary>
        public byte[] BuzzerOnParameter { get; } = { 0, 1 };
        public byte[] BuzzerOffParameter { get; } = { 0, 0 };
        /// <summary>
        /// Has the same content as BuzzerOffParameter but is a separate array.
        /// </summary>
        public byte[] DefaultParameter { get; } = { 0, 0 };

        public int OpenNetPort(int port, string ip, ref byte address, ref int handle) => UhfReader.OpenNetPort(port, ip, ref address, ref handle);
        public int OpenComPort(int port, ref byte address, byte baud, ref int handle) => UhfReader.OpenComPort(port, ref address, baud, ref handle);
        public int CloseNetPort(int port) => UhfReader.CloseNetPort(port);
        public int CloseComPort(int port) => UhfReader.CloseComPort(port);
        public int SetWorkMode(ref byte address, byte[] parameter, int handle) => UhfReader.SetWorkMode(ref address, parameter, handle);
        public int SetRelay(ref byte address, byte relayStatus, int handle) => UhfReader.SetRelay(ref address, relayStatus, handle);
        public int SetPowerDbm(ref byte address, byte powerDbm, int handle) => UhfReader.SetPowerDbm(ref address, powerDbm, handle);
        public int GetReaderInformation(ref byte address, byte[] info, ref byte powerDbm, int handle) => UhfReader.GetReaderInformation(ref address, info, ref powerDbm, handle);
        /// <summary>
        /// The cast does not check the value. A status code with no Result member passes through as
        /// an unnamed Result, which JsonStringEnumConverter writes as a number.
        /// </summary>
        public Result Inventory(ref byte address, byte[] codes, ref int length, ref int count, int handle) => (Result)UhfReader.Inventory(ref address, codes, ref length, ref count, handle);
        public int ReadCard_G2(ref byte address, byte[] epc, byte mem, byte wordPtr, byte num, byte[] password, byte maskAddress, byte maskLength, byte maskFlag, byte[] data, byte epcLength, ref int errorCode, int handle)
            => UhfReader.ReadCard_G2(ref address, epc, mem, wordPtr, num, password, maskAddress, maskLength, maskFlag, data, epcLength, ref errorCode, handle);
    }
}
