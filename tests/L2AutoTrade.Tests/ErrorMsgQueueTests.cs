using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class ErrorMsgQueueTests
    {
        private static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        private static ErrorMsgQueue.ErrorMsgItem WaitForMessage(ErrorMsgQueue queue, int errors, out TimeSpan elapsed)
        {
            var ready = new BlockingCollection<ErrorMsgQueue.ErrorMsgItem>();
            queue.MessageReady += (sender, e) => ready.Add(e.Value);
            var watch = Stopwatch.StartNew();
            for (int i = 1; i <= errors; i++)
            {
                queue.Enqueue(new ErrorMsgQueue.ErrorMsgItem("error " + i, "client" + i));
            }
            ErrorMsgQueue.ErrorMsgItem message, another;
            Assert.True(ready.TryTake(out message, 5000));
            elapsed = watch.Elapsed;
            Assert.False(ready.TryTake(out another, 300));
            return message;
        }

        [Fact]
        public void ErrorsUnderHeaderComeOutAsOneMessageASecondLater()
        {
            Assert.Throws<ArgumentNullException>(() => new ErrorMsgQueue(null));
            using (var queue = new ErrorMsgQueue("Header one\nHeader two"))
            {
                TimeSpan elapsed;
                var message = WaitForMessage(queue, 2, out elapsed);
                Assert.Equal(Lines("Header one", "Header two", "error 1", "error 2"), message.Message);
                Assert.Equal("client2", message.ClientID);
                Assert.InRange(elapsed.TotalMilliseconds, 900, 4000);
            }
        }

        [Fact]
        public void FourthErrorFlushesAtOnceWithMoreErrorsLine()
        {
            using (var queue = new ErrorMsgQueue("Header"))
            {
                TimeSpan elapsed;
                var message = WaitForMessage(queue, 4, out elapsed);
                Assert.Equal(Lines("Header", "error 1", "error 2", "error 3", "\nMore errors, not detailed."), message.Message);
                Assert.Equal("client4", message.ClientID);
                Assert.InRange(elapsed.TotalMilliseconds, 0, 950);
            }
        }
    }
}
