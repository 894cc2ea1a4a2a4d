// Working replacement of the file-storage service's REST API (api and upload hosts), its sign-in page, the
// media-details service, the app store's page and the image hosts: one loopback server, answers computed from State.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using StandIn.Api;

await ApiServer.Build(args).RunAsync();

namespace StandIn.Api
{
    /// <summary>Builds the server: routes over one in-memory <see cref="State"/> seeded from the data file.</summary>
    public static class ApiServer
    {
        private static readonly byte[] Placeholder = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        /// <summary>
        /// The server for <paramref name="args"/> (<c>--urls</c>, <c>--seed FILE</c>); the seed defaults to seed.json beside
        /// the program.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var state = State.Load(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            // Runs work as the user whose token came with the request (query oauth_token or "authorization: token T").
            IResult Api(HttpContext c, Func<User, IResult> work)
            {
                lock (state)
                {
                    state.Advance();
                    var user = state.UserByToken(Token(c.Request));
                    return user == null ? Error(401, "invalid_grant", "The token is missing or not valid.") : work(user);
                }
            }

            void Get(string path, Func<HttpContext, User, IResult> work) => app.MapGet(path, (HttpContext c) => Api(c, u => work(c, u)));

            void Post(string path, Func<HttpContext, User, string, IResult> work) =>
                app.MapPost(path, async (HttpContext c) =>
                {
                    var body = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
                    return Api(c, u => work(c, u, body));
                });

            Dictionary<string, object> FileJson(Node n, string b)
            {
                var type = State.TypeOf(n.Name, n.IsFolder);
                return new Dictionary<string, object>
                {
                    ["id"] = n.Id,
                    ["name"] = n.Name,
                    ["parent_id"] = n.Id == 0 ? null : n.ParentId,
                    ["content_type"] = State.ContentTypeOf(n.Name, n.IsFolder),
                    ["crc32"] = n.IsFolder ? null : State.Crc32(n.Content),
                    ["created_at"] = State.Date(n.Created),
                    ["updated_at"] = State.Date(n.Updated),
                    ["first_accessed_at"] = State.Date(n.FirstAccessed),
                    ["icon"] = $"{b}/images/file-types/{type.ToLowerInvariant()}.png",
                    ["screenshot"] = type == "VIDEO" ? $"{b}/screenshots/{n.Id}.jpg" : null,
                    ["is_mp4_available"] = type == "VIDEO" && n.Mp4Status == "COMPLETED",
                    ["is_shared"] = n.SharedWith.Count > 0,
                    ["opensubtitles_hash"] = null,
                    ["size"] = state.SizeOf(n),
                    ["file_type"] = type,
                    ["folder_type"] = n.IsFolder ? "REGULAR" : null,
                    ["start_from"] = n.StartFrom,
                    ["extension"] = n.IsFolder ? null : Path.GetExtension(n.Name).TrimStart('.')
                };
            }

            Dictionary<string, object> TransferJson(Transfer t)
            {
                var size = (long)t.Content.Length;
                var done = t.Status == "COMPLETED";
                return new Dictionary<string, object>
                {
                    ["id"] = t.Id, ["name"] = t.Name, ["source"] = t.Source, ["type"] = t.Type, ["status"] = t.Status,
                    ["status_message"] = t.Status switch { "IN_QUEUE" => "In queue", "DOWNLOADING" => $"Downloading, {t.Percent}% done", "COMPLETED" => "Completed", _ => t.Status },
                    ["percent_done"] = t.Percent, ["size"] = size, ["downloaded"] = size * t.Percent / 100, ["uploaded"] = 0,
                    ["estimated_time"] = done ? 0 : Math.Max(0, (int)Math.Ceiling(state.TransferSeconds - (State.Now - t.Created).TotalSeconds)),
                    ["down_speed"] = t.Status == "DOWNLOADING" ? (int)(size / Math.Max(state.TransferSeconds, 1)) : 0, ["up_speed"] = 0,
                    ["save_parent_id"] = t.SaveParentId, ["file_id"] = t.FileId, ["download_id"] = t.Id,
                    ["created_at"] = State.Date(t.Created), ["finished_at"] = State.Date(t.Finished),
                    ["availability"] = 100, ["current_ratio"] = 0.0, ["created_torrent"] = false, ["extract"] = false, ["is_private"] = false,
                    ["simulated"] = false, ["links"] = Array.Empty<string>(), ["peers_connected"] = 0, ["peers_getting_from_us"] = 0,
                    ["peers_sending_to_us"] = 0, ["seconds_seeding"] = 0, ["error_message"] = null, ["callback_url"] = null,
                    ["client_ip"] = null, ["subscription_id"] = null, ["torrent_link"] = null, ["tracker_message"] = null
                };
            }

            Dictionary<string, object> UserJson(User user, string b) => new()
            {
                ["id"] = user.Id, ["name"] = user.Name, ["avatar_url"] = $"{b}/avatars/{user.Name}.png"
            };

            Dictionary<string, object> ExtractionJson(Extraction e) => new()
            {
                ["id"] = e.Id, ["name"] = e.Name, ["files"] = new[] { e.FileId }, ["status"] = e.Status, ["message"] = e.Message, ["num_parts"] = "1"
            };

