// Stands in for Catel (Catel.Collections): an ObservableCollection whose notifications can be suspended into one
// Reset, and the collection extensions the code calls.
namespace Catel.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    public class FastObservableCollection<T> : ObservableCollection<T>
    {
        private int _suspensionCount;
        private bool _changedWhileSuspended;

        public FastObservableCollection()
        {
        }

        public FastObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public bool IsDirty => _changedWhileSuspended;

        /// <summary>
        /// Until the returned token is disposed, changes raise nothing; then one Reset is raised if anything changed.
        /// </summary>
        public IDisposable SuspendChangeNotifications()
        {
            _suspensionCount++;
            return new Token(() =>
            {
                if (--_suspensionCount == 0 && _changedWhileSuspended)
                {
                    _changedWhileSuspended = false;
                    base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            });
        }

        public void AddItems(IEnumerable<T> collection)
        {
            using (SuspendChangeNotifications())
            {
                foreach (var item in collection)
                {
                    Add(item);
                }
            }
        }

        public void RemoveItems(IEnumerable<T> collection)
        {
            using (SuspendChangeNotifications())
            {
                foreach (var item in collection.ToList())
                {
                    Remove(item);
                }
            }
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            using (SuspendChangeNotifications())
            {
                Clear();
                foreach (var item in collection)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Notifications are raised on the caller's thread here, whereas Catel's collection by
        /// default dispatches them to the UI thread.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suspensionCount > 0)
            {
                _changedWhileSuspended = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_suspensionCount > 0)
            {
                _changedWhileSuspended = true;
                return;
            }

            base.OnPropertyChanged(e);
        }

        private sealed class Token : IDisposable
        {
            private Action _onDispose;

            public Token(Action onDispose) => _onDispose = onDispose;

            public void Dispose()
            {
                _onDispose?.Invoke();
                _onDispose = null;
            }
        }
    }

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (var item in collection.ToList())
            {
                action(item);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> range)
        {
            foreach (var item in range.ToList())
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Sorts the list in place (stable), by the comparer or the items' default order.
        /// </summary>
        public static void Sort<T>(this IList<T> list, IComparer<T> comparer = null)
        {
            var sorted = list.OrderBy(item => item, comparer ?? Comparer<T>.Default).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(list[i], sorted[i]))
                {
                    list[i] = sorted[i];
                }
            }
        }
    }
}
