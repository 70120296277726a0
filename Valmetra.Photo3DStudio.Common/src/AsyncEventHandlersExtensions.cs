using System.Linq;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Common
{
    /// <summary>
    /// Each subscriber returns a task, so a caller can wait for handlers to finish instead of
    /// firing and forgetting.
    /// </summary>
    public delegate Task AsyncTypedEventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs args);

    #region class AsyncEventHandlersExtensions

    public static class AsyncEventHandlersExtensions
    {
        #region methods

        /// <summary>
        /// Raises an <see cref="AsyncTypedEventHandler{TSender, TEventArgs}"/>
        /// </summary>
        /// <typeparam name="TSender">Type of the sender</typeparam>
        /// <typeparam name="TEventArgs">Type of the event args</typeparam>
        /// <param name="handler">The handler to raise</param>
        /// <param name="sender">The sender of the event</param>
        /// <param name="args">The event args</param>
        /// <returns>True if the event has any subscribers, false otherwise</returns>
        public static async Task<bool> InvokeAsync<TSender, TEventArgs>(this AsyncTypedEventHandler<TSender, TEventArgs> handler, TSender sender, TEventArgs args)
        {
            // A delegate with no subscribers is null, so null means nothing ran.
            if (handler == null) return false;

            // Each entry is awaited in turn, so the next subscriber starts only after the previous
            // one's task completes; an exception stops the rest.
            var invocationList = handler.GetInvocationList().Cast<AsyncTypedEventHandler<TSender, TEventArgs>>().ToArray();

            foreach (var func in invocationList)
            {
                await func(sender, args);
            }

            return true;
        }
        #endregion
    }
    #endregion
}