            // A list of files, with a cursor for the rest when there are more than perPage.
            IResult Page(User u, List<Node> list, int? perPage, string b, Node parent)
            {
                var take = perPage ?? list.Count;
                var answer = new Dictionary<string, object> { ["status"] = "OK", ["files"] = list.Take(take).Select(n => FileJson(n, b)).ToList() };
                if (parent != null)
                {
                    answer["parent"] = FileJson(parent, b);
                }

                if (list.Count > take)
                {
                    var cursor = Guid.NewGuid().ToString("N");
                    state.Cursors[cursor] = (u.Id, list.Skip(take).Select(n => n.Id).ToList());
                    answer["cursor"] = cursor;
                }

                return Results.Json(answer);
            }

            IResult Continue(HttpContext c, User u, string body)
            {
                var request = JsonNode.Parse(body.Trim().Length > 0 ? body : "{}") as JsonObject ?? new JsonObject();
                var cursor = request["cursor"]?.ToString() ?? "";
                if (!state.Cursors.Remove(cursor, out var rest) || rest.Owner != u.Id)
                {
                    return Error(400, "InvalidCursor", "The cursor is not valid.");
                }

                var perPage = int.TryParse(request["per_page"]?.ToString(), out var pp) && pp > 0 ? pp : 100;
                return Page(u, rest.Ids.Select(id => state.Live(u, id)).Where(n => n != null).ToList(), perPage, Base(c), null);
            }

            // The user's files of the ids (comma separated), or null when one is unknown or the root.
            List<Node> Files(User u, string ids)
            {
                var nodes = Ids(ids).Select(id => state.Live(u, id)).ToList();
                return nodes.Count == 0 || nodes.Any(n => n == null || n.Id == 0) ? null : nodes;
            }

            // A new transfer of the user's into the folder, queued now; its content tells where it came from.
            Transfer AddTransfer(User u, string name, string source, string type, long saveParentId)
            {
                var transfer = new Transfer { Id = state.NextId(), Owner = u.Id, Name = name, Source = source, Type = type, SaveParentId = saveParentId, Created = State.Now };
                // Unlike the hosted service, a transfer fetches nothing from its source. Its
                // content is only this one generated line of text naming the transfer id and the
                // source, so a finished transfer yields a small text file whatever the link
                // pointed to.
                transfer.Content = Encoding.UTF8.GetBytes($"Fetched by transfer {transfer.Id} from {source}\n");
                state.Transfers.Add(transfer);
                return transfer;
            }

            IResult Redirect(HttpContext c, User u, Node n, string name, bool mp4 = false)
            {
                n.FirstAccessed ??= State.Now;
                return Results.Redirect($"{Base(c)}/content/{n.Id}/{Uri.EscapeDataString(name)}?oauth_token={Uri.EscapeDataString(u.Token)}{(mp4 ? "&format=mp4" : "")}");
            }

            List<Node> Subtitles(User u, Node video)
            {
                var stem = Path.GetFileNameWithoutExtension(video.Name);
                return state.Children(u.Id, video.ParentId)
                    .Where(n => n.Name.EndsWith(".srt", StringComparison.OrdinalIgnoreCase))
                    .Where(n => Path.GetFileNameWithoutExtension(n.Name) == stem || n.Name.StartsWith(stem + ".", StringComparison.Ordinal))
                    .OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList();
            }

            // ---- sign-in, account

            app.MapGet("/v2/oauth2/authenticate", (HttpContext c) =>
            {
                var q = c.Request.Query;
                var redirect = q["redirect_uri"].ToString();
                if (string.IsNullOrEmpty(q["client_id"]) || q["response_type"] != "token" || !Uri.TryCreate(redirect, UriKind.Absolute, out _))
                {
                    return Results.Text("client_id, response_type=token and an absolute redirect_uri are needed.", statusCode: 400);
                }

                lock (state)
                {
                    // Unlike the hosted sign-in page, no form is shown and no credentials are
                    // asked for. Any request with a client_id, response_type=token and an absolute
                    // redirect_uri is sent straight back with the token of the one signed-in user
                    // in the URL fragment. The client_id itself is never checked against anything.
                    return Results.Redirect(redirect + "#access_token=" + Uri.EscapeDataString(state.SignedIn.Token));
                }
            });

            Get("/v2/account/info", (c, u) =>
            {
                var used = state.DiskUsed(u);
                return Ok(("info", new Dictionary<string, object>
                {
                    ["account_active"] = u.PlanExpires > State.Now, ["user_id"] = u.Id, ["username"] = u.Name, ["mail"] = u.Mail,
                    ["plan_expiration_date"] = State.Date(u.PlanExpires), ["subtitle_languages"] = u.Settings["subtitle_languages"]?.DeepClone(),
                    ["avatar_url"] = $"{Base(c)}/avatars/{u.Name}.png", ["days_until_files_deletion"] = u.DaysUntilDeletion,
                    ["simultaneous_download_limit"] = u.DownloadLimit,
                    ["disk"] = new Dictionary<string, object> { ["avail"] = Math.Max(0, u.DiskSize - used), ["used"] = used, ["size"] = u.DiskSize },
                    ["settings"] = u.Settings.DeepClone()
                }));
            });

            Get("/v2/account/settings", (c, u) =>
            {
                var answer = new Dictionary<string, object> { ["status"] = "OK", ["settings"] = u.Settings.DeepClone() };
                foreach (var (key, value) in u.Settings)
                {
                    answer[key] = value?.DeepClone();
                }

                return Results.Json(answer);
            });

