/*
 * Declares one Process overload for each concrete message class, so a message's Accept picks the
 * overload for its own static type and a processor needs no type tests. A new message class needs
 * its own overload here.
 */
namespace Fresh.Reading
{
    /// <summary>
    /// Carries out each kind of message; Message.Accept picks the overload.
    /// </summary>
    public interface IMessageProcessor
    {
        void Process(ConnectMessage msg);
        void Process(DisconnectMessage msg);
        void Process(InventoryMessage msg);
        void Process(GetPowerMessage msg);
        void Process(SetPowerMessage msg);
        void Process(SetRelayMessage msg);
        void Process(ReadCardMessage msg);
        void Process(BuzzerMessage msg);
        void Process(TimeoutMessage msg);
        void Process(StatusMessage msg);
        void Process(RfidMessage msg);
        void Process(CardDataMessage msg);
        void Process(PowerMessage msg);
    }
}
