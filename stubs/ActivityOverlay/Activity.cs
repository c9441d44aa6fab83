// Stand-in for the maker's ActivityOverlay library: activities queued to run one after another.
using System;
using System.Threading.Tasks;

namespace ActivityOverlay
{
    public static class Activity
    {
        private static Task last = Task.CompletedTask;

        /// <summary>
        /// Runs the activity once those queued before it have ended, on the caller's thread.
        /// </summary>
        public static void EnqueueActivity(Func<object, Task> activity)
        {
            last = RunAfter(last, activity);
        }

        private static async Task RunAfter(Task previous, Func<object, Task> activity)
        {
            try
            {
                await previous;
            }
            catch (Exception)
            {
                // A failed activity does not hold up the ones after it.
            }
            await activity(null);
        }
    }
}
