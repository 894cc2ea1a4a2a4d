using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    /// <summary>
    /// Describes a friend storage cache.
    /// </summary>
    public class FriendCache
    {
        /// <summary>
        /// Defines a list of the available friends.
        /// </summary>
        private ConcurrentDictionary<long, Friend> _availableFriends;

        /// <summary>
        /// Defines a list of the friend requests.
        /// </summary>
        private ConcurrentDictionary<long, Friend> _availableFriendRequests;

        /// <summary>
        /// Defines a static instance of this class.
        /// </summary>
        private static FriendCache _instance;


        /// <summary>
        /// Indicates whether the friend cache has loaded the friend list.
        /// </summary>
        public bool HasFriendsLoaded { get; internal set; }


        /// <summary>
        /// Indicates whether the friend cache has loaded the friend request list.
        /// </summary>
        public bool HasFriendRequestsLoaded { get; internal set; }

        /// <summary>
        /// Returns the number of available friend requests.
        /// </summary>
        public int AvailableRequestCount => _availableFriendRequests.Count;

        /// <summary>
        /// Returns the number of available friends.
        /// </summary>
        public int AvailableFriendCount => _availableFriends.Count;


        /// <summary>
        /// Returns the list of available friends.
        /// </summary>
        public List<Friend> AvailableFriends => _availableFriends.Select(i => i.Value).ToList();

        /// <summary>
        /// Returns the list of available friend requests.
        /// </summary>
        public List<Friend> AvailableFriendRequests => _availableFriendRequests.Select(i => i.Value).ToList();


        /// <summary>
        /// Defines an event invoked when a social event occurs.
        /// </summary>
        public event EventHandler<int> OnFriendRequestCountModified;

        /// <summary>
        /// Defines an event invoked when a social event occurs.
        /// </summary>
        public event EventHandler<List<Friend>> OnFriendListUpdated;

        /// <summary>
        /// Defines an event invoked when a social event occurs.
        /// </summary>
        public event EventHandler<List<Friend>> OnFriendRequestListUpdated;


        /// <summary>
        /// Initiates a new instance of this class.
        /// </summary>
        private FriendCache()
        {
            HasFriendsLoaded = false;
            HasFriendRequestsLoaded = false;

            _availableFriends = new ConcurrentDictionary<long, Friend>();
            _availableFriendRequests = new ConcurrentDictionary<long, Friend>();
        }
        
        /// <summary>
        /// Returns an instance of this class.
        /// </summary>
        /// <returns></returns>
        public static FriendCache GetInstance()
        {
            // The null check and assignment are not synchronised, so two threads calling this
            // before any instance exists can each build their own cache. Only one of them is
            // stored, and handlers attached to the other are lost.
            return _instance ?? (_instance = new FriendCache());
        }

        /// <summary>
        /// Records the available friends.
        /// </summary>
        /// <param name="friends">The list of friends.</param>
        public void RecordAvailableFriends(List<Friend> friends)
        {
            // Add the current list of available friends.
            List<Friend> availableFriends = friends.Where(i => !_availableFriends.ContainsKey(i.Id ?? long.MaxValue))
                                                   .ToList();

            // Filter the friend list and return the cached friends that are not available.
            List<KeyValuePair<long, Friend>> unavailableFriends = _availableFriends.Where(i => !friends.Any(ii => ii.Id == i.Key))
                                                                    .ToList();

            // Add or update each list.
            availableFriends.ForEach(friend =>
                                     {
                                         // A null Id is stored under long.MaxValue, so every
                                         // friend without an Id shares that one slot and the last
                                         // one written wins.
                                         _availableFriends.AddOrUpdate(friend.Id ?? long.MaxValue, friend, (l, friend1) => friend);
                                     });

            // Removal runs after the adds and matches on the incoming Ids. A cached entry whose Id
            // is absent from the incoming list is dropped, so an empty list empties the cache.
            unavailableFriends.ForEach(friend =>
                                       {
                                           _availableFriends.TryRemove(friend.Key, out Friend _);
                                       });

            // This is set even when nothing changed, so an empty first load still counts as
            // loaded.
            HasFriendsLoaded = true;

            // Call the friend list updated event.
            if (availableFriends.Any() || unavailableFriends.Any())
            {
                // An entry that is already cached is never passed to AddOrUpdate, so changed
                // details on an existing friend are not stored and raise no event. Handlers get a
                // snapshot copy, not the live dictionary.
                OnFriendListUpdated?.Invoke(this, _availableFriends.Select(i => i.Value).ToList());
            }
        }

        /// <summary>
        /// Records the available friend requests.
        /// </summary>
        /// <param name="friends">The list of friend requests.</param>
        public void RecordAvailableFriendRequests(List<Friend> friends)
        {
            // Add the current list of available friend requests.
            List<Friend> availableFriends = friends.Where(i => !_availableFriendRequests.ContainsKey(i.Id ?? long.MaxValue))
                                                   .ToList();

            // Filter the friend list and return the cached friend requests that are not available.
            List<KeyValuePair<long, Friend>> unavailableFriends = _availableFriendRequests.Where(i => !friends.Any(ii => ii.Id == i.Key))
                .ToList();

            // Add or update each friend request.
            availableFriends.ForEach(friend =>
                                     {
                                         // A null Id is stored under long.MaxValue, as in the
                                         // friend list, so requests without an Id overwrite each
                                         // other.
                                         _availableFriendRequests.AddOrUpdate(friend.Id ?? long.MaxValue, friend, (l, friend1) => friend);
                                     });

            // Requests whose Id is missing from the incoming list are removed, which makes the
            // incoming list the full set of current requests.
            unavailableFriends.ForEach(friend =>
                                       {
                                           _availableFriendRequests.TryRemove(friend.Key, out Friend _);
                                       });

            // Unlike the list event below, the count event is raised on every call even when
            // nothing changed.
            HasFriendRequestsLoaded = true;

            // Call the friend request list updated event.
            OnFriendRequestCountModified?.Invoke(this, _availableFriendRequests.Count);

            int availableFriendCount = availableFriends.Count();
            int unavailableFriendCount = unavailableFriends.Count();

            // Only additions and removals count as a change. Existing requests are left as cached.
            if (availableFriendCount > 0 || unavailableFriendCount > 0)
            {
                OnFriendRequestListUpdated?.Invoke(this, _availableFriendRequests.Select(i => i.Value).ToList());
            }
        }

        /// <summary>
        /// Records a friends list.
        /// </summary>
        /// <param name="friend">The friend to record.</param>
        public void AddFriend(Friend friend)
        {
            // Despite its name, this holds bit flags: bit 0 means the friend list changed and bit
            // 1 means the request list changed. Each event fires at most once per call.
            byte numberOfFailedFilters = 0;

            // Update the available friends list.
            if (!_availableFriends.ContainsKey(friend.Id ?? long.MaxValue))
            {
                // Save the new friend.
                _availableFriends.AddOrUpdate(friend.Id ?? long.MaxValue, friend, (l, friend1) => friend);

                // This bit is set only when the friend was not cached before. A friend that is
                // already present is left unchanged and raises no event.
                numberOfFailedFilters |= 0b00000001;
            }

            // Update the friend request list.
            if (_availableFriendRequests.ContainsKey(friend.Id ?? long.MaxValue))
            {
                // Accepting a request moves the entry: once someone is a friend, the same Id is
                // taken out of the pending requests.
                _availableFriendRequests.TryRemove(friend.Id ?? long.MaxValue, out Friend _);

                numberOfFailedFilters |= 0b00000010;
            }

            // Call the friend list updated event.
            if ((numberOfFailedFilters & 0b00000001) != 0)
            {
                OnFriendListUpdated?.Invoke(this, _availableFriends.Select(i => i.Value).ToList());
            }

            // Call the friend request list updated event.
            if ((numberOfFailedFilters & 0b00000010) != 0)
            {
                // The count event is raised before the list event, so listeners see the new count
                // first.
                OnFriendRequestCountModified?.Invoke(this, _availableFriendRequests.Count);

                OnFriendRequestListUpdated?.Invoke(this, _availableFriendRequests.Select(i => i.Value).ToList());
            }
        }

        /// <summary>
        /// Records a friend request list.
        /// </summary>
        /// <param name="friend">The friend request to record.</param>
        public void AddFriendRequest(Friend friend)
        {
            // Uses the same bit layout as AddFriend: bit 0 is the friend list and bit 1 is the
            // request list.
            byte numberOfFailedFilters = 0;

            // Update the available friends list.
            if (_availableFriends.ContainsKey(friend.Id ?? long.MaxValue))
            {
                // Remove the current friend item.
                _availableFriends.TryRemove(friend.Id ?? long.MaxValue, out Friend _);

                // An Id becomes a pending request only after it leaves the friend list, so one Id
                // is never kept in both lists by this method.
                numberOfFailedFilters |= 0b00000001;
            }

            // Update the friend request list.
            if (!_availableFriendRequests.ContainsKey(friend.Id ?? long.MaxValue))
            {
                // Save the new friend request.
                _availableFriendRequests.AddOrUpdate(friend.Id ?? long.MaxValue, friend, (l, friend1) => friend);

                numberOfFailedFilters |= 0b00000010;
            }

            // Call the friend list updated event.
            if ((numberOfFailedFilters & 0b00000001) != 0)
            {
                OnFriendListUpdated?.Invoke(this, _availableFriends.Select(i => i.Value).ToList());
            }

            // Call the friend request list updated event.
            if ((numberOfFailedFilters & 0b00000010) != 0)
            {
                // As in AddFriend, the count event is raised before the list event, so count
                // listeners are told about a new request here.
                OnFriendRequestCountModified?.Invoke(this, _availableFriendRequests.Count);

                OnFriendRequestListUpdated?.Invoke(this, _availableFriendRequests.Select(i => i.Value).ToList());
            }
        }

        /// <summary>
        /// Removes the selected friend item from the cache.
        /// </summary>
        /// <param name="friend">The friend item to remove.</param>
        public void RemoveFriend(Friend friend)
        {
            if (_availableFriends.ContainsKey(friend.Id ?? long.MaxValue))
            {
                _availableFriends.TryRemove(friend.Id ?? long.MaxValue, out Friend _);

                // The event fires only when an entry was actually removed. Removing an unknown Id
                // does nothing and raises no event.
                OnFriendListUpdated?.Invoke(this, _availableFriends.Select(i => i.Value).ToList());
            }
        }

        /// <summary>
        /// Removes the selected friend request item from the cache.
        /// </summary>
        /// <param name="friend">The friend request item to remove.</param>
        public void RemoveFriendRequest(Friend friend)
        {
            if (_availableFriendRequests.ContainsKey(friend.Id ?? long.MaxValue))
            {
                _availableFriendRequests.TryRemove(friend.Id ?? long.MaxValue, out Friend _);

                // As in AddFriendRequest, the count event is raised before the list event.
                OnFriendRequestCountModified?.Invoke(this, _availableFriendRequests.Count);
                OnFriendRequestListUpdated?.Invoke(this, _availableFriendRequests.Select(i => i.Value).ToList());
            }
        }

        /// <summary>
        /// Returns a friend item associated with the selected ID.
        /// </summary>
        /// <param name="id">The ID of the whose data is to be retrieved.</param>
        /// <returns></returns>
        public Friend FindFriend(long id)
        {
            Friend result = null;

            // Returns null when the Id is not cached. A friend stored with a null Id can only be
            // found by passing long.MaxValue.
            if (_availableFriends.TryGetValue(id, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns a friend request item associated with the selected ID.
        /// </summary>
        /// <param name="id">The ID of the whose data is to be retrieved.</param>
        /// <returns></returns>
        public Friend FindFriendRequest(long id)
        {
            Friend result = null;

            // Returns null when the Id is not a pending request.
            if (_availableFriendRequests.TryGetValue(id, out result))
            {
                return result;
            }

            return null;
        }
    }
}