            Post("/v2/account/settings", (c, u, body) =>
            {
                foreach (var (key, value) in JsonNode.Parse(Uri.UnescapeDataString(body)).AsObject())
                {
                    u.Settings[key] = value?.DeepClone();
                }

                return Ok();
            });

            // ---- files

            Get("/v2/files/list", (c, u) =>
            {
                var q = c.Request.Query;
                var parentId = string.IsNullOrEmpty(q["parent_id"]) ? 0 : long.TryParse(q["parent_id"], out var p) ? p : -2;
                var perPage = int.TryParse(q["per_page"], out var pp) && pp > 0 ? pp : (int?)null;
                Node parent = null;
                IEnumerable<Node> files;
                if (parentId == -1)
                {
                    files = state.LiveNodes(u);
                }
                else if ((parent = state.Live(u, parentId)) == null)
                {
                    return NotFound();
                }
                else
                {
                    files = parent.IsFolder ? state.Children(u.Id, parent.Id) : Enumerable.Empty<Node>();
                }

                var types = q["file_type"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                files = types.Length == 0 ? files : files.Where(n => types.Contains(State.TypeOf(n.Name, n.IsFolder)));
                return Page(u, Sort(files, q["sort_by"].ToString() is { Length: > 0 } s ? s : q["sort"].ToString(), state).ToList(), perPage, Base(c), parent);
            });

            Post("/v2/files/list/continue", Continue);

            Get("/v2/files/search", (c, u) =>
            {
                var q = c.Request.Query;
                var query = q["query"].ToString();
                var perPage = int.TryParse(q["per_page"], out var pp) && pp > 0 ? pp : (int?)null;
                var found = state.LiveNodes(u).Where(n => query.Length > 0 && n.Name.Contains(query, StringComparison.OrdinalIgnoreCase));
                return Page(u, Sort(found, "NAME_ASC", state).ToList(), perPage, Base(c), null);
            });

            Post("/v2/files/search/continue", Continue);

            Get("/v2/files/{id:long}", (c, u) =>
            {
                var n = state.Live(u, RouteId(c));
                return n == null ? NotFound() : Ok(("file", FileJson(n, Base(c))));
            });

            Post("/v2/files/create-folder", (c, u, body) =>
            {
                var form = Form(body);
                var name = form.GetValueOrDefault("name");
                var parent = long.TryParse(form.GetValueOrDefault("parent_id"), out var pid) ? state.Live(u, pid) : null;
                if (parent?.IsFolder != true)
                {
                    return NotFound();
                }

                return string.IsNullOrWhiteSpace(name) ? Error(400, "BadRequest", "A folder needs a name.") : Ok(("file", FileJson(state.AddNode(u, parent.Id, name, null, true), Base(c))));
            });

            Post("/v2/files/rename", (c, u, body) =>
            {
                var form = Form(body);
                var n = long.TryParse(form.GetValueOrDefault("file_id"), out var id) && id != 0 ? state.Live(u, id) : null;
                var name = form.GetValueOrDefault("name");
                if (n == null)
                {
                    return NotFound();
                }

                if (string.IsNullOrWhiteSpace(name))
                {
                    return Error(400, "BadRequest", "A name is needed.");
                }

                n.Name = name;
                n.Updated = State.Now;
                return Ok();
            });

            Post("/v2/files/delete", (c, u, body) =>
            {
                var nodes = Files(u, Form(body).GetValueOrDefault("file_ids"));
                if (nodes == null)
                {
                    return NotFound();
                }

                if (u.TrashEnabled)
                {
                    nodes.ForEach(n => n.Deleted = State.Now);
                }
                else
                {
                    state.Purge(nodes);
                }

                return Ok();
            });

            Post("/v2/files/move", (c, u, body) =>
            {
                var form = Form(body);
                var target = long.TryParse(form.GetValueOrDefault("parent_id"), out var pid) ? state.Live(u, pid) : null;
                var nodes = Files(u, form.GetValueOrDefault("file_ids"));
                if (target?.IsFolder != true || nodes == null)
                {
                    return NotFound();
                }

                if (nodes.Any(n => state.Subtree(n).Any(s => s.Id == target.Id)))
                {
                    return Error(400, "BadRequest", "A folder can't move into itself.");
                }

                nodes.ForEach(n => { n.ParentId = target.Id; n.Updated = State.Now; });
                return Ok();
            });

            app.MapPost("/v2/files/upload", async (HttpContext c) =>
            {
                var (fileName, bytes) = await ReadUpload(c.Request);
                return Api(c, u =>
                {
                    var parent = long.TryParse(c.Request.Query["parent_id"].ToString() is { Length: > 0 } s ? s : "0", out var pid) ? state.Live(u, pid) : null;
                    if (bytes == null || string.IsNullOrWhiteSpace(fileName))
                    {
                        return Error(400, "BadRequest", "No file came with the request.");
                    }

                    if (parent?.IsFolder != true)
                    {
                        return NotFound();
                    }

                    // A torrent is known by its content (the app uploads a shared one under a made-up name); anything else is a file.
                    if (State.TorrentName(bytes) is not { } torrentName)
                    {
                        return Ok(("file", FileJson(state.AddNode(u, parent.Id, fileName, bytes), Base(c))));
                    }

                    return Ok(("transfer", TransferJson(AddTransfer(u, torrentName, fileName, "TORRENT", parent.Id))));
                });
            }).WithMetadata(new Microsoft.AspNetCore.Mvc.DisableRequestSizeLimitAttribute());

            foreach (var path in new[] { "download", "stream" })
            {
                Get("/v2/files/{id:long}/" + path, (c, u) => FileOf(c, u) is { IsFolder: false } n ? Redirect(c, u, n, n.Name) : NotFound());
            }

            Get("/v2/files/{id:long}/stream.mp3", (c, u) => FileOf(c, u) is { } n && State.TypeOf(n.Name, n.IsFolder) == "AUDIO" ? Redirect(c, u, n, n.Name) : NotFound());
            foreach (var path in new[] { "mp4/stream", "mp4/download" })
            {
                Get("/v2/files/{id:long}/" + path, (c, u) => FileOf(c, u) is { Mp4Status: "COMPLETED" } n ? Redirect(c, u, n, Path.ChangeExtension(n.Name, ".mp4"), true) : NotFound());
            }

            Get("/v2/files/{id:long}/mp4", (c, u) =>
            {
                var n = FileOf(c, u);
                return n == null || State.TypeOf(n.Name, n.IsFolder) != "VIDEO" ? NotFound()
                    : Ok(("mp4", new Dictionary<string, object> { ["status"] = n.Mp4Status, ["percent_done"] = n.Mp4Percent, ["size"] = n.Mp4Status == "COMPLETED" ? n.Content.Length : null }));
            });

            Post("/v2/files/{id:long}/mp4", (c, u, body) =>
            {
                var n = FileOf(c, u);
                if (n == null || State.TypeOf(n.Name, n.IsFolder) != "VIDEO")
                {
                    return NotFound();
                }

                if (n.Mp4Status == "NOT_AVAILABLE")
                {
                    n.Mp4Status = "IN_QUEUE";
                    n.Mp4Started = State.Now;
                }

                return Ok();
            });

            Get("/v2/files/{id:long}/subtitles", (c, u) =>
            {
                var n = FileOf(c, u);
                if (n == null || State.TypeOf(n.Name, n.IsFolder) != "VIDEO")
                {
                    return NotFound();
                }

                var fallback = u.Settings["subtitle_languages"]?.AsArray().FirstOrDefault()?.GetValue<string>() ?? "und";
                var subtitles = Subtitles(u, n).Select(s => new Dictionary<string, object>
                {
                    ["key"] = s.Id.ToString(), ["name"] = s.Name, ["source"] = "folder",
                    ["language"] = Regex.Match(s.Name, @"\.([A-Za-z]{2,3})\.srt$") is { Success: true } m ? m.Groups[1].Value : fallback
                }).ToList();
                return Ok(("subtitles", subtitles), ("default", subtitles.FirstOrDefault()?["key"]));
            });

            Get("/v2/files/{id:long}/subtitles/{key}", (c, u) =>
            {
                var n = FileOf(c, u);
                var srt = n == null ? null : Subtitles(u, n).FirstOrDefault(s => s.Id.ToString() == (string)c.Request.RouteValues["key"]);
                if (srt == null)
                {
                    return NotFound();
                }

                var text = Encoding.UTF8.GetString(srt.Content);
                return c.Request.Query["format"] == "webvtt"
                    ? Results.Text("WEBVTT\n\n" + Regex.Replace(text.Replace("\r\n", "\n"), @"(\d\d:\d\d:\d\d),(\d\d\d)", "$1.$2"), "text/vtt")
                    : Results.Text(text, "application/x-subrip");
            });

            Get("/v2/files/{id:long}/next-file", (c, u) =>
            {
                var n = FileOf(c, u);
                if (n == null || n.IsFolder)
                {
                    return NotFound();
                }

                var type = c.Request.Query["file_type"].ToString() is { Length: > 0 } t ? t : State.TypeOf(n.Name, false);
                var next = state.Children(u.Id, n.ParentId).Where(s => State.TypeOf(s.Name, s.IsFolder) == type)
                    .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault(s => StringComparer.OrdinalIgnoreCase.Compare(s.Name, n.Name) > 0);
                return next == null ? Ok() : Ok(("next_file", new Dictionary<string, object> { ["id"] = next.Id, ["name"] = next.Name, ["file_type"] = type }));
            });

            Post("/v2/files/{id:long}/start-from/set", (c, u, body) =>
            {
                var n = FileOf(c, u);
                if (n == null)
                {
                    return NotFound();
                }

                if (!double.TryParse(Form(body).GetValueOrDefault("time"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var time) || time < 0)
                {
                    return Error(400, "BadRequest", "time must be a number of seconds.");
                }

                n.StartFrom = time;
                return Ok();
            });

            Post("/v2/files/watch-status", (c, u, body) =>
            {
                var form = Form(body);
                var nodes = Files(u, form.GetValueOrDefault("file_ids"));
                if (nodes == null)
                {
                    return NotFound();
                }

                var watched = form.GetValueOrDefault("watched") == "true";
                nodes.ForEach(n => n.FirstAccessed = watched ? n.FirstAccessed ?? State.Now : null);
                return Ok();
            });

            Post("/v2/files/extract", (c, u, body) =>
            {
                JsonObject request;
                try
                {
                    request = JsonNode.Parse(body).AsObject();
                }
                catch (System.Text.Json.JsonException)
                {
                    return Error(400, "BadRequest", "The body is not JSON.");
                }

                var archives = Ids(request["user_file_ids"]?.ToString()).Select(id => state.Live(u, id)).ToList();
                if (archives.Count == 0 || archives.Any(n => n == null || State.TypeOf(n.Name, n.IsFolder) != "ARCHIVE"))
                {
                    return NotFound();
                }

                foreach (var archive in archives)
                {
                    state.Extractions.Add(new Extraction { Id = state.NextId(), Owner = u.Id, FileId = archive.Id, Name = archive.Name, Due = State.Now.AddSeconds(state.ExtractSeconds) });
                }

                return Ok(("extractions", state.Extractions.Where(e => e.Owner == u.Id).Select(ExtractionJson).ToList()));
            });

            Get("/v2/files/extract", (c, u) => Ok(("extractions", state.Extractions.Where(e => e.Owner == u.Id).Select(ExtractionJson).ToList())));

            app.MapGet("/content/{id:long}/{name}", (HttpContext c, long id) =>
            {
                lock (state)
                {
                    var u = state.UserByToken(Token(c.Request));
                    var n = u == null ? null : state.Live(u, id);
                    return n == null || n.IsFolder ? Results.NotFound()
                        : Results.Bytes(n.Content, c.Request.Query["format"] == "mp4" ? "video/mp4" : State.ContentTypeOf(n.Name, false), enableRangeProcessing: true);
                }
            });

            // ---- zips

            Post("/v2/zips/create", (c, u, body) =>
            {
                var nodes = Files(u, Form(body).GetValueOrDefault("file_ids"));
                if (nodes == null)
                {
                    return NotFound();
                }

                var zip = new ZipJob
                {
                    Id = state.NextId(), Owner = u.Id, Name = nodes.Count == 1 ? nodes[0].Name : "files",
                    Bytes = State.MakeZip(nodes.SelectMany(n => state.ZipEntries(n, ""))), Ready = State.Now.AddSeconds(state.ZipSeconds)
                };
                state.Zips.Add(zip);
                return Ok(("zip_id", zip.Id));
            });

            Get("/v2/zips/{id:long}", (c, u) =>
            {
                var zip = state.Zips.FirstOrDefault(z => z.Id == RouteId(c) && z.Owner == u.Id);
                if (zip == null)
                {
                    return NotFound();
                }

                object url = zip.Ready <= State.Now ? $"{Base(c)}/content/zips/{zip.Id}/{Uri.EscapeDataString(zip.Name)}.zip?oauth_token={Uri.EscapeDataString(u.Token)}" : false;
                return Ok(("zip_id", zip.Id), ("url", url), ("size", zip.Ready <= State.Now ? zip.Bytes.Length : null));
            });

            app.MapGet("/content/zips/{id:long}/{name}", (HttpContext c, long id) =>
            {
                lock (state)
                {
                    var u = state.UserByToken(Token(c.Request));
                    var zip = state.Zips.FirstOrDefault(z => z.Id == id && z.Owner == u?.Id && z.Ready <= State.Now);
                    return zip == null ? Results.NotFound() : Results.Bytes(zip.Bytes, "application/zip", enableRangeProcessing: true);
                }
            });

            // ---- sharing with friends, public links

            Post("/v2/files/share", (c, u, body) =>
            {
                var form = Form(body);
                var nodes = Files(u, form.GetValueOrDefault("file_ids"));
                var friends = (form.GetValueOrDefault("friends") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                friends = friends.Contains("everyone") ? u.Friends.ToArray() : friends;
                if (nodes == null)
                {
                    return NotFound();
                }

                if (friends.Length == 0 || friends.Any(f => !u.Friends.Contains(f)))
                {
                    return Error(400, "BadRequest", "Files can be shared with friends only.");
                }

                nodes.ForEach(n => n.SharedWith.UnionWith(friends));
                return Ok();
            });

            Get("/v2/files/shared", (c, u) => Ok(("shared", state.LiveNodes(u).Where(n => n.SharedWith.Count > 0)
                .Select(n => { var json = FileJson(n, Base(c)); json["shared_with"] = n.SharedWith.Count; return json; }).ToList())));

            Post("/v2/files/{id:long}/unshare", (c, u, body) =>
            {
                var n = FileOf(c, u);
                if (n == null)
                {
                    return NotFound();
                }

                var shares = (Form(body).GetValueOrDefault("shares") ?? "everyone").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (shares.Contains("everyone"))
                {
                    n.SharedWith.Clear();
                }
                else
                {
                    n.SharedWith.ExceptWith(shares);
                }

                return Ok();
            });

            Post("/v2/files/{id:long}/share_public", (c, u, body) =>
            {
                var n = FileOf(c, u);
                var mail = Form(body).GetValueOrDefault("receiver_mail") ?? "";
                if (n == null || n.IsFolder)
                {
                    return NotFound();
                }

                if (!Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+$"))
                {
                    return Error(400, "BadRequest", "receiver_mail is not an e-mail address.");
                }

                if (state.Links.Count(l => l.Owner == u.Id && l.Expires > State.Now) >= state.PublicShareLimit)
                {
                    return Error(400, "PUBLIC_SHARE_EXCEEDED_LIMIT", "PUBLIC_SHARE_EXCEEDED_LIMIT");
                }

                state.Links.Add(new PublicLink { Id = state.NextId(), Owner = u.Id, FileId = n.Id, Mail = mail, Created = State.Now, Expires = State.Now.AddDays(state.LinkDays) });
                return Ok();
            });

            Get("/v2/files/public/list", (c, u) => Ok(("links", state.Links
                .Where(l => l.Owner == u.Id && l.Expires > State.Now)
                .Select(l => (Link: l, File: state.Live(u, l.FileId)))
                .Where(x => x.File != null)
                .Select(x => new Dictionary<string, object>
                {
                    ["id"] = x.Link.Id, ["created_at"] = State.Date(x.Link.Created), ["expiration_date"] = State.Date(x.Link.Expires), ["receiver_mail"] = x.Link.Mail,
                    ["user_file"] = new Dictionary<string, object>
                    {
                        ["id"] = x.Link.FileId, ["name"] = x.File.Name,
                        ["screenshot"] = State.TypeOf(x.File.Name, false) == "VIDEO" ? $"{Base(c)}/screenshots/{x.Link.FileId}.jpg" : null
                    }
                }).ToList())));

            app.MapDelete("/v2/files/public/list/{id:long}", (HttpContext c, long id) =>
                Api(c, u => state.Links.RemoveAll(l => l.Id == id && l.Owner == u.Id) > 0 ? Ok() : NotFound()));

            // ---- trash

            Get("/v2/trash/list", (c, u) => Ok(("files", state.Nodes.Where(n => n.Owner == u.Id && n.Deleted != null).OrderByDescending(n => n.Deleted).Select(n =>
            {
                var json = FileJson(n, Base(c));
                json["deleted_at"] = State.Date(n.Deleted);
                json["expiration_date"] = State.Date(n.Deleted.Value.AddDays(state.TrashDays));
                return json;
            }).ToList())));

            Post("/v2/trash/restore", (c, u, body) =>
            {
                var nodes = Trashed(state, u, Form(body).GetValueOrDefault("file_ids"));
                if (nodes == null)
                {
                    return NotFound();
                }

                foreach (var n in nodes)
                {
                    n.Deleted = null;
                    n.ParentId = state.Live(u, n.ParentId)?.IsFolder == true ? n.ParentId : 0;
                }

                return Ok();
            });

            Post("/v2/trash/delete", (c, u, body) =>
            {
                var nodes = Trashed(state, u, Form(body).GetValueOrDefault("file_ids"));
                if (nodes == null)
                {
                    return NotFound();
                }

                state.Purge(nodes);
                return Ok();
            });

            Post("/v2/trash/empty", (c, u, body) =>
            {
                state.Purge(state.Nodes.Where(n => n.Owner == u.Id && n.Deleted != null).ToList());
                return Ok();
            });

            // ---- transfers

            Get("/v2/transfers/list", (c, u) => Ok(("transfers", state.Transfers.Where(t => t.Owner == u.Id).Select(TransferJson).ToList())));

            Get("/v2/transfers/count", (c, u) => Ok(("count", state.Transfers.Count(t => t.Owner == u.Id)), ("frontend_version", state.FrontendVersion)));

            Get("/v2/transfers/{id:long}", (c, u) =>
                state.Transfers.FirstOrDefault(t => t.Id == RouteId(c) && t.Owner == u.Id) is { } t ? Ok(("transfer", TransferJson(t))) : NotFound());

            Post("/v2/transfers/add", (c, u, body) =>
            {
                var form = Form(body);
                var url = form.GetValueOrDefault("url");
                var parent = long.TryParse(form.GetValueOrDefault("save_parent_id") ?? "0", out var pid) ? state.Live(u, pid) : null;
                var name = url == null ? null : TransferName(url);
                if (name == null)
                {
                    return Error(400, "Alert", "Could not find anything to download there.");
                }

                if (parent?.IsFolder != true)
                {
                    return NotFound();
                }

                var type = url.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase) ? "TORRENT" : "URL";
                return Ok(("transfer", TransferJson(AddTransfer(u, name, url, type, parent.Id))));
            });

            Post("/v2/transfers/cancel", (c, u, body) =>
            {
                var ids = Ids(Form(body).GetValueOrDefault("transfer_ids"));
                state.Transfers.RemoveAll(t => t.Owner == u.Id && ids.Contains(t.Id));
                return Ok();
            });

            Post("/v2/transfers/clean", (c, u, body) =>
            {
                state.Transfers.RemoveAll(t => t.Owner == u.Id && (t.Status == "COMPLETED" || t.Status == "SEEDING" || t.Status == "ERROR"));
                return Ok();
            });

            Post("/v2/transfers/retry", (c, u, body) =>
            {
                var ids = Ids(Form(body).GetValueOrDefault("transfer_ids"));
                var transfers = state.Transfers.Where(t => t.Owner == u.Id && ids.Contains(t.Id)).ToList();
                if (transfers.Count == 0)
                {
                    return NotFound();
                }

                if (transfers.Any(t => t.Status != "ERROR"))
                {
                    return Error(400, "BadRequest", "Only failed transfers can be retried.");
                }

                transfers.ForEach(t => { t.Status = "IN_QUEUE"; t.Percent = 0; t.Created = State.Now; });
                return Ok();
            });

            // ---- friends

            Get("/v2/friends/list", (c, u) => Ok(("friends", u.Friends.Select(state.UserNamed).Select(f => UserJson(f, Base(c))).ToList())));
            Get("/v2/friends/waiting-requests", (c, u) => Ok(("friends", u.Incoming.Select(state.UserNamed).Select(f => UserJson(f, Base(c))).ToList())));
            Get("/v2/friends/waiting-requests-count", (c, u) => Ok(("count", u.Incoming.Count)));

            Post("/v2/friends/user-search", (c, u, body) =>
            {
                var name = Form(body).GetValueOrDefault("name")?.Trim() ?? "";
                return Ok(("users", state.Users
                    .Where(o => o != u && !u.Friends.Contains(o.Name) && name.Length > 0 && o.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                    .Select(o => { var json = UserJson(o, Base(c)); json["invited"] = u.Outgoing.Contains(o.Name); return json; }).ToList()));
            });

            // Changes both users' lists: a request, its approval or denial, or the end of a friendship.
            IResult Friendship(HttpContext c, User u, Func<User, User, IResult> change)
            {
                var other = state.UserNamed((string)c.Request.RouteValues["name"]);
                return other == null || other == u ? NotFound() : change(u, other);
            }

            Post("/v2/friends/{name}/request", (c, u, body) => Friendship(c, u, (me, other) =>
            {
                if (me.Friends.Contains(other.Name) || me.Outgoing.Contains(other.Name))
                {
                    return Error(400, "BadRequest", "Already friends or already asked.");
                }

                me.Outgoing.Add(other.Name);
                other.Incoming.Add(me.Name);
                return Ok();
            }));

            Post("/v2/friends/{name}/approve", (c, u, body) => Friendship(c, u, (me, other) =>
            {
                if (!me.Incoming.Remove(other.Name))
                {
                    return Error(400, "BadRequest", "There is no request from that user.");
                }

                other.Outgoing.Remove(me.Name);
                me.Friends.Add(other.Name);
                other.Friends.Add(me.Name);
                return Ok();
            }));

            Post("/v2/friends/{name}/deny", (c, u, body) => Friendship(c, u, (me, other) =>
            {
                if (!me.Incoming.Remove(other.Name))
                {
                    return Error(400, "BadRequest", "There is no request from that user.");
                }

                other.Outgoing.Remove(me.Name);
                return Ok();
            }));

            Post("/v2/friends/{name}/unfriend", (c, u, body) => Friendship(c, u, (me, other) =>
            {
                if (!me.Friends.Remove(other.Name))
                {
                    return Error(400, "BadRequest", "Not friends.");
                }

                other.Friends.Remove(me.Name);
                foreach (var n in state.Nodes.Where(n => n.Owner == me.Id || n.Owner == other.Id))
                {
                    n.SharedWith.Remove(n.Owner == me.Id ? other.Name : me.Name);
                }

                return Ok();
            }));

            // ---- the other hosts: media details, the app store's page, images

            app.MapGet("/get-media-details", (HttpContext c) =>
                MediaDetails(c.Request.Query["fileName"].ToString(), Base(c)) is { } details ? Results.Json(details) : Results.Json(new { error = "No title in the file name." }, statusCode: 404));

            app.MapGet("/store/apps/details", (HttpContext c) =>
            {
                var id = c.Request.Query["id"].ToString();
                string version;
                lock (state)
                {
                    version = state.StoreVersions.GetValueOrDefault(id);
                }

                var name = WebUtility.HtmlEncode(id);
                // The store page here holds only a title, a heading and the version inside an
                // itemprop="softwareVersion" element, far less than a full app store page. An id
                // missing from the seeded versions gets a 404 with no body.
                return version == null ? Results.NotFound()
                    : Results.Content($"<!DOCTYPE html><html><head><title>{name}</title></head><body><h1>{name}</h1><div>Current Version</div><div itemprop=\"softwareVersion\"> {WebUtility.HtmlEncode(version)} </div></body></html>", "text/html");
            });

            foreach (var prefix in new[] { "/images", "/clientforputio/images", "/posters", "/screenshots", "/avatars" })
            {
                // Every path under these prefixes, existing or not, gets the same fixed PNG bytes.
                // The image hosts being imitated serve a distinct image for each path.
                app.MapGet(prefix + "/{**path}", () => Results.Bytes(Placeholder, "image/png"));
            }

            return app;

            Node FileOf(HttpContext c, User u) => state.Live(u, RouteId(c)) is { Id: not 0 } n ? n : null;
        }

        private static long RouteId(HttpContext c) => long.Parse(c.Request.RouteValues["id"]?.ToString() ?? "0");

        private static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";

        private static string Token(HttpRequest r)
        {
            var query = r.Query["oauth_token"].ToString();
            var header = Regex.Match(r.Headers.Authorization.ToString(), @"^\s*(token|bearer)\s+(\S+)", RegexOptions.IgnoreCase);
            return query.Length > 0 ? query : header.Success ? header.Groups[2].Value : null;
        }

        private static IResult Ok(params (string Key, object Value)[] fields)
        {
            var answer = new Dictionary<string, object> { ["status"] = "OK" };
            foreach (var (key, value) in fields)
            {
                answer[key] = value;
            }

            return Results.Json(answer);
        }

        private static IResult Error(int code, string type, string message) => Results.Json(
            new Dictionary<string, object> { ["status"] = "ERROR", ["status_code"] = code, ["error_type"] = type, ["error_message"] = message }, statusCode: code);

        private static IResult NotFound() => Error(404, "NotFound", "Not found.");

        private static List<long> Ids(string text) =>
            (text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => long.TryParse(s, out var id) ? id : -1).ToList();

        private static List<Node> Trashed(State state, User u, string ids)
        {
            var nodes = Ids(ids).Select(id => state.Nodes.FirstOrDefault(n => n.Id == id && n.Owner == u.Id && n.Deleted != null)).ToList();
            return nodes.Count == 0 || nodes.Contains(null) ? null : nodes;
        }

        /// <summary>A form body's fields (application/x-www-form-urlencoded): each name and value decoded once.</summary>
        private static Dictionary<string, string> Form(string body)
        {
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in (body ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                fields[WebUtility.UrlDecode(at < 0 ? pair : pair[..at])] = at < 0 ? "" : WebUtility.UrlDecode(pair[(at + 1)..]);
            }

            return fields;
        }

        private static IEnumerable<Node> Sort(IEnumerable<Node> nodes, string sort, State state) => sort switch
        {
            "NAME_DESC" => nodes.OrderByDescending(n => n.Name, StringComparer.OrdinalIgnoreCase),
            "DATE_ASC" => nodes.OrderBy(n => n.Created),
            "DATE_DESC" => nodes.OrderByDescending(n => n.Created),
            "SIZE_ASC" => nodes.OrderBy(state.SizeOf),
            "SIZE_DESC" => nodes.OrderByDescending(state.SizeOf),
            "TYPE_ASC" => nodes.OrderBy(n => State.TypeOf(n.Name, n.IsFolder)),
            "TYPE_DESC" => nodes.OrderByDescending(n => State.TypeOf(n.Name, n.IsFolder)),
            _ => nodes.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase)
        };

        /// <summary>The name a transfer's file gets: a magnet link's dn, a URL's last path part; null when it is neither.</summary>
        private static string TransferName(string url)
        {
            if (url.StartsWith("magnet:?", StringComparison.OrdinalIgnoreCase))
            {
                var fields = url[8..].Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
                var hash = fields.GetValueOrDefault("xt") is { } xt && xt.StartsWith("urn:btih:", StringComparison.OrdinalIgnoreCase) ? xt[9..] : null;
                return hash == null ? null : fields.TryGetValue("dn", out var dn) && dn.Length > 0 ? Uri.UnescapeDataString(dn.Replace('+', ' ')) : hash;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !(uri.Scheme is "http" or "https" or "ftp") || uri.Host.Length == 0)
            {
                return null;
            }

            var last = Uri.UnescapeDataString(uri.AbsolutePath.TrimEnd('/').Split('/').Last());
            return last.Length > 0 ? last : uri.Host;
        }

        /// <summary>Movie or series details from the file name alone: title, year, type, a stable made-up id.</summary>
        private static Dictionary<string, object> MediaDetails(string fileName, string b)
        {
            // The details come from parsing the file name alone; no catalogue is consulted. Any
            // name that leaves a non-empty title before its year or episode tag gets an answer.
            // The imdbid is a hash of the lower-cased title plus the year, reduced to seven
            // digits, so it is not looked up and need not name a real title.
            var text = Regex.Replace(Path.GetFileNameWithoutExtension(fileName ?? ""), @"\[[^\]]*\]", " ");
            text = Regex.Replace(text, @"[._]+", " ");
            var cut = text.Length;
            var type = "movie";
            var episode = Regex.Match(text, @"\b(S\d{1,2}\s?E\d{1,3}|\d{1,2}x\d{2})\b", RegexOptions.IgnoreCase);
            if (episode.Success)
            {
                type = "series";
                cut = episode.Index;
            }

            var year = Regex.Match(text, @"\(?\b((?:19|20)\d{2})\b\)?");
            var hasYear = year.Success && year.Index > 0 && year.Index <= cut;
            cut = hasYear ? year.Index : cut;
            var title = Regex.Replace(text[..cut], @"\s+", " ").Trim(' ', '-', '(', ')');
            if (title.Length == 0)
            {
                return null;
            }

            var hash = 2166136261u;
            foreach (var ch in (title.ToLowerInvariant() + (hasYear ? year.Groups[1].Value : "")))
            {
                hash = (hash ^ ch) * 16777619u;
            }

            var imdbId = "tt" + (hash % 10_000_000).ToString("D7");
            var details = new Dictionary<string, object> { ["imdbid"] = imdbId, ["title"] = title, ["type"] = type, ["poster"] = $"{b}/posters/{imdbId}.jpg" };
            if (hasYear)
            {
                details["year"] = int.Parse(year.Groups[1].Value);
            }

            return details;
        }

        private static async Task<(string Name, byte[] Bytes)> ReadUpload(HttpRequest request)
        {
            var boundary = Regex.Match(request.ContentType ?? "", @"boundary=""?([^"";]+)").Groups[1].Value;
            if (boundary.Length == 0)
            {
                return (null, null);
            }

            var reader = new MultipartReader(boundary, request.Body);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                // The app ends the header with "filename=\"…\";", so it is read with a pattern, not a strict parser.
                var name = Regex.Match(section.ContentDisposition ?? "", @"filename=""([^""]*)""");
                if (name.Success)
                {
                    using var copy = new MemoryStream();
                    await section.Body.CopyToAsync(copy);
                    return (Path.GetFileName(name.Groups[1].Value), copy.ToArray());
                }
            }

            return (null, null);
        }
    }
}
