// The stand-in phone: its main loop and screen, and the typed lines (a person's or a test's) that touch it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace ElraLor.Host
{
    /// <summary>A mistake in a typed line (no such element, not a picker, ...).</summary>
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message)
        {
        }
    }

    public sealed class Phone
    {
        /// <summary>The phone in this process.</summary>
        public static Phone Current { get; private set; }

        public readonly MainLoop Loop = new MainLoop();
        public readonly Screen Screen;

        /// <summary>The commands besides screen, wait and quit: name to action on the rest of the line, run on the loop.</summary>
        public readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();

        readonly TextWriter output = Console.Out;

        public Phone()
        {
            Current = this;
            // The screen owns standard output; what the app writes to the console goes to the log (standard error).
            Console.SetOut(Console.Error);
            Screen = new Screen(Loop);
            Loop.Unhandled = ex => Print(Describe(ex) + "\n");
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Print(Describe(e.ExceptionObject as Exception) + " (the app crashed)\n");
            PhonePlatform.UriOpened = uri => Screen.Notice("browser opens " + uri);
            Loop.Invoke(() => PhonePlatform.Init(Loop));
            Commands["tap"] = rest => Screen.Tap(Number(rest, out _));
            Commands["type"] = rest => Screen.Type(Number(rest, out var text), text, false);
            Commands["enter"] = rest => Screen.Type(Number(rest, out var text), text == "" ? null : text, true);
            Commands["pick"] = rest => Screen.Pick(Number(rest, out var value), value);
            Commands["refresh"] = rest => Screen.Refresh(Number(rest, out _));
            Commands["back"] = rest => Screen.Back();
            Commands["bg"] = rest => Screen.Background();
        }

        /// <summary>Starts the app on the loop, then reads lines from standard input until quit or its end.</summary>
        public void Run(Action start)
        {
            Loop.Post(start);
            Show();
            string line;
            while ((line = Console.In.ReadLine()?.Trim()) != null && line != "quit")
            {
                var word = line.Split(' ')[0];
                var rest = line.Substring(word.Length).Trim();
                try
                {
                    if (word == "wait")
                    {
                        Wait(rest);
                    }
                    else if (Commands.TryGetValue(word, out var command))
                    {
                        Loop.Invoke(() => command(rest));
                    }
                    else if (word != "" && word != "screen")
                    {
                        throw new PhoneException("unknown command \"" + word + "\"; commands: screen, wait TEXT [SECONDS], quit, " + string.Join(", ", Commands.Keys));
                    }
                }
                catch (Exception ex)
                {
                    Print(Describe(ex) + "\n");
                }
                Show();
            }
        }

        // "3 some text" gives 3 and "some text".
        static int Number(string rest, out string text)
        {
            var parts = rest.Split(' ', 2);
            text = parts.Length > 1 ? parts[1].Trim() : "";
            return int.TryParse(parts[0], out var number) ? number : throw new PhoneException("which element? e.g. \"tap 3\"");
        }

        // wait TEXT [SECONDS]: until the screen shows TEXT (10 seconds at most unless given).
        void Wait(string text)
        {
            var seconds = 10.0;
            var last = text.LastIndexOf(' ');
            if (last > 0 && double.TryParse(text.Substring(last + 1), out var given))
            {
                seconds = given;
                text = text.Substring(0, last).Trim();
            }
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Loop.Invoke(() => Screen.Render().Contains(text)))
            {
                if (DateTime.UtcNow > until)
                {
                    throw new PhoneException("wait: \"" + text + "\" is not on the screen after " + seconds + " s");
                }
                Thread.Sleep(100);
            }
        }

        // Lets the loop settle (pages that came into view get Appearing), then prints the screen and the prompt.
        void Show()
        {
            for (int i = 0; i < 5; i++)
            {
                Loop.WaitIdle();
                if (!Loop.Invoke(Screen.UpdateShown))
                {
                    break;
                }
            }
            var text = Loop.Invoke(Screen.Render);
            Screen.Seen();
            Print(text + "> ");
        }

        void Print(string text)
        {
            lock (output)
            {
                output.Write(text);
                output.Flush();
            }
        }

        static string Describe(Exception ex)
        {
            while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex is PhoneException ? "!! " + ex.Message : "!! " + ex?.GetType().Name + ": " + ex?.Message;
        }
    }
}
