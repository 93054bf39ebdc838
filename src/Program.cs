/*
 * Runs a line-based bridge. Each line from standard input is parsed into a message, which is
 * dispatched through Accept to a single ReaderConnection whose replies go to standard output. The
 * first message's ReaderId names the start log, and any exception ends the loop.
 */
using System;
using System.IO;
using Fresh.Reading;
using Fresh.Util;

namespace AntiTheftConnector
{
    class Program
    {
        static void Main(string[] args)
        {
            var stdin = new StreamReader(Console.OpenStandardInput());
            var stdout = new StreamWriter(Console.OpenStandardOutput());
            var stderr = new StreamWriter(Console.OpenStandardError());

            var connection = new ReaderConnection(new MessageSender(stdout));
            var line = "\n";
            var started = false;

            try
            {
                while ((line = stdin.ReadLine()) != null)
                {
                    var msg = MessageParser.Create(line);
                    if (!started)
                    {
                        Logger.Log(msg.ReaderId + "C", $"Start at {DateTime.Now}");
                        started = true;
                    }
                    msg.Accept(connection);
                }
            }
            catch (Exception e)
            {
                // line still holds the input that failed, so it is logged ahead of the exception,
                // which also goes to standard error.
                Logger.Log("connectorErrors", line);
                Logger.Log("connectorErrors", e.ToString());
                stderr.WriteLine(e);
                stderr.Flush();
            }
        }
    }
}
