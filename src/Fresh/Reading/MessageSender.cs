using System.IO;
using System.Text.Json;

namespace Fresh.Reading
{
    /// <summary>
    /// Writes each message as one line and flushes it, so the calling system sees it at once.
    /// </summary>
    public class MessageSender
    {
        private readonly StreamWriter _writer;

        public MessageSender(StreamWriter writer)
        {
            _writer = writer;
        }

        public void Send(Message message)
        {
            _writer.WriteLine(JsonSerializer.Serialize(message));
            _writer.Flush();
        }
    }
}
