using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>The console programs, each started as a process and used over 127.0.0.1:8000.</summary>
    public class ProgramTests
    {
        [Fact]
        public void HelloCSPrintsAndEndsOnEnter()
        {
            using (var program = Output.Run("HelloCS"))
            {
                Assert.Equal("Hello world!", program.Next());
                Assert.False(program.Process.HasExited);
                // An empty line on standard input is the Enter key, and the program is expected to
                // exit within 10 seconds of it.
                program.Process.StandardInput.WriteLine();
                Assert.True(program.Process.WaitForExit(10000));
            }
        }

        [Fact]
        public void TCPEchoServesClientsOneAfterAnother()
        {
            using (var program = Output.Run("TCPEchoCSharp"))
            {
                foreach (var text in new[] { "hello", "again" })
                {
                    using (var client = Output.Connect())
                    {
                        client.GetStream().Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                        Assert.Equal(text, Output.Read(client.GetStream(), text.Length));
                        // The client's local port changes on every connection, so only the start
                        // of the line is fixed.
                        Assert.StartsWith("Accepted: 127.0.0.1:", program.Next());
                        Assert.Equal("Received: " + text, program.Next());
                    }
                    // Closed must come after the client is disposed and before the next connect,
                    // which shows that each client is served to its end before the next one.
                    Assert.Equal("Closed", program.Next());
                }
            }
        }

        [Fact]
        public void TCPEchoExitsWithTheErrorCodeWhenThePortIsTaken()
        {
            // Holding port 8000 first makes the program's own bind fail.
            var taken = new TcpListener(IPAddress.Any, 8000);
            taken.Start();
            try
            {
                using (var program = Output.Run("TCPEchoCSharp"))
                {
                    var line = program.Next();
                    Assert.Matches(@"^\d+: ", line);
                    Assert.True(program.Process.WaitForExit(10000));
                    // A process exit code keeps only its low 8 bits, so the printed number is
                    // masked before comparing: a line "300: ..." expects exit code 300 & 0xFF =
                    // 44.
                    Assert.Equal(int.Parse(line.Split(':')[0]) & 0xFF, program.Process.ExitCode);
                }
            }
            finally { taken.Stop(); }
        }

        [Theory]
        [InlineData("UDPThreadCSharp", "スレッドスタート", "Received: ")]
        [InlineData("UDPEchoCSharp", null, "127.0.0.1: ")]
        public void UDPEchoSendsEachDatagramBackToItsSender(string name, string started, string received)
        {
            using (var program = Output.Run(name))
            using (var client = new UdpClient("127.0.0.1", 8000))
            {
                // Only the threaded variant prints a line when it starts.
                if (started != null)
                    Assert.Equal(started, program.Next());
                client.Client.ReceiveTimeout = 500;
                var sender = new IPEndPoint(IPAddress.Any, 0);
                string echo = null;
                // A datagram sent before the program has bound its port is lost, so ping is sent
                // up to 20 times, each waiting 500 ms for the echo and 200 ms more after a
                // timeout.
                for (int tries = 0; echo == null && tries < 20; tries++)
                {
                    client.Send(Encoding.ASCII.GetBytes("ping"), 4);
                    try { echo = Encoding.ASCII.GetString(client.Receive(ref sender)); }
                    catch (SocketException) { Thread.Sleep(200); }
                }
                Assert.Equal("ping", echo);
                Assert.Equal(received + "ping", program.Next());
            }
        }
    }
}
