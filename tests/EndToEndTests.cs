using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Xunit;

namespace Tests
{
    /// <summary>The program, run as a user runs it, against the stand-in server on
    /// https://localhost (port 443), which relays to an echo service in this process.</summary>
    public class EndToEndTests : IClassFixture<EndToEndTests.StandIn>
    {
        private const string Target = "22222222-2222-2222-2222-222222222222";
        private readonly StandIn standIn;
        private readonly string client = Guid.NewGuid().ToString();
        private readonly int port = FreePort();

        public EndToEndTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void RegistersThenListensForTheApplication()
        {
            using (Launcher program = Start("RemoteDesktop"))
            {
                Assert.Contains("HTTPS Tunnel is *** ACTIVE ***", program.Output);
                Assert.True(standIn.Received("REGISTER", client + ":" + Target));
            }
        }

        [Fact]
        public void ATaskIdOfZeroIsRefused()
        {
            using (Launcher program = new Launcher(Parameters("RemoteDesktop").Replace("TaskId=42", "TaskId=0")))
            {
                Assert.True(program.Exits(20));
                Assert.NotEqual(0, program.Process.ExitCode);
                Assert.Contains("remoteControlTaskID is invalid", program.Output);
            }
        }

        [Fact]
        public void AServerThatAnswersNothingStopsTheTunnel()
        {
            string parameters = Parameters("RemoteDesktop").Replace("https://localhost/", "https://localhost:" + FreePort() + "/");
            using (Launcher program = new Launcher(parameters))
            {
                Assert.True(program.Exits(40));
                Assert.NotEqual(0, program.Process.ExitCode);
                Assert.Contains("did not become active", program.Output);
            }
        }

        [Fact]
        public void TwoConnectionsInTurnAreTunnelledAndEndedByTheServer()
        {
            using (Start("RemoteDesktop"))
            {
                for (int i = 0; i < 2; i++)
                {
                    using (TcpClient application = new TcpClient("127.0.0.1", port))
                    {
                        Assert.Equal("hello " + i, Talk(application, "hello " + i));
                        Assert.Null(Talk(application, "quit"));
                    }
                }
            }
        }

        [Theory]
        [InlineData("Web")]
        [InlineData("RemoteDesktop")]
        public void AnApplicationClosingItsConnectionClosesTheSession(string type)
        {
            using (Start(type))
            {
                new TcpClient("127.0.0.1", port).Close();
                Assert.True(standIn.Received("CLOSE_SESSION", client + ":" + Target + ":"));
            }
        }

        [Fact]
        public void CtrlCStopsTheTunnelAndItsSessions()
        {
            using (Launcher program = Start("RemoteDesktop", terminal: true))
            using (TcpClient application = new TcpClient("127.0.0.1", port))
            {
                Assert.Equal("before", Talk(application, "before"));
                for (int i = 0; i < 10 && !program.Process.WaitForExit(2000); i++)
                {
                    program.Process.StandardInput.BaseStream.WriteByte(3);
                    program.Process.StandardInput.BaseStream.Flush();
                }

                Assert.True(program.Exits(20), program.Output);
                Assert.Equal(0, program.Process.ExitCode);
                Assert.DoesNotContain("failed to send CLOSE_ALL_SESSIONS", program.Output);
                Assert.True(standIn.Received("CLOSE_ALL_SESSIONS", client + ":" + Target));
                Assert.Contains("Last Tunnel Disconnected", program.Output);
                Assert.Null(new StreamReader(application.GetStream()).ReadLine());
            }
        }

        [Fact]
        public void AWebSessionOutlivesItsReadTimeouts()
        {
            using (Start("Web"))
            using (TcpClient application = new TcpClient("127.0.0.1", port))
            {
                Thread.Sleep(1000);
                Assert.Equal("after a second", Talk(application, "after a second"));
            }
        }

        [Fact]
        public void ANewerServerVersionDownloadsTheInstallerAndWritesTheScript()
        {
            string temp = NewFolder();
            using (Launcher program = Start("RemoteDesktop", "&ServerVersion=99.0", temp))
            {
                Assert.Equal(File.ReadAllText(Path.Combine(standIn.Files, "RCCPHRegistration.exe")), File.ReadAllText(Path.Combine(temp, "RCCPHRegistration.exe")));
                Assert.Contains("ServerVersion=99.0&restarted", File.ReadAllText(Path.Combine(temp, "RCCPHUpgrade.bat")));
                Assert.Contains("the upgrade script could not be started", program.Output);
            }
        }

        [Fact]
        public void ARestartedProgramDoesNotUpgradeAgain()
        {
            string temp = NewFolder();
            using (Launcher program = Start("RemoteDesktop", "&ServerVersion=99.0&restarted", temp))
            {
                Assert.False(File.Exists(Path.Combine(temp, "RCCPHRegistration.exe")));
                Assert.DoesNotContain("Upgrading", program.Output);
            }
        }

