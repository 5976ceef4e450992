using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using L2AutoTradeCommn;
using Xunit;

namespace L2AutoTrade.Tests
{
    [CollectionDefinition("SocketHost port 60000", DisableParallelization = true)]
    public class SocketPortCollection
    {
    }

    [Collection("SocketHost port 60000")]
    public class SocketMessagingTests
    {
        private const int WAIT_MS = 10000;

        private static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, WAIT_MS));
            return item;
        }

        private static void WaitFor(BlockingCollection<ConnectionStatusEventArgs> statuses, ConnectionStatus status, string clientID)
        {
            while (true)
            {
                var e = Take(statuses);
                if (e.Status == status && e.ClientID == clientID) return;
            }
        }

        private static BlockingCollection<IPortableRepresentable> Received(SocketClient client)
        {
            var received = new BlockingCollection<IPortableRepresentable>();
            client.DataReceived += (sender, e) => received.Add(DatacontractTranslator.FromPortableMessage(e.Data));
            return received;
        }

        private static BlockingCollection<ConnectionStatusEventArgs> Statuses(AbstractSocket socket)
        {
            var statuses = new BlockingCollection<ConnectionStatusEventArgs>();
            socket.ConnStatusChanged += (sender, e) => statuses.Add(e);
            return statuses;
        }

        [Fact]
        public void HostAndClientsExchangeMessages()
        {
            var host = new SocketHost();
            var client1 = new SocketClient();
            var client2 = new SocketClient();
            try
            {
                var hostReceived = new BlockingCollection<SocketHost.DataReceivedEventArgs>();
                host.DataReceived += (sender, e) => hostReceived.Add(e);
                var hostStatuses = Statuses(host);
                var client1Statuses = Statuses(client1);
                var received1 = Received(client1);
                var received2 = Received(client2);

                host.StartListening();
                WaitFor(hostStatuses, ConnectionStatus.Listening, null);
                client1.Connect();
                client2.Connect();
                WaitFor(client1Statuses, ConnectionStatus.ClientConnected, null);
                Assert.True(SpinWait.SpinUntil(() => host.ConnectedClientIDs.Count == 2, WAIT_MS));

                var order = new OrderValue("ACC", "SYM", "Buy", 10, 100, "2024-12-31 17:00:00", "LMT", 0, "DAY", "$A$1:Sheet1:Book1");
                var cancel = new CancelOrderID("$A$2:Sheet1:Book1", "R1");
                client1.SendMessage(order);
                client1.SendMessage(cancel);
                var first = Take(hostReceived);
                var second = Take(hostReceived);
                string workerID = first.WorkerID;
                Assert.Equal(workerID, second.WorkerID);
                Assert.Contains(workerID, host.ConnectedClientIDs);
                Assert.Equal(order, DatacontractTranslator.FromPortableMessage(first.Data));
                var cancelBack = Assert.IsType<CancelOrderID>(DatacontractTranslator.FromPortableMessage(second.Data));
                Assert.Equal(new object[] { cancel.ID, cancel.OrderRef, cancel.ActiveCell }, new object[] { cancelBack.ID, cancelBack.OrderRef, cancelBack.ActiveCell });

                host.SendMessage(new OrderPlacementResultMsg(cancel.ActiveCell, "R1", "placed"), workerID);
                host.SendMessage(new GeneralMsg(null, "to all"));
                Assert.Equal("OrderPlacementResult(R1,placed)", Take(received1).ToFormula());
                Assert.Equal("to all", Take(received1).ToFormula());
                Assert.Equal("to all", Take(received2).ToFormula());

                client1.Dispose();
                WaitFor(hostStatuses, ConnectionStatus.ClientDisconnected, workerID);
                Assert.DoesNotContain(workerID, host.ConnectedClientIDs);
                Assert.Single(host.ConnectedClientIDs);
            }
            finally
            {
                client1.Dispose();
                client2.Dispose();
                host.Dispose();
            }
        }
    }
}
