/*
 * Tracks whether indexing has finished and hands out a task that completes once it has. Marking
 * the state as not indexed cancels any pending task and swaps in a fresh one, so current waiters
 * see cancellation. GetWaitTask returns whichever task is current, under the same lock.
 */
using System.Threading.Tasks;

namespace QualeZo.Models.Documents
{
    public class IndexingProgress
    {
        private readonly object completionSourceLock = new object();
        private TaskCompletionSource<bool> completionSource;

        public IndexingProgress()
        {
            SetIsIndexed(false);
        }

        public void SetIsIndexed(bool isIndexed)
        {
            lock (completionSourceLock)
            {
                if (isIndexed)
                {
                    completionSource?.TrySetResult(true);
                }
                else
                {
                    completionSource?.TrySetCanceled();
                    completionSource = new TaskCompletionSource<bool>();
                }
            }
        }

        public Task GetWaitTask()
        {
            lock (completionSourceLock)
            {
                return completionSource?.Task;
            }
        }
    }
}
