using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using Put.Io.Client.Android.Code.Classes.Entities;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    /// <summary>
    /// Cache to store the transfers that are fetched by the client application. This will also implement an event hanlder that the
    /// platform-implemented notification export will subscribe to in order to perform a local push notificaiton with
    /// the links to the transfers on 100%
    /// </summary>
    internal class TransferCache
    {
        /// <summary>
        /// Event handler for when transfers that have 100% completed
        /// </summary>
        public event EventHandler<Transfer[]> OnTransfersCompletedEventHandler;

        /// <summary>
        /// Singleton handler to handle synchronization of this transfer cache
        /// </summary>
        private static TransferCache _instance;

        /// <summary>
        /// The actual cache instance
        /// </summary>
        private readonly ConcurrentDictionary<long, Transfer> _transferCache;

        /// <summary>
        /// Private constructor
        /// </summary>
        private TransferCache()
        {
            _transferCache = new ConcurrentDictionary<long, Transfer>();
        }

        /// <summary>
        /// Check to see if the cache has any tranfers
        /// </summary>
        /// <returns></returns>
        public bool Any()
        {
            return _transferCache.Any();
        }

        /// <summary>
        /// Takes a transtferr and stores the transfer into the cache. If it already exists, then we will update
        /// the cached transfer with the info from the transfer that was passed. Will return the transfer that was passed
        /// </summary>
        /// <param name="transfer"></param>
        /// <returns></returns>
        public Transfer Record(Transfer transfer)
        {
            // A transfer without an Id is keyed as 0, so all such transfers share one entry.
            var transferId = transfer.Id ?? 0;
            // Completion is read before Update so the event fires only on the change from
            // unfinished to finished, not on every refresh.
            var isNowFinished = transfer.HasTransferCompleted();

            if (_transferCache.ContainsKey(transferId))
            {
                var cachedTransfer = _transferCache[transferId];
                var wasFinished = cachedTransfer.HasTransferCompleted();

                // The cached object is updated in place, so references already handed out see the
                // new values; the passed transfer is not stored.
                cachedTransfer.Update(transfer);

                if(isNowFinished && !wasFinished)
                {
                    OnTransfersCompletedEventHandler?.Invoke(this, new[] { cachedTransfer });
                }
            }
            else
            {
                _transferCache.AddOrUpdate(transferId, transfer, (key, oldValue) => transfer);
               
                // A transfer first seen already finished raises the event at once.
                if(isNowFinished)
                {
                    OnTransfersCompletedEventHandler?.Invoke(this, new[] { transfer });
                }
            }

            return transfer;
        }

        /// <summary>
        /// Find the transfer by identifier in the cache. Return the transfer if it exists, else return null
        /// </summary>
        /// <param name="transferId"></param>
        /// <returns></returns>
        public Transfer Find(long transferId)
        {
            try
            {
                return _transferCache[transferId];
            }
            catch
            {
            }
            
            return null;
        }
        
        /// <summary>
        /// Batch record a collection of transfers into the cache. This method will handle the update logic, that is,
        /// checking to see if the transfers in the collection are currently in the cache. If they are, update the values,
        /// otherwise add them to the cache. Cached transfers missing from the collection are removed.
        /// </summary>
        /// <param name="transfers"></param>
        public void Set(Transfer[] transfers)
        {
            // Cached transfers absent from the incoming array are collected before the loop, so
            // entries added in the loop are never removed.
            List<KeyValuePair<long, Transfer>> removedTransfers = (from i in _transferCache where !transfers.Any(ii => ii.Id == i.Key) select i).ToList();
            List<Transfer> completedTransfers = new List<Transfer>();

            foreach (var transfer in transfers)
            {
                // Find returns null on a miss because the KeyNotFoundException is caught.
                var cachedTransfer = Find(transfer.Id ?? 0);
                var transferCompleted = transfer.HasTransferCompleted();

                if (cachedTransfer != null)
                {
                    var wasCompleted = cachedTransfer.HasTransferCompleted();

                    cachedTransfer.Update(transfer);

                    if(transferCompleted && !wasCompleted)
                    {
                        completedTransfers.Add(cachedTransfer);
                    }
                }
                else
                {
                    _transferCache.AddOrUpdate(transfer.Id ?? 0, transfer, (key, oldValue) => transfer);

                    if(transferCompleted)
                    {
                        completedTransfers.Add(transfer);
                    }
                }
            }

            foreach (var kvp in removedTransfers)
            {
                try
                {
                    _transferCache.Remove(kvp.Key, out Transfer obj);
                }
                catch
                {
                    //No sig error here
                }
            }

            // Newly finished transfers are raised in one event after all updates and removals, and
            // only if at least one finished.
            if(completedTransfers.Any())
            {
                OnTransfersCompletedEventHandler?.Invoke(this, completedTransfers.ToArray());
            }
        }

        /// <summary>
        /// Remove a collection of transfers from the cache
        /// </summary>
        /// <param name="transfers"></param>
        public void Remove(IEnumerable<Transfer> transfers)
        {
            foreach (var transfer in transfers)
            {
                Remove(transfer.Id ?? 0);
            }
        }

        /// <summary>
        /// Remove a transfer from the cache
        /// </summary>
        /// <param name="transfer"></param>
        public void Remove(Transfer transfer)
        {
            _transferCache.Remove(transfer.Id ?? 0, out Transfer tmp);
        }

        /// <summary>
        /// Remove a transfer from the cache by id
        /// </summary>
        /// <param name="transferId"></param>
        public void Remove(long transferId)
        {
            _transferCache.Remove(transferId, out Transfer tmp);
        }

        /// <summary>
        /// Clear the cache of all transfers
        /// </summary>
        public void RemoveAll()
        {
            _transferCache.Clear();
        }

        /// <summary>
        /// Return all of the transfers in the cache
        /// </summary>
        /// <returns></returns>
        public Transfer[] GetAllTransfers()
        {
            // Returns a snapshot array; later changes to the cache do not change it, though the
            // Transfer objects themselves are shared.
            return _transferCache.Select(i => i.Value).ToArray();
        }

        /// <summary>
        /// Singleton accessor, will return the singleton instance of the transfer cache
        /// </summary>
        /// <returns></returns>
        public static TransferCache GetInstance()
        {
            // Lazy creation without a lock; concurrent first calls may create separate instances.
            return _instance ?? (_instance = new TransferCache());
        }
    }
}
