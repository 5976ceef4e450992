using System;

namespace L2AutoTradeCommn
{
    public class ProcessQuery : IProcessQuery
    {
        public bool IsL2AppDomain
        {
            // Compared exactly, case included, with the app domain name; any other host name makes
            // this false.
            get
            {
                // 这里的名字不能随便更改
                return AppDomain.CurrentDomain.FriendlyName == "L2DotNetLauncher.exe";
            }
        }
    }
}
