// The file-storage service's state, in memory: users, files, trash, transfers, zips, extractions, shares, links.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn.Api
{
    /// <summary>A user of the service, with friends and friend requests by user name.</summary>
    public sealed class User
    {
        public long Id;
        public string Name, Mail, Token;
        public long DiskSize;
        public DateTime PlanExpires;
        public int DaysUntilDeletion, DownloadLimit;
        public JsonObject Settings = new JsonObject();
        public HashSet<string> Friends = new(), Incoming = new(), Outgoing = new();
        public bool TrashEnabled => Settings["trash_enabled"]?.GetValue<bool>() ?? false;
    }

    /// <summary>A file or folder; a folder has no content. Id 0 is each user's root.</summary>
    public sealed class Node
    {
        public long Id, Owner, ParentId;
        public string Name;
        public bool IsFolder;
        public byte[] Content = Array.Empty<byte>();
        public DateTime Created, Updated;
        public DateTime? FirstAccessed, Deleted, Mp4Started;
        public double StartFrom;
        public HashSet<string> SharedWith = new();
        public string Mp4Status = "NOT_AVAILABLE";
        public int Mp4Percent;
    }

    /// <summary>A transfer that fetches a URL, a magnet link or a .torrent into a folder.</summary>
    public sealed class Transfer
    {
        public long Id, Owner, SaveParentId;
        public long? FileId;
        public string Name, Source, Type, Status = "IN_QUEUE";
        public DateTime Created;
        public DateTime? Finished;
        public byte[] Content;
        public int Percent;
    }

    /// <summary>A zip archive being made of some files.</summary>
    public sealed class ZipJob
    {
        public long Id, Owner;
        public string Name;
        public byte[] Bytes;
        public DateTime Ready;
    }

    /// <summary>The unpacking of an archive into a folder beside it.</summary>
    public sealed class Extraction
    {
        public long Id, Owner, FileId;
        public string Name, Status = "EXTRACTING", Message = "";
        public DateTime Due;
    }

    /// <summary>A file shared by e-mail.</summary>
    public sealed class PublicLink
    {
        public long Id, Owner, FileId;
        public string Mail;
        public DateTime Created, Expires;
    }

    /// <summary>
    /// All of the service's state. Callers lock on it, call <see cref="Advance"/>, then read or change it.
    /// </summary>
    public sealed class State
    {
        public readonly List<User> Users = new();
        public readonly List<Node> Nodes = new();
        public readonly List<Transfer> Transfers = new();
        public readonly List<ZipJob> Zips = new();
        public readonly List<Extraction> Extractions = new();
        public readonly List<PublicLink> Links = new();
        public readonly Dictionary<string, (long Owner, List<long> Ids)> Cursors = new();
        public readonly Dictionary<string, string> StoreVersions = new();
        public int FrontendVersion, PublicShareLimit, LinkDays, TrashDays;
        public double TransferSeconds, Mp4Seconds, ZipSeconds, ExtractSeconds;
        public User SignedIn;
        private long _nextId = 1;

        public static DateTime Now => new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

        public long NextId() => _nextId++;

        /// <summary>Reads the data file.</summary>
        public static State Load(string path)
        {
            var seed = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            var state = new State
            {
                FrontendVersion = seed["frontend_version"]?.GetValue<int>() ?? 1,
                PublicShareLimit = seed["public_share_limit"]?.GetValue<int>() ?? 10,
                LinkDays = seed["link_days"]?.GetValue<int>() ?? 30,
                TrashDays = seed["trash_days"]?.GetValue<int>() ?? 30
            };
            var timings = seed["timings"]?.AsObject() ?? new JsonObject();
            state.TransferSeconds = timings["transfer_seconds"]?.GetValue<double>() ?? 8;
            state.Mp4Seconds = timings["mp4_seconds"]?.GetValue<double>() ?? 8;
            state.ZipSeconds = timings["zip_seconds"]?.GetValue<double>() ?? 2;
            state.ExtractSeconds = timings["extract_seconds"]?.GetValue<double>() ?? 2;
            foreach (var (package, version) in seed["store_versions"]?.AsObject() ?? new JsonObject())
            {
                state.StoreVersions[package] = version.GetValue<string>();
            }

            foreach (var u in seed["users"].AsArray())
            {
                var user = new User
                {
                    Id = u["id"].GetValue<long>(),
                    Name = u["username"].GetValue<string>(),
                    Mail = u["mail"]?.GetValue<string>(),
                    Token = u["token"]?.GetValue<string>(),
                    DiskSize = u["disk_size"]?.GetValue<long>() ?? 1L << 30,
                    PlanExpires = Date(u["plan_expiration_date"]) ?? Now.AddYears(1),
                    DaysUntilDeletion = u["days_until_files_deletion"]?.GetValue<int>() ?? 0,
                    DownloadLimit = u["simultaneous_download_limit"]?.GetValue<int>() ?? 20,
                    Settings = u["settings"]?.DeepClone().AsObject() ?? new JsonObject { ["trash_enabled"] = true, ["subtitle_languages"] = new JsonArray("eng") }
                };
                state.Users.Add(user);
                if (u["signed_in"]?.GetValue<bool>() == true)
                {
                    state.SignedIn = user;
                }
            }

            state.SignedIn ??= state.Users[0];
            foreach (var u in seed["users"].AsArray())
            {
                var user = state.UserNamed(u["username"].GetValue<string>());
                foreach (var name in Names(u["friends"]))
                {
                    user.Friends.Add(name);
                    state.UserNamed(name).Friends.Add(user.Name);
                }

                foreach (var name in Names(u["requests_from"]))
                {
                    user.Incoming.Add(name);
                    state.UserNamed(name).Outgoing.Add(user.Name);
                }
            }

            foreach (var f in seed["files"].AsArray())
            {
                var owner = f["owner"] == null ? state.SignedIn : state.UserNamed(f["owner"].GetValue<string>());
                var node = new Node
                {
                    Id = f["id"].GetValue<long>(),
                    Owner = owner.Id,
                    ParentId = f["parent"]?.GetValue<long>() ?? 0,
                    Name = f["name"].GetValue<string>(),
                    IsFolder = f["folder"]?.GetValue<bool>() ?? false,
                    Created = Date(f["created_at"]) ?? Now,
                    Deleted = f["in_trash"]?.GetValue<bool>() == true ? Now : Date(f["deleted_at"]),
                    StartFrom = f["start_from"]?.GetValue<double>() ?? 0
                };
                node.Updated = node.Created;
                node.Content = f["text"] != null ? Encoding.UTF8.GetBytes(f["text"].GetValue<string>())
                    : f["zip"] != null ? MakeZip(f["zip"].AsObject().Select(e => (e.Key, Encoding.UTF8.GetBytes(e.Value.GetValue<string>()))))
                    : f["bytes"] != null ? Filler(f["bytes"].GetValue<int>(), node.Id)
                    : Array.Empty<byte>();
                node.SharedWith.UnionWith(Names(f["shared_with"]));
                MarkMp4Ready(node, false);
                state.Nodes.Add(node);
                state._nextId = Math.Max(state._nextId, node.Id + 1);
            }

            foreach (var t in seed["transfers"]?.AsArray() ?? new JsonArray())
            {
                var fileId = t["file_id"]?.GetValue<long>();
                var transfer = new Transfer
                {
                    Id = t["id"].GetValue<long>(),
                    Owner = t["owner"] == null ? state.SignedIn.Id : state.UserNamed(t["owner"].GetValue<string>()).Id,
                    Name = t["name"].GetValue<string>(),
                    Source = t["source"].GetValue<string>(),
                    Type = t["type"]?.GetValue<string>() ?? "URL",
                    SaveParentId = t["save_parent_id"]?.GetValue<long>() ?? 0,
                    Created = Date(t["created_at"]) ?? Now,
                    Finished = Date(t["finished_at"]),
                    FileId = fileId,
                    Status = fileId == null ? "IN_QUEUE" : "COMPLETED",
                    Percent = fileId == null ? 0 : 100
                };
                transfer.Content = fileId == null ? Encoding.UTF8.GetBytes(transfer.Source) : state.Nodes.First(n => n.Id == fileId).Content;
                state.Transfers.Add(transfer);
                state._nextId = Math.Max(state._nextId, transfer.Id + 1);
            }

            foreach (var l in seed["public_links"]?.AsArray() ?? new JsonArray())
            {
                var file = state.Nodes.First(n => n.Id == l["file"].GetValue<long>());
                var created = Date(l["created_at"]) ?? Now;
                state.Links.Add(new PublicLink
                {
                    Id = l["id"].GetValue<long>(),
                    Owner = file.Owner,
                    FileId = file.Id,
                    Mail = l["receiver_mail"].GetValue<string>(),
                    Created = created,
                    Expires = Date(l["expiration_date"]) ?? Now.AddDays(state.LinkDays)
                });
                state._nextId = Math.Max(state._nextId, l["id"].GetValue<long>() + 1);
            }

            return state;
        }

        public User UserNamed(string name) => Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        public User UserByToken(string token) => string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.Token == token);

        /// <summary>True when the node or a folder above it is in the trash.</summary>
        public bool InTrash(Node node)
        {
            for (var n = node; n != null; n = n.ParentId == 0 ? null : Nodes.FirstOrDefault(p => p.Id == n.ParentId))
            {
                if (n.Deleted != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>The user's file or folder with the id, outside the trash; the root (id 0) is a folder.</summary>
        public Node Live(User user, long id)
        {
            if (id == 0)
            {
                return new Node { Id = 0, Owner = user.Id, Name = "Your Files", IsFolder = true, Created = user.PlanExpires.AddYears(-1) };
            }

            var node = Nodes.FirstOrDefault(n => n.Id == id && n.Owner == user.Id);
            return node == null || InTrash(node) ? null : node;
        }

        public IEnumerable<Node> LiveNodes(User user) => Nodes.Where(n => n.Owner == user.Id && !InTrash(n));

        public IEnumerable<Node> Children(long owner, long parentId) => Nodes.Where(n => n.Owner == owner && n.ParentId == parentId && n.Deleted == null);

        /// <summary>The node and everything below it.</summary>
        public IEnumerable<Node> Subtree(Node node) => new[] { node }.Concat(Nodes.Where(n => n.ParentId == node.Id && n.Owner == node.Owner && node.Id != 0).SelectMany(Subtree));

        /// <summary>A file's length, or the sum of what lies in a folder outside the trash.</summary>
        public long SizeOf(Node node) => node.IsFolder ? Children(node.Owner, node.Id).Sum(SizeOf) : node.Content.Length;

        /// <summary>Bytes the user stores, the trash included.</summary>
        public long DiskUsed(User user) => Nodes.Where(n => n.Owner == user.Id).Sum(n => (long)n.Content.Length);

        /// <summary>Removes nodes and everything below them for good.</summary>
        public void Purge(IEnumerable<Node> nodes)
        {
            var gone = nodes.SelectMany(Subtree).ToHashSet();
            Nodes.RemoveAll(gone.Contains);
            Links.RemoveAll(l => gone.Any(n => n.Id == l.FileId));
        }

        public Node AddNode(User user, long parentId, string name, byte[] content, bool folder = false)
        {
            var node = new Node { Id = NextId(), Owner = user.Id, ParentId = parentId, Name = name, IsFolder = folder, Content = content ?? Array.Empty<byte>(), Created = Now };
            node.Updated = node.Created;
            MarkMp4Ready(node, folder);
            Nodes.Add(node);
            return node;
        }

        /// <summary>A video ending in .mp4 needs no conversion: its mp4 starts COMPLETED at 100 percent.</summary>
        private static void MarkMp4Ready(Node node, bool folder)
        {
            if (TypeOf(node.Name, folder) == "VIDEO" && Path.GetExtension(node.Name).Equals(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                node.Mp4Status = "COMPLETED";
                node.Mp4Percent = 100;
            }
        }

        /// <summary>Moves time-driven work on: transfers, conversions and extractions finish when their time has come.</summary>
        public void Advance()
        {
            var now = Now;
            foreach (var t in Transfers.Where(t => t.Status == "IN_QUEUE" || t.Status == "DOWNLOADING"))
            {
                var part = (now - t.Created).TotalSeconds / Math.Max(TransferSeconds, 0.001);
                if (part >= 1)
                {
                    var user = Users.First(u => u.Id == t.Owner);
                    var parent = Live(user, t.SaveParentId)?.IsFolder == true ? t.SaveParentId : 0;
                    t.FileId = AddNode(user, parent, t.Name, t.Content).Id;
                    t.Status = "COMPLETED";
                    t.Percent = 100;
                    t.Finished = now;
                }
                else if (part >= 0.2)
                {
                    t.Status = "DOWNLOADING";
                    t.Percent = (int)(part * 100);
                }
            }

            foreach (var n in Nodes.Where(n => n.Mp4Started != null && n.Mp4Status != "COMPLETED"))
            {
                var part = (now - n.Mp4Started.Value).TotalSeconds / Math.Max(Mp4Seconds, 0.001);
                n.Mp4Status = part >= 1 ? "COMPLETED" : part >= 0.25 ? "CONVERTING" : "IN_QUEUE";
                n.Mp4Percent = part >= 1 ? 100 : part >= 0.25 ? (int)(part * 100) : 0;
            }

            foreach (var e in Extractions.Where(e => e.Status == "EXTRACTING" && e.Due <= now))
            {
                Extract(e);
            }
        }

        /// <summary>Unpacks the archive of the extraction into a new folder beside it.</summary>
        private void Extract(Extraction extraction)
        {
            var user = Users.First(u => u.Id == extraction.Owner);
            var archive = Live(user, extraction.FileId);
            if (archive == null)
            {
                extraction.Status = "ERROR";
                extraction.Message = "The archive is gone.";
                return;
            }

            try
            {
                using var zip = new ZipArchive(new MemoryStream(archive.Content), ZipArchiveMode.Read);
                var entries = zip.Entries.Select(e => (Path: e.FullName.Replace('\\', '/'), Bytes: ReadAll(e))).ToList();
                var root = AddNode(user, archive.ParentId, Path.GetFileNameWithoutExtension(archive.Name), null, true);
                var folders = new Dictionary<string, long> { [""] = root.Id };
                foreach (var (path, bytes) in entries)
                {
                    var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                    var parent = "";
                    for (var i = 0; i < parts.Length - (path.EndsWith('/') ? 0 : 1); i++)
                    {
                        var here = parent + "/" + parts[i];
                        if (!folders.ContainsKey(here))
                        {
                            folders[here] = AddNode(user, folders[parent], parts[i], null, true).Id;
                        }

                        parent = here;
                    }

                    if (!path.EndsWith('/'))
                    {
                        AddNode(user, folders[parent], parts[^1], bytes);
                    }
                }

                extraction.Status = "EXTRACTED";
                extraction.Message = entries.Count + " entries extracted";
            }
            catch (InvalidDataException)
            {
                extraction.Status = "ERROR";
                extraction.Message = "Not a zip archive.";
            }
        }

        private static byte[] ReadAll(ZipArchiveEntry entry)
        {
            using var stream = entry.Open();
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>A zip archive of the entries (path, content).</summary>
        public static byte[] MakeZip(IEnumerable<(string Path, byte[] Bytes)> entries)
        {
            using var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (var (path, bytes) in entries)
                {
                    using var stream = zip.CreateEntry(path).Open();
                    stream.Write(bytes);
                }
            }

            return buffer.ToArray();
        }

        /// <summary>The zip entries for the node: its content, or for a folder everything under it.</summary>
        public IEnumerable<(string Path, byte[] Bytes)> ZipEntries(Node node, string prefix)
        {
            var path = prefix + node.Name;
            return node.IsFolder
                ? Children(node.Owner, node.Id).SelectMany(n => ZipEntries(n, path + "/"))
                : new[] { (path, node.Content) };
        }

        /// <summary>The service's file type of a name: VIDEO, AUDIO, ARCHIVE, IMAGE, PDF, TEXT, FILE or FOLDER.</summary>
        public static string TypeOf(string name, bool folder)
        {
            if (folder)
            {
                return "FOLDER";
            }

            return Path.GetExtension(name).TrimStart('.').ToLowerInvariant() switch
            {
                "mkv" or "mp4" or "avi" or "mov" or "webm" or "m4v" or "wmv" => "VIDEO",
                "mp3" or "m4a" or "flac" or "wav" or "ogg" or "aac" => "AUDIO",
                "zip" or "rar" or "7z" or "tar" or "gz" => "ARCHIVE",
                "jpg" or "jpeg" or "png" or "gif" or "bmp" or "webp" => "IMAGE",
                "pdf" => "PDF",
                "txt" or "srt" or "vtt" or "md" or "csv" or "log" or "nfo" or "json" or "xml" => "TEXT",
                _ => "FILE"
            };
        }

        /// <summary>The content type of a name.</summary>
        public static string ContentTypeOf(string name, bool folder)
        {
            if (folder)
            {
                return "application/x-directory";
            }

            return Path.GetExtension(name).TrimStart('.').ToLowerInvariant() switch
            {
                "mkv" => "video/x-matroska",
                "mp4" or "m4v" => "video/mp4",
                "avi" => "video/x-msvideo",
                "mp3" => "audio/mpeg",
                "zip" => "application/zip",
                "srt" => "application/x-subrip",
                "txt" or "md" or "log" or "nfo" => "text/plain",
                "csv" => "text/csv",
                "png" => "image/png",
                "jpg" or "jpeg" => "image/jpeg",
                "pdf" => "application/pdf",
                "torrent" => "application/x-bittorrent",
                _ => "application/octet-stream"
            };
        }

        /// <summary>The CRC-32 of the bytes, as eight hex digits.</summary>
        public static string Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }

            return (~crc).ToString("x8");
        }

        /// <summary>The name inside a .torrent file's info dictionary, or null.</summary>
        public static string TorrentName(byte[] torrent)
        {
            var text = Encoding.UTF8.GetString(torrent);
            var match = Regex.Match(text, @"4:name(\d+):");
            if (!match.Success || !text.StartsWith('d'))
            {
                return null;
            }

            var length = int.Parse(match.Groups[1].Value);
            var start = match.Index + match.Length;
            return start + length <= text.Length ? text.Substring(start, length) : null;
        }

        public static string Date(DateTime? date) => date?.ToString("yyyy-MM-dd'T'HH:mm:ss");

        private static DateTime? Date(JsonNode node) => node == null ? null : DateTime.SpecifyKind(DateTime.Parse(node.GetValue<string>(), System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);

        private static IEnumerable<string> Names(JsonNode node) => node?.AsArray().Select(n => n.GetValue<string>()) ?? Enumerable.Empty<string>();

        /// <summary>Stand-in media bytes of a given length, the same on every start.</summary>
        private static byte[] Filler(int length, long seed) => Enumerable.Range(0, length).Select(i => (byte)((i * 31 + seed * 7) % 251)).ToArray();
    }
}
