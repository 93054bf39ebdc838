// Stand-in for the UHF reader's driver, as no reader is attached to these machines: it keeps the
// reader's state in memory and reads the tags in its field from the file that READER_TAGS names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ReaderSdk
{
    /// <summary>
    /// The reader's driver; the handle of an open port is the port itself.
    /// </summary>
    public static class UhfReader
    {
        public const int Ok = 0, NoTag = 0xFB, ParameterError = 0xFE, CommunicationError = 0xFF;
        private const byte MaxPower = 30;
        private static readonly HashSet<int> _openPorts = new HashSet<int>();
        private static byte[] _workMode;
        private static byte _relay;
        private static byte _power = MaxPower;

        public static int OpenNetPort(int port, string ip, ref byte address, ref int handle)
        {
            return IPAddress.TryParse(ip, out _) ? OpenComPort(port, ref address, 0, ref handle) : CommunicationError;
        }

        public static int OpenComPort(int port, ref byte address, byte baud, ref int handle)
        {
            _openPorts.Add(port);
            handle = port;
            if (address == 255)
            {
                address = 0;
            }
            return Ok;
        }

        public static int CloseNetPort(int port) => _openPorts.Remove(port) ? Ok : CommunicationError;

        public static int CloseComPort(int port) => CloseNetPort(port);

        public static int SetWorkMode(ref byte address, byte[] parameter, int handle) => Set(handle, () => _workMode = parameter);

        public static int SetRelay(ref byte address, byte relayStatus, int handle) => Set(handle, () => _relay = relayStatus);

        public static int SetPowerDbm(ref byte address, byte powerDbm, int handle)
        {
            return powerDbm > MaxPower && _openPorts.Contains(handle) ? ParameterError : Set(handle, () => _power = powerDbm);
        }

        public static int GetReaderInformation(ref byte address, byte[] info, ref byte powerDbm, int handle)
        {
            if (!_openPorts.Contains(handle))
            {
                return CommunicationError;
            }
            info[1] = MaxPower;
            powerDbm = _power;
            return Ok;
        }

        public static int Inventory(ref byte address, byte[] codes, ref int length, ref int count, int handle)
        {
            if (!_openPorts.Contains(handle))
            {
                return CommunicationError;
            }
            var signal = Environment.GetEnvironmentVariable("READER_MODEL") is "I5" or "UHFG4";
            length = 0;
            count = 0;
            foreach (var tag in Tags())
            {
                codes[length++] = (byte)tag.Epc.Length;
                tag.Epc.CopyTo(codes, length);
                length += tag.Epc.Length;
                if (signal)
                {
                    codes[length++] = 0xC8;
                }
                count++;
            }
            return count > 0 ? Ok : NoTag;
        }

        public static int ReadCard_G2(ref byte address, byte[] epc, byte mem, byte wordPtr, byte num, byte[] password, byte maskAddress, byte maskLength, byte maskFlag, byte[] data, byte epcLength, ref int errorCode, int handle)
        {
            if (!_openPorts.Contains(handle))
            {
                return CommunicationError;
            }
            var code = Convert.ToHexString(epc, 0, epcLength);
            var tag = Tags().FirstOrDefault(t => Convert.ToHexString(t.Epc) == code);
            if (tag.Epc == null)
            {
                return NoTag;
            }
            var bank = mem switch { 1 => tag.Epc, 2 => tag.Tid, 3 => tag.User, _ => new byte[0] };
            var words = new byte[(wordPtr + num) * 2];
            Array.Copy(bank, words, Math.Min(bank.Length, words.Length));
            Array.Copy(words, wordPtr * 2, data, 0, num * 2);
            return Ok;
        }

        private static int Set(int handle, Action set)
        {
            if (!_openPorts.Contains(handle))
            {
                return CommunicationError;
            }
            set();
            return Ok;
        }

        private static IEnumerable<(byte[] Epc, byte[] Tid, byte[] User)> Tags()
        {
            var file = Environment.GetEnvironmentVariable("READER_TAGS");
            return (string.IsNullOrEmpty(file) ? new string[0] : File.ReadAllLines(file))
                .Select(line => line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Where(parts => parts.Length > 1)
                .Select(parts => (Convert.FromHexString(parts[0]), Convert.FromHexString(parts[1]), Encoding.ASCII.GetBytes(parts.Length > 2 ? parts[2] : "")));
        }
    }
}
