using System.Threading.Tasks;
using Serilog;

namespace Valmetra.Photo3DStudio.Common.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without waiting for it; a failure is logged.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => Log.Error(t.Exception, "Forgotten task failed"), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
