using System;
using System.Linq;
using L2AutoTradeCommn;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class RemotableLoggerTests
    {
        [Fact]
        public void EventsReachLog4NetUnderTheTypesLoggerName()
        {
            var logger = new RemotableLogger(typeof(RemotableLoggerTests));
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            var remoting = Assert.Single(root.Appenders.OfType<RemotingAppender>());
            Assert.Equal("tcp://localhost:8085/LoggingSink", remoting.Sink);

            var memory = new MemoryAppender();
            root.AddAppender(memory);
            try
            {
                var error = new InvalidOperationException("boom");
                logger.Info("order {0} for {1}", 7, "ACC");
                logger.Error(error);

                var events = memory.GetEvents();
                Assert.Equal(new[] { "RemotableLogger." + typeof(RemotableLoggerTests).FullName }, events.Select(e => e.LoggerName).Distinct());
                Assert.Equal(new[] { Level.Info, Level.Error }, events.Select(e => e.Level));
                Assert.Equal(new[] { "order 7 for ACC", "error" }, events.Select(e => e.RenderedMessage));
                Assert.Same(error, events[1].ExceptionObject);
            }
            finally
            {
                root.RemoveAppender(memory);
            }
        }
    }
}
