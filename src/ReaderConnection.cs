/*
 * Drives one RFID reader through an IWrapper chosen by ReaderType. It turns each incoming message
 * into driver calls and answers through MessageSender, usually with a StatusMessage whose Result
 * is the driver's return code. Connect must run first: it creates _wrapper and records the reader
 * id, connection type and port, and any other operation before it fails on a null wrapper.
 * _address is passed by reference to each driver call, and the open calls also rewrite _port, so
 * values the reader reports back are reused by later calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fresh.Reading;
using Fresh.Util;

namespace AntiTheftConnector
{
    class ReaderConnection : IMessageProcessor
    {
        /// <summary>
        /// Starts at 255 and is handed to the driver by reference, so the driver can replace it.
        /// </summary>
        private byte _address = 255;
        private readonly MessageSender _writer;
        private int _readerId;
        private ConnectType _connectType;
        private int _port;
        private IWrapper _wrapper;
        private ReaderType _readerType;

        public ReaderConnection(MessageSender writer)
        {
            _writer = writer;
        }

        
        /// <summary>
        /// rescode stays -1 when the connection type is neither Ethernet nor Serial. Once the port
        /// opens, the status sent reflects the last SetWorkMode result rather than the open call.
        /// </summary>
        public void Connect(ReaderType type, ConnectType connectType, string ip, int port, DateTime invokingTime, bool on)
        {
            _readerType = type;
            _connectType = connectType;
            _port = port;
            _wrapper = ConnectorFactory.Create(type);
            var rescode = -1;
            switch (connectType)
            {
                case ConnectType.Ethernet:
                    rescode = _wrapper.OpenNetPort(_port, ip, ref _address, ref _port);
                    break;
                case ConnectType.Serial:
                    rescode = _wrapper.OpenComPort(_port, ref _address, 5 ,ref _port);
                    break;
            }

            if (rescode == 0)
            {
                // Buzzer mode is set first. For every type but UHFG4, a second call applies the
                // default parameter, and its code replaces the buzzer result.
                rescode = on ? _wrapper.SetWorkMode(ref _address, _wrapper.BuzzerOnParameter, _port) : _wrapper.SetWorkMode(ref _address, _wrapper.BuzzerOffParameter, _port);
                if (_readerType != ReaderType.UHFG4)
                {
                    rescode = _wrapper.SetWorkMode(ref _address, _wrapper.DefaultParameter, _port);
                }

                // The relay is reset to 0 after connecting, and its return code is not reported.
                _wrapper.SetRelay(ref _address, 0, _port);

            }

            // For GLK10, the code 253 is reported as success.
            if (type == ReaderType.GLK10 && rescode == 253)
            {
                rescode = 0;
            }

            _writer.Send(new StatusMessage(_readerId, (Result)rescode, MessageType.Connect, invokingTime));
        }

        /// <summary>
        /// Closes the port given in the message, not the stored _port, using the connection type
        /// recorded by Connect.
        /// </summary>
        public void Disconnect(int port, DateTime invokingTime)
        {
            var rescode = -1;
            switch (_connectType)
            {
                case ConnectType.Ethernet:
                    rescode = _wrapper.CloseNetPort(port);
                    break;
                case ConnectType.Serial:
                    rescode = _wrapper.CloseComPort(port);
                    break;
            }

            _writer.Send(new StatusMessage(_readerId, (Result)rescode, MessageType.Disconnect, invokingTime));
        }

        /// <summary>
        /// The status goes out first, and the PowerMessage follows only on success. Examples: an I5
        /// gives 0 to 30 whatever buff[1] holds; a GLK07 with buff[1] = 30 gives 20 to 30; a GLK10
        /// always tops out at 13.
        /// </summary>
        public void GetPower(DateTime invokingTime)
        {
            byte powerDbm = 0;
            var buff = new byte[2];
            var rescode = _wrapper.GetReaderInformation(ref _address, buff, ref powerDbm, _port);
            _writer.Send(new StatusMessage(_readerId, (Result)rescode, MessageType.GetPower, invokingTime));

            var minpow = (byte)(_readerType == ReaderType.GLK07 ? 20 : 0);
            var maxpow = (byte)((buff[1] >= 30 || _readerType == ReaderType.I5) ? 30 : 18);
            if (_readerType == ReaderType.GLK10)
            {
                maxpow = 13;
            }
            if (rescode == 0)
            {
                _writer.Send(new PowerMessage(_readerId, minpow, maxpow, powerDbm));
            }
        }

        public void SetPowerDbm(byte powerDbm, DateTime invokingTime)
        {
            var rescode = _wrapper.SetPowerDbm(ref _address, powerDbm, _port);
            _writer.Send(new StatusMessage(_readerId, (Result)rescode, MessageType.SetPower, invokingTime));
        }

        public void SetRelay(byte relayStatus, DateTime invokingTime)
        {
            Logger.Log(_readerId + "C", "Setting relay");
            var rescode = _wrapper.SetRelay(ref _address, relayStatus, _port);
            Logger.Log(_readerId + "C", $"Setting relay result={rescode}");
            _writer.Send(new StatusMessage(_readerId, (Result)rescode, MessageType.Relay, invokingTime));
        }

        public void SetBuzzer(bool on, DateTime invokingTime)
        {
            var rescode = on ? _wrapper.SetWorkMode(ref _address, _wrapper.BuzzerOnParameter, _port) : _wrapper.SetWorkMode(ref _address, _wrapper.BuzzerOffParameter, _port);
            if (_readerType != ReaderType.UHFG4)
            {
                rescode = _wrapper.SetWorkMode(ref _address, _wrapper.DefaultParameter, _port);
            }
            _writer.Send(new StatusMessage(_readerId, (Result)rescode, MessageType.SetBuzzer, invokingTime));
        }

        /// <summary>
        /// The driver fills tempCodes with tnum bytes covering eno tags. Each record is a length
        /// byte followed by that many EPC bytes. All EPCs are sent in one RfidMessage joined by
        /// '#', together with a parallel '#'-joined list of user memory strings.
        /// </summary>
        public void Inventory(DateTime invokingTime, bool needUserMemory)
        {
            var tempCodes = new byte[5000];
            var tnum = 0;
            var eno = 0;
            var rescode = _wrapper.Inventory(ref _address, tempCodes, ref tnum, ref eno, _port);
            _writer.Send(new StatusMessage(_readerId, rescode, MessageType.Inventory, invokingTime));
            // Codes above NoCardOperated stop here, except InventoryDone, which still carries
            // tags. This relies on the ordering of Result values.
            if (rescode > Result.NoCardOperated && rescode != Result.InventoryDone)
            {
                return;
            }

            if (eno == 0)
            {
                return;
            }
            var epc = new byte[tnum];
            Array.Copy(tempCodes, epc, tnum);

            var fullCode = epc.ToHexString();

            var offset = 0;
            var list = new List<string>();
            var userMems = new List<string>();
            for (var i = 0; i < eno; i++)
            {
                // An out-of-range Substring is rethrown from here and reaches Main, which logs it
                // and stops reading input.
                try
                {
                    // Stops when eno promises more records than the tnum bytes hold.
                    if (offset > tnum - 1)
                    {
                        break;
                    }

                    var cbyte = epc[offset];
                    // In the hex string each byte takes 2 chars, so the EPC starts at offset*2+2,
                    // which skips its length byte.
                    var code = fullCode.Substring(offset * 2 + 2, cbyte * 2);
                    list.Add(code);

                    if (needUserMemory)
                    {
                        // Reads 9 words from the User bank starting at word 0 and keeps the first
                        // 17 bytes as ASCII. A failed read adds an empty string, so userMems stays
                        // aligned with list.
                        var password = new byte[8];
                        var buff = new byte[320];
                        var errorCode = -1;
                        var readResult = _wrapper.ReadCard_G2(ref _address, code.ToByteArray(), (byte)DataType.User, 0, 9, password, 0, 0, 0, buff, (byte)code.ToByteArray().Length, ref errorCode, _port);
                        userMems.Add(readResult == 0 ? Encoding.ASCII.GetString(buff, 0, 17) : "");
                    }
                    else
                    {
                        userMems.Add("");
                    }

                    // Example: bytes 02 AA BB 03 … give code AABB and move offset from 0 to 3. For
                    // I5 and UHFG4, each record has one more byte after the EPC, so offset becomes
                    // 4.
                    offset = offset + cbyte + 1;
                    if (_readerType == ReaderType.I5 || _readerType == ReaderType.UHFG4)
                    {
                        offset++;
                    }
                    if (code.Length != cbyte *2)
                    {
                        break;
                    }
                }
                catch
                {
                    throw;
                }
            }
            _writer.Send(new RfidMessage(_readerId, string.Join("#", list), string.Join("#", userMems)));
        }

        /// <summary>
        /// Reads wordCount words from the bank chosen by dataType, starting at word 0, addressing
        /// the tag by its hex EPC. On success, the first 8 bytes go out as hex in a
        /// CardDataMessage; otherwise only the failure status is sent.
        /// </summary>
        public void ReadCard_G2(string code, DateTime invokingTime, DataType dataType)
        {
            var tids = "";
            byte wordCount = 4; //Tid is 64 bits or 8 bytes
            var buff = new byte[320]; // 160 words --> 320 bytes
            var errorCode = -1;
            var password = new byte[8];
            var ret = _wrapper.ReadCard_G2(ref _address, code.ToByteArray(), (byte)dataType, 0, wordCount, password, 0, 0, 0, buff, (byte)code.ToByteArray().Length, ref errorCode, _port);
            if (ret == 0)
            {
                var tmp = new byte[wordCount * 2];
                Array.Copy(buff, tmp, wordCount * 2);
                tids = tmp.ToHexString().Trim();
                _writer.Send(new CardDataMessage(_readerId, code, tids, password, new byte[0], new byte[0]));
            }
            else
            {
                _writer.Send(new StatusMessage(_readerId, (Result)ret, MessageType.ReadCard, invokingTime));
            }
        }

        /// <summary>
        /// Stores the reader id before connecting, so every later reply is tagged with it.
        /// </summary>
        public void Process(ConnectMessage msg)
        {
            _readerId = msg.ReaderId;
            Connect(msg.ReaderType, msg.ConnectType, msg.Ip, msg.Port, msg.Time, msg.On);
        }

        public void Process(DisconnectMessage msg)
        {
            Disconnect(msg.Port, msg.Time);
        }

        public void Process(InventoryMessage msg)
        {
            Inventory(msg.Time, msg.NeedUserMemory);
        }

        public void Process(GetPowerMessage msg)
        {
            GetPower(msg.Time);
        }

        /// <summary>
        /// Setting power sends its own status, then GetPower sends a second status and the power
        /// range.
        /// </summary>
        public void Process(SetPowerMessage msg)
        {
            SetPowerDbm(msg.Power, msg.Time);
            GetPower(msg.Time);
        }

        public void Process(SetRelayMessage msg)
        {
            SetRelay(msg.RelayStatus, msg.Time);
        }

        public void Process(ReadCardMessage msg)
        {
            ReadCard_G2(msg.Code, msg.Time, msg.DataType);
        }

        /// <summary>
        /// Timeouts and outgoing message types need no action here, so these overloads are empty.
        /// </summary>
        public void Process(TimeoutMessage msg)
        {
            
        }

        public void Process(StatusMessage msg)
        {

        }

        public void Process(RfidMessage msg)
        {

        }

        public void Process(CardDataMessage msg)
        {

        }

        public void Process(PowerMessage msg)
        {

        }

        public void Process(BuzzerMessage msg)
        {
            SetBuzzer(msg.On, msg.Time);
        }
    }
}
