using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.InOrder", "Tests")]
[assembly: TestCaseOrderer("Tests.InOrder", "Tests")]

namespace Tests
{
    /// <summary>
    /// Runs the test classes by name and each class's tests in the order they are written: the
    /// RDSService that RDSServiceTests starts holds TCP port 8000 until its ENDCODE test, so that
    /// class comes after the others that need the port, and its ENDCODE test comes last.
    /// </summary>
    public class InOrder : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(collection => collection.DisplayName, StringComparer.Ordinal);
        }

        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.ToRuntimeMethod().MetadataToken);
        }
    }

    /// <summary>The lines a program writes, as they come; disposing it ends the program.</summary>
    public class Output : TextWriter
    {
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public Process Process { get; private set; }

        public override Encoding Encoding => Encoding.UTF8;

        public override void WriteLine(string line) => lines.Add(line);

        /// <summary>The next line, or null when none comes in time.</summary>
        public string Next(int seconds = 10) => lines.TryTake(out string line, TimeSpan.FromSeconds(seconds)) ? line : null;

        /// <summary>Starts a built program under Mono and reads its output.</summary>
        public static Output Run(string program)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program + ".exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            var output = new Output { Process = Process.Start(info) };
            output.Process.OutputDataReceived += (sender, e) => { if (e.Data != null) output.WriteLine(e.Data); };
            output.Process.BeginOutputReadLine();
            return output;
        }

        protected override void Dispose(bool disposing)
        {
            if (Process != null && !Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit();
            }
        }

        /// <summary>Connects to 127.0.0.1:8000 once the server there listens.</summary>
        public static TcpClient Connect()
        {
            for (int tries = 0; ; tries++)
            {
                try { return new TcpClient("127.0.0.1", 8000); }
                catch (SocketException) { if (tries == 50) throw; Thread.Sleep(200); }
            }
        }

        /// <summary>Reads the reply to what was sent, of the length sent.</summary>
        public static string Read(NetworkStream stream, int length)
        {
            var reply = new byte[length];
            stream.ReadTimeout = 10000;
            int read = 0, count;
            while (read < length && (count = stream.Read(reply, read, length - read)) > 0)
                read += count;
            return Encoding.ASCII.GetString(reply, 0, read);
        }
    }
}
