/*
 * Models a remote folder as a File that holds its loaded children in a lock-guarded list and keeps
 * its own size in step as entries are added or removed. Listing, folder creation, moves, deletes
 * and uploads run on the thread pool. Each of those first stamps the caller's IRequestIdContainer
 * with a fresh request id and then reports the outcome through static events that carry the same
 * id. Synchronous variants fetch one folder, or walk the whole account in cursor-driven pages.
 * Parsed entries go through RemoteEntityFactory inside a database transaction, and FileCache is
 * updated after listings, moves and deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Java.IO;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    /// <summary>
    /// Exposes the type to the Android runtime under the given Java name. Instances act both as the
    /// remote folder's metadata, through the File base, and as the local container of its children.
    /// </summary>
    [global::Android.Runtime.Register("putio.client.android.code.classes.entities.Directory")]
    public class Directory : File
    {
        /// <summary>
        /// Stays null or false until a list fetch succeeds, and HasAnything treats null as false.
        /// Both Update overloads keep this value across base updates, so a metadata refresh does
        /// not reset it.
        /// </summary>
        public bool? HasLoadedChildren { get; set; }

        /// <summary>
        /// Holds the child entries. Changes made through the Add and Remove methods happen under
        /// _lock together with the FileSize update.
        /// </summary>
        private readonly List<File> _listOfFiles;
        /// <summary>
        /// Guards _listOfFiles together with the FileSize and HumanReadableFileSize recalculation
        /// that follows every add or remove.
        /// </summary>
        private readonly object _lock = new object();

        #region "Events"

        /// <summary>
        /// These events are static, so one subscriber hears every directory; handlers match calls
        /// by sender and request id.
        /// </summary>
        public static event FileListReceivedEventHandler OnFileListReceived;

        public static event DirectoryCreatedEventHandler OnDirectoryCreated;

        public static event FileUploadStatusChanged OnFileUploadStatusChanged;

        public static event FileUploadedEventHandler OnFileUploaded;

        public static event TransferUploadedEventHandler OnTransferUploaded;

        public static event FileMovedEventHandler OnFileMoved;

        public static event FilesMovedInEventHandler OnFilesMovedIn;

        public static event FilesMovedOutEventHandler OnFilesMovedOut;

        public static event FilesDeletedEventHandler OnFilesDeleted;

        #endregion "Events"

        #region "Constructors"

        /// <summary>
        /// Update(JObject) uses this constructor to build a scratch instance for deserializing
        /// into.
        /// </summary>
        public Directory()
        {
            _listOfFiles = new List<File>();
        }

        public Directory(JObject jsonObject) : base(jsonObject)
        {
            _listOfFiles = new List<File>();

            // The shared root gets a fixed display name in place of whatever name the server sent;
            // Update(JObject) applies it again after each refresh.
            if (TypeOfFolder == FolderType.SharedRoot)
                FileName = "Your friends' files";
        }

        public Directory(long id) : base(id)
        {
            _listOfFiles = new List<File>();
        }

        #endregion "Constructors"

        public override bool Update(File fileDetails)
        {
            // base.Update may overwrite HasLoadedChildren, so the value is saved here and restored
            // after the call. A folder that had loaded its children therefore stays loaded after a
            // plain metadata update.
            var previousHasLoadedChildren = HasLoadedChildren;

            var result = base.Update(fileDetails);

            HasLoadedChildren = previousHasLoadedChildren;

            return result;
        }

        public override bool Update(JObject jsonObject)
        {
            // The JSON is deserialized into a throwaway Directory and merged through the File
            // overload above, so both update paths share the same field-copying rules.
            var directory = new Directory();
            directory.Deserialize(jsonObject);

            var previousHasLoadedChildren = HasLoadedChildren;

            var result = Update(directory);

            // The merge brings in the server's name, so the shared-root display name is set again
            // afterwards.
            if (TypeOfFolder == FolderType.SharedRoot)
                FileName = "Your friends' files";

            HasLoadedChildren = previousHasLoadedChildren;

            return result;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. The lock covers only the read of the
        /// field, so later AddFile or RemoveFile calls show through the returned reference.
        /// </summary>
        public List<File> GetFilesUnderDirectory()
        {
            lock (_lock)
            {
                return _listOfFiles;
            }
        }

        /// <summary>
        /// Appends without a duplicate check and without changing FileSize, unlike AddFile and
        /// AddFiles.
        /// </summary>
        public void AttachFile(File file)
        {
            lock (_lock)
                _listOfFiles.Add(file);
        }

        /// <summary>
        /// Clears each incoming file's IsSelected and skips entries the list already contains,
        /// compared with List.Contains and therefore File's equality. The size still grows by every
        /// file passed in. Example: FileSize 100 plus files of 30 and 20 gives 150, shown through
        /// ToHumanReadableSize. A null FileSize stays null, because nullable addition yields null.
        /// </summary>
        public void AddFiles(List<File> files)
        {
            lock (_lock)
            {
                foreach (var file in files)
                {
                    file.IsSelected = false;

                    if (!_listOfFiles.Contains(file))
                        _listOfFiles.Add(file);
                }

                FileSize = FileSize + files.Sum(i => i.FileSize);
                HumanReadableFileSize = FileSize.GetValueOrDefault().ToHumanReadableSize(true);
            }
        }

        /// <summary>
        /// Single-file form of AddFiles. The size is added even when the file was already present,
        /// and IsSelected is left unchanged.
        /// </summary>
        public void AddFile(File file)
        {
            lock (_lock)
            {
                if (!_listOfFiles.Contains(file))
                    _listOfFiles.Add(file);

                FileSize = FileSize + file.FileSize;
                HumanReadableFileSize = FileSize.GetValueOrDefault().ToHumanReadableSize(true);
            }
        }

        /// <summary>
        /// Mirror of AddFiles. Each file is deselected and removed if present, then the sum of all
        /// passed sizes is subtracted. Example: 150 minus files of 30 and 20 gives 100.
        /// </summary>
        public void RemoveFiles(List<File> files)
        {
            lock (_lock)
            {
                foreach (var file in files)
                {
                    file.IsSelected = false;

                    if (_listOfFiles.Contains(file))
                        _listOfFiles.Remove(file);
                }

                FileSize = FileSize - files.Sum(i => i.FileSize);
                HumanReadableFileSize = FileSize.GetValueOrDefault().ToHumanReadableSize(true);
            }
        }

        /// <summary>
        /// Single-file form of RemoveFiles. The size is subtracted whether or not the file was in
        /// the list.
        /// </summary>
        public void RemoveFile(File file)
        {
            lock (_lock)
            {
                if (_listOfFiles.Contains(file))
                    _listOfFiles.Remove(file);

                FileSize = FileSize - file.FileSize;
                HumanReadableFileSize = FileSize.GetValueOrDefault().ToHumanReadableSize(true);
            }
        }

        /// <summary>
        /// True only when children were loaded, at least one child is present and ContentType is
        /// set. An empty folder that has been loaded returns false, so the list methods fetch it
        /// from the server again.
        /// </summary>
        public bool HasAnything()
        {
            lock (_lock)
            {
                return HasLoadedChildren.GetValueOrDefault() && _listOfFiles.Any() && ContentType != null;
            }
        }

        /// <summary>
        /// With a null container the method returns without raising any event. Otherwise the new
        /// request id goes into the container before any work starts, so the caller can match the
        /// OnFileListReceived call that follows.
        /// </summary>
        public void GetFileList(IRequestIdContainer requestIdContainer, bool forceReload = false)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(GetType());

            // Cache hit: the event is raised synchronously on the calling thread with a copy of
            // the list, and no network request is made.
            if (HasAnything() && !forceReload)
            {
                OnFileListReceived?.Invoke(this, _listOfFiles.ToList(), RemoteActionStatus.Success, requestId);
                return;
            }

            // The request id is passed as the work item's state and unboxed as rId, so every event
            // from this job carries the same id.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());

                    var url = $"https://api.put.io/v2/files/list?parent_id={Id}&oauth_token=" + Utilities.Utilities.GetUserToken(null);
                    var apiResult = url.DoGet();

                    if (!apiResult.ActionStatus)
                    {
                        Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());

                        // When the HTTP call itself fails, the event carries a null list and the
                        // status derived from the connection object.
                        OnFileListReceived?.Invoke(this, null, apiResult.ConnectionObject.GetActionStatus(false), (long)rId);
                        return;
                    }

                    var jObject = JObject.Parse(apiResult.DataRead);
                    // The server's "status" text is compared case-insensitively after trimming. A
                    // value other than "ok" does not stop processing; it only changes the status
                    // reported in the event.
                    var success = jObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                    var filesToWorkOn = jObject.GetValue("files").ToArray();

                    var connection = DatabaseConnectionManager.GetConnection();

                    List<File> files = null;
                    // Every child is parsed inside one database transaction, with the connection
                    // handed to ParseFileEntity for its database work.
                    connection.Connection.RunInTransaction(() =>
                    {
                        files = filesToWorkOn.Select(i => RemoteEntityFactory.ParseFileEntity(i.Value<JObject>(), true, false, connection)).ToList();
                        return;
                    });

                    // The "parent" entry describes this folder as the server sees it. It is parsed
                    // without a connection and, when it is a Directory, merged into this instance.
                    var parent = RemoteEntityFactory.ParseFileEntity(jObject.GetValue("parent").Value<JObject>(), true, false, null);
                    if (parent is Directory)
                    {
                        Update(parent);
                        // Set after Update because Update restores the previous flag. Setting it
                        // first would be overwritten.
                        HasLoadedChildren = true;

                        // Cache failures are swallowed, so a cache error never keeps the listing
                        // event from being raised.
                        try
                        {
                            FileCache.GetInstance().CleanUpDirectory(this, files);
                            FileCache.GetInstance().Record(this, false, null);
                        }
                        catch { }

                        Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                        // Passes the live _listOfFiles, not a copy as the cache-hit path does, so
                        // handlers see later changes to this folder.
                        OnFileListReceived?.Invoke(this, _listOfFiles, success ? RemoteActionStatus.Success : apiResult.ConnectionObject.GetActionStatus(false), (long)rId);
                    }
                    else
                    {
                        Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                        // When the reported parent is not a Directory, the sender is that parsed
                        // entity rather than this folder. That is why the handler's sender type is
                        // File.
                        OnFileListReceived?.Invoke(parent, _listOfFiles, success ? RemoteActionStatus.Success : apiResult.ConnectionObject.GetActionStatus(false), (long)rId);
                    }
                }
                catch (Exception e)
                {
                    Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);

                    // Parse errors and other exceptions report Failed with a null list.
                    OnFileListReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long)rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Blocking form of GetFileList for callers already off the UI thread. It asks for entries
        /// sorted newest first, returns null on a transport failure or exception, and ignores the
        /// "status" text. On success it returns the live internal list.
        /// </summary>
        public List<File> GetFilesSync(bool forceReload = false)
        {
            Utilities.Utilities.LogEntityUpdateOperation(GetType());

            if (HasAnything() && !forceReload)
                return _listOfFiles;

            try
            {
                Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());

                var url = $"https://api.put.io/v2/files/list?parent_id={Id}&sort=DATE_DESC&oauth_token=" + Utilities.Utilities.GetUserToken(null);
                var apiResult = url.DoGet();

                if (!apiResult.ActionStatus)
                {
                    Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());
                    return null;
                }

                var jObject = JObject.Parse(apiResult.DataRead);
                var success = jObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                var filesToWorkOn = jObject.GetValue("files").ToArray();

                var connection = DatabaseConnectionManager.GetConnection();

                List<File> files = null;
                connection.Connection.RunInTransaction(() =>
                {
                    files = filesToWorkOn.Select(i => RemoteEntityFactory.ParseFileEntity(i.Value<JObject>(), true, false, connection)).ToList();
                    return;
                });

                var parent = RemoteEntityFactory.ParseFileEntity(jObject.GetValue("parent").Value<JObject>(), true, false, null);
                if (parent is Directory)
                {
                    // Same order as the asynchronous path: merge the parent, then mark children
                    // loaded so Update cannot undo the flag.
                    Update(parent);
                    HasLoadedChildren = true;

                    try
                    {
                        FileCache.GetInstance().CleanUpDirectory(this, files);
                        FileCache.GetInstance().Record(this, false, null);
                    }
                    catch { }

                    Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                    return _listOfFiles;
                }
                else
                {
                    Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                    return _listOfFiles;
                }
            }
            catch (Exception e)
            {
                Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);
                return null;
            }
        }

        /// <summary>
        /// Depth-first walk. The handler fires once per folder with that folder's own listing
        /// before its subfolders are visited. Example: root [A, f1] with A [f2] gives handler(root,
        /// [A, f1]), then handler(A, [f2]), and returns [A, f1, f2].
        /// </summary>
        public List<File> GetAllFiles(EventHandler<List<File>> onFileListLoadedEventHandler, bool forceReload = false)
        {
            // The listing is copied with ToList so the AddRange below never grows a folder's
            // internal list. A null listing becomes an empty list, so a failed subfolder adds
            // nothing.
            var result = (GetFilesSync(forceReload)?.ToList()) ?? new List<File>();

            onFileListLoadedEventHandler?.Invoke(this, result);

            var directories = result.OfType<Directory>().ToArray();

            // The array is taken before recursion adds grandchildren to result, so only this
            // folder's direct subfolders are visited here.
            foreach (var directory in directories)
                result.AddRange(directory.GetAllFiles(onFileListLoadedEventHandler, forceReload));

            return result;
        }

        /// <summary>
        /// Lists videos across the whole account (parent_id=-1, file_type=VIDEO) in pages of 100.
        /// Each page is raised to the callback with a null sender as soon as it is parsed. Errors
        /// end paging and return what was gathered so far.
        /// </summary>
        public static List<Video> GetAllVideosSync(EventHandler<List<Video>> onSomeFilesLoadedEvent)
        {
            var result = new List<Video>();

            try
            {
                var url = "https://api.put.io/v2/files/list?parent_id=-1&per_page=100&file_type=VIDEO&oauth_token=" + Utilities.Utilities.GetUserToken(null);
                var apiResult = url.DoGet();

                while (apiResult.ActionStatus)
                {
                    try
                    {
                        if (!apiResult.ActionStatus)
                            return result;

                        var jObject = JObject.Parse(apiResult.DataRead);
                        var success = jObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        if (success)
                        {
                            var filesToWorkOn = jObject.GetValue("files").ToArray();

                            var connection = DatabaseConnectionManager.GetConnection();

                            List<Video> videos = null;

                            connection.Connection.RunInTransaction(() =>
                            {
                                // Entries parsed as anything other than Video become null through
                                // the as-cast and are filtered out.
                                videos = filesToWorkOn.Select(i => RemoteEntityFactory.ParseFileEntity(i.Value<JObject>(), false, false, connection) as Video)
                                    .Where(i => i != null).ToList();
                                return;
                            });

                            result.AddRange(videos);

                            onSomeFilesLoadedEvent?.Invoke(null, videos);
                        }
                        else
                            break;

                        // Further pages come from a POST to the continue endpoint with the last
                        // cursor. The loop ends when there is no cursor, the status is not "ok",
                        // a request fails or a page does not parse.
                        if (jObject.TryGetValue("cursor", out var cursorToken) && cursorToken != null)
                        {
                            var cursorValue = cursorToken.Value<string>();

                            url = "https://api.put.io/v2/files/list/continue";
                            apiResult = Utilities.Utilities.DoPost(url, "{ \"cursor\" : \"" + cursorValue + "\", \"per_page\" : 100 }", PostType.Json, false, true);
                        }
                        else
                            break;
                    }
                    catch { break; }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Gathers raw JSON entries for the whole account in pages of 900 first, then parses them
        /// all in one database transaction. The fetch time and then the parse time are printed to
        /// the console in milliseconds.
        /// </summary>
        public static List<File> GetAllFilesSync()
        {
            var startTime = DateTime.Now;
            var fileObjects = new List<JToken>();

            try
            {
                var perPageCount = 900;
                var url = $"https://api.put.io/v2/files/list?parent_id=-1&per_page={perPageCount}&oauth_token=" + Utilities.Utilities.GetUserToken(null);
                var apiResult = url.DoGet();

                // A failed first request skips the loop, so the method goes on to parse an empty
                // set and returns an empty list.
                while (apiResult.ActionStatus)
                {
                    try
                    {
                        if (!apiResult.ActionStatus)
                            break;

                        var jObject = JObject.Parse(apiResult.DataRead);
                        var success = jObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        if (success)
                        {
                            var filesToWorkOn = jObject.GetValue("files").ToArray();
                            fileObjects.AddRange(filesToWorkOn);
                        }
                        else
                            break;

                        if (jObject.TryGetValue("cursor", out var cursorToken) && cursorToken != null)
                        {
                            var cursorValue = cursorToken.Value<string>();

                            url = "https://api.put.io/v2/files/list/continue";
                            // Doubled braces in the interpolated string produce literal JSON
                            // braces; the body carries the cursor and the same page size as the
                            // first request.
                            apiResult = Utilities.Utilities.DoPost(url, $"{{ \"cursor\" : \"{cursorValue}\", \"per_page\" : {perPageCount} }}", PostType.Json, false, true);
                        }
                        else
                            break;
                    }
                    catch { break; }
                }
            }
            catch { }

            var fetchSpan = DateTime.Now - startTime;
            System.Console.WriteLine(fetchSpan.TotalMilliseconds);

            startTime = DateTime.Now;

            var connection = DatabaseConnectionManager.GetConnection();

            List<File> files = null;
            connection.Connection.RunInTransaction(() =>
            {
                files = fileObjects.Select(i => RemoteEntityFactory.ParseFileEntity(i.Value<JObject>(), false, false, connection)).Where(i => i != null).ToList();
                return;
            });

            var selectSpan = DateTime.Now - startTime;
            System.Console.WriteLine(selectSpan.TotalMilliseconds);

            return files;
        }

        /// <summary>
        /// Walks only what is already loaded locally and makes no network calls. The list is
        /// snapshotted with ToArray without taking _lock. Order: all of this folder's entries
        /// first, then each subfolder's tree in turn. Example: [A, f1] with A [f2] gives [A, f1,
        /// f2].
        /// </summary>
        public List<File> GetAllExistingFiles()
        {
            var files = _listOfFiles?.ToArray() ?? new File[0];
            var allTotalFiles = new List<File>();

            var childDirectories = files.OfType<Directory>();

            allTotalFiles.AddRange(files);

            foreach (var childDirectory in childDirectories)
                allTotalFiles.AddRange(childDirectory.GetAllExistingFiles());

            return allTotalFiles;
        }

        /// <summary>
        /// The folder name goes into the form body form-encoded. On success the new folder is added to
        /// this folder's list and size.
        /// </summary>
        public void CreateDirectory(IRequestIdContainer requestIdContainer, string name)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(GetType());

            ThreadPool.QueueUserWorkItem(rId =>
            {
                Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());

                // Only the name is URL-encoded; the id is numeric.
                var postData = $"parent_id={Id}&name={WebUtility.UrlEncode(name)}";
                var url = "https://api.put.io/v2/files/create-folder?oauth_token=" + Utilities.Utilities.GetUserToken(null);

                var apiResult = url.DoPost(postData, PostType.FormUrlEncoded, false, false);

                if (!apiResult.ActionStatus)
                {
                    Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());

                    OnDirectoryCreated?.Invoke(this, null, apiResult.ConnectionObject.GetActionStatus(false), (long)rId);
                    return;
                }

                try
                {
                    var jObject = JObject.Parse(apiResult.DataRead);
                    var success = jObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                    if (success)
                    {
                        // The returned entry is cast to Directory, so an entry of another kind
                        // throws and is handled by the catch below.
                        var newFolderObject = (Directory)RemoteEntityFactory.ParseFileEntity(jObject.GetValue("file").Value<JObject>(), false, false, null);
                        // AddFile puts the new folder into this folder's list and adds its
                        // FileSize to this folder's total.
                        AddFile(newFolderObject);

                        Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                        OnDirectoryCreated?.Invoke(this, newFolderObject, RemoteActionStatus.Success, (long)rId);
                    }
                    else
                    {
                        Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());

                        // A reply whose status is not "ok" is reported with the connection-derived
                        // status and a null folder.
                        OnDirectoryCreated?.Invoke(this, null, apiResult.ConnectionObject.GetActionStatus(false), (long)rId);
                    }
                }
                catch (Exception e)
                {
                    // A reply that is not JSON, or whose entry is not a folder, is a failure.
                    Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);

                    OnDirectoryCreated?.Invoke(this, null, RemoteActionStatus.Failed, (long)rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Moves files into this folder. Events report the server status, and on success the local
        /// lists and caches below are updated afterwards.
        /// </summary>
        public void MoveInFiles(IRequestIdContainer requestIdContainer, File[] filesToMove)
        {
            // With a null container nothing is sent and no events fire.
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(GetType());

            ThreadPool.QueueUserWorkItem(rId =>
            {
                Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());

                var givenId = (long)rId;
                // Files are grouped by their current parent before the loop below overwrites
                // ParentId; grouping later would put every file under this folder. Example: a and
                // b in folder 5 and c in folder 7 give {5: [a, b], 7: [c]}. A null ParentId groups
                // under 0.
                var changedDictionary = filesToMove.GroupBy(i => i.ParentId.GetValueOrDefault()).ToDictionary(i => i.Key, i => i.ToList());
                // Ids are joined with commas, for example "11,12,13". A null id is sent as 0.
                var fileIds = string.Join(",", filesToMove.Select(i => i.Id.GetValueOrDefault().ToString()));

                var postData = $"parent_id={Id}&file_ids={fileIds}";
                var url = "https://api.put.io/v2/files/move?oauth_token=" + Utilities.Utilities.GetUserToken(null);

                var apiResult = url.DoPost(postData, PostType.FormUrlEncoded, true, false);

                // Success needs both a completed request and an ok status in the body. This single
                // flag decides the local updates and the status in every event below.
                var success = apiResult.ActionStatus && Utilities.Utilities.IsStatusOk(apiResult.DataRead);
                ConnectionWrapper connection = null;

                try
                {
                    connection = DatabaseConnectionManager.GetConnection();

                    foreach (var file in filesToMove)
                    {
                        // The per-file event fires before ParentId changes, so previousParentId is
                        // still the old parent.
                        OnFileMoved?.Invoke(file, file.ParentId.GetValueOrDefault(), Id.GetValueOrDefault(), success ? RemoteActionStatus.Success : apiResult.ConnectionObject.GetActionStatus(false), givenId);

                        if (success)
                        {
                            file.ParentId = Id;

                            try
                            {
                                // Each moved file is written to the database with its new parent,
                                // and per-file write errors are ignored.
                                connection.Connection.InsertOrReplace(file);
                            }
                            catch { }
                        }
                    }
                }
                catch (Exception) { }

                // Release is called outside the try, so the connection is returned even if the
                // loop threw.
                connection?.Release();

                var addedFiles = filesToMove.ToList();
                if (success)
                    AddFiles(addedFiles);

                // Former parents are found only through FileCache. One that is not cached gets no
                // list update and no moved-out event.
                foreach (var item in changedDictionary)
                {
                    var formerParent = (Directory)FileCache.GetInstance().Find(item.Key);
                    if (formerParent != null)
                    {
                        var removedFiles = item.Value;
                        if (success)
                            formerParent.RemoveFiles(removedFiles);

                        OnFilesMovedOut?.Invoke(formerParent, removedFiles, success ? RemoteActionStatus.Success : apiResult.ConnectionObject.GetActionStatus(false), givenId);
                    }

                    FileCache.GetInstance().Record(formerParent, false, null);
                }

                Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                // Raised after the moved-out events and before this folder is recorded in the
                // cache. On failure it still fires, with the failure status and the unchanged list
                // of files.
                OnFilesMovedIn?.Invoke(this, addedFiles, success ? RemoteActionStatus.Success : apiResult.ConnectionObject.GetActionStatus(false), givenId);

                FileCache.GetInstance().Record(this, false, null);
            }, requestId);
        }

        /// <summary>
        /// Deletes on the server, then on success drops the files from this folder's list, size and
        /// cache, and reports the server status in the event.
        /// </summary>
        public void DeleteFiles(IRequestIdContainer requestIdContainer, File[] filesToDelete)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(GetType());

            ThreadPool.QueueUserWorkItem(rId =>
            {
                Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());

                var givenId = (long)rId;
                // Ids are joined with commas, for example "11,12,13"; a null id is sent as 0.
                var fileIds = string.Join(",", filesToDelete.Select(i => i.Id.GetValueOrDefault().ToString()));

                var postData = $"parent_id={Id}&file_ids={fileIds}";
                var url = "https://api.put.io/v2/files/delete?oauth_token=" + Utilities.Utilities.GetUserToken(null);

                var apiResult = url.DoPost(postData, PostType.FormUrlEncoded, true, false);

                var success = apiResult.ActionStatus && Utilities.Utilities.IsStatusOk(apiResult.DataRead);

                var removedFiles = filesToDelete.ToList();
                if (success)
                {
                    // RemoveFiles both drops the entries and subtracts their sizes from this
                    // folder's total.
                    RemoveFiles(removedFiles);

                    // A file without an id is removed from the cache under long.MaxValue.
                    foreach (var fm in removedFiles)
                        FileCache.GetInstance().Remove(fm.Id ?? long.MaxValue);
                }

                Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());

                // The event fires whether or not the delete succeeded, and the status tells the
                // two apart.
                OnFilesDeleted?.Invoke(this, removedFiles, success ? RemoteActionStatus.Success : apiResult.ConnectionObject.GetActionStatus(false), givenId);
            }, requestId);
        }

        /// <summary>
        /// Streams a local file to the upload endpoint as a hand-built multipart/form-data body: a
        /// header part, the raw bytes, then a closing boundary. Progress and the outcome go through
        /// OnFileUploadStatusChanged, OnFileUploaded and OnTransferUploaded. Cancellation is read
        /// from UploadCache under this request's id.
        /// </summary>
        public void UploadFile(IRequestIdContainer requestIdContainer, Java.IO.File file)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            ThreadPool.QueueUserWorkItem(rId =>
            {
                #region "Variables"

                var url = $"https://upload.put.io/v2/files/upload?parent_id={Id}&oauth_token=" + Utilities.Utilities.GetUserToken(null);
                // A fresh GUID in "N" format keeps the boundary from matching anything in the
                // file's bytes.
                var boundary = $"----------{Guid.NewGuid():N}";
                var contentType = "multipart/form-data; boundary=" + boundary;

                var myWebRequest = (HttpWebRequest)WebRequest.Create(url);

                var headerBuilder = "--" + boundary + "\r\n" +
                                    "Content-Disposition: form-data; name=\"file\"; filename=\"" + file.Name + "\";\r\n" +
                                    "Content-Type: application/octet-stream" + "\r\n\r\n";

                var footerBuilder = "\r\n--" + boundary + "--\r\n";

                var postDataSize = file.Length();
                // Announced body length: header characters, plus file bytes, plus footer
                // characters. Example: a 100-character header, a 1,000-byte file and a
                // 50-character footer give 1,150.
                var requestLength = headerBuilder.Length + postDataSize + footerBuilder.Length;

                var startedTime = DateTime.Now;
                var buffer = new byte[4096];

                var givenId = (long)rId;

                var sw = new System.Diagnostics.Stopwatch();
                var cacheSpeedUpdateSize = 0;
                var isCancelled = false;

                #endregion "Variables"

                try
                {
                    #region "Web Request Setup"

                    myWebRequest.Method = "POST";
                    myWebRequest.ContentType = contentType;

                    // Turning off write buffering and sending chunked lets the file stream out in
                    // 4096-byte pieces instead of being held in memory.
                    myWebRequest.AllowWriteStreamBuffering = false;
                    myWebRequest.SendChunked = true;

                    myWebRequest.CookieContainer = new CookieContainer();

                    myWebRequest.ContentLength = requestLength;
                    myWebRequest.ServerCertificateValidationCallback += (sender, certificate, chain, errors) =>
                    {
                        return errors == System.Net.Security.SslPolicyErrors.None;
                    };

                    // The first progress event reports zero bytes sent, so listeners can show the
                    // total size before any data goes out.
                    OnFileUploadStatusChanged?.Invoke(this, file, 0, 0, requestLength, givenId);

                    #endregion "Web Request Setup" 

                    using (var requestStream = myWebRequest.GetRequestStream())
                    {
                        #region "Writing Header"

                        var headerBytes = Encoding.UTF8.GetBytes(headerBuilder);
                        var footerBytes = Encoding.UTF8.GetBytes(footerBuilder);

                        sw.Start();

                        requestStream.Write(headerBytes, 0, headerBytes.Length);

                        OnFileUploadStatusChanged?.Invoke(this, file, 0, headerBytes.Length, requestLength, givenId);

                        #endregion "Writing Header"

                        #region "Writing File Data"

                        using (var inputFileStream = new System.IO.FileStream(file.AbsolutePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            var index = 0;

                            while (index < postDataSize)
                            {
                                // Cancellation is checked before every chunk, so at most one more
                                // 4096-byte chunk goes out after a cancel request.
                                isCancelled = UploadCache.GetInstance().IsQueuedForCancellation(requestId);
                                if (isCancelled)
                                    break;

                                var count = inputFileStream.Read(buffer, 0, buffer.Length);

                                requestStream.Write(buffer, 0, count);
                                requestStream.Flush();

                                sw.Stop();
                                sw.Start();

                                // Progress is reported about once every two seconds. Reported
                                // bytes are the header plus index, and the next report measures
                                // from the cacheSpeedUpdateSize stored here.
                                if (sw.ElapsedMilliseconds > 2000)
                                {
                                    var deltaInSize = (headerBytes.Length + index) - cacheSpeedUpdateSize;
                                    var speedInKbps = deltaInSize / 1024d / ((double)sw.ElapsedMilliseconds / 2000);

                                    cacheSpeedUpdateSize = headerBytes.Length + index;

                                    OnFileUploadStatusChanged?.Invoke(this, file, speedInKbps, headerBytes.Length + index, requestLength, givenId);
                                    sw.Reset();
                                }

                                index += buffer.Length;
                            }

                            inputFileStream.Close();
                        }

                        // On cancel the footer is never written, and the Cancelled outcome is
                        // raised before returning, so the Failed event at the end is not reached.
                        if (isCancelled)
                        {
                            sw.Stop();

                            requestStream.Close();

                            OnFileUploaded?.Invoke(this, file, null, startedTime, Upload.UploadStatus.Cancelled, givenId);
                            return;
                        }

                        #endregion "Writing File Data"

                        requestStream.Write(footerBytes, 0, footerBytes.Length);

                        requestStream.Close();
                        sw.Stop();

                        // Final speed in KB per second over the bytes sent since the last progress
                        // report. Example: 524,288 bytes in 2,000 ms is 524288 / 1024 / 2 = 256.
                        var speedInKbps_ = (requestLength - cacheSpeedUpdateSize) / 1024d / ((double)sw.ElapsedMilliseconds / 1000);

                        OnFileUploadStatusChanged?.Invoke(this, file, speedInKbps_, headerBytes.Length + postDataSize + footerBytes.Length, requestLength, givenId);
                    }

                    try
                    {
                        var response = (HttpWebResponse)myWebRequest.GetResponse();

                        using (var responseReader = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            var byPassCompletedStatus = responseReader.ReadToEnd();
                            responseReader.Close();

                            var jObject = JObject.Parse(byPassCompletedStatus);

                            JToken fileToken = null;
                            if (jObject.TryGetValue("file", out fileToken))
                            {
                                // Parsed from the "file" entry, after which its full details are
                                // fetched synchronously. The success events fire only if that
                                // fetch succeeds.
                                var uploadedFile = RemoteEntityFactory.ParseFileEntity(fileToken.Value<JObject>(), true, true, null);
                                var fileResult = File.GetFileDetailsSync(uploadedFile.Id.GetValueOrDefault());

                                if (fileResult.ActionStatus == RemoteActionStatus.Success)
                                {
                                    uploadedFile = fileResult.Result as File;

                                    OnFileUploaded?.Invoke(this, file, uploadedFile, startedTime, Upload.UploadStatus.Success, givenId);
                                    // After a successful file upload, listeners of this folder
                                    // also get a list event carrying the live list under the same
                                    // request id.
                                    OnFileListReceived?.Invoke(this, _listOfFiles, RemoteActionStatus.Success, givenId);
                                }
                                else
                                    fileToken = null;
                            }
                            else if (jObject.TryGetValue("transfer", out fileToken))
                            {
                                // The server may answer with a transfer instead of a file; that
                                // path raises only OnTransferUploaded.
                                var uploadedTransfer = RemoteEntityFactory.ParseTransferEntity(fileToken.Value<JObject>());
                                OnTransferUploaded?.Invoke(this, file, uploadedTransfer, startedTime, Upload.UploadStatus.Success, givenId);
                            }

                            // Return only when a file or transfer entry was reported. Otherwise,
                            // also when the new file's details could not be fetched, execution
                            // reaches the Failed event at the end.
                            if (fileToken != null)
                                return;
                        }

                        response.Close();
                    }
                    catch (WebException e)
                    {
                        var httpResponse = e.Response as HttpWebResponse;
                        if (httpResponse != null)
                            OnFileUploaded?.Invoke(this, file, null, DateTime.Now, httpResponse.StatusCode.GetUploadStatus(Upload.UploadStatus.Failed), givenId);
                        else
                            OnFileUploaded?.Invoke(this, file, null, DateTime.Now, Upload.UploadStatus.Failed, givenId);

                        return;
                    }
                }
                catch (Exception) { }

                // Reached after a swallowed non-web exception, or when the reply held neither a
                // file nor a transfer, or the file details could not be fetched.
                OnFileUploaded?.Invoke(this, file, null, DateTime.Now, Upload.UploadStatus.Failed, givenId); 
            }, requestId);
        }

        #region "Delegates

        /// <summary>
        /// The sender is typed File because GetFileList may report a parsed parent that is not a
        /// Directory.
        /// </summary>
        public delegate void FileListReceivedEventHandler(File sender, List<File> filesLoaded, RemoteActionStatus actionStatus, long requestId);

        public delegate void DirectoryCreatedEventHandler(Directory sender, Directory createdFolder, RemoteActionStatus actionStatus, long requestId);

        /// <summary>
        /// averageSpeed is in KB per second, and uploadedSize and totalSize are byte counts based
        /// on the announced request length.
        /// </summary>
        public delegate void FileUploadStatusChanged(Directory sender, Java.IO.File fileBeenUploaded, double averageSpeed, long uploadedSize, long totalSize, long requestId);

        public delegate void FileUploadedEventHandler(Directory sender, Java.IO.File fileUploaded, File uploadedFileOnRemote, DateTime startedTime, Upload.UploadStatus uploadStatus, long requestId);

        public delegate void TransferUploadedEventHandler(Directory sender, Java.IO.File fileUploaded, Transfer trabsferOnRemote, DateTime startTime, Upload.UploadStatus uploadStatus, long requestId);

        /// <summary>
        /// The sender is the moved file, and the two ids are its parent before and after the move.
        /// </summary>
        public delegate void FileMovedEventHandler(File sender, long previousParentId, long currentParentId, RemoteActionStatus actionStatus, long requestId);

        public delegate void FilesMovedInEventHandler(Directory sender, List<File> filesMoved, RemoteActionStatus actionStatus, long requestId);

        public delegate void FilesMovedOutEventHandler(Directory sender, List<File> filesMoved, RemoteActionStatus actionStatus, long requestId);

        public delegate void FilesDeletedEventHandler(Directory sender, List<File> fielsDeleted, RemoteActionStatus actionStatus, long requestId);

        #endregion "Delegates
    }
}
