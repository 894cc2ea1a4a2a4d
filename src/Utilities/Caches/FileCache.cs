/*
 * Keeps an in-memory map from file Id to File entities, including the Video, AudioFile, Archive
 * and Directory subtypes, and mirrors it into SQLite with one table per type. Restore runs first:
 * it drops tables whose stored schema version differs from the app's version name, loads every
 * row, adds a root directory with Id 0 when none exists, and links each entity into its cached
 * parent Directory. HasLoaded turns true only when all of that succeeds. Record, CleanUpDirectory,
 * Remove and RemoveAll then change the map and the parent listings together, writing to the
 * database inline or on thread-pool work items. Cached objects are updated in place where
 * possible, so directory listings keep pointing at them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Put.Io.Client.Android.Code.Classes.Entities;
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    internal class FileCache
    {
        /// <summary>
        /// Created lazily by GetInstance; the constructor is private, so GetInstance is the only
        /// way to obtain a cache.
        /// </summary>
        private static FileCache _instance;
        /// <summary>
        /// Keyed by file Id, and the entry with key 0 is the root directory. Directory entries also
        /// hold their children, so the same objects are reachable both here and through parent
        /// listings.
        /// </summary>
        private readonly ConcurrentDictionary<long, File> _protectedFileCache;

        /// <summary>
        /// Set by Restore only after a complete load, and cleared by RemoveAll.
        /// </summary>
        public bool HasLoaded { get; internal set; }

        private FileCache()
        {
            this._protectedFileCache = new ConcurrentDictionary<long, File>();
        }

        /// <summary>
        /// Clears the map first, then refills it from the database, so lookups made before it
        /// finishes see partial data. Any exception ends the load silently, leaving HasLoaded false
        /// and the map partly filled; the connection is still released afterwards.
        /// </summary>
        public void Restore()
        {
            ConnectionWrapper connectionWrapper = null;

            try
            {
                this._protectedFileCache.Clear();

                connectionWrapper = DatabaseConnectionManager.GetConnection();
                var connection = connectionWrapper.Connection;
                var packageInfo = Utilities.GetApplicationPackageInformation();

                // Each table keeps its own stored version name. A missing preference, as on first
                // run, also differs from the current version and so drops that table below.
                var fileSchemaVersion = Utilities.GetStringFromPreferences("database_schema.file.version_name")?.Trim();
                var videoSchemaVersion = Utilities.GetStringFromPreferences("database_schema.video.version_name")?.Trim();
                var audioFileSchemaVersion = Utilities.GetStringFromPreferences("database_schema.audio_file.version_name")?.Trim();
                var archiveSchemaVersion = Utilities.GetStringFromPreferences("database_schema.archive.version_name")?.Trim();
                var directorySchemaVersion = Utilities.GetStringFromPreferences("database_schema.directory.version_name")?.Trim();

                //Drop derivative types of file all together. Will reclaim disk space and enforce a 'new' schema all together.
                if (fileSchemaVersion != packageInfo.VersionName)
                {
                    connection.DropTable<File>();
                }

                if (videoSchemaVersion != packageInfo.VersionName)
                {
                    connection.DropTable<Video>();
                }

                if (audioFileSchemaVersion != packageInfo.VersionName)
                {
                    connection.DropTable<AudioFile>();
                }

                if (archiveSchemaVersion != packageInfo.VersionName)
                {
                    connection.DropTable<Archive>();
                }

                if (directorySchemaVersion != packageInfo.VersionName)
                {
                    connection.DropTable<Directory>();
                }

                // Recreates the tables dropped above; tables that were kept keep their rows.
                connection.CreateTable<File>();
                connection.CreateTable<Video>();
                connection.CreateTable<AudioFile>();
                connection.CreateTable<Archive>();
                connection.CreateTable<Directory>();


                // Written only after the tables exist, so the next start with the same version
                // name keeps the data.
                Utilities.SetStringInPreferences("database_schema.file.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database_schema.video.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database_schema.audio_file.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database_schema.archive.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database_schema.directory.version_name", packageInfo.VersionName);

                this.CleanupMediaDetailsRelated(packageInfo, connection);

                // Adds the column to Directory tables made before it existed. When the column is
                // already there the statement fails and the error is ignored.
                try
                {
                    connection.Execute("ALTER TABLE Directory ADD COLUMN \"HasLoadedChildren\" INTEGER");
                }
                catch
                {
                }

                List<Directory> directories = connection.Query<Directory>("SELECT * FROM Directory");
                List<File> filesSaved = connection.Query<File>("SELECT * FROM File");
                List<Archive> archives = connection.Query<Archive>("SELECT * FROM Archive");
                List<Video> videoFiles = connection.Query<Video>("SELECT * FROM Video");
                List<AudioFile> audioFiles = connection.Query<AudioFile>("SELECT * FROM AudioFile");

                // Every loaded entity ends up in filesSaved, so the pass below visits all of them,
                // including those that lost the map slot to an earlier entry with the same Id.
                foreach (File file in filesSaved)
                {
                    this.AddFile(file);
                }

                // Directories pass shouldUpdate, so a File row already cached under the same Id
                // takes on the directory's data. The other subtypes leave an existing entry as it
                // is.
                foreach (Directory directory in directories)
                {
                    this.AddFile(directory, true);
                    filesSaved.Add(directory);
                }

                foreach (Archive archive in archives)
                {
                    this.AddFile(archive);
                    filesSaved.Add(archive);
                }

                foreach (Video video in videoFiles)
                {
                    this.AddFile(video);
                    filesSaved.Add(video);
                }

                foreach (AudioFile audioFile in audioFiles)
                {
                    this.AddFile(audioFile);
                    filesSaved.Add(audioFile);
                }

                //Handle the root directory case
                if (!this._protectedFileCache.ContainsKey(0))
                {
                    var rootDirectory = new Directory(0) { FileName = "Your Files" };
                    this._protectedFileCache.AddOrUpdate(0, rootDirectory, (key, oldValue) => rootDirectory);

                    filesSaved.Add(rootDirectory);
                }

                // Runs after the map is complete, so parent lookups can find any loaded Directory.
                for (int i = 0; i < filesSaved.Count; i++)
                {
                    var currentFile = filesSaved[i];

                    File alternativeFile = null;
                    // Repairs entities whose TypeOfFile disagrees with their class. For example, a
                    // plain File with TypeOfFile Video becomes a new Video carrying the same data
                    // and replaces the map entry, so later lookups return the subtype.
                    if (currentFile.TypeOfFile == FileType.Video && !(currentFile is Video))
                    {
                        alternativeFile = new Video();
                    }
                    else if (currentFile.TypeOfFile == FileType.Audio && !(currentFile is AudioFile))
                    {
                        alternativeFile = new AudioFile();
                    }
                    else if (currentFile.TypeOfFile == FileType.Archive && !(currentFile is Archive))
                    {
                        alternativeFile = new Archive();
                    }
                    else if (currentFile.TypeOfFile == FileType.Folder && !(currentFile is Directory))
                    {
                        alternativeFile = new Directory();
                    }

                    if (alternativeFile != null)
                    {
                        alternativeFile.Update(currentFile);
                        currentFile = alternativeFile;
                        // An entity without an Id is stored under int.MaxValue here.
                        this._protectedFileCache[currentFile.Id.GetValueOrDefault(int.MaxValue)] = alternativeFile;
                    }

                    // A null FileSize is formatted as 0.
                    currentFile.HumanReadableFileSize = Utilities.ToHumanReadableSize(currentFile.FileSize.GetValueOrDefault(), true);

                    File parentCandidate;
                    // A null ParentId looks up long.MaxValue, so such entities, like the root, are
                    // normally attached to no parent. The as-cast skips parents that are not a
                    // Directory.
                    if (this._protectedFileCache.TryGetValue(currentFile.ParentId.GetValueOrDefault(long.MaxValue), out parentCandidate))
                    {
                        (parentCandidate as Directory)?.AttachFile(currentFile);
                    }
                }

                this.HasLoaded = true;
            }
            catch (Exception)
            {
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }
        }

        /// <summary>
        /// Applies the same version check to the media tables, using their own preference keys. It
        /// sets RequiresInitialMediaScan when dropping the tables discarded stored media-file
        /// links. Errors are swallowed, so a failure part-way skips the remaining drops, creates
        /// and preference writes.
        /// </summary>
        private void CleanupMediaDetailsRelated(global::Android.Content.PM.PackageInfo packageInfo, SQLiteConnection connection)
        {
            try
            {
                var mediaDetailsSchemaVersion = Utilities.GetStringFromPreferences("database_schema.media_details.version_name")?.Trim();
                var filesInMediaDetailsVersion = Utilities.GetStringFromPreferences("database.schema.file_ids_in_media_details.version_name")?.Trim();
                var fileNameToMediaDetailsVersion = Utilities.GetStringFromPreferences("database.schema.file_name_to_media_details.version_name")?.Trim();
                var recentMediaItemsVersion = Utilities.GetStringFromPreferences("database.schema.recent_media_items.version_name")?.Trim();
                // Records whether existing media data was thrown away.
                var dropped = false;

                if (recentMediaItemsVersion != packageInfo.VersionName)
                {
                    connection.DropTable<RecentlyPlayedMedia>();
                }

                if (fileNameToMediaDetailsVersion != packageInfo.VersionName)
                {
                    connection.DropTable<FileNameToMediaDetailsRecords>();
                }

                if (filesInMediaDetailsVersion != packageInfo.VersionName)
                {
                    // Counted before the drop; a table that does not exist yet counts as empty.
                    dropped = connection.GetTableInfo("MediaFilesWithinMediaDetailsRecord").Count > 0 && connection.ExecuteScalar<int>("SELECT COUNT(*) FROM MediaFilesWithinMediaDetailsRecord") > 0;
                    connection.DropTable<MediaFilesWithinMediaDetailsRecord>();
                }

                // If this table is dropped too, the scan flag also needs MediaDetails to have
                // rows: for example, 5 link rows with 0 MediaDetails rows give false. When only
                // MediaDetails is dropped, dropped stays false.
                if (mediaDetailsSchemaVersion != packageInfo.VersionName)
                {
                    dropped = dropped && connection.ExecuteScalar<int>("SELECT COUNT(*) FROM MediaDetails") > 0;
                    connection.DropTable<MediaDetails>();
                }

                connection.CreateTable<RecentlyPlayedMedia>();
                connection.CreateTable<FileNameToMediaDetailsRecords>();
                connection.CreateTable<MediaFilesWithinMediaDetailsRecord>();
                connection.CreateTable<MediaDetails>();

                Utilities.SetStringInPreferences("database.schema.recent_media_items.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database_schema.media_details.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database.schema.file_ids_in_media_details.version_name", packageInfo.VersionName);
                Utilities.SetStringInPreferences("database.schema.file_name_to_media_details.version_name", packageInfo.VersionName);

                if (dropped)
                {
                    ApplicationSettings.GetInstance().RequiresInitialMediaScan = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Merges fileEntity into the map, links it to its cached parent Directory and, unless
        /// doNotRecord is set, writes it to the table for its runtime type. Returns the argument,
        /// not the cached instance. Null input returns null with no effect.
        /// </summary>
        public File Record(File fileEntity, bool doNotRecord = false, ConnectionWrapper connectionWrapper = null)
        {
            if (fileEntity == null)
            {
                return null;
            }

            File cachedFile;
            // A null Id maps to key 0, the root's key.
            var fileId = fileEntity.Id.GetValueOrDefault();
            if (this._protectedFileCache.TryGetValue(fileId, out cachedFile))
            {
                // Same class: the data is copied into the cached object, so references held
                // elsewhere stay valid. Different class, such as a cached File and an incoming
                // Video: the new object takes the slot.
                if (cachedFile.GetType() == fileEntity.GetType())
                {
                    this._protectedFileCache[fileId].Update(fileEntity);
                }
                else
                {
                    this._protectedFileCache[fileId] = fileEntity;
                }
            }
            else
            {
                this._protectedFileCache.AddOrUpdate(fileId, fileEntity, (key, oldValue) => fileEntity);
            }

            try
            {
                if (fileEntity.ParentId != null)
                {
                    File cachedParentDir;
                    if (this._protectedFileCache.TryGetValue(fileEntity.ParentId.GetValueOrDefault(long.MaxValue), out cachedParentDir))
                    {
                        Directory parentDir = cachedParentDir as Directory;
                        // Checks by Id, so recording the same file twice does not list it twice in
                        // the parent.
                        if (parentDir != null && !parentDir.GetFilesUnderDirectory().Any(i => i.Id == fileEntity.Id))
                        {
                            parentDir.AddFile(fileEntity);
                        }
                    }
                }
            }
            catch
            {
            }

            // A caller-supplied connection stays owned by the caller and is not released here; a
            // connection acquired here is released below.
            var preProvidedConnectionWrapper = connectionWrapper != null;
            try
            {
                if (!doNotRecord)
                {
                    connectionWrapper = (preProvidedConnectionWrapper ? connectionWrapper : DatabaseConnectionManager.GetConnection());
                    // Passing the runtime type routes the row to the subtype table, for example
                    // Video rather than File.
                    connectionWrapper.Connection.InsertOrReplace(fileEntity, fileEntity.GetType());
                }
            }
            catch
            {
            }

            if (!preProvidedConnectionWrapper)
            {
                connectionWrapper?.Release();
            }
            return fileEntity;
        }

        /// <summary>
        /// Returns at once; the inserts run later on a pool thread with their own connection. An
        /// exception stops the remaining inserts and is ignored. The map and directory listings are
        /// not changed.
        /// </summary>
        public void RecordOnDatabase(Directory parentDir, File[] filesAvailable)
        {
            ThreadPool.QueueUserWorkItem(delegate (object objFiles)
            {
                var files = ((File[])objFiles);

                ConnectionWrapper connectionWrapper = null;
                try
                {
                    connectionWrapper = DatabaseConnectionManager.GetConnection();
                    foreach (var file in files)
                    {
                        connectionWrapper.Connection.InsertOrReplace(file, file.GetType());
                    }
                }
                catch
                {
                }

                connectionWrapper?.Release();
            }, filesAvailable);
        }

        /// <summary>
        /// Reconciles parentDir's listing with filesAvailable by Id, modifying the caller's list in
        /// place. Cached objects are refreshed and swapped into the list, stale children leave the
        /// map and the listing, new ones are appended, and the database is updated on a pool
        /// thread. Example: listing {1,2,3} and filesAvailable {2,3,4} remove 1, update 2 and 3,
        /// and add 4.
        /// </summary>
        public void CleanUpDirectory(Directory parentDir, List<File> filesAvailable)
        {
            // Both differences are computed from the listing and list as they stand on entry,
            // before the loop below replaces list items.
            var filesWithinDirectoryToRemove = parentDir.GetFilesUnderDirectory().Where(i => !filesAvailable.Any(ii => ii.Id == i.Id)).ToList();
            var filesMissing = filesAvailable.Where(i => !parentDir.GetFilesUnderDirectory().Any(ii => ii.Id == i.Id)).ToList();


            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                for (int i = 0; i < filesAvailable.Count; i++)
                {
                    File storedFile = null;
                    var fileToUpdate = filesAvailable[i];
                    var fileId = fileToUpdate.Id.GetValueOrDefault(long.MaxValue);
                    if (this._protectedFileCache.TryGetValue(fileId, out storedFile))
                    {
                        storedFile.Update(fileToUpdate);
                        // The incoming copy is disposed once its data has moved into the cached
                        // object, which then takes its slot in the list.
                        fileToUpdate.Dispose();

                        filesAvailable[i] = storedFile;
                    }
                    else this._protectedFileCache.AddOrUpdate(fileId, fileToUpdate, (key, oldValue) => fileToUpdate);
                }
            }
            catch
            {
            }
            connectionWrapper?.Release();

            for (int i = 0; i < filesWithinDirectoryToRemove.Count; i++)
            {
                var fileInQuestion = filesWithinDirectoryToRemove[i];
                File removalFile;
                // Removes the entry from the map by Id, and from the listing by the object taken
                // from that listing.
                this._protectedFileCache.Remove(fileInQuestion.Id.GetValueOrDefault(long.MaxValue), out removalFile);
                parentDir.GetFilesUnderDirectory().Remove(fileInQuestion);
            }

            foreach (var missingEntryInParentDirectory in filesMissing)
            {
                // The listing's slot holds the cached instance where there was one.
                parentDir.GetFilesUnderDirectory().Add(filesAvailable.First(i => i.Id == missingEntryInParentDirectory.Id));
            }

            GC.Collect();

            // Receives the directory, the reconciled list and the stale children in one object
            // array, unpacked in the same order.
            ThreadPool.QueueUserWorkItem(delegate (Object objData)
            {
                var data = (object[])objData;
                var directoryToClean = (Directory)data[0];
                var filesWithinDirectory = (List<File>)data[1];
                var filesNoLongerInDirectory = (List<File>)data[2];

                ConnectionWrapper safeConnectionWrapper = null;
                try
                {
                    safeConnectionWrapper = DatabaseConnectionManager.GetConnection();
                    for (int i = 0; i < filesNoLongerInDirectory.Count; i++)
                    {
                        var fileToRemove = filesNoLongerInDirectory[i] as File;
                        // Subtypes are tested before the final File branch, since a Video is also
                        // a File. Each row is deleted from its own table, and only while its
                        // ParentId still names this directory.
                        if (fileToRemove is Entities.Video)
                        {
                            safeConnectionWrapper.Connection.Execute("DELETE FROM Video WHERE ParentId=? AND Id=?", directoryToClean.Id, fileToRemove.Id);
                        }
                        else if (fileToRemove is Entities.AudioFile)
                        {
                            safeConnectionWrapper.Connection.Execute("DELETE FROM AudioFile WHERE ParentId=? AND Id=?", directoryToClean.Id, fileToRemove.Id);
                        }
                        else if (fileToRemove is Entities.Archive)
                        {
                            safeConnectionWrapper.Connection.Execute("DELETE FROM Archive WHERE ParentId=? AND Id=?", directoryToClean.Id, fileToRemove.Id);
                        }
                        else if (fileToRemove is Directory)
                        {
                            safeConnectionWrapper.Connection.Execute("DELETE FROM Directory WHERE ParentId=? AND Id=?", directoryToClean.Id, fileToRemove.Id);
                        }
                        else if (fileToRemove != null)
                        {
                            safeConnectionWrapper.Connection.Execute("DELETE FROM File WHERE ParentId=? AND Id=?", directoryToClean.Id, fileToRemove.Id);
                        }
                    }

                    // Writes every current child, inserting new rows and overwriting existing
                    // ones.
                    foreach (var fileToAdd in filesWithinDirectory)
                    {
                        safeConnectionWrapper.Connection.InsertOrReplace(fileToAdd, fileToAdd.GetType());
                    }
                }
                catch
                {
                }

                safeConnectionWrapper?.Release();

            }, new Object[] { parentDir, filesAvailable, filesWithinDirectoryToRemove });
        }

        /// <summary>
        /// Returns the cached entity for fileId, or null when it is absent; never reads the
        /// database.
        /// </summary>
        public File Find(long fileId)
        {
            try
            {
                File fetchedFile;
                if (this._protectedFileCache.TryGetValue(fileId, out fetchedFile))
                {
                    return fetchedFile;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// An Id not in the map returns at once and leaves the database as it is. Otherwise the
        /// entity leaves the map, its cached parent Directory's listing and its table; database
        /// errors are ignored.
        /// </summary>
        public void Remove(long fileId)
        {
            File fetchedFile = null;
            if (!this._protectedFileCache.TryGetValue(fileId, out fetchedFile))
            {
                return;
            }

            File removedFile;
            this._protectedFileCache.Remove(fileId, out removedFile);
            if (fetchedFile.ParentId != null)
            {
                var parent = this.Find(fetchedFile.ParentId.GetValueOrDefault(long.MaxValue)) as Directory;
                parent?.RemoveFile(fetchedFile);
            }

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.Delete(fetchedFile);
            }
            catch (Exception)
            {
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }
        }

        /// <summary>
        /// Clears HasLoaded and the map, then empties the five tables but keeps them. The root
        /// entry is gone until Restore recreates it.
        /// </summary>
        public void RemoveAll()
        {
            this.HasLoaded = false;
            this._protectedFileCache.Clear();

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.DeleteAll<File>();
                connectionWrapper.Connection.DeleteAll<Video>();
                connectionWrapper.Connection.DeleteAll<AudioFile>();
                connectionWrapper.Connection.DeleteAll<Directory>();
                connectionWrapper.Connection.DeleteAll<Archive>();
            }
            catch (Exception)
            {
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }
        }

        /// <summary>
        /// Adds the file only when its Id is absent. With shouldUpdate, an existing entry takes on
        /// the file's data instead, so the first object stored under an Id is kept.
        /// </summary>
        private void AddFile(File file, bool shouldUpdate = false)
        {
            if (!this._protectedFileCache.ContainsKey(file.Id.GetValueOrDefault(long.MaxValue)))
            {
                this._protectedFileCache.AddOrUpdate(file.Id.GetValueOrDefault(), file, (key, oldValue) => file);
            }
            else
            {
                if (shouldUpdate)
                {
                    this._protectedFileCache[file.Id.GetValueOrDefault()].Update(file);
                }
            }
        }

        /// <summary>
        /// Created on the first call and reused afterwards.
        /// </summary>
        public static FileCache GetInstance()
        {
            return _instance ?? (_instance = new FileCache());
        }
    }
}
