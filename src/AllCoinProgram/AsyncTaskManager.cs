using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AllCoinProgram
{
    /// <summary>
    /// Runs queued work one item at a time in FIFO order; each item's task finishes before the next
    /// starts.
    /// </summary>
    public static class AsyncTaskManager
    {
        private static Queue<Func<Task>> taskQueue = new Queue<Func<Task>>();
        private static bool isProcessingTasks = false;

        public static int GetTaskCount()
        {
            lock (taskQueue)
            {
                return taskQueue.Count;
            }
        }

        // 새로운 비동기 작업을 대기열에 추가하는 메서드
        public static async Task EnqueueTaskAsync(Func<Task> task)
        {
            // The flag is checked and set under the lock that ProcessTasksAsync clears it under, so
            // only one caller processes at a time and no item is left without a processor.
            lock (taskQueue)
            {
                taskQueue.Enqueue(task);
                if (isProcessingTasks)
                    return;
                isProcessingTasks = true;
            }

            // The caller that starts processing drains the whole queue, so its await also covers
            // items others add meanwhile; other callers return once enqueued.
            await ProcessTasksAsync();
        }

        // 대기열에 있는 비동기 작업을 순차적으로 처리하는 메서드
        private static async Task ProcessTasksAsync()
        {
            while (true)
            {
                Func<Task> task;
                lock (taskQueue)
                {
                    if (taskQueue.Count == 0)
                    {
                        isProcessingTasks = false;
                        return;
                    }
                    task = taskQueue.Dequeue();
                }

                // 작업을 비동기식으로 실행
                // An item that throws is logged and the items after it still run.
                try
                {
                    await task();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"AsyncTaskManager task failed: {ex}");
                }
            }
        }
    }
}
