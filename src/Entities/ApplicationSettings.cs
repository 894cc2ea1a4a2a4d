/*
 * Stores one row of user preferences per user-token hash in a local SQLite table through
 * sqlite-net, and keeps the loaded row in a static cache. GetInstance returns the cache, or loads
 * the row through GetSettingsFromDatabase, or builds and saves defaults when no row exists.
 * Loading first lets CreateTable add any columns the type has gained. It then probes each such
 * column with DoesFieldExist, fills NULL ones with the same defaults GetInstance uses, and saves
 * once. Update writes the whole object back with InsertOrReplace keyed on Username, and
 * GetInstance takes no lock around the cache.
 */
using Android.Runtime;
using SQLite;
using System;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    /// <summary>
    /// Register exposes the type to Java under this name; being a Java.Lang.Object subclass lets it
    /// cross the Android bindings.
    /// </summary>
    [Register("putio.client.android.code.classes.entities.ApplicationSettings")]
    public class ApplicationSettings : Java.Lang.Object
    {
        /// <summary>
        /// Members of the three enums are stored as their int positions in MediaScanFrequencyValue,
        /// SearchProviderType and ChromecastSkipDuration, so inserting or reordering members
        /// changes the meaning of rows already saved.
        /// </summary>
        public enum MediaScanFrequency
        {
            AutomaticEvery5Minutes,
            AutomaticEvery10Minutes,
            AutomaticEvery30Minutes,
            HybridAtStartupAndOnlyAfterTransferCompletes,
            HybridOnlyAfterTransferCompletes,
            CompletelyManual
        }

        public enum SkipDuration
        {
            Millisecond250,
            Millisecond500,
            Second1,
            Second5,
            Second10,
            Second30
        }

        public enum SearchEngineType
        {
            PutioSearchFunctionality,
            InAppSearchFunctionality
        }

        /// <summary>
        /// Null until the first load or default creation succeeds, and set back to null after a
        /// failed load.
        /// </summary>
        private static ApplicationSettings _instance;

        /// <summary>
        /// Holds the user token hash from GetInstance. As primary key it is what InsertOrReplace
        /// matches, so each hash has at most one row.
        /// </summary>
        [PrimaryKey]
        public string Username { get; set; }

        public string DownloadLocation { get; set; }

        public long UploadLocation { get; set; }

        public string UploadLocationName { get; set; }

        public bool ShowImdbRatingInformation { get; set; }

        public bool HasShownUnsupportedPlayerMessage { get; set; }

        public int ChromecastSettingsSubtitleForegroundColor { get; set; }

        public int ChromecastSettingsSubtitleBackgroundColor { get; set; }

        public double ChromecastSettingsSubtitleFontScale { get; set; }

        public bool EnableLogging { get; set; }

        public bool ChromecastSettingsAutomaticallyAdvanceToNextVideoFile { get; set; }

        public bool ChromecastSettingsAutomaticallyAdvanceToNextAudioFile { get; set; }

        public bool EnableMoviesAndTvShowsCategory { get; set; }

        public int MediaScanFrequencyValue { get; set; }

        public bool RememberCurrentPlace { get; set; }

        public bool RememberCurrentPlaceForAudioFiles { get; set; }

        public bool ShowExpandedControls { get; set; }

        public int SearchProviderType { get; set; }

        public bool UseTabletLayout { get; set; }

        public int ChromecastSkipDuration { get; set; }

        /// <summary>
        /// Derived from the stored index on every read; for example, ChromecastSkipDuration 3
        /// (Second5) gives 5000.
        /// </summary>
        public long ChromecastSkipDurationInMs => GetChromecastSkipDurationInMs(ChromecastSkipDuration);

        /// <summary>
        /// Maps a SkipDuration position to milliseconds. Any value outside 0 to 5, such as -1 or 6,
        /// falls back to 10000, the same as Second10, which is also the default for new rows.
        /// </summary>
        public static long GetChromecastSkipDurationInMs(int skipDurationIndex)
        {
            switch (skipDurationIndex)
            {
                case (int)SkipDuration.Millisecond250: return 250;
                case (int)SkipDuration.Millisecond500: return 500;
                case (int)SkipDuration.Second1: return 1000;
                case (int)SkipDuration.Second5: return 5000;
                case (int)SkipDuration.Second10: return 10000;
                case (int)SkipDuration.Second30: return 30000;
                default: return 10000;
            }
        }

        public bool RequiresInitialMediaScan { get; set; }

        /// <summary>
        /// sqlite-net's Query builds each row object through this parameterless constructor, so
        /// RequiresInitialMediaScan is false before any stored columns are applied.
        /// </summary>
        public ApplicationSettings()
        {
            RequiresInitialMediaScan = false;
        }

        public static ApplicationSettings GetInstance()
        {
            // The hash is recomputed on every call, but once _instance is set, it is returned
            // without being compared with this hash.
            string hashValue = Put.Io.Client.Android.Code.Classes.Utilities.Utilities.GetUserTokenHash(null);
            // A null result from the database, meaning the row is missing, falls through to
            // building fresh defaults. When the row can't be read, the defaults are used this
            // once and neither kept nor saved over it.
            var loadFailed = false;
            try
            {
                // Loads only while nothing is cached. The assignment leaves _instance null when
                // the row is missing, so the condition fails and control goes on to the defaults
                // below.
                if ((_instance ?? (_instance = GetSettingsFromDatabase(hashValue))) != null)
                {
                    return _instance;
                }
            }
            catch (Exception)
            {
                loadFailed = true;
            }

            // Defaults for a user with no row. The per-column defaults in GetSettingsFromDatabase
            // use the same values, so both places must change together. DownloadLocation is the
            // public Downloads directory, UploadLocation is 0 with the name "Your Files", and the
            // subtitle background is black at alpha 150 of 255.
            _instance = new ApplicationSettings()
            {
                Username = hashValue,
                DownloadLocation = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).AbsolutePath,
                UploadLocation = 0,
                UploadLocationName = "Your Files",
                ShowImdbRatingInformation = true,
                HasShownUnsupportedPlayerMessage = false,
                ChromecastSettingsSubtitleForegroundColor = global::Android.Graphics.Color.White.ToArgb(),
                ChromecastSettingsSubtitleBackgroundColor = (int)global::Android.Graphics.Color.Argb(150, 0, 0, 0),
                ChromecastSettingsSubtitleFontScale = 1.0,
                EnableLogging = false,
                ChromecastSettingsAutomaticallyAdvanceToNextAudioFile = false,
                ChromecastSettingsAutomaticallyAdvanceToNextVideoFile = false,
                EnableMoviesAndTvShowsCategory = false,
                MediaScanFrequencyValue = (int)MediaScanFrequency.AutomaticEvery10Minutes,
                RememberCurrentPlace = true,
                RememberCurrentPlaceForAudioFiles = false,
                ShowExpandedControls = true,
                SearchProviderType = (int)SearchEngineType.PutioSearchFunctionality,
                UseTabletLayout = false,
                ChromecastSkipDuration = (int)SkipDuration.Second10
            };

            if (loadFailed)
            {
                var defaults = _instance;
                _instance = null;
                return defaults;
            }

            // Saves the new defaults so later calls and later process starts find the row. Update
            // swallows its own errors, so a failed save still returns these defaults and keeps
            // them cached.
            _instance.Update();

            return _instance;
        }

        /// <summary>
        /// Loads one user's row and fills in defaults for columns that are NULL, meaning they were
        /// added by a later schema after the row was written. The changed row is saved once at the
        /// end. Returns null when there is no row; errors are passed on to the caller.
        /// </summary>
        private static ApplicationSettings GetSettingsFromDatabase(string username)
        {
            ConnectionWrapper connectionWrapper = null;
            ApplicationSettings preference = null;

            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                SQLiteConnection connection = connectionWrapper.Connection;

                // Runs before the probes. sqlite-net creates the table if it is absent and adds
                // columns for new properties, which is why a column missing from an older row
                // reads as NULL instead of making the probe query fail.
                connection.CreateTable<ApplicationSettings>();

                // Each probe is a separate query against the same user's row, and false means the
                // stored value is NULL. When the user has no row, the probes still run, but their
                // results go unused.
                bool hasShowImdbRatingInformationField = DoesFieldExist(connection, "ShowImdbRatingInformation", username);
                bool hasHasShownUnsupportedPlayerMessageField = DoesFieldExist(connection, "HasShownUnsupportedPlayerMessage", username);
                bool hasChromecastSettingsSubtitleForegroundColorField = DoesFieldExist(connection, "ChromecastSettingsSubtitleForegroundColor", username);
                bool hasChromecastSettingsSubtitleBackgroundColorField = DoesFieldExist(connection, "ChromecastSettingsSubtitleBackgroundColor", username);
                bool hasChromecastSettingsSubtitleFontScaleField = DoesFieldExist(connection, "ChromecastSettingsSubtitleFontScale", username);
                bool hasEnableLoggingField = DoesFieldExist(connection, "EnableLogging", username);
                bool hasChromecastSettingsAutomaticallyAdvanceToNextVideoFile = DoesFieldExist(connection, "ChromecastSettingsAutomaticallyAdvanceToNextVideoFile", username);
                bool hasChromecastSettingsAutomaticallyAdvanceToNextAudioFile = DoesFieldExist(connection, "ChromecastSettingsAutomaticallyAdvanceToNextAudioFile", username);
                bool hasEnableMoviesAndTvShowsCategoryField = DoesFieldExist(connection, "EnableMoviesAndTvShowsCategory", username);
                bool hasMediaScanFrequencyValueField = DoesFieldExist(connection, "MediaScanFrequencyValue", username);
                bool hasRememberCurrentPlaceField = DoesFieldExist(connection, "RememberCurrentPlace", username);
                bool hasRememberCurrentPlaceForAudioFilesField = DoesFieldExist(connection, "RememberCurrentPlaceForAudioFiles", username);
                bool hasShowExpandedControlsField = DoesFieldExist(connection, "ShowExpandedControls", username);
                bool hasSearchProviderTypeField = DoesFieldExist(connection, "SearchProviderType", username);
                bool hasUseTabletLayoutField = DoesFieldExist(connection, "UseTabletLayout", username);
                bool hasChromecastSkipDurationField = DoesFieldExist(connection, "ChromecastSkipDuration", username);

                // Username is bound as a parameter, and the key is unique, so at most one row
                // comes back; FirstOrDefault yields null when there is none.
                var table = connection.Query<ApplicationSettings>("SELECT * FROM ApplicationSettings WHERE Username=?", username);
                preference = table.FirstOrDefault();

                bool requiresApplicationSettingsUpdate = false;

                // Each block below restores the default for one NULL column. For example, for a
                // row saved before ChromecastSkipDuration existed, the probe gives false, the
                // value becomes Second10 (10000 ms) and the row is marked for saving.
                if (preference != null)
                {
                    if (!hasShowImdbRatingInformationField)
                    {
                        preference.ShowImdbRatingInformation = true;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasHasShownUnsupportedPlayerMessageField)
                    {
                        preference.HasShownUnsupportedPlayerMessage = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasChromecastSettingsSubtitleForegroundColorField)
                    {
                        preference.ChromecastSettingsSubtitleForegroundColor = global::Android.Graphics.Color.White.ToArgb();
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasChromecastSettingsSubtitleBackgroundColorField)
                    {
                        preference.ChromecastSettingsSubtitleBackgroundColor = (int)global::Android.Graphics.Color.Argb(150, 0, 0, 0);
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasChromecastSettingsSubtitleFontScaleField)
                    {
                        preference.ChromecastSettingsSubtitleFontScale = 1.0;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasEnableLoggingField)
                    {
                        preference.EnableLogging = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasChromecastSettingsAutomaticallyAdvanceToNextAudioFile)
                    {
                        preference.ChromecastSettingsAutomaticallyAdvanceToNextAudioFile = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasChromecastSettingsAutomaticallyAdvanceToNextVideoFile)
                    {
                        preference.ChromecastSettingsAutomaticallyAdvanceToNextVideoFile = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasEnableMoviesAndTvShowsCategoryField)
                    {
                        preference.EnableMoviesAndTvShowsCategory = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasMediaScanFrequencyValueField)
                    {
                        preference.MediaScanFrequencyValue = (int)MediaScanFrequency.AutomaticEvery10Minutes;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasRememberCurrentPlaceField)
                    {
                        preference.RememberCurrentPlace = true;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasRememberCurrentPlaceForAudioFilesField)
                    {
                        preference.RememberCurrentPlaceForAudioFiles = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasShowExpandedControlsField)
                    {
                        preference.ShowExpandedControls = true;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasSearchProviderTypeField)
                    {
                        preference.SearchProviderType = (int)SearchEngineType.PutioSearchFunctionality;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasUseTabletLayoutField)
                    {
                        preference.UseTabletLayout = false;
                        requiresApplicationSettingsUpdate = true;
                    }

                    if (!hasChromecastSkipDurationField)
                    {
                        preference.ChromecastSkipDuration = (int)SkipDuration.Second10;
                        requiresApplicationSettingsUpdate = true;
                    }

                    // One save covers every restored column. Update opens its own connection
                    // through DatabaseConnectionManager while this one is still held.
                    if (requiresApplicationSettingsUpdate)
                    {
                        preference.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                // Releases the connection before rethrowing so a failed load does not keep it;
                // GetInstance catches the rethrown exception.
                connectionWrapper?.Release();
                throw;
            }

            // Releases the wrapper after a successful load.
            connectionWrapper?.Release();
            return preference;
        }

        /// <summary>
        /// Writes every property of this object as one row, creating or migrating the table first
        /// so that a first save on a fresh database works. Errors are swallowed, so callers get no
        /// signal of a failed save, and the connection is released either way.
        /// </summary>
        public void Update()
        {
            ConnectionWrapper connectionWrapper = null;

            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                SQLiteConnection connection = connectionWrapper.Connection;

                connection.CreateTable<ApplicationSettings>();

                connection.InsertOrReplace(this);
            }
            catch (Exception ex)
            {
            }

            connectionWrapper?.Release();
        }

        private static bool DoesFieldExist(SQLiteConnection connection, string fieldName, string username)
        {
            // The column name is concatenated into the SQL because a column cannot be a bound
            // parameter, so fieldName must be a known property name, as in every call above. The
            // username is bound.
            var fieldExistsQueryCommand = connection.CreateCommand("SELECT CASE WHEN " + fieldName + " IS NOT NULL THEN 1 ELSE 0 END FROM ApplicationSettings WHERE Username=?", username);

            // True only for 1, meaning the user's row holds a non-NULL value in that column.
            int fieldExists = fieldExistsQueryCommand.ExecuteScalar<int>();
            return fieldExists == 1;
        }
    }
}
