// Stands in for the phone's home screen and touch screen: starts the app on the Android stand-in, then runs typed commands and prints the screen after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Launcher
{
    /// <summary>
    /// The launcher: its thread is the app's main thread. Commands come from standard input, one a line:
    /// tap ID|TEXT, longtap ID|TEXT, type ID TEXT, row LIST N [ID] (a spinner: selects item N), longrow LIST N [ID], pull ID,
    /// back, wait [SECONDS], screen, intent ACTION [DATA] [TYPE] [key=value…], result ok|cancel [DATA] [key=value…],
    /// player PACKAGE|none, cast connect|end, quit.
    /// Started with the arguments "intent ACTION [DATA] [TYPE] [key=value…]", the app starts from that intent instead.
    /// </summary>
    internal static class Program
    {
        /// <summary>How long the main queue must stay empty before the screen is printed.</summary>
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);

        /// <summary>The longest the launcher lets the app run before printing anyway.</summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

        /// <summary>Whether the launcher itself is ending the process (not the app).</summary>
        private static bool _exiting;

        private static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var output = Console.Out;
            var echo = Console.IsInputRedirected;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                if (!_exiting)
                {
                    output.WriteLine("== process ended by the app");
                    output.Flush();
                }
            };

            // "intent ACTION [DATA] [TYPE] [key=value…]" as arguments: another app starts the app with it, as the first thing.
            Intent first = null;
            if (args.Length > 1 && args[0] == "intent")
            {
                first = Outside(args.Skip(1).ToList(), out var error);
                if (first == null)
                {
                    Console.Error.WriteLine("error: " + error);
                    return 2;
                }
            }

            Host.Start(typeof(Put.Io.Client.Android.MainActivity).Assembly, first);
            Host.RunUntilIdle(Quiet, Limit);
            Screen.Print(output);

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }

                lines.CompleteAdding();
            })
            {
                IsBackground = true,
                Name = "stdin",
            };
            reader.Start();

            while (true)
            {
                string line;
                while (!lines.TryTake(out line, 0))
                {
                    if (lines.IsCompleted)
                    {
                        return Exit(output);
                    }

                    // While the user thinks, the main thread keeps running what the app posts to it.
                    Host.RunUntilIdle(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50));
                }

                var command = line.Trim();
                if (command.Length == 0 || command.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (echo)
                {
                    output.WriteLine("> " + command);
                }

                if (command == "quit")
                {
                    return Exit(output);
                }

                string error;
                try
                {
                    error = Run(command);
                }
                catch (Exception exception)
                {
                    Host.UncaughtExceptions.Add(exception);
                    Console.Error.WriteLine("Uncaught exception on the main thread: " + exception);
                    error = null;
                }

                if (error != null)
                {
                    output.WriteLine("error: " + error);
                }

                Screen.Print(output);
            }
        }

        /// <summary>
        /// Ends the process, as the app's own threads (timers, downloads) would keep it alive.
        /// </summary>
        private static int Exit(System.IO.TextWriter output)
        {
            _exiting = true;
            output.Flush();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Runs one command and lets the app settle; returns an error message, or null.
        /// </summary>
        private static string Run(string command)
        {
            var verb = command.Split(' ', 2)[0];
            var rest = command.Length > verb.Length ? command.Substring(verb.Length + 1).Trim() : string.Empty;
            var words = Tokenize(rest);
            string error = null;

            switch (verb)
            {
                case "tap":
                case "longtap":
                    error = words.Count == 0 ? "usage: " + verb + " ID|TEXT" : Touch(verb == "longtap", string.Join(" ", words));
                    break;

                case "type":
                    error = TypeText(rest);
                    break;

                case "row":
                case "longrow":
                    error = words.Count < 2 || words.Count > 3 ? "usage: " + verb + " LIST N [ID]" : Row(verb == "longrow", words);
                    break;

                case "pull":
                    error = words.Count == 0 ? "usage: pull ID" : Pull(string.Join(" ", words));
                    break;

                case "back":
                    Host.Back();
                    break;

                case "wait":
                    if (words.Count > 1 || (words.Count == 1 && !double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                    {
                        return "usage: wait [SECONDS]";
                    }

                    var seconds = TimeSpan.FromSeconds(words.Count == 1 ? double.Parse(words[0], CultureInfo.InvariantCulture) : 1);
                    Host.RunUntilIdle(seconds, seconds);
                    return null;

                case "screen":
                    break;

                case "intent":
                    error = words.Count == 0 ? "usage: intent ACTION [DATA] [TYPE] [key=value…]" : SendIntent(words);
                    break;

                case "result":
                    error = words.Count == 0 || (words[0] != "ok" && words[0] != "cancel") ? "usage: result ok|cancel [DATA] [key=value…]" : SendResult(words);
                    break;

                case "player":
                    if (words.Count != 1)
                    {
                        return "usage: player PACKAGE|none";
                    }

                    Host.DefaultPlayer = words[0] == "none" ? null : words[0];
                    break;

                case "cast":
                    error = words.Count != 1 || (words[0] != "connect" && words[0] != "end") ? "usage: cast connect|end"
                        : words[0] == "connect" ? Android.Gms.Cast.Framework.CastReceiver.Connect() : Android.Gms.Cast.Framework.CastReceiver.End();
                    break;

                default:
                    return "unknown command '" + verb + "' (tap, longtap, type, row, longrow, pull, back, wait, screen, intent, result, player, cast, quit)";
            }

            Host.RunUntilIdle(Quiet, Limit);
            return error;
        }

        private static string Touch(bool longPress, string name)
        {
            return FindShown(name, true, out var view) ?? Press(view, longPress);
        }

        /// <summary>
        /// Pulls down the list (or the pull-to-refresh layout) named <paramref name="name"/>, as a finger pulls to refresh.
        /// </summary>
        private static string Pull(string name)
        {
            var error = FindShown(name, false, out var view);
            if (error != null)
            {
                return error;
            }

            if (!view.Enabled)
            {
                return "'" + name + "' is disabled";
            }

            return Host.PullToRefresh(view) ? null : "'" + name + "' can't be pulled to refresh";
        }

        private static string TypeText(string rest)
        {
            var space = rest.IndexOf(' ');
            var name = space < 0 ? rest : rest.Substring(0, space);
            var text = space < 0 ? string.Empty : rest.Substring(space + 1);
            if (name.Length == 0)
            {
                return "usage: type ID TEXT";
            }

            var error = FindShown(name, false, out var view);
            if (error != null)
            {
                return error;
            }

            if (view is not TextView field)
            {
                return "'" + name + "' is a " + view.GetType().Name + ", not a text field";
            }

            if (!field.Enabled)
            {
                return "'" + name + "' is disabled";
            }

            field.Text = text;
            return null;
        }

        private static string Row(bool longPress, List<string> words)
        {
            var error = FindShown(words[0], false, out var list);
            if (error != null)
            {
                return error;
            }

            if (list is AbsSpinner spinner && words.Count == 2 && !longPress)
            {
                var count = spinner.Adapter?.Count ?? 0;
                if (!int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out var item) || item >= count)
                {
                    return "'" + words[0] + "' has " + count + " items; no item " + words[1];
                }

                spinner.SetSelection(item);
                return null;
            }

            var rows = Screen.Rows(list);
            if (!int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out var index) || index >= rows.Count)
            {
                return "'" + words[0] + "' has " + rows.Count + " rows; no row " + words[1];
            }

            var row = rows[index];
            if (words.Count == 3)
            {
                var view = Screen.Find(row, words[2]);
                return view == null ? "row " + index + " of '" + words[0] + "' shows no view '" + words[2] + "'" : Press(view, longPress);
            }

            return Press(row, longPress);
        }

        /// <summary>
        /// Finds the shown view named <paramref name="name"/> (with <paramref name="byText"/>, else one showing that text);
        /// returns the error when the app is not in front or no such view is shown, else null.
        /// </summary>
        private static string FindShown(string name, bool byText, out View view)
        {
            var root = Screen.ActiveRoot();
            if (root == null)
            {
                view = null;
                return "the app is not in front";
            }

            view = Screen.Find(root, name) ?? (byText ? Screen.FindText(root, name) : null);
            return view == null ? NotShown(name) : null;
        }

        /// <summary>
        /// The error for a name no shown view has; it tells when the view is there but behind the top dialog.
        /// </summary>
        private static string NotShown(string name)
        {
            var dialogs = Host.OpenDialogs;
            if (dialogs.Count > 0 && Host.CurrentActivity != null)
            {
                var behind = Screen.Find(Host.CurrentActivity.Window.DecorView, name) ?? Screen.FindText(Host.CurrentActivity.Window.DecorView, name);
                if (behind != null)
                {
                    return "'" + name + "' is behind the dialog " + Host.GetDialogName(dialogs[dialogs.Count - 1]);
                }
            }

            return "no shown view '" + name + "'";
        }

        /// <summary>
        /// Touches a view as a finger would: the innermost view that takes the tap gets it (the touched view, else
        /// its parents); a row of a ListView without a taker of its own becomes the list's item click.
        /// </summary>
        private static string Press(View view, bool longPress)
        {
            View child = null;
            for (var current = view; current != null; child = current, current = current.Parent as View)
            {
                if (current.Visibility != ViewStates.Visible)
                {
                    return "'" + (Screen.NameOf(current) ?? current.GetType().Name) + "' is not shown";
                }

                if (!current.Enabled)
                {
                    return "'" + (Screen.NameOf(current) ?? current.GetType().Name) + "' is disabled";
                }

                if (current is AdapterView adapterView && child != null)
                {
                    if (longPress)
                    {
                        return null;
                    }

                    var position = Screen.Rows(adapterView).IndexOf(child);
                    adapterView.PerformItemClick(child, position, adapterView.ItemIdAt(position));
                    return null;
                }

                if (longPress ? current.PerformLongClick() : current.PerformClick())
                {
                    return null;
                }
            }

            return null;
        }

        private static string SendIntent(List<string> words)
        {
            var intent = Outside(words, out var error);
            if (intent == null)
            {
                return error;
            }

            return Host.StartFromOutside(intent) ? null : "no activity of the app takes " + Host.Describe(intent);
        }

        /// <summary>
        /// The intent another app sends, from words: ACTION [DATA] [TYPE] [key=value…]; null (and the error) when they don't make one.
        /// </summary>
        private static Intent Outside(List<string> words, out string error)
        {
            var action = words[0].Contains('.') ? words[0] : "android.intent.action." + words[0].ToUpperInvariant();
            var intent = new Intent(action);
            error = Fill(intent, words.Skip(1));
            return error == null ? intent : null;
        }

        private static string SendResult(List<string> words)
        {
            Intent data = null;
            if (words.Count > 1)
            {
                data = new Intent();
                var error = Fill(data, words.Skip(1), true);
                if (error != null)
                {
                    return error;
                }
            }

            return Host.DeliverResult(words[0] == "ok" ? Result.Ok : Result.Canceled, data) ? null : "no other app is in front to return a result";
        }

        /// <summary>
        /// Fills an intent from words: key=value extras (a key without a dot is android.intent.extra.KEY, unless
        /// <paramref name="ownKeys"/>, as in another app's result; whole numbers become ints), a word with a ':' is the
        /// data URI, a word like main/sub is the MIME type, '-' is skipped.
        /// </summary>
        private static string Fill(Intent intent, IEnumerable<string> words, bool ownKeys = false)
        {
            Android.Net.Uri data = null;
            string type = null;
            foreach (var word in words)
            {
                var equals = word.IndexOf('=');
                var colon = word.IndexOf(':');
                if (equals > 0 && (colon < 0 || colon > equals) && !word.Substring(0, equals).Contains('/'))
                {
                    var key = word.Substring(0, equals);
                    var value = word.Substring(equals + 1);
                    key = key.Contains('.') || ownKeys ? key : "android.intent.extra." + key.ToUpperInvariant();
                    if (key == Intent.ExtraStream)
                    {
                        // The shared content's URI, as a sending app puts it.
                        intent.PutExtra(key, Android.Net.Uri.Parse(value));
                    }
                    else if (int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number))
                    {
                        intent.PutExtra(key, number);
                    }
                    else
                    {
                        intent.PutExtra(key, value);
                    }
                }
                else if (word == "-")
                {
                    continue;
                }
                else if (colon > 0)
                {
                    data = Android.Net.Uri.Parse(word);
                }
                else if (word.Contains('/'))
                {
                    type = word;
                }
                else
                {
                    return "'" + word + "' is neither a data URI, a MIME type nor key=value";
                }
            }

            intent.SetDataAndType(data, type);
            return null;
        }

        /// <summary>
        /// Splits on spaces; "double quotes" keep spaces in a word.
        /// </summary>
        private static List<string> Tokenize(string text)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var quoted = false;
            var any = false;
            foreach (var c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        any = false;
                    }
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }

            if (any)
            {
                words.Add(word.ToString());
            }

            return words;
        }
    }
}
