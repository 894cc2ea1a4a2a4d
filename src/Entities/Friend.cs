/*
 * Represents a put.io friend or searched user built from API JSON, and runs the friends API calls
 * for it. Each remote call first gives the caller's container a fresh request ID. It then does
 * blocking HTTP work on a thread-pool thread and reports the outcome through a static event
 * carrying that ID, so listeners must match IDs to their own requests. Successful accept, deny,
 * unfriend and list calls also update the shared FriendCache singleton before the event is raised.
 * Avatar bitmaps are fetched lazily from the ImageCache singleton and kept on each instance.
 */
namespace Put.Io.Client.Android.Code.Classes.Entities
{
    using global::Android.Graphics;
    using Helpers;
    using Newtonsoft.Json.Linq;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Utilities;
    using Utilities.Caches;

    /// <summary>
    /// Derives from JsonSerializable, which supplies the Deserialize call that Update(JObject)
    /// relies on.
    /// </summary>
    public class Friend : JsonSerializable
    {
        /// <summary>
        /// Excluded from SQLite mapping; it holds the bitmap once ImageCache returns one, so later
        /// reads skip the cache lookup.
        /// </summary>
        [IgnoreAttribute]
        private Bitmap _avatarImage { get; set; }

        /// <summary>
        /// Each JsonSerializableField gives the JSON key that deserialization maps onto the
        /// property; here the key is "id".
        /// </summary>
        [JsonSerializableField(JsonFieldName = "id")]
        public long? Id { get; set; }

        [JsonSerializableField(JsonFieldName = "name")]
        public string Name { get; set; }

        [JsonSerializableField(JsonFieldName = "avatar_url")]
        public string AvatarUrl { get; set; }

        [JsonSerializableField(JsonFieldName = "invited")]
        public bool? IsInvited { get; set; }

        /// <summary>
        /// A plain field with no JSON mapping. Because it is a field rather than a property, Update
        /// never copies it, so a selection survives a refresh from the server.
        /// </summary>
        public bool IsSelected;

        /// <summary>
        /// Read-only, so the property copy in Update skips it.
        /// </summary>
        public Bitmap AvatarImage
        {
            get
            {
                if (AvatarUrl == null)
                {
                    // Only null short-circuits here; the constructors' default empty string still
                    // goes on to the cache lookup.
                    return null;
                }

                // If Find returns null, nothing is stored and the next read asks the cache again.
                return _avatarImage ?? (_avatarImage = ImageCache.GetInstance().Find(AvatarUrl));
            }
        }

        /// <summary>
        /// Handlers run on the thread-pool thread that finished the request, not on the UI thread.
        /// Because the event is static, each subscriber hears about every instance and must filter
        /// by requestId.
        /// </summary>
        public delegate void RepliedToFriendInvitation(Friend friend, InvitationReplyType replyType, RemoteActionStatus actionStatus, long requestId);

        public static event RepliedToFriendInvitation OnRepliedToFriendInvitation;

        public delegate void FriendInvitedEventHandler(Friend friend, RemoteActionStatus actionStatus, long requestId);

        public static event FriendInvitedEventHandler OnFriendInvited;

        public delegate void FriendUnfriendedEventHandler(Friend friend, RemoteActionStatus actionStatus, long requestId);

        public static event FriendUnfriendedEventHandler OnFriendUnfriended;

        public delegate void FriendListReceivedEventHandler(List<Friend> friendsList, RemoteActionStatus actionStatus, long requestId);

        public static event FriendListReceivedEventHandler OnFriendListReceived;

        public delegate void FriendRequestListReceivedEventHandler(List<Friend> friendsList, RemoteActionStatus actionStatus, long requestId);

        public static event FriendRequestListReceivedEventHandler OnFriendRequestListReceived;

        public delegate void SearchedUserListReceived(List<Friend> usersList, RemoteActionStatus actionStatus, long requestId);

        public static event SearchedUserListReceived OnSearchedUserListReceived;

        /// <summary>
        /// On every failure path the count is 0, so a 0 only means there are no invites when
        /// actionStatus is Success.
        /// </summary>
        public delegate void FriendInvitesCountReceived(int count, RemoteActionStatus actionStatus, long requestId);

        public static event FriendInvitesCountReceived OnFriendInvitationCountReceived;

        public Friend()
        {
            // These defaults keep the values non-null before any JSON arrives.
            Id = 0;
            Name = "";
            AvatarUrl = "";
            IsInvited = false;
        }

        /// <summary>
        /// Sets the same defaults as the parameterless constructor, then overlays the JSON.
        /// </summary>
        public Friend(JObject jsonObj)
        {
            Id = 0;
            Name = "";
            AvatarUrl = "";
            IsInvited = false;
            Update(jsonObj);
        }

        public void Update(JObject jsonObject)
        {
            // Deserializing into a fresh instance and then copying means that any property
            // Deserialize leaves unset carries the fresh defaults (Id 0, empty strings, false).
            // Those defaults replace the current value instead of preserving it.
            Friend friendDetails = new Friend();
            friendDetails.Deserialize(jsonObject);
            Update(friendDetails);
        }

