// The stand-in cloud (stubs/ElraLor.Server) for the tests: started once per run, shared by the phones.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ElraLor.Tests
{
    public static class Cloud
    {
        /// <summary>The stand-in cloud's address, the same setting the phone and the server read.</summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("ELRALOR_SERVER_URL") ?? "http://localhost:5080";

        static readonly Lazy<Process> server = new Lazy<Process>(Start);

        /// <summary>Makes sure the cloud answers (a server already listening there is used as it is).</summary>
        public static void Ensure() => _ = server.Value;

        static Process Start()
        {
            var uri = new Uri(Url);
            if (Listening(uri))
            {
                return null;
            }
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ElraLor.Server.dll"));
            start.Environment["ELRALOR_SERVER_URL"] = Url;
            var process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill(true);
            for (int i = 0; i < 300 && !Listening(uri); i++)
            {
                Thread.Sleep(100);
            }
            return process;
        }

        static bool Listening(Uri uri)
        {
            try
            {
                using var client = new TcpClient(uri.Host, uri.Port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
