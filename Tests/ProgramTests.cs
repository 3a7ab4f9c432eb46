/*
 * Runs the queue and clock programs end to end as separate Mono processes, typing their input and
 * collecting their output. Program starts a process with redirected input and output, gathers
 * output from a background event into a locked buffer, and kills the process on dispose. Each
 * helper starts a server, waits for its setup line, runs a client until it exits, and then checks
 * the printed text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the built programs under Mono from their output folders, as the README does, and
    /// types into them. The tests of one class run one at a time, so port 220 is never shared.
    /// </summary>
    public class ProgramTests
    {
        static string OutputFolder(string project)
        {
            // This assembly lies in Tests/bin/CONFIGURATION/net48, a program in PROJECT/bin/CONFIGURATION/net48.
            DirectoryInfo tail = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // For example, with BaseDirectory at ROOT/Tests/bin/Debug/net48 and project
            // src/Server, four parents give ROOT and the result is
            // ROOT/src/Server/bin/Debug/net48.
            return Path.Combine(tail.Parent.Parent.Parent.Parent.FullName, project, "bin", tail.Parent.Name, tail.Name);
        }

        /// <summary>A running program, its typed input and all it has printed.</summary>
        sealed class Program : IDisposable
        {
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();

            public Program(string project, string exe, string workingFolder = null)
            {
                string folder = OutputFolder(project);
                process = new Process();
                process.StartInfo = new ProcessStartInfo("mono", Path.Combine(folder, exe))
                {
                    WorkingDirectory = workingFolder ?? folder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                // The handler runs on another thread than the test, so every use of the buffer
                // takes its lock.
                process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.Start();
                // Asynchronous reading can only begin after Start, and OutputDataReceived is
                // raised only once it has begun.
                process.BeginOutputReadLine();
            }

            public string Output
            {
                get { lock (output) return output.ToString(); }
            }

            public void Type(params string[] lines)
            {
                foreach (string line in lines)
                    process.StandardInput.WriteLine(line);
                process.StandardInput.Flush();
            }

            public void WaitFor(string text)
            {
                // Polls every 100 ms for up to 300 rounds, about 30 seconds; if the text never
                // came, the assertion then fails with the whole output shown.
                for (int i = 0; i < 300 && !Output.Contains(text); i++)
                    Thread.Sleep(100);
                Assert.Contains(text, Output);
            }

            public void WaitForExit()
            {
                Assert.True(process.WaitForExit(30000), "still running:\n" + Output);
                // Without a timeout it also waits until all the output is read.
                process.WaitForExit();
            }

            public void Dispose()
            {
                // A program that is still running is killed, so a failed test does not leave a
                // server holding its port for the next test.
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
            }
        }

        const string QueueServer = "src/Server";
        const string QueueClient = "src/Client";

        static void SendToQueueServer(string workingFolder, string expected)
        {
            // A null working folder runs the server in its own output folder.
            using (Program server = new Program(QueueServer, "TheServer.exe", workingFolder))
            {
                server.Type("");
                server.WaitFor("Server set up successfully on port 220.");
                using (Program client = new Program(QueueClient, "TheClient.exe"))
                {
                    // Types host, port, the message and a last line xxx; the client must exit
                    // after these, or WaitForExit fails after 30 seconds.
                    client.Type("localhost", "220", "hello", "xxx");
                    client.WaitForExit();
                    Assert.DoesNotContain("Connection to server lost", client.Output);
                }
                // The server's line is awaited only after the client has exited, and a further
                // empty line must then end the server.
                server.WaitFor(expected);
                server.Type("");
                server.WaitForExit();
            }
        }

        [Fact]
        public void QueueMessageFromListedHighClientReachesHighPriorityQueue()
        {
            SendToQueueServer(null, "Dequeued string from High Priority Queue - hello");
        }

        [Fact]
        public void QueueMessageFromLowClientReachesLowPriorityQueue()
        {
            // A fresh temporary folder holds the server's files for this test only, and it is
            // deleted in finally even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(Path.Combine(OutputFolder(QueueServer), "TheServer.exe.config"),
                    Path.Combine(folder, "TheServer.exe.config"));
                File.WriteAllText(Path.Combine(folder, "Validate.xml"), "<Clients><Client>127.0.0.1:0</Client></Clients>");
                SendToQueueServer(folder, "Dequeued string from Low Priority Queue - hello");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void QueueClientWithNoServerKeepsPrompting()
        {
            // No server is started, so the client's connection fails; it must still print both
            // lines and exit.
            using (Program client = new Program(QueueClient, "TheClient.exe"))
            {
                client.Type("localhost", "220", "hello", "xxx");
                client.WaitForExit();
                Assert.Contains("Connection to server lost...", client.Output);
                Assert.Contains("Quitting...", client.Output);
            }
        }

        static string AskClockServer(string port)
        {
            using (Program server = new Program("src/ClockServer", "ClockServer.exe"))
            {
                server.Type(port);
                server.WaitFor("Server set up successfully on port " + port);
                using (Program client = new Program("src/ClockClient", "ClockClient.exe"))
                {
                    client.Type(port, "");
                    client.WaitForExit();
                    // Gives the server's output reader time to catch its log line for the call,
                    // which the asserting tests need.
                    Thread.Sleep(500);
                    return client.Output + server.Output;
                }
            }
        }

        [Fact]
        public void ClockClientGetsTheServersTime()
        {
            string output = AskClockServer("8085");
            Assert.Contains("Current Time at the server: ", output);
            Assert.Contains("A client has made a request for the current time.", output);
        }

        [Fact]
        public void ClockCallToPort2020IsRefusedByTheInterceptor()
        {
            // The blocked message and the missing server log are both looked for in the joined
            // output of client and server.
            string output = AskClockServer("2020");
            Assert.Contains("The IP < tcp://localhost:2020/Clock.binary > is blocked.", output);
            Assert.DoesNotContain("A client has made a request", output);
        }
    }
}
