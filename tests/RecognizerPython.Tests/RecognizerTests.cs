/*
 * Runs the built recognizer and the LUIS server program as child processes and checks what they
 * exchange through files. LuisStandIn starts the server once per test class on a port picked for
 * it, waits until it answers, and kills it at the end. ListenOnce writes the key, URL and command
 * files into a fresh folder, types a sentence on the recognizer's input, waits for the command
 * file to read 0/0, then reads the result and writes 1/0 so the recognizer exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TelleNix.Tests
{
    /// The LUIS stand-in, started once on a free loopback port for the tests of a class.
    public class LuisStandIn : IDisposable
    {
        public string Url;
        private Process Server;

        public LuisStandIn()
        {
            // Port 0 lets the system choose a free loopback port, and the listener is stopped so
            // the server can bind to that port.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            string Root = "http://127.0.0.1:" + ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();
            Server = Start("LuisServer.dll", Path.GetTempPath(), "--urls", Root, "--Logging:LogLevel:Default=Warning");
            Url = Root + "/luis/v1/application?id=maryou&subscription-key=KEY&q=";
            using (HttpClient Client = new HttpClient())
            {
                for (int i = 0; ; i++)
                {
                    // Retries every 200 ms while the server is not yet listening. When i reaches
                    // 100, the filter is false, so the next failure propagates and the fixture
                    // fails after about 20 seconds.
                    try { Client.GetStringAsync(Url + "bonjour").GetAwaiter().GetResult(); return; }
                    catch (HttpRequestException) when (i < 100) { Thread.Sleep(200); }
                }
            }
        }

        /// Runs a built program of the test folder with dotnet, its standard input and output piped.
        public static Process Start(string program, string folder, params string[] args)
        {
            // The encoding writes no byte order mark, so the first line the child reads starts
            // with the typed text.
            ProcessStartInfo Info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, StandardInputEncoding = new UTF8Encoding(false) };
            Info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
            foreach (string arg in args) Info.ArgumentList.Add(arg);
            return Process.Start(Info);
        }

        public void Dispose()
        {
            // Kills the dotnet host together with its child processes.
            Server.Kill(true);
        }
    }

    public class RecognizerTests : IClassFixture<LuisStandIn>
    {
        private LuisStandIn Luis;

        public RecognizerTests(LuisStandIn luis)
        {
            Luis = luis;
        }

        /// Starts the recognizer as a user does, asks it to listen once while `said` is typed, then to stop.
        private (string[] Result, string[] Command, string Printed, int ExitCode) ListenOnce(string said, string key = "KEY")
        {
            // Each call gets its own folder, which is also the recognizer's working directory, so
            // runs share no files.
            string Folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(Folder, "KeySpeech.txt"), key + "\n");
            File.WriteAllText(Path.Combine(Folder, "UrlLuis.txt"), Luis.Url + "\n");
            string CommandFile = Path.Combine(Folder, "CommandsRecognizer.txt");
            // 0/1 asks for one listen and 1/0 asks for a stop. 0/0 is what the recognizer leaves
            // once it has handled a request, as the wait below relies on.
            File.WriteAllText(CommandFile, "0\n1\n");
            Process Recognizer = LuisStandIn.Start("RecognizerPython.dll", Folder, "CommandsRecognizer.txt", "RecognizedSpeech.txt");
            try
            {
                Recognizer.StandardInput.WriteLine(said);
                Recognizer.StandardInput.Flush();
                // Output is drained from the start so a full pipe cannot block the recognizer
                // while the test polls.
                var Printed = Recognizer.StandardOutput.ReadToEndAsync();
                DateTime Deadline = DateTime.Now.AddSeconds(30);
                while (File.ReadAllText(CommandFile) != "0\n0\n" && DateTime.Now < Deadline) Thread.Sleep(100);
                string[] Command = File.ReadAllLines(CommandFile);
                // Read as Latin-1 to match how the recognizer writes it, so "lumière" compares
                // equal.
                string[] Result = File.ReadAllLines(Path.Combine(Folder, "RecognizedSpeech.txt"), Encoding.Latin1);
                File.WriteAllText(CommandFile, "1\n0\n");
                Assert.True(Recognizer.WaitForExit(30000));
                return (Result, Command, Printed.GetAwaiter().GetResult(), Recognizer.ExitCode);
            }
            finally
            {
                // Runs after a failed assertion or a timeout, so no recognizer outlives its test.
                if (!Recognizer.HasExited) Recognizer.Kill(true);
            }
        }

        [Fact]
        public void Silence_answers_at_sign_and_stop_ends_with_exit_code_0()
        {
            var Run = ListenOnce("");
            // Silence gives "@" with an empty sentence line.
            Assert.Equal(new[] { "@", "" }, Run.Result);
            Assert.Equal(new[] { "0", "0" }, Run.Command);
            Assert.Equal(0, Run.ExitCode);
        }

        [Fact]
        public void Refused_key_answers_at_sign_instead_of_hanging()
        {
            var Run = ListenOnce("allume la lumière du salon", "");
            Assert.Equal(new[] { "@", "" }, Run.Result);
            Assert.Equal(new[] { "0", "0" }, Run.Command);
            // The key error is printed instead of answered, and the command file still returns to
            // 0/0.
            Assert.Contains("Subscription key refused", Run.Printed);
        }

        [Fact]
        public void Listen_writes_the_intent_and_the_sentence_in_latin1()
        {
            var Run = ListenOnce("allume la lumière du salon");
            Assert.Equal(new[] { "Lumiere", "allume la lumière du salon" }, Run.Result);
            Assert.Equal(new[] { "0", "0" }, Run.Command);
            // A partial result of the first three words was printed on its own line.
            Assert.Contains("allume la lumière\n", Run.Printed);
        }

        [Fact]
        public void IA_reads_the_luis_answer_intents_best_first()
        {
            // Calls IA directly against the server, without the recognizer.
            IA Ia = new IA(Luis.Url);
            Ia.DetermineIaResponse("quel temps fait-il dans la cuisine");
            Assert.Equal("quel temps fait-il dans la cuisine", Ia.LastIaResult.query);
            Assert.Equal("Meteo", Ia.LastIaResult.intents[0].intent);
            // Checks each pair of neighbouring intents, so scores never rise down the list.
            for (int i = 1; i < Ia.LastIaResult.intents.Length; i++)
                Assert.True(Ia.LastIaResult.intents[i - 1].score >= Ia.LastIaResult.intents[i].score);
            Assert.Equal("cuisine", Assert.Single(Ia.LastIaResult.entities).entity);
        }
    }
}
