using System.Text.Json;

namespace Fresh.Reading
{
    /// <summary>
    /// Reads the message of one protocol line.
    /// </summary>
    public static class MessageParser
    {
        public static Message Create(string line) => JsonSerializer.Deserialize<Message>(line);
    }
}
