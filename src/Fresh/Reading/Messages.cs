/*
 * Defines the protocol's messages and sends each one to an IMessageProcessor through Accept.
 * System.Text.Json reads and writes these classes by the "Type" discriminator in the attributes,
 * and a class missing from those attributes cannot be read or written as a Message. Commands have
 * settable properties, which the serializer fills from a line. Answers take their values through
 * constructors and expose get-only properties. The serializer fills those back by matching
 * constructor parameter names, as the tests do when they parse the bridge's output.
 */
using System;
using System.Text.Json.Serialization;

namespace Fresh.Reading
{
    /// <summary>
    /// One line of the protocol: a JSON object whose "Type" names the message, the class name less
    /// Message.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "Type")]
    [JsonDerivedType(typeof(ConnectMessage), "Connect")]
    [JsonDerivedType(typeof(DisconnectMessage), "Disconnect")]
    [JsonDerivedType(typeof(InventoryMessage), "Inventory")]
    [JsonDerivedType(typeof(GetPowerMessage), "GetPower")]
    [JsonDerivedType(typeof(SetPowerMessage), "SetPower")]
    [JsonDerivedType(typeof(SetRelayMessage), "SetRelay")]
    [JsonDerivedType(typeof(ReadCardMessage), "ReadCard")]
    [JsonDerivedType(typeof(BuzzerMessage), "Buzzer")]
    [JsonDerivedType(typeof(TimeoutMessage), "Timeout")]
    [JsonDerivedType(typeof(StatusMessage), "Status")]
    [JsonDerivedType(typeof(RfidMessage), "Rfid")]
    [JsonDerivedType(typeof(CardDataMessage), "CardData")]
    [JsonDerivedType(typeof(PowerMessage), "Power")]
    public abstract class Message
    {
        public int ReaderId { get; set; }
        /// <summary>
        /// An incoming line may leave Time out, and then it stays default(DateTime). StatusMessage
        /// is the only answer whose constructor sets it.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Double dispatch: each override passes this, whose static type picks the matching Process
        /// overload. A class that is not abstract must override it, so it cannot skip the
        /// processor.
        /// </summary>
        public abstract void Accept(IMessageProcessor processor);
    }

    public class ConnectMessage : Message
    {
        /// <summary>
        /// ReaderType and ConnectType are read by their member names through
        /// JsonStringEnumConverter, such as "GLK07" or "Ethernet". A name that is not a member
        /// fails the read.
        /// </summary>
        public ReaderType ReaderType { get; set; }
        public ConnectType ConnectType { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public bool On { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class DisconnectMessage : Message
    {
        public int Port { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class InventoryMessage : Message
    {
        public bool NeedUserMemory { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class GetPowerMessage : Message
    {
        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class SetPowerMessage : Message
    {
        /// <summary>
        /// A byte, so a JSON number outside 0–255 fails the read. A value such as 40 is accepted
        /// here, and the reader is left to reject it.
        /// </summary>
        public byte Power { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class SetRelayMessage : Message
    {
        public byte RelayStatus { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    /// <summary>
    /// Reads one memory bank of the tag whose EPC is Code.
    /// </summary>
    public class ReadCardMessage : Message
    {
        /// <summary>
        /// The EPC as hex text, the form the tests send and find in Codes.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Read by name, such as "Tid", and carried as the bank number 0–3 that the reader takes.
        /// </summary>
        public DataType DataType { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class BuzzerMessage : Message
    {
        public bool On { get; set; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    /// <summary>
    /// An outgoing type, which the bridge ignores when it receives it.
    /// </summary>
    public class TimeoutMessage : Message
    {
        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class StatusMessage : Message
    {
        /// <summary>
        /// The parameter names must keep matching the property names (case aside), or a Status line
        /// can no longer be read back into this class.
        /// </summary>
        public StatusMessage(int readerId, Result result, MessageType messageType, DateTime time)
        {
            ReaderId = readerId;
            Result = result;
            MessageType = messageType;
            Time = time;
        }

        /// <summary>
        /// The serializer writes the discriminator first, then these properties, then the base's
        /// ReaderId and Time. The bridge tests check the start of that order.
        /// </summary>
        public Result Result { get; }
        public MessageType MessageType { get; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class PowerMessage : Message
    {
        /// <summary>
        /// Takes no time, so the serializer can set Time through the base's setter on reading. Min
        /// and max give the power range beside the current Power.
        /// </summary>
        public PowerMessage(int readerId, byte minPower, byte maxPower, byte power)
        {
            ReaderId = readerId;
            MinPower = minPower;
            MaxPower = maxPower;
            Power = power;
        }

        public byte MinPower { get; }
        public byte MaxPower { get; }
        public byte Power { get; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    /// <summary>
    /// The EPCs of an inventory and their user memories, each joined with '#' in the same order.
    /// </summary>
    public class RfidMessage : Message
    {
        public RfidMessage(int readerId, string codes, string userMemories)
        {
            ReaderId = readerId;
            Codes = codes;
            UserMemories = userMemories;
        }

        public string Codes { get; }
        public string UserMemories { get; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }

    public class CardDataMessage : Message
    {
        /// <summary>
        /// The byte arrays serialize as Base64 strings, while Code and Tid stay plain text.
        /// </summary>
        public CardDataMessage(int readerId, string code, string tid, byte[] password, byte[] epc, byte[] user)
        {
            ReaderId = readerId;
            Code = code;
            Tid = tid;
            Password = password;
            Epc = epc;
            User = user;
        }

        public string Code { get; }
        public string Tid { get; }
        public byte[] Password { get; }
        public byte[] Epc { get; }
        public byte[] User { get; }

        public override void Accept(IMessageProcessor processor) => processor.Process(this);
    }
}
