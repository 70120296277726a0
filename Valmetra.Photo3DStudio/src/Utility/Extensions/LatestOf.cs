using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;

namespace Valmetra.Photo3DStudio.Utility.Extensions
{
    /// <summary>
    /// Turns a keyed change set of source items into a keyed change set of the latest value each
    /// item's selected observable has produced.
    /// </summary>
    internal sealed class LatestOf<TValue, TKey, TDestination>
    {
        private readonly IObservable<IChangeSet<TValue, TKey>> _source;
        private readonly Func<TValue, IObservable<TDestination>> _observableSelector;

        public LatestOf(IObservable<IChangeSet<TValue, TKey>> source,
            Func<TValue, IObservable<TDestination>> observableSelector)
        {
            _source = source;
            _observableSelector = observableSelector;
        }

        /// <summary>
        ///     For every item in the source stream watches notifications from observableSelector and pushes
        ///     each of them as an added value for the item's key. When an item is removed from the source,
        ///     its subscription is disposed and a removal for its key is pushed.
        /// </summary>
        public IObservable<IChangeSet<TDestination, TKey>> Run()
        {
            return Observable.Create<IChangeSet<TDestination, TKey>>(observer =>
            {
                // One lock serialises the per-item inner notifications and the outer removal
                // handling, so the observer never receives two change sets at once.
                var syncRoot = new object();

                void ForwardRemovals(IChangeSet<TValue, TKey> changeSet)
                {
                    // Only removals are forwarded from the source; additions produce output only
                    // when the item's own observable emits.
                    foreach (var removal in changeSet.Where(c => c.Reason == ChangeReason.Remove))
                    {
                        var changes = new ChangeSet<TDestination, TKey>
                        {
                            new(ChangeReason.Remove, removal.Key, default!)
                        };
                        observer.OnNext(changes);
                    }
                }

                return _source
                    .SubscribeMany((val, key) =>
                    {
                        // SubscribeMany disposes this inner subscription when the item is removed,
                        // so a removed item stops producing Add changes.
                        return _observableSelector(val).Synchronize(syncRoot).Subscribe(v =>
                        {
                            // Every emission is sent as Add for the same key, so downstream caches
                            // replace the previous value for that key.
                            var change = new Change<TDestination, TKey>(ChangeReason.Add, key, v);
                            
                                observer.OnNext(new ChangeSet<TDestination, TKey> {change});
                        });
                    })
                    .Synchronize(syncRoot)
                    .Subscribe(ForwardRemovals, observer.OnError);
            });
        }
    }
}
