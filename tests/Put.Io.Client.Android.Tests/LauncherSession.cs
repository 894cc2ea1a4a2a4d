using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StandIn.Api;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// A user at the phone: the API replacement on a free loopback port with its own state, and the launcher as a
    /// child process with its own device folder, driven by typed commands and read through the screens it prints.
    /// </summary>
    public sealed class LauncherSession : IDisposable
    {
        /// <summary>The seeded user's token, which the app holds once signed in.</summary>
        public const string Token = RemoteApiFixture.SeededToken;

        private static readonly HttpClient Http = new HttpClient();

        private static readonly string[] Origins =
        {
            "https://api.put.io", "https://upload.put.io", "http://203.0.113.10:3000", "https://play.google.com",
        };

        private readonly WebApplication _server;
        private readonly StringBuilder _output = new StringBuilder();
        private Process _launcher;
        private int _read;

        /// <summary>Starts the API replacement; <paramref name="serverArguments"/> are added to its command line (e.g. --seed FILE).</summary>
        public LauncherSession(params string[] serverArguments)
        {
            _server = ApiServer.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(serverArguments).ToArray());
            _server.Use(async (context, next) =>
            {
                Requests.Enqueue(context.Request.Method + " " + context.Request.Path);
                if (Slow != null && context.Request.Path.Value.EndsWith(Slow, StringComparison.Ordinal))
                {
                    await Task.Delay(500);
                }

                if (context.Request.Path == Failing)
                {
                    context.Response.StatusCode = 503;
                    return;
                }

                if (context.Request.Path == Garbled)
                {
                    await context.Response.WriteAsync("<html><body>Sign in to the hotel network</body></html>");
                    return;
                }

                if (Network.IsSet || !(context.Request.Path.StartsWithSegments("/content") || context.Request.Path.StartsWithSegments("/v2/files/upload")))
                {
                    await next();
                    return;
                }

                // A slow network: the first half of the file (or of the upload's answer) arrives, the rest once the network is set again.
                var body = context.Response.Body;
                using var whole = new MemoryStream();
                context.Response.Body = whole;
                await next();
                context.Response.Body = body;
                var bytes = whole.ToArray();
                context.Response.ContentLength = bytes.Length;
                await body.WriteAsync(bytes.AsMemory(0, bytes.Length / 2));
                await body.FlushAsync();
                await Task.Run(() => Network.Wait(context.RequestAborted));
                await body.WriteAsync(bytes.AsMemory(bytes.Length / 2));
            });
            _server.StartAsync().GetAwaiter().GetResult();
            Device = System.IO.Directory.CreateTempSubdirectory("standin-launcher-").FullName;
        }

        /// <summary>A session whose API replacement starts from the seed as <paramref name="edit"/> changes its text.</summary>
        public static LauncherSession WithSeed(Func<string, string> edit)
        {
            var seed = Path.GetTempFileName();
            try
            {
                File.WriteAllText(seed, edit(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
                return new LauncherSession("--seed", seed);
            }
            finally
            {
                File.Delete(seed);
            }
        }

        /// <summary>While reset, the server holds back the second half of each file's content and of each upload's answer.</summary>
        public ManualResetEventSlim Network { get; } = new ManualResetEventSlim(true);

        /// <summary>A path (e.g. "/v2/trash/empty") that the server fails with 503 Service Unavailable while it is set.</summary>
        public string Failing { get; set; }

        /// <summary>A path that the server answers with 200 OK and a page that is not JSON (a network's sign-in page) while it is set.</summary>
        public string Garbled { get; set; }

        /// <summary>The end of a path whose requests the server answers half a second late (a slow network for them).</summary>
        public string Slow { get; set; }

        /// <summary>The requests the server has had, in order, as "METHOD /path".</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>The device folder, kept across starts of the launcher.</summary>
        public string Device { get; }

        /// <summary>The API replacement's base address, for asking it what it now holds.</summary>
        public string Address => _server.Urls.First();

        /// <summary>
        /// Starts the launcher (the phone's home screen tapping the app's icon, or with "intent ACTION …" another app
        /// handing the app an intent) and waits for its first screen.
        /// </summary>
        public void Start(params string[] arguments)
        {
            Stop();
            var repository = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            var launcher = Path.Combine(repository, "stubs/Launcher/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0/Launcher.dll");
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Device,
            };
            start.ArgumentList.Add(launcher);
            arguments.ToList().ForEach(start.ArgumentList.Add);
            start.Environment["STANDIN_DEVICE"] = Device;
            start.Environment["STANDIN_HOSTS"] = string.Join(";", Origins.Select(origin => origin + "=" + Address));
            _launcher = Process.Start(start);
            _launcher.OutputDataReceived += (sender, e) => Append(e.Data);
            _launcher.ErrorDataReceived += (sender, e) => Append(e.Data == null ? null : "stderr: " + e.Data);
            _launcher.BeginOutputReadLine();
            _launcher.BeginErrorReadLine();
            WaitFor("== end");
        }

        /// <summary>
        /// Types one command and waits until the launcher has printed <paramref name="until"/> (the screen's end) after it;
        /// returns what it printed so far.
        /// </summary>
        public string Send(string command, string until = "== end")
        {
            lock (_output)
            {
                _read = _output.Length;
            }

            _launcher.StandardInput.WriteLine(command);
            _launcher.StandardInput.Flush();
            return WaitFor(until);
        }

        /// <summary>Waits for <paramref name="text"/> in what the launcher printed since the last command; returns that output.</summary>
        public string WaitFor(string text, int seconds = 40)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var exited = _launcher.HasExited;
                if (exited)
                {
                    // Waits until the rest of its output has been read too: HasExited can be true before that.
                    _launcher.WaitForExit();
                }

                string seen;
                lock (_output)
                {
                    seen = _output.ToString(_read, _output.Length - _read);
                }

                if (seen.Contains(text))
                {
                    return seen;
                }

                if (exited || DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"'{text}' did not appear; the launcher printed:\n{seen}");
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Lets the app run half a second at a time (at most <paramref name="seconds"/>) until a screen it prints meets
        /// <paramref name="done"/>, for work that ends on other threads; returns that screen.
        /// </summary>
        public string Until(Func<string, bool> done, int seconds = 20)
        {
            var screen = WaitFor("== end");
            for (var i = 0; i < seconds * 2 && !done(screen); i++)
            {
                screen = Send("wait 0.5");
            }

            return done(screen) ? screen : throw new TimeoutException("The screen did not come; the last one:\n" + screen);
        }

        /// <summary>Lets the app run until a screen shows <paramref name="text"/>; returns that screen.</summary>
        public string Until(string text, int seconds = 20)
        {
            return Until(screen => screen.Contains(text), seconds);
        }

        /// <summary>
        /// Types one command, then lets the app run until a screen shows <paramref name="text"/> (work that ends on other
        /// threads); returns that screen.
        /// </summary>
        public string SendUntil(string command, string text, int seconds = 8)
        {
            Send(command);
            return Until(text, seconds);
        }

        /// <summary>
        /// Signs in on a new phone: starts the launcher, taps Next on the login, answers No to the update prompt (the
        /// seed's store version is newer) and waits for the Files list; returns that screen.
        /// </summary>
        public string SignIn()
        {
            Start();
            WaitFor("btnNext");
            Send("tap btnNext", "Movies");
            Until(screen => screen.Contains("== Dialog: ConfirmDialog") && screen.Contains("visit the PlayStore")
                && screen.Contains("btnButton1 Button \"No\""), 10);
            Send("tap No");
            return Until(screen => screen.Contains("lblViewTitle TextView \"Your Files\"") && screen.Contains("optionName TextView \"Movies\""), 8);
        }

        /// <summary>The row number of the list row whose <paramref name="view"/> shows <paramref name="text"/>.</summary>
        public static int Row(string screen, string view, string text)
        {
            var match = Regex.Match(screen, @"\[(\d+)\] " + view + " TextView \"" + Regex.Escape(text) + "\"");
            Assert.True(match.Success, $"no row '{text}' in:\n{screen}");
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>The names of the Files list's rows on the last screen printed in <paramref name="output"/>, in order.</summary>
        public static List<string> Names(string output)
        {
            var screen = output.Substring(output.LastIndexOf("== Activity:"));
            return Regex.Matches(screen, "\\] optionName TextView \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>
        /// GETs <c>/v2/</c><paramref name="path"/> from the API replacement as the user of <paramref name="token"/> (the
        /// seeded user by default), as another device or user would; returns the answer's body.
        /// </summary>
        public string Get(string path, string token = Token)
        {
            return Call(HttpMethod.Get, path, null, token).Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>GETs <c>/v2/</c><paramref name="path"/> like <see cref="Get"/>; returns the answer as JSON.</summary>
        public JsonNode GetJson(string path, string token = Token)
        {
            return JsonNode.Parse(Get(path, token));
        }

        /// <summary>GETs <c>/v2/</c><paramref name="path"/> like <see cref="Get"/>; returns the answer's bytes (a download).</summary>
        public byte[] GetBytes(string path, string token = Token)
        {
            return Call(HttpMethod.Get, path, null, token).Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// POSTs <paramref name="body"/> (a form, or JSON where it starts with '{') to <c>/v2/</c><paramref name="path"/> as
        /// the user of <paramref name="token"/>; returns the answer's body.
        /// </summary>
        public string Post(string path, string body = "", string token = Token)
        {
            var type = body.StartsWith('{') ? "application/json" : "application/x-www-form-urlencoded";
            return Post(path, new StringContent(body, Encoding.UTF8, type), token);
        }

        /// <summary>POSTs <paramref name="content"/> (e.g. a multipart upload) to <c>/v2/</c><paramref name="path"/>; returns the answer's body.</summary>
        public string Post(string path, HttpContent content, string token = Token)
        {
            return Call(HttpMethod.Post, path, content, token).Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>DELETEs <c>/v2/</c><paramref name="path"/> as the user of <paramref name="token"/>; returns the answer's body.</summary>
        public string Delete(string path, string token = Token)
        {
            return Call(HttpMethod.Delete, path, null, token).Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>Ends the launcher (end of input) and waits for it.</summary>
        public void Stop()
        {
            if (_launcher == null)
            {
                return;
            }

            if (!_launcher.HasExited)
            {
                _launcher.StandardInput.Close();
                if (!_launcher.WaitForExit(20000))
                {
                    _launcher.Kill(true);
                }
            }

            _launcher.WaitForExit();
            _launcher.Dispose();
            _launcher = null;
            lock (_output)
            {
                _read = _output.Length;
            }
        }

        public void Dispose()
        {
            Network.Set();
            Stop();
            _server.StopAsync().GetAwaiter().GetResult();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            System.IO.Directory.Delete(Device, true);
        }

        /// <summary>Sends one request to <c>/v2/</c><paramref name="path"/> with <paramref name="token"/> appended; fails unless it succeeds.</summary>
        private HttpResponseMessage Call(HttpMethod method, string path, HttpContent content, string token)
        {
            var separator = path.Contains('?') ? "&" : "?";
            var request = new HttpRequestMessage(method, $"{Address}/v2/{path}{separator}oauth_token={token}") { Content = content };
            return Http.Send(request).EnsureSuccessStatusCode();
        }

        private void Append(string line)
        {
            if (line == null)
            {
                return;
            }

            lock (_output)
            {
                _output.AppendLine(line);
            }
        }
    }
}
