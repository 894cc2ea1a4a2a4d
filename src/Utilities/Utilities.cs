/*
 * A static toolbox shared across the app. It holds process-wide state that other helpers read: the
 * context, main activity and asset manager set through SetupEverything, lazily loaded typefaces,
 * the cached OAuth token, in-memory copies of preferences, and counters for request ids, request
 * codes and notification ids. Network calls go through OpenUrlConnection and one of the Do*
 * methods, which return an HttpActionResult instead of throwing and log each call with the
 * oauth_token parameter removed. The rest are standalone helpers for formatting, views, bitmaps,
 * dialogs, files, permissions, database entries and cast metadata. Helpers that call GetContext
 * need SetContext or SetupEverything to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework.Media;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.OS.Storage;
using Android.Provider;
using Android.Renderscripts;
using Android.Support.V7.Graphics.Drawable;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Humanizer;
using Java.Lang;
using Java.Net;
using Newtonsoft.Json.Linq;
using Org.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using static Put.Io.Client.Android.Code.Classes.Entities.Upload;
using Put.Io.Client.Android.Code.Classes.UI.Activities;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentActivity = Android.Support.V4.App.FragmentActivity;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using HttpStatusCode = System.Net.HttpStatusCode;
using Math = System.Math;
using Stream = System.IO.Stream;
using StreamReader = System.IO.StreamReader;
using StreamWriter = System.IO.StreamWriter;
using SystemException = System.Exception;
using URL = Java.Net.URL;
using AlarmType = Android.App.AlarmType;
using AppCompatActivity = Android.Support.V7.App.AppCompatActivity;
using Component = Android.Content.ComponentName;
using Context = Android.Content.Context;
using Exception = System.Exception;


namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    internal static class Utilities
    {
        #region Attributes

        /// <summary>
        /// Each typeface is loaded at most once, on its first successful request, and then reused
        /// for the life of the process.
        /// </summary>
        private static Typeface _defaulTypeface = null;
        private static Typeface _defaultFormalTypeface = null;
        private static Typeface _iconFontTypeface1 = null;
        private static Typeface _iconFontTypeface2 = null;

        private static Context _context;
        private static Activity _mainActivity;
        private static AssetManager _assetManager;

        /// <summary>
        /// Seeded from the current tick count, so ids from this run are unlikely to repeat ids
        /// saved in a bundle by an earlier run.
        /// </summary>
        private static long _requestId = DateTime.Now.Ticks;
        /// <summary>
        /// The first code handed out is 10001, because the increment happens before the value is
        /// returned.
        /// </summary>
        private static int _requestCode = 10000;
        private static string _oauthToken = null;
        private static string _oauthTokenHash = null;
        private static bool? _isGooglePlayServicesAvailable = null;
        private static bool? _isTablet = null;

        /// <summary>
        /// In-memory copies of shared preferences, filled on first read and updated on each write
        /// through these helpers. Once a key is cached, values written to shared preferences by
        /// other code are not seen here.
        /// </summary>
        private static Dictionary<string, string> _stringPreferences = new Dictionary<string, string>();
        private static Dictionary<string, long> _integerPreferences = new Dictionary<string, long>();

        /// <summary>
        /// Starts at zero, so the first notification id is 1.
        /// </summary>
        private static int _currentNotificationId;

        #endregion

        #region Constants

        public const int RequestCode_WriterStoragePermission = 55793;

        #endregion

        public enum StripEdge
        {
            Top,
            Bottom,
            Left,
            Right
        }

        public enum SupportedPlayerStatus
        {
            DefaultPlayerUnset,
            SupportedPlayerSet,
            UnsupportedPlayerSet
        }

        public static long GetNextRequestId()
        {
            // Interlocked makes the increment atomic, so concurrent callers on thread-pool threads
            // never receive the same id.
            return System.Threading.Interlocked.Increment(ref _requestId);
        }

        public static int GetNextRequestCode()
        {
            return System.Threading.Interlocked.Increment(ref _requestCode);
        }

        public static void SetAssetManager(AssetManager assetManager)
        {
            _assetManager = assetManager;
        }

        public static Typeface GetDefaultTypeface()
        {
            // Stays null while no asset manager has been set and is tried again on the next call,
            // so callers get null until SetAssetManager or SetupEverything has run.
            if (_defaulTypeface == null && _assetManager != null)
                _defaulTypeface = Typeface.CreateFromAsset(_assetManager, "fonts/Montserrat-Regular.otf");

            return _defaulTypeface;
        }

        public static Typeface GetDefaultFormalTypeface()
        {
            if (_defaultFormalTypeface == null && _assetManager != null)
                _defaultFormalTypeface = Typeface.CreateFromAsset(_assetManager, "fonts/hind_light.ttf");

            return _defaultFormalTypeface;
        }

        public static Typeface GetIconFontTypeface1()
        {
            if (_iconFontTypeface1 == null && _assetManager != null)
                _iconFontTypeface1 = Typeface.CreateFromAsset(_assetManager, "fonts/flaticons-solid.ttf");

            return _iconFontTypeface1;
        }

        public static Typeface GetIconFontTypeface2()
        {
            if (_iconFontTypeface2 == null && _assetManager != null)
                _iconFontTypeface2 = Typeface.CreateFromAsset(_assetManager, "fonts/flaticons-stroke.ttf");

            return _iconFontTypeface2;
        }

        public static void SetDefaultFont(ViewGroup container)
        {
            SetTypeface(container, GetDefaultTypeface());
        }

        public static void SetDefaultFont(this View view)
        {
            SetTypeface(view, GetDefaultTypeface());
        }

        public static void SetDefaultFormalTypeface(ViewGroup container)
        {
            SetTypeface(container, GetDefaultFormalTypeface());
        }

        public static void SetDefaultFormalTypeface(View view)
        {
            SetTypeface(view, GetDefaultFormalTypeface());
        }

        public static void SetIconFontTypeface1(ViewGroup container)
        {
            SetTypeface(container, GetIconFontTypeface1());
        }

        public static void SetIconFontTypeface1(View view)
        {
            SetTypeface(view, GetIconFontTypeface1());
        }

        public static void SetIconFontTypeface2(ViewGroup container)
        {
            SetTypeface(container, GetIconFontTypeface2());
        }

        public static void SetIconFontTypeface2(View view)
        {
            SetTypeface(view, GetIconFontTypeface2());
        }

        public static void SetContext(Context context)
        {
            _context = context;
        }

        public static void SetActivity(Activity activity)
        {
            _mainActivity = activity;
        }

        public static Context GetContext()
        {
            return _context;
        }

        public static Activity GetActivity()
        {
            return _mainActivity;
        }

        /// <summary>
        /// Walks a view tree and gives each child that has a public SetTypeface method the new
        /// font. The child's current style, such as bold or italic, is kept when it exposes a
        /// Typeface property; otherwise Normal is used. Only children without SetTypeface are
        /// searched deeper, so a group's own children are reached only when the group lacks that
        /// method.
        /// </summary>
        public static void SetTypeface(this ViewGroup container, Typeface fontToSet)
        {
            if (container == null)
                return;

            for (int i = 0; i < container.ChildCount; i++)
            {
                View childView = container.GetChildAt(i);
                // The method is found by reflection, so any widget type exposing SetTypeface is
                // handled, not only TextView subclasses.
                var setTypefaceMethod = childView.GetType().GetMethod("SetTypeface");
                if (setTypefaceMethod != null)
                {
                    var tfProperty = childView.GetType().GetProperty("Typeface");
                    var style = TypefaceStyle.Normal;
                    var tf = tfProperty?.GetValue(childView) as Typeface;
                    if (tf != null)
                        style = tf.Style;

                    setTypefaceMethod.Invoke(childView, new object[] { fontToSet, style });
                }
                else if (childView is ViewGroup)
                {
                    SetTypeface(childView as ViewGroup, fontToSet);
                }
            }
        }

        /// <summary>
        /// Unlike the ViewGroup overload, this applies the font to the view itself. Then, when the
        /// type exposes ChildCount and GetChildAt, it recurses into every child whether or not the
        /// view itself took the font.
        /// </summary>
        public static void SetTypeface(View view, Typeface fontToSet)
        {
            if (view == null)
                return;

            System.Reflection.MethodInfo setTypefaceMethod = view.GetType().GetMethod("SetTypeface");
            System.Reflection.PropertyInfo childCountProperty = view.GetType().GetProperty("ChildCount");
            System.Reflection.MethodInfo getChildAtMethod = view.GetType().GetMethod("GetChildAt");

            if (setTypefaceMethod != null)
            {
                var tfProperty = view.GetType().GetProperty("Typeface");
                var style = TypefaceStyle.Normal;
                var tf = tfProperty?.GetValue(view) as Typeface;
                if (tf != null)
                    style = tf.Style;

                setTypefaceMethod.Invoke(view, new object[] { fontToSet, style });
            }

            if (childCountProperty != null && getChildAtMethod != null)
            {
                int c = (int)childCountProperty.GetValue(view);

                for (int i = 0; i < c; i++)
                {
                    View childView = (View)getChildAtMethod.Invoke(view, new object[] { i });
                    SetTypeface(childView, fontToSet);
                }
            }
        }

        /// <summary>
        /// Whether a reply's "status" is "ok", ignoring case and surrounding whitespace; a body that
        /// is not JSON or has no status field gives false.
        /// </summary>
        public static bool IsStatusOk(string body)
        {
            try
            {
                return JObject.Parse(body).GetValue("status").Value<string>().Trim().ToLower() == "ok";
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any failure reading the response code, including a null connection, becomes Failed
        /// instead of an exception.
        /// </summary>
        public static RemoteActionStatus GetActionStatus(this HttpURLConnection connection, bool status = false)
        {
            try
            {
                if (connection == null)
                    return RemoteActionStatus.Failed;

                return GetActionStatus(connection.ResponseCode, status);
            }
            catch { }

            return RemoteActionStatus.Failed;
        }

        public static RemoteActionStatus GetActionStatus(HttpStatus responseCode, bool status)
        {
            try
            {
                // Codes other than 404, 401, 200, 202 and 400 all fall through to Failed.
                if (responseCode == HttpStatus.NotFound)
                    return RemoteActionStatus.ResourceNotFound;

                if (responseCode == HttpStatus.Unauthorized)
                    return RemoteActionStatus.PermissionDenied;

                // Ok and Accepted leave the outcome to the caller's flag, so a 200 can still be
                // reported as Failed.
                if (responseCode == HttpStatus.Ok || responseCode == HttpStatus.Accepted)
                    return status ? RemoteActionStatus.Success : RemoteActionStatus.Failed;

                if (responseCode == HttpStatus.BadRequest)
                    return RemoteActionStatus.BadRequest;
            }
            catch { }

            return RemoteActionStatus.Failed;
        }

        /// <summary>
        /// On 200 or 202 the caller's uploadStatus is passed through unchanged, Success by default.
        /// Any code other than those and 401 or 400 gives Failed.
        /// </summary>
        public static UploadStatus GetUploadStatus(this HttpStatusCode statusCode, UploadStatus uploadStatus = UploadStatus.Success)
        {
            if (statusCode == HttpStatusCode.Unauthorized)
                return UploadStatus.PermissionDenied;

            if (statusCode == HttpStatusCode.BadRequest)
                return UploadStatus.BadRequest;

            if (statusCode == HttpStatusCode.OK || statusCode == HttpStatusCode.Accepted)
                return uploadStatus;

            return UploadStatus.Failed;
        }

        public static JObject FromStream(Stream stream)
        {
            // Disposing the reader also closes the stream passed in, so callers can't read it
            // afterwards.
            using (var reader = new StreamReader(stream))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The token is cached after the first successful read; while none is found, the
        /// preferences are read again on every call. A stored value that is empty or whitespace
        /// counts as no token and gives null.
        /// </summary>
        public static string GetUserToken(Context context = null)
        {
            context = context ?? GetContext();
            if (_oauthToken != null)
                return _oauthToken;

            var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
            if (prefs.Contains("Client.for.Put.Io.OAuth.Token"))
            {
                _oauthToken = prefs.GetString("Client.for.Put.Io.OAuth.Token", "");
                _oauthToken = string.IsNullOrWhiteSpace(_oauthToken) ? null : _oauthToken;
            }

            return _oauthToken;
        }

        public static string GetUserTokenHash(Context context = null)
        {
            // The hash is cached on first success and is cleared by SetUserToken and
            // RemoveUserToken, so it follows the current token.
            if (_oauthTokenHash != null)
                return _oauthTokenHash;

            var token = GetUserToken(context ?? GetContext());
            if (token == null)
                return null;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] fromData = System.Text.UTF8Encoding.UTF8.GetBytes(token);
            byte[] targetData = md5.ComputeHash(fromData);
            string byte2String = null;

            // Each MD5 byte becomes two lowercase hex digits, so the result is always 32
            // characters.
            for (int i = 0; i < targetData.Length; i++)
            {
                byte2String = targetData[i].ToString("x2");
                sb.Append(byte2String);
            }

            return _oauthTokenHash = sb.ToString();
        }

        /// <summary>
        /// The cache is set first, so later calls use the new token even if saving to preferences
        /// fails; that failure is swallowed.
        /// </summary>
        public static void SetUserToken(Context context, string oauthToken)
        {
            _oauthToken = oauthToken;
            _oauthTokenHash = null;

            try
            {
                var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
                prefs.Edit()
                     .PutString("Client.for.Put.Io.OAuth.Token", _oauthToken)
                     .Commit();
            }
            catch { }
        }

        /// <summary>
        /// Both cached values are cleared before preferences are touched, so the process stops
        /// using the token even when removal from storage fails.
        /// </summary>
        public static void RemoveUserToken(Context context)
        {
            try
            {
                _oauthToken = null;
                _oauthTokenHash = null;
                var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
                prefs.Edit()
                     .Remove("Client.for.Put.Io.OAuth.Token")
                     .Commit();
            }
            catch { }
        }

        /// <summary>
        /// A key absent from preferences returns "" without being cached, so storage is checked
        /// again next time. A present key is cached after its first read.
        /// </summary>
        public static string GetStringFromPreferences(string preferenceKey)
        {
            if (_stringPreferences.ContainsKey(preferenceKey))
                return _stringPreferences[preferenceKey];

            var prefs =  global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(GetContext());
            if (prefs.Contains(preferenceKey))
            {
                var preferenceValue = prefs.GetString(preferenceKey, "");
                _stringPreferences.Add(preferenceKey, preferenceValue);
                return preferenceValue;
            }

            return "";
        }

        /// <summary>
        /// The cache is updated before the write, so reads in this process see the new value at
        /// once. A failing write is swallowed and leaves the cache ahead of storage.
        /// </summary>
        public static void SetStringInPreferences(string preferenceKey, string preferenceValue)
        {
            try
            {
                if (_stringPreferences.ContainsKey(preferenceKey))
                    _stringPreferences[preferenceKey] = preferenceValue;
                else
                    _stringPreferences.Add(preferenceKey, preferenceValue);

                var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(GetContext());
                prefs.Edit()
                     .PutString(preferenceKey, preferenceValue)
                     .Commit();
            }
            catch { }
        }

        /// <summary>
        /// Works like the string version but returns -1 for a missing key, which can't be told
        /// apart from a stored -1.
        /// </summary>
        public static long GetIntegerFromPreferences(string preferenceKey)
        {
            if (_integerPreferences.ContainsKey(preferenceKey))
                return _integerPreferences[preferenceKey];

            var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(GetContext());
            if (prefs.Contains(preferenceKey))
            {
                var preferenceValue = prefs.GetLong(preferenceKey, -1);
                _integerPreferences.Add(preferenceKey, preferenceValue);
                return preferenceValue;
            }

            return -1;
        }

        public static void SetIntegerInPreferences(string preferenceKey, long preferenceValue)
        {
            try
            {
                if (_integerPreferences.ContainsKey(preferenceKey))
                    _integerPreferences[preferenceKey] = preferenceValue;
                else
                    _integerPreferences.Add(preferenceKey, preferenceValue);

                var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(GetContext());
                prefs.Edit()
                     .PutLong(preferenceKey, preferenceValue)
                     .Commit();
            }
            catch { }
        }

        public static void RemovePreference(string preferenceKey)
        {
            try
            {
                var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(GetContext());
                prefs.Edit()
                     .Remove(preferenceKey)
                     .Commit();

                _stringPreferences.Remove(preferenceKey);
            }
            catch { }
        }

        public static string GetPreferredName()
        {
            return GetStringFromPreferences("PreferredName");
        }

        public static void SetPreferredName(string name)
        {
            SetStringInPreferences("PreferredName", name);
        }

        public static void RemovePreferredName()
        {
            RemovePreference("PreferredName");
        }

        /// <summary>
        /// Every notification shown through these helpers gets its own id, so a new one never
        /// replaces an older one on screen.
        /// </summary>
        public static int GetNextNotificationId()
        {
            return System.Threading.Interlocked.Increment(ref _currentNotificationId);
        }

        /// <summary>
        /// Schedules the splash screen through the alarm manager and then ends the process, so the
        /// app comes back with fresh static state. Errors are swallowed, and the app then keeps
        /// running.
        /// </summary>
        public static void Restart(Context context)
        {
            try
            {
                Intent mStartActivity = new Intent(context, typeof(SplashScreen));
                int mPendingIntentId = 123456;
                PendingIntent mPendingIntent = PendingIntent.GetActivity(context, mPendingIntentId, mStartActivity, PendingIntentFlags.CancelCurrent);
                AlarmManager mgr = (AlarmManager)(context.GetSystemService(Context.AlarmService));
                mgr.Set(AlarmType.ElapsedRealtimeWakeup, DateTime.Now.Millisecond + 100, mPendingIntent);
                JavaSystem.Exit(0);
            }
            catch { }
        }

        /// <summary>
        /// Returns null instead of throwing when the text doesn't match the format exactly. A null
        /// provider means the current culture's settings apply.
        /// </summary>
        public static DateTime? ParseDateTime(string strDateTime, string strFormat = "yyyy-MM-ddTHH:mm:ss")
        {
            try
            {
                return DateTime.ParseExact(strDateTime, strFormat, null);
            }
            catch (System.Exception) { }

            return null;
        }

        /// <summary>
        /// Example: day 22 of month 3 gives "22nd of March, " followed by the year. Month names
        /// come from the invariant culture, so they are English on every device.
        /// </summary>
        public static string ToDateString(this DateTime date)
        {
            return date.Day.ToString() + GetDaySuffix(date.Day) + " of " + System.Globalization.DateTimeFormatInfo.InvariantInfo.GetMonthName(date.Month) + ", " + date.Year.ToString();
        }

        private static string GetDaySuffix(int day)
        {
            // 11, 12 and 13 are checked first because their last digits would otherwise give "st",
            // "nd" and "rd"; 21, 22 and 23 still get those suffixes.
            if (day == 11 || day == 12 || day == 13)
                return "th";

            var lastDigit = day % 10;
            if (lastDigit == 1)
                return "st";

            if (lastDigit == 2)
                return "nd";

            if (lastDigit == 3)
                return "rd";

            return "th";
        }

        /// <summary>
        /// Each element must be a JSON object, since GetJSONObject throws otherwise.
        /// </summary>
        public static JSONObject[] GetJsonObjectArray(JSONArray array)
        {
            List<JSONObject> returnArray = new List<JSONObject>();

            for (int i = 0; i < array.Length(); i++)
            {
                returnArray.Add(array.GetJSONObject(i));
            }

            return returnArray.ToArray();
        }

        public static string[] GetStringArray(JSONArray array)
        {
            // A null array gives null rather than an empty array.
            if (array == null)
                return null;

            List<string> returnArray = new List<string>();

            for (int i = 0; i < array.Length(); i++)
            {
                returnArray.Add(array.GetString(i));
            }

            return returnArray.ToArray();
        }

        public static int[] GetIntegerArray(JSONArray array)
        {
            List<int> returnArray = new List<int>();

            for (int i = 0; i < array.Length(); i++)
            {
                returnArray.Add(array.GetInt(i));
            }

            return returnArray.ToArray();
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the TB unit is reached. Example: 1536
        /// gives "1.50 KB" with decimals and "1 KB" without, and 500 gives "500.00 B". Each step
        /// divides the already whole-number size, so 1,610,612,736 ends with 1536 / 1024 and shows
        /// "1.50 GB".
        /// </summary>
        public static string ToHumanReadableSize(this long size, bool showDecimal = true)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            double decimalPart = size;
            while (size >= 1024 && order < sizes.Length - 1)
            {
                order++;
                decimalPart = size / 1024.0;
                size = size / 1024;
            }

            return (showDecimal ? decimalPart.ToString("F2") : size.ToString()) + " " + sizes[order];
        }

        /// <summary>
        /// Example: 3725 seconds is 1 hour, 2 minutes and 5 seconds, giving "1 hour &amp; 2
        /// minutes". Seconds show only when minutes are zero, so 3605 gives "1 hour &amp; 5
        /// seconds" and 0 gives "".
        /// </summary>
        public static string ToHumanReadableTime(long timeInSeconds)
        {
            var hours = timeInSeconds / 3600;
            var minutes = (timeInSeconds % 3600) / 60;
            var seconds = timeInSeconds % 60;

            var str = "";

            if (hours > 0)
                str += $"{hours} hour" + (hours == 1 ? "" : "s");

            if (minutes > 0)
                return str + (str.Any() ? " & " : "") + minutes + " minute" + (minutes == 1 ? "" : "s");

            if (seconds > 0)
                return str + (str.Any() ? " & " : "") + seconds + " second" + (seconds == 1 ? "" : "s");

            return str;
        }

        public static string ToHumanReadableDuration(this DateTime startTime, DateTime endTime)
        {
            // An end time at or before the start gives an empty string.
            if (endTime <= startTime)
                return "";

            DateTimeSpan diff = DateTimeSpan.CompareDates(startTime, endTime);
            var years = diff.Years;
            var months = diff.Months;
            var days = diff.Days;
            var hours = diff.Hours;
            var minutes = diff.Minutes;
            var seconds = diff.Seconds;

            // Only the largest non-zero unit is reported, rounded down, so 1 month and 20 days
            // gives "a month ago".
            if (years > 0)
                return (years != 1) ? $"{years.ToString()} years ago" : $"a year ago";
            
            if (months > 0)
                return (months != 1) ? $"{months.ToString()} months ago" : $"a month ago";
            
            if (days > 0)
                return (days != 1) ? $"{days.ToString()} days ago" : $"a day ago";
            
            if (hours > 0)
                return (hours != 1) ? $"{hours.ToString()} hours  ago" : $"an hour ago";
            
            if (minutes > 0)
                return (minutes != 1) ? $"{minutes.ToString()} minutes ago" : $"a minute ago";
            
            // Under a minute gives "a few seconds ago"; "now" appears only when every part is
            // zero.
            if (seconds != 0)
                return $"a few seconds ago";

            return $"now";
        }

        /// <summary>
        /// Depth-first search for the first ImageButton whose drawable is a DrawerArrowDrawable,
        /// which locates the toolbar's navigation toggle. Returns null when there is none.
        /// </summary>
        public static ImageButton GetDrawerArrowToggleButton(ViewGroup toolbar)
        {
            for (int i = 0; i < toolbar.ChildCount; i++)
            {
                View childView = toolbar.GetChildAt(i);

                ImageButton imageButton = childView as ImageButton;
                if (imageButton?.Drawable is DrawerArrowDrawable)
                {
                    return imageButton;
                }
                else if (childView is ViewGroup)
                {
                    imageButton = GetDrawerArrowToggleButton(childView as ViewGroup);
                    if (imageButton != null)
                        return imageButton;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, which marks the end of the stream.
        /// </summary>
        public static byte[] ReadAllBytes(System.IO.BinaryReader reader)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int read;

                while ((read = reader.Read(buffer, 0, buffer.Length)) != 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Every request gets 10-second connect and read timeouts, and a redirect response is not
        /// followed. The connection isn't opened here; the Do* methods call Connect.
        /// </summary>
        public static HttpURLConnection OpenUrlConnection(string url, string method = "GET")
        {
            // The attempt is logged before the method string is normalised, so the log shows the
            // method as it was passed.
            LogAttemptNetworkOperation(url, method);

            method = method.Trim().ToUpper();
            HttpURLConnection connection = (HttpURLConnection)new URL(url).OpenConnection();//Cast to a HttpURLConnection
            connection.ConnectTimeout = 10000;
            connection.ReadTimeout = 10000;
            connection.InstanceFollowRedirects = false;
            connection.RequestMethod = method;

            // For POST the connection asks for a JSON reply and is enabled both to write the body
            // and to read the reply.
            if (method == "POST")
            {
                connection.SetRequestProperty("Accept", "application/json");
                connection.DoOutput = true;
                connection.DoInput = true;
            }

            return connection;
        }

        /// <summary>
        /// Returns a result instead of throwing: on success, status true with the body text; on any
        /// failure, status false with no data. HttpURLConnection throws when the body of a 4xx or
        /// 5xx reply is read, so those replies end up as failures too.
        /// </summary>
        public static HttpActionResult DoGet(this string url, string dataToSend = null)
        {
            var connection = OpenUrlConnection(url, method: "GET");
            HttpActionResult resultInformation = null;
            try
            {
                connection.RequestMethod = "GET";
                string responseResult;
                if (dataToSend != null)
                {
                    // dataToSend is URI-escaped before UTF-8 encoding, and the fixed length is
                    // taken from the escaped bytes, so the declared length matches what is
                    // written.
                    var data = System.Text.Encoding.UTF8.GetBytes(System.Uri.EscapeUriString(dataToSend));
                    connection.SetFixedLengthStreamingMode(data.Length);
                    connection.Connect();
                    using (var writer = new Java.IO.DataOutputStream(connection.OutputStream))
                    {
                        writer.Write(data, 0, data.Length);
                        writer.Flush();
                        writer.Close();
                    }
                }
                else
                {
                    connection.Connect();
                }

                responseResult = null;

                using (var reader = new StreamReader(connection.InputStream))
                {
                    responseResult = reader.ReadToEnd();
                }

                connection.Disconnect();
                resultInformation = new HttpActionResult(true, connection, responseResult);
                LogSuccessfulNetworkOperation(url, "GET");
            }
            catch (Java.Lang.Exception e)
            {
                LogFailedNetworkOperation(url, "GET", e.Message != null ? e.Message : string.Empty);
                resultInformation = new HttpActionResult(false, connection, null);
            }
            catch (System.Exception e)
            {
                LogFailedNetworkOperation(url, "GET", e.Message != null ? e.Message : string.Empty);
                resultInformation = new HttpActionResult(false, connection, null);
            }

            return resultInformation;
        }

        /// <summary>
        /// Same flow as DoGet, using the OPTIONS method.
        /// </summary>
        public static HttpActionResult DoOptions(string url, string dataToSend = null)
        {
            var connection = OpenUrlConnection(url, method: "OPTIONS");
            HttpActionResult resultInformation = null;
            try
            {
                connection.RequestMethod = "OPTIONS";
                string responseResult;
                if (dataToSend != null)
                {
                    var data = System.Text.Encoding.UTF8.GetBytes(System.Uri.EscapeUriString(dataToSend));
                    connection.SetFixedLengthStreamingMode(data.Length);
                    connection.Connect();
                    using (var writer = new Java.IO.DataOutputStream(connection.OutputStream))
                    {
                        writer.Write(data, 0, data.Length);
                        writer.Flush();
                        writer.Close();
                    }
                }
                else
                {
                    connection.Connect();
                }

                responseResult = null;

                using (var reader = new StreamReader(connection.InputStream))
                {
                    responseResult = reader.ReadToEnd();
                }

                connection.Disconnect();
                resultInformation = new HttpActionResult(true, connection, responseResult);
                LogSuccessfulNetworkOperation(url, "OPTIONS");
            }
            catch (Java.Lang.Exception e)
            {
                LogFailedNetworkOperation(url, "OPTIONS", e.Message != null ? e.Message : string.Empty);
                resultInformation = new HttpActionResult(false, connection, null);
            }
            catch (System.Exception e)
            {
                LogFailedNetworkOperation(url, "OPTIONS", e.Message != null ? e.Message : string.Empty);
                resultInformation = new HttpActionResult(false, connection, null);
            }

            return resultInformation;
        }

        /// <summary>
        /// Same flow as DoGet with DELETE, except that each branch returns its result directly.
        /// </summary>
        public static HttpActionResult DoDelete(string url, string dataToSend = null)
        {
            var connection = OpenUrlConnection(url, method: "DELETE");
            try
            {
                connection.RequestMethod = "DELETE";
                string responseResult;
                if (dataToSend != null)
                {
                    var data = System.Text.Encoding.UTF8.GetBytes(System.Uri.EscapeUriString(dataToSend));
                    connection.SetFixedLengthStreamingMode(data.Length);
                    connection.Connect();
                    using (var writer = new Java.IO.DataOutputStream(connection.OutputStream))
                    {
                        writer.Write(data, 0, data.Length);
                        writer.Flush();
                        writer.Close();
                    }
                }
                else
                {
                    connection.Connect();
                }

                responseResult = null;
                using (var reader = new StreamReader(connection.InputStream))
                {
                    responseResult = reader.ReadToEnd();
                }

                connection.Disconnect();
                LogSuccessfulNetworkOperation(url, "DELETE");
                return new HttpActionResult(true, connection, responseResult);
            }
            catch (Java.Lang.Exception e)
            {
                LogFailedNetworkOperation(url, "DELETE", e.Message != null ? e.Message : string.Empty);
                return new HttpActionResult(false, connection, null);
            }
            catch (System.Exception e)
            {
                LogFailedNetworkOperation(url, "DELETE", e.Message != null ? e.Message : string.Empty);
                return new HttpActionResult(false, connection, null);
            }
        }

        /// <summary>
        /// escapeData decides whether the body is URI-escaped; JSON bodies need false, or their
        /// quotes and braces would be percent-encoded. includeAuthorizationHeader sends the token
        /// in an authorization header instead of the URL.
        /// </summary>
        public static HttpActionResult DoPost(this string url, string dataToSend, PostType type = PostType.Json, bool escapeData = true, bool includeAuthorizationHeader = false)
        {
            var connection = OpenUrlConnection(url, method: "POST");
            try
            {
                // Any other PostType leaves Content-Type unset.
                if (type == PostType.FormUrlEncoded)
                {
                    connection.SetRequestProperty("Content-Type", "application/x-www-form-urlencoded");
                    connection.SetRequestProperty("charset", "utf-8");
                }
                else if (type == PostType.Json)
                {
                    connection.SetRequestProperty("Content-Type", "application/json");
                }

                if (includeAuthorizationHeader)
                    connection.SetRequestProperty("authorization", "token " + GetUserToken());

                string responseResult;

                if (dataToSend != null)
                {
                    var data = System.Text.Encoding.UTF8.GetBytes(escapeData ? System.Uri.EscapeUriString(dataToSend) : dataToSend);
                    connection.SetFixedLengthStreamingMode(data.Length);
                    connection.Connect();
                    using (var writer = new Java.IO.DataOutputStream(connection.OutputStream))
                    {
                        writer.Write(data, 0, data.Length);
                        writer.Flush();
                        writer.Close();
                    }
                }
                else
                {
                    connection.Connect();
                }

                responseResult = null;
                using (var reader = new StreamReader(connection.InputStream))
                {
                    responseResult = reader.ReadToEnd();
                }

                connection.Disconnect();
                LogSuccessfulNetworkOperation(url, "POST");
                return new HttpActionResult(true, connection, responseResult);
            }
            catch (Java.Lang.Exception exception)
            {
                // Fetch the error message...
                try
                {
                    string errorResult = null;

                    // When the server replies with an error code, its error body is returned with
                    // status false, so callers can read the server's message. If reading it fails
                    // too, for example when no connection was made, control falls to the logging
                    // below.
                    using (var reader = new StreamReader(connection.ErrorStream))
                    {
                        errorResult = reader.ReadToEnd();
                    }

                    connection.Disconnect();
                    return new HttpActionResult(false, connection, errorResult);
                }
                catch (Java.Lang.Exception) { }
                catch (System.Exception) { }

                // The failure is logged only when no error body could be read.
                LogFailedNetworkOperation(url, "POST", exception.Message != null ? exception.Message : string.Empty);
                return new HttpActionResult(false, connection, null);
            }
            catch (System.Exception exception)
            {
                LogFailedNetworkOperation(url, "POST", exception.Message != null ? exception.Message : string.Empty);
                return new HttpActionResult(false, connection, null);
            }
        }

        /// <summary>
        /// Query parameters starting with oauth_token= are removed before logging, so the token
        /// value is not written to the log. If that leaves no parameters, Aggregate throws on the
        /// empty sequence, the catch swallows it, and nothing is logged for that call.
        /// </summary>
        private static void LogAttemptNetworkOperation(string url, string operationType)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                if (url.Contains("?"))
                {
                    var s = url.Split('?').ToArray();
                    url = s[0] + "?" + s[1].Split('&').Where(i => !i.StartsWith("oauth_token=")).Aggregate((a, b) => a + "&" + b);
                }

                Logger.Instance.Log($"Attempting to perform '{operationType}' operation on the url, '{url}'.");
            }
            catch { }
        }

        /// <summary>
        /// Strips the token the same way as LogAttemptNetworkOperation.
        /// </summary>
        private static void LogSuccessfulNetworkOperation(string url, string operationType)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                if (url.Contains("?"))
                {
                    var s = url.Split('?').ToArray();
                    url = s[0] + "?" + s[1].Split('&').Where(i => !i.StartsWith("oauth_token=")).Aggregate((a, b) => a + "&" + b);
                }

                Logger.Instance.Log($"Successfully performed '{operationType}' operation on the url, '{url}'.");
            }
            catch { }
        }

        /// <summary>
        /// Strips the token the same way as LogAttemptNetworkOperation and appends the failure
        /// reason.
        /// </summary>
        private static void LogFailedNetworkOperation(string url, string operationType, string reason)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                if (url.Contains("?"))
                {
                    var s = url.Split('?').ToArray();
                    url = s[0] + "?" + s[1].Split('&').Where(i => !i.StartsWith("oauth_token=")).Aggregate((a, b) => a + "&" + b);
                }

                Logger.Instance.Log($"Failed to perform '{operationType}' operation on the url, '{url}'. (Reason='{reason}')");
            }
            catch { }
        }

        /// <summary>
        /// Each entity log helper does nothing unless logging is enabled in the application
        /// settings, and swallows any failure so logging can't break its caller.
        /// </summary>
        public static void LogEntityUpdateOperation(System.Type type)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                Logger.Instance.Log($"Attempting to retrieve '{type.Name}' details.");
            }
            catch { }
        }

        public static void LogEntityUseTheSameDataAsBefore(System.Type type)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                Logger.Instance.Log($"Using the same existing data to fulfill the request to obtain '{type.Name}' details.");
            }
            catch { }
        }

        public static void LogEntityAttemptedNetworkOperation(System.Type type)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                Logger.Instance.Log($"Requesting '{type.Name}' details.");
            }
            catch { }
        }

        public static void LogEntitySuccessfulNetworkOperation(System.Type type)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                Logger.Instance.Log($"Successfully retrieved '{type.Name}' details.");
            }
            catch { }
        }

        public static void LogEntityFailedNetworkOperation(System.Type type, Exception ex)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                Logger.Instance.Log($"Failed to retrieve '{type.Name}' details. (Exception={ex?.Message})");
            }
            catch { }
        }

        public static void LogEntityFailedNetworkOperation(System.Type type)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                Logger.Instance.Log($"Failed to retrieve '{type.Name}' details.");
            }
            catch { }
        }

        /// <summary>
        /// With hide true it only closes the keyboard. Otherwise the box gets focus, the keyboard
        /// is forced open and the text is selected, so typing replaces it.
        /// </summary>
        public static void LaunchKeypad(Context context, EditText textBox, bool hide = false)
        {
            // Open the soft keyboards...
            InputMethodManager imm = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            if (!hide)
            {
                textBox.RequestFocus();
                imm.ShowSoftInput(textBox, ShowFlags.Forced);
                textBox.SelectAll();
            }
            else
            {
                imm.HideSoftInputFromWindow(textBox.WindowToken, 0);
            }
        }

        /// <summary>
        /// Adding 0.5 before the cast rounds to the nearest pixel: 10 dp at density 2.75 is 27.5,
        /// plus 0.5 is 28.
        /// </summary>
        public static int ConvertDpToPixels(int valueInDp)
        {
            float density = GetContext().Resources.DisplayMetrics.Density;
            return (int)(valueInDp * density + 0.5f);
        }

        /// <summary>
        /// value is in dp and converted here. The view's layout params must be RelativeLayout
        /// params, or the cast throws. Reassigning the params makes the view lay itself out again.
        /// </summary>
        public static void SetChangeLayoutParameter(View view, int value, LayoutParameterType layoutParameterType)
        {
            if (layoutParameterType == LayoutParameterType.MarginTop)
            {
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)view.LayoutParameters;
                layoutParams.TopMargin = ConvertDpToPixels(value);
                view.LayoutParameters = layoutParams;
            }
            else if (layoutParameterType == LayoutParameterType.MarginRight)
            {
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)view.LayoutParameters;
                layoutParams.RightMargin = ConvertDpToPixels(value);
                view.LayoutParameters = layoutParams;
            }
            else if (layoutParameterType == LayoutParameterType.MarginBottom)
            {
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)view.LayoutParameters;
                layoutParams.BottomMargin = ConvertDpToPixels(value);
                view.LayoutParameters = layoutParams;
            }
            else if (layoutParameterType == LayoutParameterType.MarginLeft)
            {
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)view.LayoutParameters;
                layoutParams.LeftMargin = ConvertDpToPixels(value);
                view.LayoutParameters = layoutParams;
            }
        }

        /// <summary>
        /// Returns the content's display name column, not a filesystem path, or "" when the query
        /// gives no cursor or no row.
        /// </summary>
        public static string GetAbsolutePath(global::Android.Net.Uri uri)
        {
            string[] projection = { MediaStore.MediaColumns.DisplayName };
            var cr = GetContext().ApplicationContext.ContentResolver;
            var metaCursor = cr.Query(uri, projection, null, null, null);
            string name = "";
            if (metaCursor != null)
            {
                try
                {
                    if (metaCursor.MoveToFirst())
                    {
                        name = metaCursor.GetString(0);
                    }
                }
                finally
                {
                    // Closed in finally, so the cursor is released even when reading throws.
                    metaCursor.Close();
                }
            }
            return name;
        }

        /// <summary>
        /// Sizes a ListView to show every row without scrolling by measuring each adapter view at
        /// the list's width. Example: three rows of 50 px with 2 px dividers give 50 * 3 + 2 * 2 =
        /// 154 px.
        /// </summary>
        public static void SetListViewHeightBasedOnChildren(ListView listView)
        {
            IListAdapter listAdapter = listView.Adapter;
            if (listAdapter == null)
            {
                return;
            }

            int totalHeight = 0;
            int desiredWidth = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.AtMost);
            for (int i = 0; i < listAdapter.Count; i++)
            {
                View listItem = listAdapter.GetView(i, null, listView);
                // A height spec of 0 is UNSPECIFIED, so each row reports its natural height.
                listItem.Measure(desiredWidth, 0);
                totalHeight += listItem.MeasuredHeight;
            }

            ViewGroup.LayoutParams lp = listView.LayoutParameters;
            lp.Height = totalHeight + (listView.DividerHeight * (listAdapter.Count - 1));
            listView.LayoutParameters = lp;
            listView.RequestLayout();
        }

        public static bool CheckAndGrantPermission(Context context, string permission)
        {
            try
            {
                // The target SDK of the app's own package decides which check applies on newer
                // devices.
                var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                var targetSdkVersion = info.ApplicationInfo.TargetSdkVersion;

                // Before Android M, permissions are granted at install, so the answer is true.
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    return true;
                }
                else if (targetSdkVersion >= BuildVersionCodes.M)
                {
                    return context.CheckSelfPermission(permission) == Permission.Granted;
                }
                else
                {   // targetSdkVersion < Build.VERSION_CODES.M - no runtime permission support
                    return global::Android.Support.V4.Content.PermissionChecker.CheckSelfPermission(context, permission) == global::Android.Support.V4.Content.PermissionChecker.PermissionGranted;
                }
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Derives a dark colour from the file's CRC32 hex string; a Crc32 that isn't hex throws.
        /// Example: "0A0B0C" parses to 658188, so red = 658188 / 256 % 256 = 11 and green and blue
        /// = 658188 % 256 = 12. The final % 100 keeps each channel below 100.
        /// </summary>
        public static Color ColorFromFile(Entities.File file)
        {
            long value = long.Parse(file.Crc32, System.Globalization.NumberStyles.HexNumber);

            var red = (int)(value / (long)System.Math.Pow(256, 1) % 256);
            var green = (int)(value % (long)System.Math.Pow(256, 2) % 256);
            var blue = (int)(value % (long)System.Math.Pow(256, 3) % 256);

            return Color.Argb(255, red % 100, green % 100, blue % 100);
        }

        public static byte[] BitmapToBytes(Bitmap bitmap)
        {
            byte[] bitmapData = null;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // Compresses to JPEG at quality 80; null is returned when compression fails.
                if (bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream))
                {
                    bitmapData = stream.ToArray();
                }
            }

            return bitmapData;
        }

        /// <summary>
        /// True only when there is an active network and it is connected; no server is contacted.
        /// </summary>
        public static bool IsOnline(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
            return networkInfo != null && networkInfo.IsConnected;
        }

        /// <summary>
        /// Styles the default toast view with the app's background, light text and the default
        /// font. If any of that fails, a plain unstyled toast is shown instead.
        /// </summary>
        public static void ShowToast(Context context, string text, ToastLength toastLength = ToastLength.Long)
        {
            try
            {
                Toast toast = Toast.MakeText(context, text, toastLength);

                ViewGroup toastLayout = (ViewGroup)toast.View;
                TextView toastTextView = (TextView)toastLayout.GetChildAt(0);

                toastLayout.SetBackgroundResource(Resource.Drawable.Background_Toast);
                toastTextView.SetTextColor(Color.Argb(255, 230, 230, 230));
                Utilities.SetDefaultFont(toastTextView);

                toast.Show();
            }
            catch
            {
                Toast.MakeText(context, text, toastLength).Show();
            }
        }

        /// <summary>
        /// Each call posts a new high-priority notification that dismisses itself when tapped and
        /// opens intent.
        /// </summary>
        public static void ShowSimpleNotification(NotificationChannelDetails notificationChannel, string title, string content, Intent intent)
        {
            var builder = new global::Android.Support.V4.App.NotificationCompat.Builder(GetContext(), NotificationChannelManager.Instance.GetNotificationChannel(notificationChannel));
            builder.SetSmallIcon(Resource.Drawable.Ic_PutIoIcon);
            builder.SetLargeIcon(BitmapFactory.DecodeResource(global::Android.App.Application.Context.Resources, Resource.Drawable.Ic_PutIoIcon));
            builder.SetContentTitle(title);
            builder.SetContentText(content);
            builder.SetPriority(global::Android.Support.V4.App.NotificationCompat.PriorityHigh);
            builder.SetStyle(new global::Android.Support.V4.App.NotificationCompat.BigTextStyle());
            var notification = builder.Build();
            notification.Flags |= global::Android.App.NotificationFlags.AutoCancel;
            notification.ContentIntent = PendingIntent.GetActivity(GetContext(), 0, intent, PendingIntentFlags.CancelCurrent);
            NotificationChannelManager.Instance.GetNotificationManager().Notify(GetNextNotificationId(), notification);
        }

        /// <summary>
        /// Covers three states: before the first load, the loading text is shown; after a load with
        /// items, the view is hidden; after a load with none, the empty text is shown.
        /// </summary>
        public static void UpdateLoadingStatus(TextView loadingView, bool anyItemAvailable, bool hasEverLoaded, string loadingText, string noItemsText)
        {
            if (!hasEverLoaded)
            {
                loadingView.Visibility = ViewStates.Visible;
                loadingView.Text = loadingText;
            }
            else if (anyItemAvailable)
            {
                loadingView.Visibility = ViewStates.Gone;
                loadingView.Text = "";
            }
            else
            {
                loadingView.Visibility = ViewStates.Visible;
                loadingView.Text = noItemsText;
            }
        }

        /// <summary>
        /// The item animator must be a SimpleItemAnimator, or the cast throws. Setting every
        /// duration to 0 makes changes appear instantly.
        /// </summary>
        public static void RemoveRecyclerViewAnimations(global::Android.Support.V7.Widget.RecyclerView recyclerView)
        {
            var animator = (global::Android.Support.V7.Widget.SimpleItemAnimator)recyclerView.GetItemAnimator();
            animator.SupportsChangeAnimations = false;
            animator.AddDuration = 0;
            animator.ChangeDuration = 0;
            animator.MoveDuration = 0;
            animator.RemoveDuration = 0;
        }

        /// <summary>
        /// The first result is cached for the rest of the process, so later checks return it
        /// without asking again.
        /// </summary>
        public static bool IsGooglePlayServicesAvailable(Context context)
        {
            if (_isGooglePlayServicesAvailable.HasValue)
                return _isGooglePlayServicesAvailable.GetValueOrDefault();

            global::Android.Gms.Common.GoogleApiAvailability googleApiAvailability = global::Android.Gms.Common.GoogleApiAvailability.Instance;
            int playServicesStatus = googleApiAvailability.IsGooglePlayServicesAvailable(context);
            return (_isGooglePlayServicesAvailable = playServicesStatus == global::Android.Gms.Common.ConnectionResult.Success).GetValueOrDefault();
        }

        public static bool IsTablet(Activity activity)
        {
            return activity.Resources.GetBoolean(Resource.Boolean.TabletDetector);
        }

        public static bool ShouldUseTabletLayout()
        {
            return AppLifetimeStaticValues.GetInstance().UseTabletLayout;
        }

        /// <summary>
        /// Starts crash reporting, then stores the activity as the shared context and main activity
        /// and keeps its assets for the typeface getters.
        /// </summary>
        public static void SetupEverything(Activity activity)
        {
            SetupAnalytics(activity);
            SetContext(activity);
            SetActivity(activity);
            SetAssetManager(activity.Assets);
        }

        /// <summary>
        /// Starts Crashlytics through Fabric and has managed exceptions reported as well.
        /// </summary>
        public static void SetupAnalytics(Context context)
        {
            Fabric.Fabric.With(context, new Crashlytics.Crashlytics());
            Crashlytics.Crashlytics.HandleManagedExceptions();
        }

        /// <summary>
        /// Failures to show are swallowed, such as a fragment transaction refused after the
        /// activity's state was saved.
        /// </summary>
        public static void ShowInformation(FragmentManager fragmentManager, InformDialog informDialog, string messageContent, string tag = "DefaultInformationDialog")
        {
            try
            {
                informDialog.SetMessage(messageContent);
                informDialog.Show(fragmentManager, tag);
            }
            catch (Exception) { }
        }

        public static void ShowLoadingDialog(AppCompatActivity activity, LoadingDialog loadingDialog, string title, string content, string tag)
        {
            // Falls back from the given activity to the dialog's own activity and then to the
            // stored main activity; when none is available, nothing is shown.
            activity = (AppCompatActivity)(activity ?? loadingDialog.Activity ?? GetActivity());
            if (activity == null)
                return;

            var displayMetrics = activity.Resources.DisplayMetrics;
            try
            {
                loadingDialog.SetTitle(title);
                loadingDialog.SetContent(content);
                loadingDialog.Show(activity.SupportFragmentManager, tag);
                // The width is six sevenths of the screen: 1080 px gives 6480 / 7 = 925 px after
                // integer division. The size is set after Show.
                loadingDialog.SetSize((6 * displayMetrics.WidthPixels) / 7, ViewGroup.LayoutParams.WrapContent);
            }
            catch (Exception) { }
        }

        public static void ShowConfirm(AppCompatActivity activity, ConfirmDialog confirmDialog, string message, string tag, string button2Text = "Yes", string button1Text = "No")
        {
            activity = (AppCompatActivity)(activity ?? confirmDialog.Activity ?? GetActivity());
            if (activity == null)
                return;

            var displayMetrics = activity.Resources.DisplayMetrics;
            try
            {
                confirmDialog.SetMessage(message);
                confirmDialog.SetButton1Text(button1Text ?? "No");
                confirmDialog.SetButton2Text(button2Text ?? "Yes");
                confirmDialog.SetSize((6 * displayMetrics.WidthPixels) / 7, ViewGroup.LayoutParams.WrapContent);

                // The visibility check stops the same dialog being shown twice, while the message,
                // buttons and size are updated either way.
                if (!confirmDialog.IsVisible)
                    confirmDialog.Show(activity.SupportFragmentManager, tag);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns an empty array when listing throws. ListFiles itself returns null for a path
        /// that isn't a directory, and that null is passed on.
        /// </summary>
        public static Java.IO.File[] GetFiles(Java.IO.File file)
        {
            try
            {
                return file.ListFiles();
            }
            catch (System.Exception) { }

            return new Java.IO.File[] {};
        }

        /// <summary>
        /// Goes four parents up from each app-specific external files directory, which on the
        /// standard Android/data/&lt;package&gt;/files layout is the root of that storage volume.
        /// Null entries, for volumes that aren't available, are dropped.
        /// </summary>
        public static List<string> GetAllStorageLocations(global::Android.Content.Context context)
        {
            var fileLocations = global::Android.Support.V4.Content.ContextCompat.GetExternalFilesDirs(context, null).Select(file =>
            {
                if (file == null)
                    return null;

                return file.ParentFile?.ParentFile?.ParentFile?.ParentFile?.AbsolutePath;
            }).Where(i => i != null).ToList();

            // Before Android N only the first location is returned.
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
            {
                return fileLocations.Take(1).ToList();
            }

            return fileLocations;
        }

        /// <summary>
        /// Builds a regex character class of every invalid file-name and path character, escaped,
        /// and deletes each match, so "a/b.txt" becomes "ab.txt".
        /// </summary>
        public static string RemoveIllegalCharactersFromFileName(string fileName)
        {
            string invalid = new string(System.IO.Path.GetInvalidFileNameChars()) +
                             new string(System.IO.Path.GetInvalidPathChars());

            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[" + System.Text.RegularExpressions.Regex.Escape(invalid) + "]");
            return r.Replace(fileName, "");
        }

        /// <summary>
        /// Builds a short caller chain from the stack. Frame 0 is skipped, and frames 3 down to 1
        /// are listed outermost first. Example: with ten frames the result is "'T3::M3()' &gt;
        /// 'T2::M2()' &gt; 'T1::M1()'". With a single frame, beginning is 0 and the loop doesn't
        /// run, so the result is "".
        /// </summary>
        public static string GetProperStackTraceString(System.Diagnostics.StackTrace stackTrace)
        {
            try
            {
                var frames = stackTrace.GetFrames();
                if (frames == null)
                    return "";

                var beginning = System.Math.Min(4, frames.Length) - 1;
                var returnString = string.Empty;

                for (var i = beginning; i >= 1; i--)
                {
                    var item = frames[i];
                    var method = item.GetMethod();
                    // Uses the reflected type's name, or the source file name when there is none.
                    var assembly = method.ReflectedType?.Name ?? item.GetFileName();

                    returnString += string.IsNullOrWhiteSpace(returnString) ? "" : " > ";
                    returnString += $"'{assembly}::{method.Name}()'";
                }

                return returnString;
            }
            catch { }

            return "";
        }

        public static PackageInfo GetApplicationPackageInformation()
        {
            return global::Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(global::Android.App.Application.Context.ApplicationContext.PackageName, 0);
        }

        /// <summary>
        /// Measures with no size limits, then draws into a new bitmap of the measured size.
        /// </summary>
        public static Bitmap PutViewIntoCanvas(global::Android.Views.View view)
        {
            view.Measure(global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
            Bitmap bitmap = Bitmap.CreateBitmap(view.MeasuredWidth, view.MeasuredHeight, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            view.Draw(canvas);
            return bitmap;
        }

        /// <summary>
        /// Returns a one-pixel row (top or bottom) or column (left or right) along the chosen edge,
        /// at full length.
        /// </summary>
        public static Bitmap GetStripFromImage(Bitmap image, StripEdge edge)
        {
            if (edge == StripEdge.Top || edge == StripEdge.Bottom)
            {
                return Bitmap.CreateBitmap(image, 0, edge == StripEdge.Top ? 0 : image.Height - 1, image.Width, 1);
            }
            else
            {
                return Bitmap.CreateBitmap(image, edge == StripEdge.Left ? 0 : image.Width - 1, 0, 1, image.Height);
            }
        }

        /// <summary>
        /// Blurs with the RenderScript intrinsic at radius 8. The same-size scaled copy only serves
        /// as the bitmap the result is copied into.
        /// </summary>
        public static Bitmap BlurImage(Bitmap bitmap)
        {
            RenderScript renderScript = RenderScript.Create(GetContext());
            Bitmap outputBitmap = Bitmap.CreateScaledBitmap(bitmap, bitmap.Width, bitmap.Height, false);
            Allocation input = Allocation.CreateFromBitmap(renderScript, bitmap);
            Allocation output = Allocation.CreateTyped(renderScript, input.Type);

            ScriptIntrinsicBlur script = ScriptIntrinsicBlur.Create(renderScript, global::Android.Renderscripts.Element.U8_4(renderScript));
            script.SetRadius(8f);
            script.SetInput(input);
            script.ForEach(output);
            output.CopyTo(outputBitmap);

            return outputBitmap;
        }

        /// <summary>
        /// Draws a rounded rectangle, then draws the bitmap with SrcIn, so only pixels inside that
        /// shape remain and the corners stay transparent. The rectangle's colour doesn't show, only
        /// its shape.
        /// </summary>
        public static Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int borderRadius)
        {
            if (bitmap == null)
                return null;

            var bitmapContainer = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmapContainer);

            int color = unchecked((int)0xFF424242);
            var paint = new Paint();
            var rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
            var rectF = new RectF(rect);

            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            paint.Color = new Color(color);
            canvas.DrawRoundRect(rectF, borderRadius, borderRadius, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));

            canvas.DrawBitmap(bitmap, rect, rect, paint);

            return bitmapContainer;
        }

        /// <summary>
        /// Inserts or replaces the item. When no connection is passed, one is taken and released
        /// here; a caller-supplied connection stays the caller's to release. Errors are swallowed.
        /// </summary>
        public static void AddOrUpdateDatabaseEntry(Java.Lang.Object item, ConnectionWrapper sentConnectionWrapper = null)
        { // Run in synchronously...
            var isInCharge = sentConnectionWrapper == null;
            ConnectionWrapper connectionWrapper = null;

            try
            {
                connectionWrapper = sentConnectionWrapper ?? DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.InsertOrReplace(item);
            }
            catch { }

            if (isInCharge)
                connectionWrapper?.Release();
        }

        /// <summary>
        /// Follows the same connection ownership rule as AddOrUpdateDatabaseEntry, with errors also
        /// swallowed.
        /// </summary>
        public static void DeleteDatabaseEntry(Java.Lang.Object item, ConnectionWrapper sentConnectionWrapper = null)
        { // Run in synchronously...
            var isInCharge = sentConnectionWrapper == null;
            ConnectionWrapper connectionWrapper = null;

            try
            {
                connectionWrapper = sentConnectionWrapper ?? DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.Delete(item);
            }
            catch { }

            if (isInCharge)
                connectionWrapper?.Release();
        }

        /// <summary>
        /// Treats the screen as portrait when its height exceeds a 16:9 height for its width plus
        /// 100 px. Example: 1080 x 1920 expects 707.5, which is less than 1920, so true; 1920 x
        /// 1080 expects 1180, so false. A null context gives true.
        /// </summary>
        public static bool IsInPortraitMode(Context context)
        {
            if (context == null)
                return true;

            var windowWidth = context.Resources.DisplayMetrics.WidthPixels;
            var windowHeight = context.Resources.DisplayMetrics.HeightPixels;
            var expectedHeightInPortraitMode = (windowWidth / 16.0) * 9.0 + 100.0;

            return (expectedHeightInPortraitMode < windowHeight);
        }

        public static void TriggerOpenFileIntent(Context context, string filePath, string mimeType)
        {
            try
            {
                Java.IO.File file = new Java.IO.File(filePath.StartsWith("file://") ? global::Android.Net.Uri.Parse(filePath).Path : filePath);
                if (!file.Exists())
                {
                    ShowToast(context, $"Looks like the downloaded file no longer exists.");
                    return;
                }

                global::Android.Net.Uri fileUri = global::Android.Support.V4.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileProvider", file);
                TriggerOpenFileIntent(context, fileUri, mimeType);
            }
            catch (Exception e)
            {
                Logger.Instance.Log("Due to some reason the downloaded file couldn't be opened. ", e);
                ShowToast(GetContext(), $"Due to some reason we couldn't open the downloaded file.");
            }
        }

        public static void TriggerOpenFileIntent(Context context, global::Android.Net.Uri file, string mimeType)
        {
            try
            {
                Intent fileIntent = new Intent();
                fileIntent.SetAction(Intent.ActionView);
                fileIntent.SetDataAndType(file, mimeType);
                // The read grant lets the receiving app open the content URI, and NewTask allows
                // starting it from a non-activity context.
                fileIntent.SetFlags(global::Android.Content.ActivityFlags.GrantReadUriPermission | global::Android.Content.ActivityFlags.NewTask);
                context.StartActivity(fileIntent);
            }
            catch (global::Android.Content.ActivityNotFoundException e)
            {
                // Handle cases where there are no activities capable of dealing with this intent...
                Logger.Instance.Log("Failed to open the file since there are not activities capable of opening an intent with these requirements.", e);
                ShowToast(GetContext(), $"Looks like you don't have a app capable of opening this file.");
            }
            catch (Exception e)
            {
                Logger.Instance.Log("Failed to trigger Open File Intent.", e);
                ShowToast(GetContext(), $"For some reason we couldn't open the file '{file}'. If this issue continues, please contact the developers.");
            }
        }

        /// <summary>
        /// Finds the app that opens a video link by default. It returns DefaultPlayerUnset when no
        /// app resolves or when the resolver is the system chooser, package "android". Otherwise
        /// defaultPlayer gets that package, and only packages containing the supported-player
        /// prefix count as supported.
        /// </summary>
        public static SupportedPlayerStatus IsUsingSupportedVideoPlayer(Context context, out string defaultPlayer)
        {
            defaultPlayer = null;
            var supportedPlayerIdentifier = "com.mxtech.videoplayer.";

            Intent sharing = new Intent(Intent.ActionView);
            sharing.SetDataAndType(global::Android.Net.Uri.Parse("https://api.put.io/v2/files"), "video/*");
            var info = context.PackageManager.ResolveActivity(sharing, PackageInfoFlags.MatchDefaultOnly);

            if (info == null)
                return SupportedPlayerStatus.DefaultPlayerUnset;

            if (string.IsNullOrEmpty(info.ActivityInfo?.PackageName) || info.ActivityInfo.PackageName == "android")
                return SupportedPlayerStatus.DefaultPlayerUnset;

            defaultPlayer = info.ActivityInfo.PackageName;
            if (!info.ActivityInfo.PackageName.Contains(supportedPlayerIdentifier))
                return SupportedPlayerStatus.UnsupportedPlayerSet;

            return SupportedPlayerStatus.SupportedPlayerSet;
        }

        /// <summary>
        /// From Android N it asks the user for access to the volume and returns false, so the
        /// answer arrives later as an activity result with requestCode; from API 29 the document
        /// tree picker is used. Earlier versions need no request and return true.
        /// </summary>
        public static bool CheckAndTakeRemovableStoragePermissions(Activity activity, string removableStoragePath, int requestCode)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                Java.IO.File removableStorage = new Java.IO.File(removableStoragePath);
                StorageManager storageManager = (StorageManager)activity.GetSystemService(Context.StorageService);
                StorageVolume volume = storageManager.GetStorageVolume(removableStorage);
                Intent intent = (Int32)Build.VERSION.SdkInt >= 29 ? volume.CreateOpenDocumentTreeIntent() : volume.CreateAccessIntent(null);
                activity.StartActivityForResult(intent, requestCode);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A null file id is stored as 0.
        /// </summary>
        public static JSONObject CreateMediaFileMetaData(Entities.File file)
        {
            JSONObject resultObject = new JSONObject();
            resultObject.Accumulate("currentFileId", file.Id.GetValueOrDefault());
            return resultObject;
        }

        /// <summary>
        /// When the metadata key is missing, "false" is parsed instead, which fails, so the method
        /// returns false with fileId 0.
        /// </summary>
        public static bool GetFileIdFromMediaItemMetaData(MediaQueueItem item, out long fileId)
        {
            fileId = 0;
            if (item != null)
                return long.TryParse(item.Media?.Metadata?.GetString("movie_meta_data.custom_media_item_id") ?? "false", out fileId);

            return false;
        }

        public static bool GetFileIdFromMediaItemMetaData(MediaInfo item, out long fileId)
        {
            fileId = 0;
            if (item != null)
                return long.TryParse(item?.Metadata?.GetString("movie_meta_data.custom_media_item_id") ?? "false", out fileId);

            return false;
        }

        /// <summary>
        /// True only when the client's current item carries a file id equal to the file's; a null
        /// client, item or file gives false.
        /// </summary>
        public static bool IsThisFileBeenCasted(RemoteMediaClient remoteMediaClient, Entities.File file)
        {
            if (remoteMediaClient == null)
                return false;

            if (!GetFileIdFromMediaItemMetaData(remoteMediaClient.CurrentItem, out var fileId))
                return false;

            return (fileId == file?.Id);
        }

        /// <summary>
        /// Opens a chooser for a feedback email. The subject is tagged when a log file is attached,
        /// and the body is signed with the account's username and email when account details are
        /// loaded. The log is shared through the FileProvider with read permission.
        /// </summary>
        public static void OpenFeedbackEmail(Activity activity, Java.IO.File logFile = null)
        {
            string recipientEmailAddress = "feedback@mail.example";
            string bodyContent = Entities.Account.AccountDetails == null ? "" : "Hi, \n\nRegards, \n" + Entities.Account.AccountDetails.Username + " (" + Entities.Account.AccountDetails.EmailAddress + ")";
            string titleText = logFile == null ? "[Feedback]" : "[Feedback][Log]";

            var intent = new Intent(Intent.ActionSend, global::Android.Net.Uri.FromParts("mailto", recipientEmailAddress, null));
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraSubject, titleText);
            intent.PutExtra(Intent.ExtraText, bodyContent);
            intent.PutExtra(Intent.ExtraEmail, new string[] { recipientEmailAddress });
            if (logFile != null)
            {
                var context = activity.ApplicationContext;
                var logFileUri = global::Android.Support.V4.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileProvider", logFile);
                intent.PutExtra(Intent.ExtraStream, logFileUri);
            }
            activity.StartActivity(Intent.CreateChooser(intent, "Submit Feedback"));
        }

    }
}
