// Drives the stand-in phone (stubs/ElraLor.Host) in a child process with the same typed lines a person uses.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ElraLor.Tests
{
    public sealed class PhoneDriver : IDisposable
    {
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

        Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        readonly char[] buffer = new char[4096];

        /// <summary>Starts the phone with the arguments (e.g. "--offline"), its data (cache, preferences) in a fresh folder.</summary>
        public PhoneDriver(params string[] arguments)
        {
            DataFolder = Directory.CreateTempSubdirectory("elralor-phone-").FullName;
            Start(arguments);
        }

        /// <summary>Quits the phone and starts it again with the arguments on the same data, as when the app is reopened.</summary>
        public void Restart(params string[] arguments)
        {
            Quit();
            output.Clear();
            Start(arguments);
        }

        void Start(string[] arguments)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ElraLor.Host.dll"));
            arguments.ToList().ForEach(start.ArgumentList.Add);
            start.Environment["XDG_DATA_HOME"] = DataFolder;
            start.Environment["ELRALOR_SERVER_URL"] = Cloud.Url;
            process = Process.Start(start);
            process.ErrorDataReceived += (sender, e) => log.Enqueue(e.Data);
            process.BeginErrorReadLine();
            Screen = ReadScreen();
        }

        public string DataFolder { get; }

        /// <summary>The last screen the phone printed.</summary>
        public string Screen { get; private set; }

        /// <summary>What the app wrote to its log so far.</summary>
        public string Log => string.Join("\n", log);

        /// <summary>Types one command line and returns the screen printed after it.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return Screen = ReadScreen();
        }

        /// <summary>Waits until the screen shows the text; fails with the screen and the log otherwise.</summary>
        public string Wait(string text, int seconds = 20)
        {
            Do("wait " + text + " " + seconds);
            return !Screen.Contains("!! wait: ") ? Screen : throw new Exception("\"" + text + "\" did not show; the screen:\n" + Screen + "\nthe log:\n" + Log);
        }

        /// <summary>Signs up a new account on the stand-in cloud (LOG IN, the B2C pages, the terms) and waits for MainPage.</summary>
        public string SignUp(string email = null, string first = "Ann", string last = "Smith")
        {
            Cloud.Ensure();
            Email = email ?? "user-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
            Wait("== LoginSignup ==");
            Do("tap " + Number("LOG IN"));
            Wait("browser: Email");
            Do("answer " + Email);
            Wait("first name");
            Do("answer " + first);
            Wait("last name");
            Do("answer " + last);
            Wait("== DialogMessageTerms ==");
            Do("tap " + Number("I agree"));
            return Wait("== MainPage ==");
        }

        /// <summary>The email of the account signed up last.</summary>
        public string Email { get; private set; }

        /// <summary>The number of the first element whose line contains the text (e.g. for "tap N").</summary>
        public int Number(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text, StringComparison.OrdinalIgnoreCase) && Regex.IsMatch(l, @"^\s*\[\d+\]"));
            return line != null ? int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value) : throw new Exception("no element with \"" + text + "\" on the screen:\n" + Screen);
        }

        // Reads up to the prompt ("> " at the start of a line); what comes after it belongs to the next screen.
        string ReadScreen()
        {
            var until = DateTime.UtcNow + Patience;
            while (true)
            {
                var text = output.ToString();
                var prompt = text.StartsWith("> ") ? 0 : text.IndexOf("\n> ", StringComparison.Ordinal) is var at && at >= 0 ? at + 1 : -1;
                if (prompt >= 0)
                {
                    output.Remove(0, prompt + 2);
                    return text.Substring(0, prompt);
                }
                var read = process.StandardOutput.ReadAsync(buffer, 0, buffer.Length);
                if (!read.Wait(until - DateTime.UtcNow) || read.Result == 0)
                {
                    throw new Exception("the phone printed no prompt (" + (process.HasExited ? "it ended" : "timed out") + "):\n" + text + "\nthe log:\n" + Log);
                }
                output.Append(buffer, 0, read.Result);
            }
        }

        public void Dispose()
        {
            Quit();
            Directory.Delete(DataFolder, true);
        }

        void Quit()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                process.StandardInput.Flush();
            }
            catch (IOException)
            {
            }
            if (!process.WaitForExit(5000))
            {
                process.Kill(true);
            }
            process.Dispose();
        }
    }
}
