/*
 * Exercises AsyncTaskManager's queue, TickDataQueue's one-minute window and BinanceDefines' ban
 * parsing. The queue tests hold the first item open on a TaskCompletionSource, so later work piles
 * up behind it until the gate is released.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AllCoinProgram;
using Xunit;

namespace AllCoinProgram.Tests
{
    public class AsyncTaskManagerTests
    {
        [Fact]
        public async Task WorkQueuedWhileAnItemRunsStartsOnlyAfterItEnds_InOrder()
        {
            var log = new List<string>();
            // RunContinuationsAsynchronously keeps SetResult from running A's remainder inline on
            // the test thread.
            var gate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            Task first = AsyncTaskManager.EnqueueTaskAsync(async () =>
            {
                log.Add("A start");
                await gate.Task;
                log.Add("A end");
            });
            _ = AsyncTaskManager.EnqueueTaskAsync(() => { log.Add("B"); return Task.CompletedTask; });
            _ = AsyncTaskManager.EnqueueTaskAsync(() => { log.Add("C"); return Task.CompletedTask; });

            // A ran synchronously up to its first await, and B and C wait behind it.
            Assert.Equal(new[] { "A start" }, log);

            gate.SetResult();
            await first;

            // As this check right after awaiting A shows, A's task completes only once B and C
            // have also run.
            Assert.Equal(new[] { "A start", "A end", "B", "C" }, log);
        }

        [Fact]
        public async Task AnItemThatThrowsNeitherStopsTheItemsAfterItNorLaterWork()
        {
            var log = new List<string>();
            var gate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            Task first = AsyncTaskManager.EnqueueTaskAsync(() => gate.Task);
            // This delegate throws instead of returning a faulted task.
            _ = AsyncTaskManager.EnqueueTaskAsync(() => throw new InvalidOperationException("load failed"));
            _ = AsyncTaskManager.EnqueueTaskAsync(() => { log.Add("C"); return Task.CompletedTask; });

            gate.SetResult();
            await first;
            await AsyncTaskManager.EnqueueTaskAsync(() => { log.Add("D"); return Task.CompletedTask; });

            // The failing item leaves no entry, while C behind it and D queued afterwards both
            // ran.
            Assert.Equal(new[] { "C", "D" }, log);
        }
    }

    public class TickDataQueueTests
    {
        [Fact]
        public void AddingATickDropsTicksOlderThanOneMinute()
        {
            var queue = new TickDataQueue();

            // Times come from DateTime.Now. The ticks that are two and one and a half minutes old
            // fall outside the window when later ones are added, which leaves two.
            queue.AddData(new TickData { Time = DateTime.Now.AddMinutes(-2) });
            queue.AddData(new TickData { Time = DateTime.Now.AddMinutes(-1.5) });
            queue.AddData(new TickData { Time = DateTime.Now.AddSeconds(-30) });
            queue.AddData(new TickData { Time = DateTime.Now });

            Assert.Equal(2, queue._queue.Count);
        }
    }

    public class BinanceDefinesTests
    {
        [Fact]
        public void CheckIP_Ban_ReadsTheBanAndItsEndTime()
        {
            Assert.True(BinanceDefines.CheckIP_Ban("{\"code\":-1003,\"msg\":\"Way too much request weight used; IP banned until 1704067200000. Please use WebSocket Streams.\"}", out DateTime? until));
            // 1704067200000 ms is 2024-01-01 00:00 UTC, the same instant as in the time conversion
            // test.
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), until.Value.ToUniversalTime());

            // A bare ban phrase still counts as a ban but gives no end time. Kline data is not a
            // ban.
            Assert.True(BinanceDefines.CheckIP_Ban("IP banned", out DateTime? noTime));
            Assert.Null(noTime);

            Assert.False(BinanceDefines.CheckIP_Ban("[[1704067200000,\"42000.1\"]]", out DateTime? notBanned));
            Assert.Null(notBanned);
        }
    }
}
