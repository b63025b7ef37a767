/*
 * Runs asynchronous work one piece at a time: a semaphore of count one admits a single generator,
 * which is invoked only after the previous work has finished. The semaphore is released in a
 * finally block, so a faulted task does not block later callers; admission order is left to
 * SemaphoreSlim.
 */
using System.Threading.Tasks;
using System;
using System.Threading;

namespace IxdeLia.Storage.Sheets
{
    public class TaskQueue
    {
        private readonly SemaphoreSlim semaphore;

        public TaskQueue()
        {
            semaphore = new SemaphoreSlim(1);
        }

        public async Task<T> Enqueue<T>(Func<Task<T>> taskGenerator)
        {
            await semaphore.WaitAsync();
            try
            {
                return await taskGenerator();
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task Enqueue(Func<Task> taskGenerator)
        {
            await semaphore.WaitAsync();
            try
            {
                await taskGenerator();
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