        public void Update(Friend userDetails)
        {
            // Only public instance properties with both a getter and a setter qualify: Id, Name,
            // AvatarUrl and IsInvited. AvatarImage (it has no setter), the private _avatarImage
            // and the IsSelected field are left as they are.
            var properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(i => (i.CanWrite && i.CanRead));
            foreach (var prop in properties)
            {
                var currentValue = prop.GetValue(this);
                var newValue = prop.GetValue(userDetails);
                if (currentValue != newValue)
                {
                    prop.SetValue(this, newValue);
                }
            }
        }

        /// <summary>
        /// Sends a friend request to the user named by Name. A null container makes the call a
        /// silent no-op, and no event is raised.
        /// </summary>
        public void Invite(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            // The ID is stored in the container before the work is queued, so it is already there
            // when any event carrying it fires. It also travels to the work item as its state
            // object.
            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Recovers the request ID from the state argument that was passed to
                // QueueUserWorkItem.
                long rIdCopy = (long)_;

                try
                {
                    // The target user is identified in the path by Name, not by Id.
                    string sUrl = "https://api.put.io/v2/friends/" + Name + "/request?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoPost(sUrl, null, PostType.FormUrlEncoded);

                    // Transport-level failure: the status comes from the connection object, and no
                    // body is parsed.
                    if (!result.ActionStatus)
                    {
                        OnFriendInvited?.Invoke(this, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    // Example: a status of " OK " is trimmed and lowercased to "ok" and counts as
                    // success. A missing status gives null, Trim throws, and the catch reports
                    // Failed.
                    bool status = dataObj.Value<string>("status").Trim().ToLower() == "ok";

                    OnFriendInvited?.Invoke(this, (status ? RemoteActionStatus.Success : Utilities.GetActionStatus(result.ConnectionObject)), rIdCopy);
                }
                catch (Exception ex)
                {
                    // Any exception, including malformed JSON, ends as Failed with the same
                    // request ID.
                    OnFriendInvited?.Invoke(this, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Approves a pending request from the user named by Name; the result comes through
        /// OnRepliedToFriendInvitation with InvitationReplyType.Accepted.
        /// </summary>
        public void AcceptInvitation(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;

                try
                {
                    string sUrl = "https://api.put.io/v2/friends/" + Name + "/approve?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoPost(sUrl, null, PostType.FormUrlEncoded);

                    if (!result.ActionStatus)
                    {
                        OnRepliedToFriendInvitation?.Invoke(this, InvitationReplyType.Accepted, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = dataObj.Value<string>("status").Trim().ToLower() == "ok";

                    // The cache is updated only on an "ok" reply, and before the event fires, so
                    // handlers that read FriendCache already see the new friend.
                    if (status)
                    {
                        FriendCache.GetInstance().AddFriend(this);
                    }

                    OnRepliedToFriendInvitation?.Invoke(this, InvitationReplyType.Accepted, (status ? RemoteActionStatus.Success : Utilities.GetActionStatus(result.ConnectionObject)), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnRepliedToFriendInvitation?.Invoke(this, InvitationReplyType.Accepted, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Follows the same steps as AcceptInvitation but reports Denied; on success it removes
        /// this user from the cached friend requests instead.
        /// </summary>
        public void DenyInvitation(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;
                try
                {
                    string sUrl = "https://api.put.io/v2/friends/" + Name + "/deny?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoPost(sUrl, null, PostType.FormUrlEncoded);

                    if (!result.ActionStatus)
                    {
                        OnRepliedToFriendInvitation?.Invoke(this, InvitationReplyType.Denied, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = dataObj.Value<string>("status").Trim().ToLower() == "ok";
                    if (status)
                    {
                        FriendCache.GetInstance().RemoveFriendRequest(this);
                    }

                    OnRepliedToFriendInvitation?.Invoke(this, InvitationReplyType.Denied, (status ? RemoteActionStatus.Success : Utilities.GetActionStatus(result.ConnectionObject)), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnRepliedToFriendInvitation?.Invoke(this, InvitationReplyType.Denied, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Removes this user as a friend; on an "ok" reply the cache drops the user before
        /// OnFriendUnfriended fires.
        /// </summary>
        public void Unfriend(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;
                try
                {
                    string sUrl = "https://api.put.io/v2/friends/" + Name + "/unfriend?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoPost(sUrl, null, PostType.FormUrlEncoded);

                    if (!result.ActionStatus)
                    {
                        OnFriendUnfriended?.Invoke(this, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = dataObj.Value<string>("status").Trim().ToLower() == "ok";
                    if (status)
                    {
                        FriendCache.GetInstance().RemoveFriend(this);
                    }

                    OnFriendUnfriended?.Invoke(this, (status ? RemoteActionStatus.Success : Utilities.GetActionStatus(result.ConnectionObject)), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnFriendUnfriended?.Invoke(this, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Static: searches users by name and raises OnSearchedUserListReceived with the parsed
        /// list, or with null on any failure.
        /// </summary>
        public static void Search(IRequestIdContainer requestIdContainer, string searchFilter)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;
                try
                {
                    // The filter is sent as a form-encoded body field, concatenated exactly as
                    // given.
                    string postDataUrlEncoded = "name=" + searchFilter;
                    string sUrl = "https://api.put.io/v2/friends/user-search?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoPost(sUrl, postDataUrlEncoded, PostType.FormUrlEncoded);

                    if (!result.ActionStatus)
                    {
                        // Failures pass a null list, so handlers must check actionStatus before
                        // using it.
                        OnSearchedUserListReceived?.Invoke(null, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = dataObj.Value<string>("status").Trim().ToLower() == "ok";

                    if (status)
                    {
                        // Each element of the "users" array goes through
                        // RemoteEntityFactory.ParseFriendEntity. A missing array casts to null and
                        // Select throws, which the catch reports as Failed.
                        List<Friend> usersList = ((JArray)dataObj["users"]).Select(i => Helpers.RemoteEntityFactory.ParseFriendEntity((JObject)i)).ToList();
                        OnSearchedUserListReceived?.Invoke(usersList, RemoteActionStatus.Success, rIdCopy);
                        return;
                    }

                    OnSearchedUserListReceived?.Invoke(null, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnSearchedUserListReceived?.Invoke(null, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Fetches the full friend list; every failure path passes a null list.
        /// </summary>
        public static void GetAllFriends(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;
                try
                {
                    string sUrl = "https://api.put.io/v2/friends/list?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoGet(sUrl);

                    if (!result.ActionStatus)
                    {
                        OnFriendListReceived?.Invoke(null, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = dataObj.Value<string>("status").Trim().ToLower() == "ok";

                    if (status)
                    {
                        List<Friend> friendsList = ((JArray)dataObj["friends"]).Select(i => Helpers.RemoteEntityFactory.ParseFriendEntity((JObject)i)).ToList();
                        // Recorded in FriendCache before the event, so the cache already holds the
                        // list when handlers run.
                        FriendCache.GetInstance().RecordAvailableFriends(friendsList);
                        OnFriendListReceived?.Invoke(friendsList, RemoteActionStatus.Success, rIdCopy);
                        return;
                    }
                    OnFriendListReceived?.Invoke(null, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnFriendListReceived?.Invoke(null, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Fetches incoming pending friend requests, read from the response's "friends" array just
        /// like the friend list.
        /// </summary>
        public static void GetWaitingRequests(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;
                try
                {
                    string sUrl = "https://api.put.io/v2/friends/waiting-requests?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoGet(sUrl);

                    if (!result.ActionStatus)
                    {
                        OnFriendRequestListReceived?.Invoke(null, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = (dataObj.Value<string>("status").Trim().ToLower() == "ok");

                    if (status)
                    {
                        List<Friend> friendsList = ((JArray)dataObj["friends"]).Select(i => Helpers.RemoteEntityFactory.ParseFriendEntity((JObject)i)).ToList();
                        // Recorded as requests, kept apart from friends, before the event fires.
                        FriendCache.GetInstance().RecordAvailableFriendRequests(friendsList);
                        OnFriendRequestListReceived?.Invoke(friendsList, RemoteActionStatus.Success, rIdCopy);
                        return;
                    }

                    OnFriendRequestListReceived?.Invoke(null, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnFriendRequestListReceived?.Invoke(null, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }

        /// <summary>
        /// Asks only for the number of waiting requests, without their details.
        /// </summary>
        public static void GetFriendInviteRequestCount(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }

            long rId = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                long rIdCopy = (long)_;
                try
                {
                    string sUrl = "https://api.put.io/v2/friends/waiting-requests-count?oauth_token=" + Utilities.GetUserToken();

                    HttpActionResult result = Utilities.DoGet(sUrl);

                    if (!result.ActionStatus)
                    {
                        OnFriendInvitationCountReceived?.Invoke(0, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                        return;
                    }

                    JObject dataObj = JObject.Parse(result.DataRead);
                    bool status = (dataObj.Value<string>("status").Trim().ToLower() == "ok");
                    if (status)
                    {
                        // The count comes from the response's "count" key.
                        OnFriendInvitationCountReceived?.Invoke(dataObj.Value<int>("count"), RemoteActionStatus.Success, rIdCopy);
                        return;
                    }

                    // A reply without "ok" takes its status from the connection object, the same
                    // way a transport failure does.
                    OnFriendInvitationCountReceived?.Invoke(0, Utilities.GetActionStatus(result.ConnectionObject), rIdCopy);
                }
                catch (Exception ex)
                {
                    OnFriendInvitationCountReceived?.Invoke(0, RemoteActionStatus.Failed, rIdCopy);
                }
            }, rId);
        }
    }
}
