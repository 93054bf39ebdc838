using System.Text.Json.Serialization;

namespace Fresh.Reading
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ReaderType
    {
        GLK07,
        GLK10,
        I5,
        UHFG4
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConnectType
    {
        Ethernet,
        Serial
    }

    /// <summary>
    /// The command that a StatusMessage answers.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum MessageType
    {
        Connect,
        Disconnect,
        GetPower,
        SetPower,
        Relay,
        SetBuzzer,
        Inventory,
        ReadCard
    }

    /// <summary>
    /// The tag's memory bank, by the number that the reader takes.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DataType
    {
        Reserved = 0,
        Epc = 1,
        Tid = 2,
        User = 3
    }

    /// <summary>
    /// The reader's status bytes.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Result
    {
        Ok = 0,
        NoCardOperated = 0xFB,
        InventoryDone = 0xFC,
        ParameterError = 0xFE,
        CommunicationError = 0xFF
    }
}
