// Stands in for the phone's display: prints what the app shows as plain lines, and finds the views a command names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Launcher
{
    /// <summary>
    /// Prints the screen (the activity, its open dialogs, then every shown view with its id name, type and
    /// state, list rows indented) and finds the views that commands name.
    /// </summary>
    internal static class Screen
    {
        private static ClipData _printedClip;

        /// <summary>
        /// Prints the screen and what happened since the last print (toasts, a new clip, outside intents, crashes).
        /// </summary>
        public static void Print(TextWriter output)
        {
            foreach (var started in Host.StartedActivities.ToList())
            {
                output.WriteLine("started: " + started.GetType().Name);
            }

            Host.StartedActivities.Clear();
            var outside = Host.OutsideApp;
            var activity = Host.CurrentActivity;

            if (outside != null)
            {
                output.WriteLine("== Outside app: " + Host.Describe(outside));
            }
            else if (activity == null)
            {
                output.WriteLine("== Activity: none");
            }
            else
            {
                output.WriteLine("== Activity: " + activity.GetType().Name);
                PrintWindow(output, activity.Window.DecorView);

                foreach (var dialog in Host.OpenDialogs.ToList())
                {
                    output.WriteLine("== Dialog: " + Host.GetDialogName(dialog));
                    PrintWindow(output, dialog.Window.DecorView);
                }
            }

            List<string> toasts;
            lock (Toast.Shown)
            {
                toasts = Toast.Shown.ToList();
                Toast.Shown.Clear();
            }

            foreach (var toast in toasts)
            {
                output.WriteLine("toast: " + OneLine(toast));
            }

            var clip = (Application.Context?.GetSystemService(Context.ClipboardService) as ClipboardManager)?.PrimaryClip;
            if (clip != _printedClip)
            {
                _printedClip = clip;
                output.WriteLine("clipboard: " + OneLine(clip?.ToString()));
            }

            lock (Host.Notifications)
            {
                foreach (var notification in Host.Notifications)
                {
                    output.WriteLine("notification: " + OneLine(notification));
                }

                Host.Notifications.Clear();
            }

            foreach (var line in Android.Gms.Cast.Framework.CastReceiver.TakeEvents())
            {
                output.WriteLine("cast: " + OneLine(line));
            }

            foreach (var intent in Host.OutsideIntents.ToList())
            {
                output.WriteLine("intent: " + Host.Describe(intent));
            }

            Host.OutsideIntents.Clear();

            foreach (var exception in Host.UncaughtExceptions.ToList())
            {
                output.WriteLine("crash: " + exception.GetType().FullName + ": " + OneLine(exception.Message) + Where(exception));
            }

            Host.UncaughtExceptions.Clear();
            output.WriteLine("== end");
            output.Flush();
        }

        /// <summary>
        /// The root a command acts in: the top dialog when one is open, else the activity's window; null when the app is not in front.
        /// </summary>
        public static View ActiveRoot()
        {
            if (Host.OutsideApp != null || Host.CurrentActivity == null)
            {
                return null;
            }

            var dialogs = Host.OpenDialogs;
            return dialogs.Count > 0 ? dialogs[dialogs.Count - 1].Window.DecorView : Host.CurrentActivity.Window.DecorView;
        }

        /// <summary>
        /// The first shown view in tree order under <paramref name="root"/> whose id has the name (exact case first, then any case).
        /// </summary>
        public static View Find(View root, string name)
        {
            var shown = Shown(root).ToList();
            return shown.FirstOrDefault(v => NameOf(v) == name)
                ?? shown.FirstOrDefault(v => string.Equals(NameOf(v), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The first shown text view in tree order under <paramref name="root"/> that shows the text (exact case first, then any case).
        /// </summary>
        public static View FindText(View root, string text)
        {
            var shown = Shown(root).OfType<TextView>().ToList();
            return shown.FirstOrDefault(v => v.Text == text)
                ?? shown.FirstOrDefault(v => string.Equals(v.Text, text, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The id name of the view, or null.
        /// </summary>
        public static string NameOf(View view)
        {
            return view.Id == -1 ? null : ResourceTable.GetName(view.Id);
        }

        /// <summary>
        /// The rows of a list: its children (RecyclerView, ListView, GridView, Spinner; any other group's children).
        /// </summary>
        public static List<View> Rows(View list)
        {
            var rows = new List<View>();
            if (list is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    rows.Add(group.GetChildAt(i));
                }
            }

            return rows;
        }

        /// <summary>
        /// Whether the view shows rows (printed indented and reached with the row command).
        /// </summary>
        public static bool IsList(View view)
        {
            return view is AdapterView || view is RecyclerView;
        }

        /// <summary>
        /// The shown views under (and including) <paramref name="root"/>, in tree order.
        /// </summary>
        public static IEnumerable<View> Shown(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible)
            {
                yield break;
            }

            yield return root;
            foreach (var child in ShownChildren(root))
            {
                foreach (var view in Shown(child))
                {
                    yield return view;
                }
            }
        }

        private static IEnumerable<View> ShownChildren(View view)
        {
            if (view is not ViewGroup group)
            {
                yield break;
            }

            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child != null && child.Visibility == ViewStates.Visible)
                {
                    yield return child;
                }
            }
        }

        private static void PrintWindow(TextWriter output, View decor)
        {
            foreach (var child in ShownChildren(decor))
            {
                PrintTree(output, child, "  ");
            }
        }

        private static void PrintTree(TextWriter output, View view, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }

            var line = Describe(view);
            if (line != null)
            {
                output.WriteLine(indent + line);
            }

            if (IsList(view))
            {
                var rows = Rows(view);
                for (var i = 0; i < rows.Count; i++)
                {
                    PrintTree(output, rows[i], indent + "  [" + i + "] ");
                }

                return;
            }

            foreach (var child in ShownChildren(view))
            {
                PrintTree(output, child, indent);
            }
        }

        /// <summary>
        /// One view as a line ("name Type "text" flags"), or null for an unnamed view with nothing to show.
        /// </summary>
        private static string Describe(View view)
        {
            var name = NameOf(view);
            var text = view is TextView textView ? textView.Text : null;
            if (name == null && string.IsNullOrEmpty(text) && !IsList(view) && view is not WebView)
            {
                return null;
            }

            var line = new StringBuilder(name ?? "-").Append(' ').Append(view.GetType().Name);
            if (view is TextView)
            {
                line.Append(" \"").Append(OneLine(text ?? string.Empty)).Append('"');
            }

            switch (view)
            {
                case CompoundButton compound:
                    line.Append(compound.Checked ? " checked" : " unchecked");
                    break;
                case ProgressBar progress:
                    line.Append(" progress=").Append(progress.Progress);
                    break;
                case AbsSpinner spinner:
                    line.Append(" selected=").Append(spinner.SelectedItemPosition).Append(" items=").Append(spinner.Adapter?.Count ?? 0);
                    break;
                case WebView web:
                    line.Append(" url=").Append(web.Url ?? "-").Append(" title=\"").Append(OneLine(web.Title ?? string.Empty)).Append('"');
                    break;
            }

            // A status shown by colour: the drawable resource of the background, or of a bar.
            if (view.BackgroundResource != 0)
            {
                line.Append(" background=").Append(ResourceTable.GetName(view.BackgroundResource));
            }
            else if (view.Background is BitmapDrawable)
            {
                line.Append(" background=bitmap");
            }

            if (view is ProgressBar { ProgressDrawable: ResourceDrawable drawable })
            {
                line.Append(" drawable=").Append(ResourceTable.GetName(drawable.ResourceId));
            }

            if (IsList(view) && view is not AbsSpinner)
            {
                line.Append(" rows=").Append(Rows(view).Count);
            }

            if (!view.Enabled)
            {
                line.Append(" disabled");
            }

            return line.ToString();
        }

        private static string OneLine(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\r", string.Empty).Replace("\n", "\\n").Replace("\"", "\\\"");
        }

        private static string Where(Exception exception)
        {
            var frame = (exception.StackTrace ?? string.Empty).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("at Put.Io", StringComparison.Ordinal))
                ?? (exception.StackTrace ?? string.Empty).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            return frame == null ? string.Empty : " (" + frame + ")";
        }
    }
}
