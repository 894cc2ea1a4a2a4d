/*
 * Opens SQLite connections to one database file in the app's personal folder, created if missing,
 * with full mutex and shared cache. GetConnection builds a new wrapper on every call, marks it as
 * taken and keeps the latest one in a static field.
 */
using System;
using System.IO;
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public class ConnectionWrapper
    {
        public readonly SQLiteConnection Connection;

        public bool IsAvailable { get; internal set; }

        public ConnectionWrapper(string databaseFilePath)
        {
            // The final true argument makes sqlite-net store DateTime values as ticks.
            Connection = new SQLiteConnection(databaseFilePath,
                SQLiteOpenFlags.FullMutex |
                SQLiteOpenFlags.SharedCache |
                SQLiteOpenFlags.ReadWrite |
                SQLiteOpenFlags.Create,
                true);

            IsAvailable = true;
        }

        public ConnectionWrapper Grab()
        {
            IsAvailable = false;
            return this;
        }

        /// <summary>
        /// Any error while closing is swallowed.
        /// </summary>
        public void Release()
        {
            try
            {
                Connection.Close();
            }
            catch
            {
                // ignored
            }
        }
    }

    public class DatabaseConnectionManager
    {
        public static readonly string DatabaseFileLocation = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
            "applicationdb.sqlite");

        private static ConnectionWrapper _connectionInstance;

        public static ConnectionWrapper GetConnection()
        {
            var conn = new ConnectionWrapper(DatabaseFileLocation).Grab();
            _connectionInstance = conn;
            return conn;
        }
    }
}