        private string Parameters(string type)
        {
            return "ServerURLSecure=https://localhost/tunnel&ClientUUID=" + client + "&TargetUUID=" + Target
                + "&TargetHost=127.0.0.1&TargetPort=" + port + "&LocalPort=3389&RemoteControlTaskId=42&RemoteControlType=" + type;
        }

        private Launcher Start(string type, string more = "", string temp = null, bool terminal = false)
        {
            Launcher program = new Launcher(Parameters(type) + more, temp, terminal);
            Assert.True(program.WaitFor("Listening for the application on 127.0.0.1:" + port), program.Output);
            return program;
        }

        /// <summary>Sends a line and reads the echoed line; null when the connection was closed.</summary>
        private static string Talk(TcpClient application, string line)
        {
            application.ReceiveTimeout = 20000;
            StreamWriter writer = new StreamWriter(application.GetStream()) { AutoFlush = true };
            writer.Write(line + "\n");
            return new StreamReader(application.GetStream()).ReadLine();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The program in a process of its own; in a terminal, it takes Ctrl+C from its input,
        /// and replaces the shell there, which would otherwise die of the Ctrl+C before it.</summary>
        public sealed class Launcher : IDisposable
        {
            public readonly Process Process;
            private readonly StringBuilder output = new StringBuilder();

            public Launcher(string parameters, string temp = null, bool terminal = false)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Remote Application Launcher.exe");
                ProcessStartInfo start = terminal
                    ? new ProcessStartInfo("script", "-qec \"exec mono '" + exe + "' '" + parameters + "'\" /dev/null")
                    : new ProcessStartInfo("mono", "\"" + exe + "\" \"" + parameters + "\"");
                if (terminal)
                {
                    // Mono catches Ctrl+C only through its terminal driver, which a dumb terminal does without
                    start.EnvironmentVariables["TERM"] = "xterm";
                }
                if (temp != null)
                {
                    start.EnvironmentVariables["TMPDIR"] = temp;
                }
                Process = Capture(start, output);
            }

            public string Output
            {
                get { lock (output) { return output.ToString(); } }
            }

            public bool Exits(int seconds)
            {
                return Process.WaitForExit(seconds * 1000) && Process.WaitForExit(-1);
            }

            public bool WaitFor(string text)
            {
                return SpinWait.SpinUntil(() => Output.Contains(text), 30000);
            }

            public void Dispose()
            {
                if (!Process.HasExited)
                {
                    Process.Kill();
                }
            }
        }

        /// <summary>The stand-in server on port 443, relaying to an echo service that closes on "quit".</summary>
        public sealed class StandIn : IDisposable
        {
            public readonly string Files = NewFolder();
            private readonly StringBuilder output = new StringBuilder();
            private readonly TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
            private readonly Process server;

            public StandIn()
            {
                echo.Start();
                new Thread(Echo) { IsBackground = true }.Start();
                File.WriteAllText(Path.Combine(Files, "RCCPHRegistration.exe"), "installer " + Guid.NewGuid());
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(folder, "stubs")))
                {
                    folder = Path.GetDirectoryName(folder);
                }
                string dll = Directory.GetFiles(Path.Combine(folder, "stubs", "bin"), "StandInServer.dll", SearchOption.AllDirectories).First();
                server = Capture(new ProcessStartInfo("dotnet", "\"" + dll + "\" --target 127.0.0.1:" + ((IPEndPoint)echo.LocalEndpoint).Port + " --files \"" + Files + "\""), output);
                Assert.True(SpinWait.SpinUntil(() => Log.Contains("Stand-in server on"), 30000));
            }

            /// <summary>Waits for the log line of a frame of that method whose UUID starts so.</summary>
            public bool Received(string method, string uuid)
            {
                return SpinWait.SpinUntil(() => Log.Split('\n').Any(line => line.StartsWith("received " + method + " ") && line.Contains("uuid=" + uuid)), 20000);
            }

            private string Log
            {
                get { lock (output) { return output.ToString(); } }
            }

            private void Echo()
            {
                while (true)
                {
                    TcpClient connection = echo.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (connection)
                        {
                            StreamReader reader = new StreamReader(connection.GetStream());
                            StreamWriter writer = new StreamWriter(connection.GetStream()) { AutoFlush = true };
                            for (string line = reader.ReadLine(); line != null && line != "quit"; line = reader.ReadLine())
                            {
                                writer.Write(line + "\n");
                            }
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            public void Dispose()
            {
                server.Kill();
                echo.Stop();
            }
        }

        private static Process Capture(ProcessStartInfo start, StringBuilder output)
        {
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            Process process = new Process { StartInfo = start };
            DataReceivedEventHandler append = (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }
    }
}
