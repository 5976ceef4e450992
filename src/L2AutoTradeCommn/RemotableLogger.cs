using System;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace L2AutoTradeCommn
{
    public class RemotableLogger
    {
        private const string SEMAPHORE_NAME = "2C2DB28B-A9DD-4354-B897-1088E8FBB6C3";
        private static readonly string DBG_CAT = typeof(RemotableLogger).FullName;
        private readonly log4net.ILog _logger;

        private static Semaphore GetSemaphore()
        {
            return new Semaphore(1, 1, SEMAPHORE_NAME);
        }

        private static bool AcquireSemaphore()
        {
            // A new handle is opened on each call and not released or disposed, so the count taken
            // stays taken while the handle lives.
            return GetSemaphore().WaitOne(0);
        }

        private static void StartRemoteLoggingSink()
        {
            // The sink executable is expected in the same directory as this assembly.
            string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string exeFilename = Path.Combine(currentDir, "RemoteLoggingSink.exe");

            var psi = new ProcessStartInfo(exeFilename);
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            
            // 这是一个静态成员, 只启动一个
            if (AcquireSemaphore())
            {
                Process.Start(psi);
            }
        }

        private static bool IsBuilding()
        {
            // True when the process command line mentions the solution file, that is, when loaded
            // inside the build or designer.
            return Environment.CommandLine.Contains("L2DotNet.sln");
        }

        private static string L2ConfigFile
        {
            get
            {
                string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(currentDir, "L2DotNetLauncher.exe.config");
            }
        }

        private static void ConfigureLog4Net()
        {
            // Reads log4net settings from the launcher's config file next to this assembly, not
            // from the host's own config.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(L2ConfigFile));
        }

        static RemotableLogger()
        {
            // Runs once per app domain; a missing or bad config file is swallowed, leaving log4net
            // unconfigured.
            try
            {
                ConfigureLog4Net();
            }
            catch (Exception)
            { ; }
        }

        public RemotableLogger(Type type)
        {
            // Sink startup failures are ignored so a logger is still created.
            try
            {
                // Once VS is stopped, the log server can't be stopped
                if (IsBuilding()) return;

                // Start remote logging server
                StartRemoteLoggingSink();
            }
            catch (Exception)
            { ; }

            // Logger name example: type Foo.Bar gives "RemotableLogger.Foo.Bar"; null gives
            // "RemotableLogger".
            string loggerName = "RemotableLogger" + (type != null ? "." + type.FullName : string.Empty);
            _logger = log4net.LogManager.GetLogger(loggerName);
        }

        public void Critical(string format, params object[] args)
        {
            _logger.FatalFormat(format, args);
        }

        public void Error(Exception ex)
        {
            _logger.Error("error", ex);
        }

        public void Error(string format, params object[] args)
        {
            _logger.ErrorFormat(format, args);
        }

        public void Info(string format, params object[] args)
        {
            _logger.InfoFormat(format, args);
        }

        public void Debug(string format, params object[] args)
        {
            _logger.DebugFormat(format, args);
        }

        public void Warn(string format, params object[] args)
        {
            _logger.WarnFormat(format, args);
        }
    }
}
