using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class WorkerQueueWrapperTests
    {
        private class RecordingQueue : WorkerQueueWrapper<int>
        {
            public readonly BlockingCollection<int> Items = new BlockingCollection<int>();
            public readonly BlockingCollection<int> Threads = new BlockingCollection<int>();
            public Func<int, bool> Handler = item => true;

            public RecordingQueue() : this(0)
            {
            }

            public RecordingQueue(int batchDelay) : base(batchDelay)
            {
            }

            protected override bool ProcessItem(int item)
            {
                Items.Add(item);
                Threads.Add(Thread.CurrentThread.ManagedThreadId);
                return Handler(item);
            }
        }

        private static List<int> Take(BlockingCollection<int> items, int count)
        {
            var taken = new List<int>();
            int item;
            while (taken.Count < count && items.TryTake(out item, 5000))
            {
                taken.Add(item);
            }
            return taken;
        }

        private static void AssertNothingMore(RecordingQueue queue)
        {
            int late;
            Assert.False(queue.Items.TryTake(out late, 300));
        }

        [Fact]
        public void ItemsAreProcessedInOrderOnAnotherThreadUntilDispose()
        {
            var queue = new RecordingQueue();
            for (int i = 1; i <= 5; i++)
            {
                queue.Enqueue(i);
            }
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Take(queue.Items, 5));
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, Take(queue.Threads, 5));

            queue.Dispose();
            queue.Enqueue(6);
            Assert.Equal(0, queue.Count);
            AssertNothingMore(queue);
        }

        [Fact]
        public void FalseFromProcessItemDiscardsWhatIsQueued()
        {
            var gate = new ManualResetEvent(false);
            var queue = new RecordingQueue();
            queue.Handler = item => item != 1 || !gate.WaitOne(5000);
            queue.Enqueue(1);
            Assert.Equal(new[] { 1 }, Take(queue.Items, 1));
            queue.Enqueue(2);
            queue.Enqueue(3);
            Assert.Equal(2, queue.Count);
            gate.Set();

            Assert.True(SpinWait.SpinUntil(() => queue.Count == 0, 5000));
            AssertNothingMore(queue);
            queue.Dispose();
        }

        [Fact]
        public void EveryItemOfABatchGoesThroughProcessItem()
        {
            var gate = new ManualResetEvent(false);
            var queue = new RecordingQueue(1000);
            queue.Handler = item => item != 1 || gate.WaitOne(5000);
            queue.Enqueue(1);
            Assert.Equal(new[] { 1 }, Take(queue.Items, 1));
            queue.Enqueue(2);
            queue.Enqueue(3);
            queue.Enqueue(4);
            gate.Set();

            Assert.Equal(new[] { 2, 3, 4 }, Take(queue.Items, 3));
            queue.Dispose();
        }

        [Fact]
        public void ItemEnqueuedAsTheWorkerFindsTheQueueEmptyIsProcessed()
        {
            int processed = -1;
            var queue = new RecordingQueue();
            queue.Handler = item => { Volatile.Write(ref processed, item); return true; };
            for (int i = 0; i < 100000; i++)
            {
                queue.Enqueue(i);
                var watch = Stopwatch.StartNew();
                while (Volatile.Read(ref processed) != i)
                {
                    Assert.True(watch.ElapsedMilliseconds < 5000, "item " + i + " was left in the queue");
                }
            }
            queue.Dispose();
        }
    }
}
