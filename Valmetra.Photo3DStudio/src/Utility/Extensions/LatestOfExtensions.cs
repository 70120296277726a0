using System;
using DynamicData;

namespace Valmetra.Photo3DStudio.Utility.Extensions
{
    public static class LatestOfExtensions
    {
        /// <summary>
        /// The latest value of each source item's observable, keyed as the source item.
        /// </summary>
        public static IObservable<IChangeSet<TDestination, TKey>> LatestOf<TValue, TKey, TDestination>(
            this IObservable<IChangeSet<TValue, TKey>> source,
            Func<TValue, IObservable<TDestination>> observableSelector)
        {
            return new LatestOf<TValue, TKey, TDestination>(source, observableSelector).Run();
        }
    }
}
