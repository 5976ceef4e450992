using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace L2AutoTradeCommn.Debugger
{
    /// <summary>
    /// Expands the registry-based triggering mechanism.
    /// 
    /// Authors can add an exception catching handler everywhere and let it
    /// be re-thrown later when it is enabled through the registry
    /// 
    /// Thus no more stop/recompile/run cycle
    /// </summary>
    internal static class ExceptionMine
    {
        private static Boolean IsSet(String name)
        {
            // CreateSubKey creates the key if it is missing, so every check may write to the
            // registry.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"IG\AutoTrade\Debug"))
            {
                if (key != null)
                {
                    //It should have type REG_MULTI_SZ
                    var nms = key.GetValue("ExceptionMines") as String[];
                    if (nms != null)
                    {
                        // The name is matched case-insensitively against the REG_MULTI_SZ list.
                        return Array.FindIndex(nms, match => match.ToLowerInvariant() == name.ToLowerInvariant()) >= 0;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Calls are removed from non-DEBUG builds, and so is the evaluation of their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Place(String name, Exception ex)
        {
            if (IsSet(name))
            {
                // Throwing ex this way restarts its stack trace at this line.
                throw ex;
            }
        }
    }
}
