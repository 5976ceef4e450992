// Stand-in for the product's log server, RemoteLoggingSink.exe: it receives the events that
// RemotableLogger's RemotingAppender sends to tcp://localhost:8085/LoggingSink and writes them to
// RemoteLoggingSink.log beside this exe.
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Plugin;

namespace RemoteLoggingSink
{
    internal static class Program
    {
        private const int PORT = 8085;
        private const string SINK_NAME = "LoggingSink";

        private static int Main()
        {
            TcpChannel channel;
            try
            {
                channel = new TcpChannel(PORT);
            }
            catch (SocketException)
            {
                // The port is taken: a sink is already running.
                return 0;
            }
            ChannelServices.RegisterChannel(channel, false);

            var layout = new PatternLayout("%date %level %logger - %message%newline%exception");
            layout.ActivateOptions();
            var appender = new FileAppender();
            appender.File = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RemoteLoggingSink.log");
            appender.Layout = layout;
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);

            LogManager.GetRepository().PluginMap.Add(new RemoteLoggingServerPlugin(SINK_NAME));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
