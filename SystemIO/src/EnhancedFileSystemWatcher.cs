/*
 * Wraps the framework file watcher so that events arriving for the same path in quick succession
 * are passed on only once. Each constructor registers private handlers on the base Created,
 * Changed, Deleted and Renamed events. Every handler asks HasAnotherFileEventOccuredRecently
 * whether the path saw an event within the interval and, if not, raises the matching event
 * declared here through its protected virtual On method. One dictionary of last event times per
 * path is shared by all four handlers, so events of different kinds on the same path can suppress
 * each other.
 */
using System;
using System.Collections.Concurrent;

namespace System.IO
{
    public class EnhancedFileSystemWatcher : FileSystemWatcher, IDisposable
    {
        //  this is important in the event that there are two consecutive change events from the FileSystemWatcher

        #region Private Members

        private const int DefaultWatchInterval = 100;

        /// <summary>
        /// Holds the time of the latest event seen for each full path, whatever its kind.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> _lastFileEvent;
        private int _interval;
        private TimeSpan _recentTimeSpan;

        #endregion
        
        #region Public Properties

        public int Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                // The interval is read as milliseconds, so with the default of 100, two events on
                // one path less than 100 ms apart count as recent.
                _recentTimeSpan = new TimeSpan(0, 0, 0, 0, value);
            }
        }
        
        /// <summary>
        /// When false, every base event is forwarded without any check.
        /// </summary>
        public bool FilterRecentEvents { get; set; }
        
        #endregion

        #region Constructors

        public EnhancedFileSystemWatcher(int interval = DefaultWatchInterval)
        {
            InitializeMembers(interval);
        }
        
        public EnhancedFileSystemWatcher(string path, int interval = DefaultWatchInterval) : base(path)
        {
            InitializeMembers(interval);
        }
        
        public EnhancedFileSystemWatcher(string path, string filter, int interval = DefaultWatchInterval ) : base(path, filter)
        {
            InitializeMembers(interval);
        }

        #endregion

        /// <summary>
        /// These events share names with the base events, so code holding this type subscribes to
        /// the filtered events, while the base events feed the private handlers below.
        /// </summary>
        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Deleted;
        public event RenamedEventHandler Renamed;
        
        protected virtual void OnChanged(FileSystemEventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }

        protected virtual void OnCreated(FileSystemEventArgs e)
        {
            if (Created != null)
                Created(this, e);
        }

        protected virtual void OnDeleted(FileSystemEventArgs  e)
        {
            if (Deleted != null)
                Deleted(this, e);
        }
        
        protected virtual void OnRenamed(RenamedEventArgs e)
        {
            if (Renamed != null)
                Renamed(this, e);
        }
        
        #region Private Methods

        /// <summary>
        /// Each constructor calls this, and its subscriptions are what connect the base watcher to
        /// the filtering path.
        /// </summary>
        private void InitializeMembers(int interval = DefaultWatchInterval)
        {
            Interval = interval;
            FilterRecentEvents = true;
            _lastFileEvent = new ConcurrentDictionary<string, DateTime>();
            
            base.Created += new FileSystemEventHandler(OnCreated);
            base.Changed += new FileSystemEventHandler(OnChanged);
            base.Deleted += new FileSystemEventHandler(OnDeleted);
            base.Renamed += new RenamedEventHandler(OnRenamed);
        }

        private bool HasAnotherFileEventOccuredRecently(string fileName)
        {
            if (FilterRecentEvents == false)
                return false;

            bool eventOccuredRecently = false;
            if (_lastFileEvent.ContainsKey(fileName))
            {
                DateTime lastEventDateTime = _lastFileEvent[fileName];
                DateTime now = DateTime.Now;
                // The stored time is overwritten on every event, even one that is dropped. Example
                // with 100 ms: for events at 0, 50 and 120 ms, the first passes because the path
                // is new and the second is dropped (50 < 100). The third is dropped too, because
                // it is measured from 50 (70 < 100).
                eventOccuredRecently = (now - lastEventDateTime) < _recentTimeSpan;
                
                // record this event
                _lastFileEvent[fileName] = now;
            }
            else
            {
                // first event for this file path, record it 
                _lastFileEvent.TryAdd(fileName, DateTime.Now);
            }

            return eventOccuredRecently;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (HasAnotherFileEventOccuredRecently(e.FullPath) == false)
            {
                OnChanged(e);
            }
        }

        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            if (HasAnotherFileEventOccuredRecently(e.FullPath) == false)
            {
                OnCreated(e);
            }
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            if (HasAnotherFileEventOccuredRecently(e.FullPath) == false)
            {
                OnDeleted(e);
            }
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            // Renames are checked and recorded under the old path, so a later event on the new
            // path is not measured against this one.
            if (HasAnotherFileEventOccuredRecently(e.OldFullPath) == false)
            {
                OnRenamed(e);
            }
        }

        /// <summary>
        /// Only passes disposal on to the base watcher.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
