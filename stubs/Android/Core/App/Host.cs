// Stand-in for the Android system side of a phone: the app's process start, the main thread's queue, the activity stack, dialogs and outside intents.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// The host that runs the app: starts it from the manifest, runs the main (UI) thread's queue,
    /// keeps the activity back stack and the open dialogs, and records intents meant for other apps.
    /// Everything but <see cref="Post"/> is for the main thread, the thread that called <see cref="Start"/>.
    /// </summary>
    public static class Host
    {
        private static readonly object _gate = new object();
        private static readonly PriorityQueue<Action, (long Due, long Order)> _queue = new PriorityQueue<Action, (long Due, long Order)>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static readonly List<Dialog> _openDialogs = new List<Dialog>();
        private static readonly List<Screen> _stack = new List<Screen>();
        private static long _order;
        private static int _requestsInFlight;
        private static Thread _mainThread;
        private static HostManifest _manifest;

        /// <summary>The app's activity nearest the top of the back stack (under any outside app), or null.</summary>
        public static Activity CurrentActivity => _stack.LastOrDefault(s => s.Activity != null)?.Activity;

        /// <summary>The intent of the other app that covers the app's activities, or null when the app is in front.</summary>
        public static Intent OutsideApp => _stack.Count > 0 && _stack[_stack.Count - 1].Activity == null ? _stack[_stack.Count - 1].Intent : null;

        /// <summary>The open dialogs, the top one last.</summary>
        public static IReadOnlyList<Dialog> OpenDialogs => _openDialogs;

        /// <summary>Intents for anything that is not one of the app's activities, in the order they came.</summary>
        public static List<Intent> OutsideIntents { get; } = new List<Intent>();

        /// <summary>The app's activities started (created), in order.</summary>
        public static List<Activity> StartedActivities { get; } = new List<Activity>();

        /// <summary>Exceptions that escaped the app's code on the main thread (on a phone, each would end the app).</summary>
        public static List<Exception> UncaughtExceptions { get; } = new List<Exception>();

        /// <summary>The package of the player the user chose as the default for videos and audio, or null (none chosen).</summary>
        public static string DefaultPlayer { get; set; }

        /// <summary>Notifications posted (by the app or the system), as "title: text", in the order they came.</summary>
        public static List<string> Notifications { get; } = new List<string>();

        /// <summary>Posts a notification to the list (any thread).</summary>
        internal static void AddNotification(string text)
        {
            lock (Notifications)
            {
                Notifications.Add(text);
            }
        }

        /// <summary>Delivers a broadcast on the main thread to each receiver of the manifest whose filter has its action.</summary>
        internal static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                foreach (var receiver in _manifest.Receivers)
                {
                    if (receiver.Filters.Any(f => f.Actions.Contains(intent.Action)))
                    {
                        RunGuarded(() => ((BroadcastReceiver)Activator.CreateInstance(receiver.Type)).OnReceive(Application.Context, intent));
                    }
                }
            });
        }

        /// <summary>Whether the caller runs on the main thread.</summary>
        public static bool IsMainThread => _mainThread != null && Thread.CurrentThread == _mainThread;

        /// <summary>
        /// Starts the app in <paramref name="app"/> at the manifest's launcher activity, or at the activity that takes
        /// <paramref name="outside"/> (another app handing the app an intent while it is not running); the calling
        /// thread becomes the main thread.
        /// </summary>
        public static void Start(Assembly app, Intent outside = null)
        {
            _mainThread = Thread.CurrentThread;
            ResourceTable.Register(app);
            _manifest = HostManifest.Load(ResourceTable.ManifestPath, app);
            StandInDevice.PackageName = _manifest.Package ?? StandInDevice.PackageName;

            // As in Xamarin.Android, the personal folder (where the app keeps its database) is the app's files folder.
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", StandInDevice.Folder(System.IO.Path.Combine(StandInDevice.DataDir, "files")));

            if (outside != null)
            {
                if (!StartFromOutside(outside))
                {
                    throw new ActivityNotFoundException("No activity of the app takes " + Describe(outside));
                }

                RunPending();
                return;
            }

            var launcher = _manifest.Launcher ?? throw new InvalidOperationException("The manifest has no activity with the MAIN action and the LAUNCHER category.");
            var intent = new Intent(Application.Context, launcher.Type);
            intent.SetAction(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);
            Post(() => Launch(launcher, intent, null, -1));
            RunPending();
        }

        /// <summary>Queues an action on the main thread; it runs after what is already queued.</summary>
        public static void Post(Action action)
        {
            PostDelayed(action, TimeSpan.Zero);
        }

        /// <summary>Runs what is queued on the main thread now (not what that queues in turn); true when something ran.</summary>
        public static bool RunPending()
        {
            long now = _clock.ElapsedMilliseconds;
            long last;
            lock (_gate)
            {
                last = _order;
            }

            var ran = false;
            while (true)
            {
                Action action;
                lock (_gate)
                {
                    if (!_queue.TryPeek(out action, out var key) || key.Due > now || key.Order > last)
                    {
                        return ran;
                    }

                    _queue.Dequeue();
                }

                ran = true;
                RunGuarded(action);
            }
        }

        /// <summary>Runs the main thread's queue until it stays empty, with no network request of the app in flight, for <paramref name="quiet"/>, or <paramref name="limit"/> passes.</summary>
        public static void RunUntilIdle(TimeSpan quiet, TimeSpan limit)
        {
            long start = _clock.ElapsedMilliseconds;
            long lastWork = start;
            while (true)
            {
                if (RunPending() || Volatile.Read(ref _requestsInFlight) > 0)
                {
                    lastWork = _clock.ElapsedMilliseconds;
                }

                long now = _clock.ElapsedMilliseconds;
                long end = Math.Min(start + (long)limit.TotalMilliseconds, lastWork + (long)quiet.TotalMilliseconds);
                if (now >= end)
                {
                    return;
                }

                lock (_gate)
                {
                    long wake = end;
                    if (_queue.TryPeek(out _, out var key))
                    {
                        wake = Math.Min(wake, key.Due);
                    }

                    if (wake > now)
                    {
                        Monitor.Wait(_gate, TimeSpan.FromMilliseconds(wake - now));
                    }
                }
            }
        }

        /// <summary>Presses back: the top dialog takes it first, else an outside app closes, else the current activity's OnBackPressed.</summary>
        public static void Back()
        {
            if (_openDialogs.Count > 0)
            {
                RunGuarded(() => _openDialogs[_openDialogs.Count - 1].DispatchBackKey());
                return;
            }

            var top = Top;
            if (top == null)
            {
                return;
            }

            if (top.Activity == null)
            {
                RunGuarded(() => Close(top, Result.Canceled, null));
                return;
            }

            RunGuarded(() => top.Activity.OnBackPressed());
        }

        /// <summary>Delivers an intent as another app would, to the app's activity whose intent filter takes it; false when none does.</summary>
        public static bool StartFromOutside(Intent intent)
        {
            var info = _manifest?.Resolve(intent);
            if (info == null)
            {
                return false;
            }

            Post(() => Launch(info, intent, null, -1));
            return true;
        }

        /// <summary>Closes the outside app on top with a result for the activity that started it; false when no outside app is on top.</summary>
        public static bool DeliverResult(Result code, Intent data)
        {
            var top = Top;
            if (top == null || top.Activity != null)
            {
                return false;
            }

            RunGuarded(() => Close(top, code, data));
            return true;
        }

        /// <summary>
        /// The user pulls down the content of the pull-to-refresh layout that holds <paramref name="view"/>; false when none holds it.
        /// </summary>
        public static bool PullToRefresh(Android.Views.View view)
        {
            for (var current = view; current != null; current = current.Parent as Android.Views.View)
            {
                if (current is Android.Support.V4.Widget.SwipeRefreshLayout layout)
                {
                    RunGuarded(layout.Pull);
                    return true;
                }
            }

            return false;
        }

        /// <summary>The dialog's name for the screen: its dialog fragment's class, else the dialog's own class.</summary>
        public static string GetDialogName(Dialog dialog)
        {
            return (dialog?.Owner ?? dialog)?.GetType().Name;
        }

        /// <summary>An intent as one line: action, data, type, categories, class and extras.</summary>
        public static string Describe(Intent intent)
        {
            if (intent == null)
            {
                return "null";
            }

            var text = new StringBuilder();
            text.Append("action=").Append(intent.Action ?? "-");
            text.Append(" data=").Append(intent.DataString ?? "-");
            text.Append(" type=").Append(intent.Type ?? "-");
            if (intent.Categories != null)
            {
                text.Append(" categories=[").Append(string.Join(",", intent.Categories)).Append(']');
            }

            if (intent.Component != null)
            {
                text.Append(" class=").Append(intent.Component.ClassName);
            }

            var extras = intent.Extras;
            text.Append(" extras={");
            if (extras != null)
            {
                text.Append(string.Join(", ", extras.KeySet().OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + DescribeValue(extras.GetValue(k)))));
            }

            return text.Append('}').ToString();
        }

        /// <summary>Runs the action at once on the main thread, else queues it there (before the host starts, runs it at once).</summary>
        internal static void RunOnMainThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            if (_mainThread == null || IsMainThread)
            {
                action();
                return;
            }

            Post(action);
        }

        /// <summary>Queues an action on the main thread to run once <paramref name="delay"/> has passed.</summary>
        internal static void PostDelayed(Action action, TimeSpan delay)
        {
            if (action == null)
            {
                return;
            }

            lock (_gate)
            {
                _queue.Enqueue(action, (_clock.ElapsedMilliseconds + (long)Math.Max(0, delay.TotalMilliseconds), ++_order));
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Marks a network request of the app as in flight until the result is disposed (the main thread is not idle meanwhile).</summary>
        internal static IDisposable TrackRequest()
        {
            Interlocked.Increment(ref _requestsInFlight);
            return new RequestMark();
        }

        /// <summary>Starts an activity for <paramref name="caller"/> (null for a context that is not an activity); a request code of 0 or more asks for a result.</summary>
        internal static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            if (intent == null)
            {
                throw new Java.Lang.NullPointerException();
            }

            HostManifest.ActivityInfo info = null;
            if (_manifest != null)
            {
                if (intent.ComponentType != null)
                {
                    info = _manifest.Find(intent.ComponentType)
                        ?? throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component + "; have you declared this activity in your AndroidManifest.xml?");
                }
                else if (intent.Component != null)
                {
                    info = intent.Component.PackageName == _manifest.Package ? _manifest.Find(intent.Component.ClassName) : null;
                }
                else
                {
                    info = _manifest.Resolve(intent);
                }
            }

            if (info != null)
            {
                Post(() => Launch(info, intent, caller, requestCode));
            }
            else
            {
                Post(() => LaunchOutside(intent, caller, requestCode));
            }
        }

        /// <summary>Finishes the activity: once the main thread gets to it, it pauses, the one below comes back, and it stops and is destroyed.</summary>
        internal static void Finish(Activity activity)
        {
            Post(() => CompleteFinish(activity));
        }

        /// <summary>Asks for permissions as the system's prompt would, granting every one: the activity pauses, gets the answer, and resumes.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                var screen = Find(activity);
                bool resumed = screen != null && screen.State == LifeState.Resumed;
                if (resumed)
                {
                    Pause(screen);
                }

                var grants = (permissions ?? new string[0]).Select(_ => Android.Content.PM.Permission.Granted).ToArray();
                activity.OnRequestPermissionsResult(requestCode, permissions ?? new string[0], grants);
                if (resumed && screen == Top)
                {
                    Resume(screen);
                }
            });
        }

        /// <summary>Adds a shown dialog on top of the others.</summary>
        internal static void AddDialog(Dialog dialog)
        {
            _openDialogs.Remove(dialog);
            _openDialogs.Add(dialog);
        }

        /// <summary>Takes a dialog off the screen.</summary>
        internal static void RemoveDialog(Dialog dialog)
        {
            _openDialogs.Remove(dialog);
        }

        /// <summary>Records an exception that escaped the app's code on the main thread.</summary>
        internal static void ReportUncaught(Exception exception)
        {
            UncaughtExceptions.Add(exception);
            Console.Error.WriteLine("Uncaught exception on the main thread: " + exception);
        }

        private static Screen Top => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        private static void RunGuarded(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ReportUncaught(exception);
            }
        }

        private static Screen Find(Activity activity)
        {
            return _stack.FirstOrDefault(s => s.Activity == activity);
        }

        private static void Launch(HostManifest.ActivityInfo info, Intent intent, Activity caller, int requestCode)
        {
            var previous = Top;
            if (previous != null)
            {
                Pause(previous);
            }

            var activity = (Activity)Activator.CreateInstance(info.Type);
            activity.Intent = intent;
            var screen = new Screen(activity, intent, info.NoHistory, caller, requestCode);
            _stack.Add(screen);
            StartedActivities.Add(activity);

            activity.PerformCreate(null);
            screen.State = LifeState.Created;
            if (activity.IsFinishRequested)
            {
                _stack.Remove(screen);
                Destroy(screen);
                if (previous != null && previous == Top)
                {
                    Resume(previous);
                }

                return;
            }

            activity.PerformStart();
            screen.State = LifeState.Started;
            Resume(screen);
            Post(() => CreateOptionsMenu(screen));

            if (previous != null && previous.Activity != null)
            {
                Cover(previous);
            }
        }

        private static void LaunchOutside(Intent intent, Activity caller, int requestCode)
        {
            OutsideIntents.Add(intent);
            var previous = Top;
            if (previous != null)
            {
                Pause(previous);
            }

            _stack.Add(new Screen(null, intent, false, caller, requestCode) { State = LifeState.Resumed });
            if (previous != null && previous.Activity != null)
            {
                Cover(previous);
            }
        }

        /// <summary>Takes the screen on top off the stack, queues its result for the activity that started it, and resumes the new top.</summary>
        private static void Close(Screen screen, Result code, Intent data)
        {
            _stack.Remove(screen);
            var caller = Find(screen.Caller);
            if (caller != null && screen.RequestCode >= 0)
            {
                caller.Results.Add((screen.RequestCode, code, data));
            }

            var top = Top;
            if (top != null && top.Activity != null)
            {
                Resume(top);
            }
        }

        private static void CompleteFinish(Activity activity)
        {
            var screen = Find(activity);
            if (screen == null)
            {
                return;
            }

            if (screen == Top)
            {
                Pause(screen);
                Close(screen, Result.Canceled, null);
            }
            else
            {
                _stack.Remove(screen);
            }

            Destroy(screen);
        }

        /// <summary>Another screen now covers this one: it saves its state and stops; without history, or when finishing, it goes.</summary>
        private static void Cover(Screen screen)
        {
            if (screen.State == LifeState.Destroyed)
            {
                return;
            }

            if (screen.NoHistory || screen.Activity.IsFinishRequested)
            {
                _stack.Remove(screen);
                Destroy(screen);
                return;
            }

            Stop(screen);
        }

        private static void Pause(Screen screen)
        {
            if (screen.Activity != null && screen.State == LifeState.Resumed)
            {
                screen.State = LifeState.Paused;
                screen.Activity.PerformPause();
            }
        }

        private static void Stop(Screen screen)
        {
            Pause(screen);
            if (screen.Activity != null && (screen.State == LifeState.Paused || screen.State == LifeState.Started))
            {
                screen.State = LifeState.Stopped;
                if (!screen.Activity.IsFinishRequested)
                {
                    screen.Activity.PerformSaveInstanceState(new Bundle());
                }

                screen.Activity.PerformStop();
            }
        }

        private static void Resume(Screen screen)
        {
            if (screen.Activity == null || screen.State == LifeState.Resumed || screen.State == LifeState.Destroyed)
            {
                return;
            }

            if (screen.State == LifeState.Stopped)
            {
                screen.State = LifeState.Started;
                screen.Activity.PerformStart();
            }

            var results = screen.Results.ToList();
            screen.Results.Clear();
            foreach (var (requestCode, code, data) in results)
            {
                screen.Activity.PerformActivityResult(requestCode, code, data);
            }

            screen.State = LifeState.Resumed;
            screen.Activity.PerformResume();
            screen.Activity.PerformPostResume();
            screen.Activity.Window.DecorView.DispatchWindowAttachment(true);
        }

        private static void Destroy(Screen screen)
        {
            if (screen.Activity == null || screen.State == LifeState.Destroyed)
            {
                return;
            }

            Stop(screen);
            screen.State = LifeState.Destroyed;
            screen.Activity.PerformDestroy();
            screen.Activity.Window.DecorView.DispatchWindowAttachment(false);
            _openDialogs.RemoveAll(d => d.Context == screen.Activity);
        }

        private static void CreateOptionsMenu(Screen screen)
        {
            if (screen.State != LifeState.Destroyed && !screen.MenuCreated)
            {
                screen.MenuCreated = true;
                screen.Activity.OnCreateOptionsMenu(new OptionsMenu());
            }
        }

        private static string DescribeValue(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case Intent inner:
                    return "Intent{" + Describe(inner) + "}";
                case string text:
                    return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
                case System.Collections.IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Select(DescribeValue)) + "]";
                case bool flag:
                    return flag ? "true" : "false";
                default:
                    return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Where a screen is in its lifecycle.</summary>
        private enum LifeState
        {
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed,
        }

        /// <summary>One entry of the back stack: one of the app's activities, or another app (Activity null).</summary>
        private sealed class Screen
        {
            public Screen(Activity activity, Intent intent, bool noHistory, Activity caller, int requestCode)
            {
                Activity = activity;
                Intent = intent;
                NoHistory = noHistory;
                Caller = caller;
                RequestCode = requestCode;
            }

            public Activity Activity { get; }

            public Intent Intent { get; }

            public bool NoHistory { get; }

            public Activity Caller { get; }

            public int RequestCode { get; }

            public LifeState State { get; set; }

            public bool MenuCreated { get; set; }

            /// <summary>Results waiting for the activity to come back to the front.</summary>
            public List<(int RequestCode, Result Code, Intent Data)> Results { get; } = new List<(int RequestCode, Result Code, Intent Data)>();
        }

        /// <summary>Ends a request's mark once, and wakes the main thread.</summary>
        private sealed class RequestMark : IDisposable
        {
            private int _disposed;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                {
                    Interlocked.Decrement(ref _requestsInFlight);
                    lock (_gate)
                    {
                        Monitor.PulseAll(_gate);
                    }
                }
            }
        }

        /// <summary>The options menu handed to OnCreateOptionsMenu.</summary>
        private sealed class OptionsMenu : Java.Lang.Object, Android.Views.IMenu
        {
        }
    }
}
