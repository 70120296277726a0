/*
 * Runs an async body over every item with at most dop partitions working at once, each partition
 * awaiting its items in order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Common.Extensions
{
    public static class EnumerableExtensions
    {
        public static Task ForEachAsync<T>(this IEnumerable<T> source, int dop, Func<T, Task> body)
        {
            // The partitioner hands items out to the dop partitions on demand, so a partition that
            // finishes early takes more items.
            IEnumerable<Task> partitionTask = Partitioner.Create(source).GetPartitions(dop)
                .Select(partition => Task.Run(async () =>
                {
                    using (partition)
                    {
                        while (partition.MoveNext())
                            await body(partition.Current);
                    }
                }));

            return Task.WhenAll(partitionTask);
        }
    }
}
