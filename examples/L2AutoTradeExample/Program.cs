using System;
using System.Threading;
using L2AutoTradeCommn;

namespace L2AutoTradeExample
{
    /// <summary>
    /// A client sends an order and a cancel to a host on this machine; the host answers each one.
    /// </summary>
    internal static class Program
    {
        private const int WAIT_MS = 10000;

        private static int Main()
        {
            var logger = new RemotableLogger(typeof(Program));
            var listening = new ManualResetEvent(false);
            var connected = new ManualResetEvent(false);
            var replies = new CountdownEvent(2);
            bool answered;

            using (var host = new SocketHost())
            using (var client = new SocketClient())
            {
                host.ConnStatusChanged += (sender, e) => { if (e.Status == ConnectionStatus.Listening) listening.Set(); };
                client.ConnStatusChanged += (sender, e) => { if (e.Status == ConnectionStatus.ClientConnected) connected.Set(); };
                host.DataReceived += (sender, e) =>
                {
                    IPortableRepresentable message = DatacontractTranslator.FromPortableMessage(e.Data);
                    Console.WriteLine("host received from {0}: {1}", e.WorkerID, message.ToFormula());
                    host.SendMessage(new OrderPlacementResultMsg(message.ActiveCell, "R1", "received " + message.GetType().Name), e.WorkerID);
                };
                client.DataReceived += (sender, e) =>
                {
                    Console.WriteLine("client received: {0}", DatacontractTranslator.FromPortableMessage(e.Data).ToFormula());
                    replies.Signal();
                };

                host.StartListening();
                listening.WaitOne(WAIT_MS);
                client.Connect();
                connected.WaitOne(WAIT_MS);

                client.SendMessage(new OrderValue("ACC1", "ESZ4", "Buy", 4500, 2, "2024-12-31 17:00:00", "LMT", 0, "DAY", "$B$2:Orders:Book1.xls"));
                client.SendMessage(new CancelOrderID("$C$2:Orders:Book1.xls", "R1"));
                answered = replies.Wait(WAIT_MS);
                logger.Info("The host answered {0} of 2 messages", 2 - replies.CurrentCount);
            }
            return answered ? 0 : 1;
        }
    }
}
