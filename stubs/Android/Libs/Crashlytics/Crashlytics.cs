// Stands in for the Crashlytics and Fabric crash-reporting libraries (namespaces Fabric, Crashlytics).
using System.Collections.Generic;
using Android.Content;

namespace Fabric
{
    /// <summary>
    /// A library started through <see cref="Fabric.With"/>.
    /// </summary>
    public abstract class Kit : Java.Lang.Object
    {
    }

    /// <summary>
    /// Starts the crash-reporting kits.
    /// </summary>
    public class Fabric : Java.Lang.Object
    {
        private static readonly List<Kit> _startedKits = new List<Kit>();

        private Fabric()
        {
        }

        /// <summary>The kits started so far.</summary>
        internal static IReadOnlyList<Kit> Kits
        {
            get
            {
                lock (_startedKits)
                {
                    return _startedKits.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts <paramref name="kits"/> for the app of <paramref name="context"/>; nothing is sent anywhere.
        /// </summary>
        public static Fabric With(Context context, params Kit[] kits)
        {
            if (kits != null)
            {
                lock (_startedKits)
                {
                    _startedKits.AddRange(kits);
                }
            }

            return new Fabric();
        }
    }
}

namespace Crashlytics
{
    /// <summary>
    /// The crash-reporting kit; it keeps its log in memory and sends nothing anywhere.
    /// </summary>
    public class Crashlytics : global::Fabric.Kit
    {
        private static readonly List<string> _logLines = new List<string>();

        /// <summary>Creates the kit.</summary>
        public Crashlytics()
        {
        }

        /// <summary>Whether managed exceptions are routed to the kit.</summary>
        internal static bool HandlesManagedExceptions { get; private set; }

        /// <summary>The lines logged so far.</summary>
        internal static IReadOnlyList<string> Lines
        {
            get
            {
                lock (_logLines)
                {
                    return _logLines.ToArray();
                }
            }
        }

        /// <summary>
        /// Routes unhandled managed exceptions to the crash report.
        /// </summary>
        public static void HandleManagedExceptions()
        {
            HandlesManagedExceptions = true;
        }

        /// <summary>
        /// Adds a line to the log sent with the next crash report.
        /// </summary>
        public static void Log(string msg)
        {
            lock (_logLines)
            {
                _logLines.Add(msg);
            }
        }
    }
}
