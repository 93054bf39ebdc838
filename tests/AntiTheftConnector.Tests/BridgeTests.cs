/*
 * Starts the built bridge under dotnet for each test, writes every command line at once, closes
 * stdin, and parses each stdout line back into a Message. The driver gets its tags file through
 * READER_TAGS and its model through READER_MODEL. Answers arrive in order, with the Connect status
 * first, so tests pick them by position. Tests also check stderr and the log files the bridge
 * leaves under logs in the test directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fresh.Reading;
using Xunit;

namespace AntiTheftConnector.Tests
{
    /// <summary>
    /// Starts the built bridge as the anti-theft system does, writes command lines to its stdin and
    /// reads its answers from stdout.
    /// </summary>
    public class BridgeTests
    {
        /// <summary>
        /// Two tags, each with its EPC, TID and user memory as text. The driver turns the text into
        /// ASCII bytes. For example, the first line gives an 8-byte EPC, an 8-byte TID and 17 user
        /// bytes.
        /// </summary>
        private const string Tags = "E2003412AB000001 E200341200000123 WVWZZZ1JZXW000001\n3000AABBCCDD0102 E2801160200071C4 1HGCM82633A004352\n";
        /// <summary>
        /// NeedUserMemory is true, so the expected RfidMessage carries user memories beside the
        /// codes.
        /// </summary>
        private const string Inventory = """{"Type":"Inventory","ReaderId":7,"NeedUserMemory":true}""";
        private const string Relay = """{"Type":"SetRelay","ReaderId":7,"RelayStatus":1}""";

        /// <summary>
        /// Port 6000 matches the Disconnect line's Port. Every line here uses ReaderId 7.
        /// </summary>
        private static string Connect(string readerType = "GLK07", string connectType = "Ethernet")
        {
            return $$"""{"Type":"Connect","ReaderId":7,"ReaderType":"{{readerType}}","ConnectType":"{{connectType}}","Ip":"127.0.0.1","Port":6000,"On":true}""";
        }

        /// <summary>
        /// Name excludes the .log extension.
        /// </summary>
        private static string Log(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs", name + ".log"));

        /// <summary>
        /// Cast throws InvalidCastException if any answer is not a StatusMessage, so callers first
        /// Skip and Take down to the status answers.
        /// </summary>
        private static IEnumerable<(Result, MessageType)> Statuses(IEnumerable<Message> answers)
        {
            return answers.Cast<StatusMessage>().Select(status => (status.Result, status.MessageType));
        }

        /// <summary>
        /// Removing empty entries drops the text after the final newline. On Windows a trailing
        /// '\r' stays on each line, which the JSON reader takes as whitespace. A line that is not a
        /// message throws here, so the bridge must print only messages.
        /// </summary>
        private static (List<Message> Answers, string Output, string Errors) Run(string tags, string model, params string[] lines)
        {
            var tagsFile = Path.GetTempFileName();
            File.WriteAllText(tagsFile, tags);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AntiTheftConnector.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["READER_TAGS"] = tagsFile;
            start.Environment["READER_MODEL"] = model;
            using var bridge = Process.Start(start);
            // The trailing newline completes the last line. Closing stdin gives the bridge end of
            // input, and without it ReadToEnd would wait forever.
            bridge.StandardInput.Write(string.Join("\n", lines) + "\n");
            bridge.StandardInput.Close();
            // Stderr is read asynchronously while stdout is read to the end. This way neither pipe
            // can fill up and stall the child.
            var errors = bridge.StandardError.ReadToEndAsync();
            var output = bridge.StandardOutput.ReadToEnd();
            bridge.WaitForExit();
            return (output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(MessageParser.Create).ToList(), output, errors.Result);
        }

        [Theory]
        [InlineData("Ethernet")]
        [InlineData("Serial")]
        public void ConnectAndDisconnectAnswerOk(string connectType)
        {
            // A Serial connect still sends Ip and Port.
            var (answers, output, errors) = Run("", "GLK07", Connect("GLK07", connectType), """{"Type":"Disconnect","ReaderId":7,"Port":6000}""");
            Assert.Empty(errors);
            // Checks the raw text, not only the parsed answer: the discriminator, Result,
            // MessageType and ReaderId must come first and in this order.
            Assert.StartsWith("""{"Type":"Status","Result":"Ok","MessageType":"Connect","ReaderId":7""", output);
            Assert.Equal(new[] { (Result.Ok, MessageType.Connect), (Result.Ok, MessageType.Disconnect) }, Statuses(answers));
            Assert.Contains("Start at", Log("7C"));
        }

        [Theory]
        [InlineData("GLK07")]
        [InlineData("I5")]
        public void InventoryAnswersEachTagWithItsUserMemory(string model)
        {
            // GLK07 gets inventory records of a length byte followed by the EPC. I5 makes the
            // driver add one more byte after each EPC, so each record here is 9 or 10 bytes. Both
            // must give the same codes.
            var (answers, _, _) = Run(Tags, model, Connect(model), Inventory);
            // Answer 0 is the Connect status, answer 1 the Inventory status and answer 2 the tag
            // data.
            Assert.Equal((Result.Ok, MessageType.Inventory), Statuses(answers.Skip(1).Take(1)).Single());
            var rfid = Assert.IsType<RfidMessage>(answers[2]);
            // EPCs are joined in the file's order, and user memories come back as the same text
            // written in the file.
            Assert.Equal("E2003412AB000001#3000AABBCCDD0102", rfid.Codes);
            Assert.Equal("WVWZZZ1JZXW000001#1HGCM82633A004352", rfid.UserMemories);
        }

        [Fact]
        public void InventoryWithNoTagAnswersOnlyNoCardOperated()
        {
            var (answers, _, _) = Run("", "GLK07", Connect(), Inventory);
            // With an empty tags file the driver answers 0xFB, which is Result.NoCardOperated.
            // Single also proves that no RfidMessage follows.
            Assert.Equal((Result.NoCardOperated, MessageType.Inventory), Statuses(answers.Skip(1)).Single());
        }

        [Theory]
        [InlineData("GLK07", 20, 30)]
        [InlineData("GLK10", 0, 13)]
        public void GetPowerAnswersTheModelsRange(string model, byte min, byte max)
        {
            // The driver reports 30 as the current power for every model. The two cases therefore
            // differ only in ReaderType, while Power stays 30.
            var (answers, _, _) = Run("", model, Connect(model), """{"Type":"GetPower","ReaderId":7}""");
            var power = Assert.IsType<PowerMessage>(answers[2]);
            Assert.Equal((min, max, (byte)30), (power.MinPower, power.MaxPower, power.Power));
        }

        [Fact]
        public void SetPowerReadsThePowerBackAndKeepsItAboveTheMaximum()
        {
            // 40 is above the driver's maximum of 30, so the second set fails with ParameterError.
            // The fifth answer must be that status.
            var (answers, _, _) = Run("", "GLK07", Connect(), """{"Type":"SetPower","ReaderId":7,"Power":25}""", """{"Type":"SetPower","ReaderId":7,"Power":40}""");
            Assert.Equal((Result.ParameterError, MessageType.SetPower), Statuses(answers.Skip(4).Take(1)).Single());
            // Power is read back after each SetPower. The failed set leaves 25, so both
            // PowerMessages show 25.
            Assert.Equal(new byte[] { 25, 25 }, answers.OfType<PowerMessage>().Select(power => power.Power));
        }

        [Fact]
        public void SetRelayAndBuzzerAnswerOk()
        {
            var (answers, _, _) = Run("", "GLK07", Connect(), Relay, """{"Type":"Buzzer","ReaderId":7,"On":false}""");
            // The MessageType names differ from the command Types: SetRelay answers Relay, and
            // Buzzer answers SetBuzzer.
            Assert.Equal(new[] { (Result.Ok, MessageType.Relay), (Result.Ok, MessageType.SetBuzzer) }, Statuses(answers.Skip(1)));
        }

        [Fact]
        public void ReadCardAnswersCardDataOfAKnownEpcOnly()
        {
            // The second EPC is not in the tags file, so the driver finds no tag for it.
            var (answers, _, _) = Run(Tags, "GLK07", Connect(), """{"Type":"ReadCard","ReaderId":7,"Code":"E2003412AB000001","DataType":"Tid"}""", """{"Type":"ReadCard","ReaderId":7,"Code":"E2003412AB000009","DataType":"Tid"}""");
            // A successful read answers CardData right after the Connect status, with no Ok status
            // between them.
            var card = Assert.IsType<CardDataMessage>(answers[1]);
            Assert.Equal(("E2003412AB000001", "E200341200000123"), (card.Code, card.Tid));
            // The unknown EPC gets only a NoCardOperated status for ReadCard.
            Assert.Equal((Result.NoCardOperated, MessageType.ReadCard), Statuses(answers.Skip(2)).Single());
        }

        [Fact]
        public void LineThatIsNoMessageIsLoggedAndOutgoingTypesGetNoAnswer()
        {
            // Status is an outgoing type and gets no answer. "no message" is not JSON.
            var (answers, _, errors) = Run("", "GLK07", Connect(), """{"Type":"Status","ReaderId":7,"Result":"Ok","MessageType":"Connect"}""", Relay, "no message");
            Assert.Equal(new[] { (Result.Ok, MessageType.Connect), (Result.Ok, MessageType.Relay) }, Statuses(answers));
            // Parsing the bad line writes JsonException to stderr. The line itself goes to the
            // connectorErrors log.
            Assert.Contains("JsonException", errors);
            Assert.Contains("no message", Log("connectorErrors"));
        }
    }
}
