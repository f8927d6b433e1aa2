/*
 * Queues change notifications per path and delivers them through the Changed event from a 100 ms
 * timer. Each Raise method merges a change into the pending entry for its path by OR-ing the
 * flags, refreshing the event time and adjusting the wait. The timer callback removes an entry and
 * raises it once its event time plus its wait has passed. A storage turns queuing on with the
 * constructor flag, and must also call StartEventWorker before anything is delivered.
 */
using System.Collections.Concurrent;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Brirotra.Natrix.Storage
{
    public abstract class StorageBase : IDisposable
    {
        /// <summary>
        /// The wait applied to creates and renames, and the throttle that FtpStorage.Write passes
        /// for modifications.
        /// </summary>
        public TimeSpan EventThrottle { get; set; } = TimeSpan.FromSeconds(1);
        public event EventHandler<StorageMonitorEventArgs>? Changed;
        /// <summary>
        /// Null when events are disabled, which makes every Raise method and the timer callback
        /// return at once. It is keyed by path, so repeated changes to one path merge.
        /// </summary>
        private readonly ConcurrentDictionary<string, StorageMonitorEventArgs>? _pendingEvents;
        /// <summary>
        /// Serializes the read-modify-write in the Raise methods against removal in the timer
        /// callback; the concurrent dictionary alone makes only single calls atomic.
        /// </summary>
        private readonly object _pendingLock = new object();
        private Timer? _eventTimer;

        protected StorageBase(bool enableEvents)
        {
            if (enableEvents)
            {
                _pendingEvents = new ConcurrentDictionary<string, StorageMonitorEventArgs>();
            }
        }

        /// <summary>
        /// The timer polls every 100 ms; it is held in a field and disposed in Dispose.
        /// </summary>
        protected void StartEventWorker()
        {
            var timer = new Timer(100);
            _eventTimer = timer;
            // Elapsed runs on a thread-pool thread, so Changed handlers are called off the thread
            // that made the change.
            timer.Elapsed += OnTimerElapsed;
            timer.Start();
        }
        private void OnTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            if (_pendingEvents == null)
            {
                return;
            }
            // An entry is raised on the first tick after EventTime plus Throttled, e.g. a Created
            // entry at time t with a 1 s wait goes out on the first tick after t + 1 s. Removal
            // happens under the lock, so no Raise call can update an entry as it leaves the queue,
            // and the handler runs outside the lock.
            foreach (var evt in _pendingEvents)
            {
                var a = evt.Value;
                if (a.EventTime + a.Throttled < DateTime.UtcNow)
                {
                    bool removed;
                    StorageMonitorEventArgs? eventArgs;
                    lock (_pendingLock)
                    {
                        removed = _pendingEvents.TryRemove(evt.Key, out eventArgs);
                    }
                    if (removed && eventArgs != null)
                    {
                        Changed?.Invoke(this, eventArgs);
                    }
                }
            }
        }
        internal void RaiseModified(bool isDirectory, string path, DateTime modified, long size, TimeSpan throttle)
        {
            if (_pendingEvents == null)
            {
                return;
            }

            lock (_pendingLock)
            {
            if (_pendingEvents.TryGetValue(path, out var args))
            {
                // Each change pushes EventTime forward, so a path written repeatedly is reported
                // only after it has been quiet for its wait.
                args.EventTime = DateTime.UtcNow;
                args.Modified = modified;
                args.Size = size;
                args.Events |= StorageMonitorChangeType.Modified;
                // A modification can only shorten the wait: the smaller of the pending and the new
                // throttle wins.
                if (args.Throttled > throttle)
                {
                    args.Throttled = throttle;
                }
            }
            else
            {
                args = new StorageMonitorEventArgs(StorageMonitorChangeType.Modified, DateTime.UtcNow, throttle, path, isDirectory, size, modified, null);
                _pendingEvents[path] = args;
            }
            }
        }
        internal void RaiseDeleted(bool isDirectory, string path, DateTime deletedTime)
        {
            if (_pendingEvents == null)
            {
                return;
            }

            // Deletions wait only 1 ms, so they go out on the next tick, and they cut a pending
            // entry's wait down to that.
            var throttle = TimeSpan.FromMilliseconds(1);
            lock (_pendingLock)
            {
            if (_pendingEvents.TryGetValue(path, out var args))
            {
                args.EventTime = DateTime.UtcNow;
                args.Modified = deletedTime;
                args.Size = 0;
                args.Events |= StorageMonitorChangeType.Deleted;
                if (args.Throttled > throttle)
                {
                    args.Throttled = throttle;
                }
            }
            else
            {
                args = new StorageMonitorEventArgs(StorageMonitorChangeType.Deleted, DateTime.UtcNow, throttle, path, isDirectory, -1, deletedTime, null);
                _pendingEvents[path] = args;
            }
            }
        }
        internal void RaiseCreated(bool isDirectory, string path, DateTime createdTime, long size)
        {
            if (_pendingEvents == null)
            {
                return;
            }

            lock (_pendingLock)
            {
            if (_pendingEvents.TryGetValue(path, out var args))
            {
                args.EventTime = DateTime.UtcNow;
                args.Modified = createdTime;
                args.Size = 0;
                args.Events |= StorageMonitorChangeType.Created;
                // Creates, and renames below, lengthen the wait to at least EventThrottle, unlike
                // modifications and deletions, which only shorten it.
                if (args.Throttled < EventThrottle)
                {
                    args.Throttled = EventThrottle;
                }
            }
            else
            {
                args = new StorageMonitorEventArgs(StorageMonitorChangeType.Created, DateTime.UtcNow, EventThrottle, path, isDirectory, size, createdTime, null);
                _pendingEvents[path] = args;
            }
            }
        }
        /// <summary>
        /// The entry is keyed by the new path and stores OldPath, and a rename with a blank old or
        /// new path queues nothing.
        /// </summary>
        internal void RaiseRenamed(bool isDirectory, string oldPath, string path, DateTime renamedTime)
        {
            if (_pendingEvents == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(oldPath))
            {
                return; //No change.
            }
            if (string.IsNullOrWhiteSpace(path))
            {
                return; //No change.
            }

            lock (_pendingLock)
            {
            if (_pendingEvents.TryGetValue(path, out var args))
            {
                args.EventTime = DateTime.UtcNow;
                args.Modified = renamedTime;
                args.Size = 0;
                args.Events |= StorageMonitorChangeType.Renamed;
                args.OldPath = oldPath;
                if (args.Throttled < EventThrottle)
                {
                    args.Throttled = EventThrottle;
                }
            }
            else
            {
                args = new StorageMonitorEventArgs(StorageMonitorChangeType.Renamed, DateTime.UtcNow, EventThrottle, path, isDirectory, -1, renamedTime, oldPath);
                _pendingEvents[path] = args;
            }
            }
        }


        #region IDisposable Support
        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Dropping all handlers stops further raising.
                Changed = null;
                // The timer is disposed only on the Dispose() path and not from the finalizer,
                // where other managed objects may already be finalized.
                if (disposing)
                {
                    _eventTimer?.Dispose();
                }
                disposedValue = true;
            }
        }

        ~StorageBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
