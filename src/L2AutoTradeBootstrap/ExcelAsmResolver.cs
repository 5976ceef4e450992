/*
 * Resolves Office and add-in assemblies that the runtime could not load by itself, choosing what
 * to load from the Excel version installed on the machine. OnAsmResolve handles four known Office
 * assembly names by loading the same name, culture and public key token with a version taken from
 * shared resource strings for that Excel release. Any other name is loaded as a file from the
 * folder of the add-in registered under the current user's Excel options. The Excel version and
 * path are looked up once, on first use of either property, and cached in two static fields that
 * both properties share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using L2AutoTradeCommn;

namespace L2AutoTradeBootstrap
{
    /// <summary>
    /// This class is used to resolve assembly references at runtime. After the L2 dotnet is
    /// installed, the referenced assemblies by the L2 dotnet will be present in the GAC. 
    /// In cases where the referenced assemblies are not present, this class will help resolve them.
    /// 
    /// One such case is when the L2 dotnet adds an assembly dependency which is usually a
    /// Microsoft Office assembly. If it is not in the Assembly Cache, they may not be able to load.
    /// Note, if the referenced Office assembly is in the GAC, the runtime will not execute this code.
    /// 
    /// In order to use this effectively, it must be hooked into AppDomain.AssemblyResolve. 
    /// In addition, we need to figure out the correct version for the most common Office Assemblies.
    /// </summary>
    public static class ExcelAsmResolver
    {
        /// <summary>
        /// Null until the first read of ExcelVersion or ExcelPath. A single GetExcelInfo call then
        /// fills this field and _excelPath together, so later reads of either property use the
        /// cache.
        /// </summary>
        private static ExcelVer? _excelVersion = null;
        private static string _excelPath = null;

        public static ExcelVer ExcelVersion
        {
            get
            {
                // HasValue is false only before a successful lookup. If GetExcelInfo throws,
                // _excelVersion stays null and the next read scans the registry again.
                if (!_excelVersion.HasValue)
                {
                    ExcelVer excelVer;
                    GetExcelInfo(out excelVer, out _excelPath);
                    _excelVersion = excelVer;
                }
                return _excelVersion.Value;
            }
        }

        public static string ExcelPath
        {
            get
            {
                // A null path means the cache is empty. Filling it also sets _excelVersion, so
                // ExcelVersion does not scan again afterwards.
                if (_excelPath == null)
                {
                    ExcelVer excelVer;
                    GetExcelInfo(out excelVer, out _excelPath);
                    _excelVersion = excelVer;
                }
                return _excelPath;
            }
        }

        /// <summary>
        /// Scans the subkeys of HKLM\SOFTWARE\Microsoft\Office and returns on the first one named
        /// 11.0, 12.0 or 14.0 whose Common\InstallRoot Path value holds an existing excel.exe. It
        /// maps 11.0 to v2003, 12.0 to v2007 and 14.0 to v2010. Subkeys are visited in the order
        /// GetSubKeyNames returns them, not in the order of the versions list, so with several
        /// releases installed the choice follows registry enumeration. Any other subkey name is
        /// ignored.
        /// </summary>
        private static void GetExcelInfo(out ExcelVer version, out string excelExePath)
        {
            List<string> versions = new List<string>(new string[] { "11.0", "12.0", "14.0" });
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office"))
            {
                if (regKey != null)
                {
                    string[] subkeyNames = regKey.GetSubKeyNames();
                    foreach (string subkeyName in subkeyNames)
                    {
                        if (versions.Contains(subkeyName))
                        {
                            using (RegistryKey office = regKey.OpenSubKey(String.Format(@"{0}\Common\InstallRoot", subkeyName)))
                            {
                                if (office != null)
                                {
                                    string path = office.GetValue("Path") as string;
                                    if (path != null)
                                    {
                                        excelExePath = Path.Combine(path, "excel.exe");
                                        if(File.Exists(excelExePath))
                                        {
                                            switch(subkeyName)
                                            {
                                                case "11.0":
                                                    version = ExcelVer.v2003;
                                                    return;
                                                case "12.0":
                                                    version = ExcelVer.v2007;
                                                    return;
                                                case "14.0":
                                                    version = ExcelVer.v2010;
                                                    return;
                                            }
                                        }                                      
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when the Office key is missing or no listed version has excel.exe in its
                // install root. The exception propagates out of the property getters and out of
                // OnAsmResolve.
                throw new InvalidOperationException("Excel info could not be determined");                
            }
        }


        /// <summary>
        /// Reads the value named exactly OPEN under the current user's Excel Options key for the
        /// given Office number, such as "12.0". It strips double quotes from both ends and returns
        /// the folder part, so "\"&lt;dir&gt;\addin.xll\"" yields "&lt;dir&gt;". Returns null when
        /// the key or the value is missing.
        /// </summary>
        private static string GetL2DotNetBinPath(string excelVersion)
        {
            string key = string.Format(@"Software\Microsoft\Office\{0}\Excel\Options", excelVersion);

            using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
            {
                if (regKey != null)
                {
                    string xllPath = regKey.GetValue("OPEN") as string;
                    if (xllPath != null)
                    {
                        xllPath = xllPath.Trim("\"".ToCharArray());
                        return Path.GetDirectoryName(xllPath);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Must be attached to AppDomain.AssemblyResolve, which the runtime raises only for loads
        /// it failed to resolve itself. Names are compared after lower-casing both sides, so the
        /// match ignores case. No branch returns null: each one either loads an assembly or throws.
        /// </summary>
        public static System.Reflection.Assembly OnAsmResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string asmVer;
                // AssemblyName parses the full display name, so reqAsmName.Name is the simple name
                // without version, culture or token.
                AssemblyName reqAsmName = new AssemblyName(args.Name);
                string asmName = reqAsmName.Name.ToLower();
                if (asmName == L2AutoTradeCommn.Resource.ExtensibilityDll.ToLower())
                {
                    // Each known assembly maps the detected Excel release to a version string kept
                    // in shared resources. The four switches differ only in which resource set
                    // they read.
                    switch (ExcelVersion)
                    {
                        case ExcelVer.v2003:
                            asmVer = L2AutoTradeCommn.Resource.Office2003extensibilityVer;                            
                            break;
                        case ExcelVer.v2007:
                            asmVer = L2AutoTradeCommn.Resource.Office2007extensibilityVer;                            
                            break;
                        case ExcelVer.v2010:
                            asmVer = L2AutoTradeCommn.Resource.Office2010extensibilityVer;
                            break;
                        default:
                            throw new NotSupportedException(string.Format("Excel version {0} not supported", ExcelVersion));                            
                    }
                }                
                else if (asmName == L2AutoTradeCommn.Resource.EXCELPIADll.ToLower())
                {
                    switch (ExcelVersion)
                    {
                        case ExcelVer.v2003:
                            asmVer = L2AutoTradeCommn.Resource.Office2003EXCELPIAVer;
                            break;
                        case ExcelVer.v2007:
                            asmVer = L2AutoTradeCommn.Resource.Office2007EXCELPIAVer;
                            break;
                        case ExcelVer.v2010:
                            asmVer = L2AutoTradeCommn.Resource.Office2010EXCELPIAVer;
                            break;
                        default:
                            throw new NotSupportedException(string.Format("Excel version {0} not supported", ExcelVersion));                            
                    }
                }
                else if (asmName == L2AutoTradeCommn.Resource.OfficeDll.ToLower())
                {                    
                    switch (ExcelVersion)
                    {
                        case ExcelVer.v2003:
                            asmVer = L2AutoTradeCommn.Resource.Office2003OFFICEVer;
                            break;
                        case ExcelVer.v2007:
                            asmVer = L2AutoTradeCommn.Resource.Office2007OFFICEVer;
                            break;
                        case ExcelVer.v2010:
                            asmVer = L2AutoTradeCommn.Resource.Office2010OFFICEVer;
                            break;
                        default:
                            throw new NotSupportedException(string.Format("Excel version {0} not supported", ExcelVersion));                            
                    }
                }
                else if (asmName == L2AutoTradeCommn.Resource.OfficeInteropExcelDll.ToLower())
                {
                    switch (ExcelVersion)
                    {
                        case ExcelVer.v2003:
                            asmVer = L2AutoTradeCommn.Resource.Office2003InteropExcelDll;
                            break;
                        case ExcelVer.v2007:
                            asmVer = L2AutoTradeCommn.Resource.Office2007InteropExcelDll;
                            break;
                        case ExcelVer.v2010:
                            asmVer = L2AutoTradeCommn.Resource.Office2010InteropExcelDll;
                            break;
                        default:
                            throw new NotSupportedException(string.Format("Excel version {0} not supported", ExcelVersion));                            
                    }
                }
                else
                {             
                    //this is the most tricky one, if the user chose Excel 2010, the referenced dll could be 
                    //from the L2 dotnet which runs fine on '07
                    string officeVer;
                    // For unknown names, the release is turned back into the Office registry
                    // number that GetL2DotNetBinPath needs. These are the same numbers
                    // GetExcelInfo matches.
                    switch (ExcelVersion)
                    {                        
                        case ExcelVer.v2003:
                            officeVer = "11.0";
                            break;
                        case ExcelVer.v2007:
                            officeVer = "12.0";
                            break;
                        case ExcelVer.v2010:
                            officeVer = "14.0";
                            break;
                        default:
                            throw new NotSupportedException(string.Format("Excel version {0} not supported", ExcelVersion));                            
                    }
                    // binPath is null when Excel has no OPEN value for this version; Path.Combine then
                    // throws ArgumentNullException, which reaches the runtime as a resolve
                    // failure.
                    string binPath = GetL2DotNetBinPath(officeVer);                    
                    Regex regex = new Regex(@"(?<name>[^,]+),?");
                    Match match = regex.Match(args.Name);
                    if (match.Success)
                    {
                        string simpleName = match.Groups["name"].Value;
                        string asmPath = Path.Combine(binPath, simpleName + ".dll");

                        return Assembly.LoadFrom(asmPath);
                    }
                    else 
                    {
                        throw new InvalidOperationException(string.Format("Assembly {0} could not be resolved",args.Name));
                    }
                }                

                AssemblyName versionedName = new AssemblyName();
                versionedName.Name = reqAsmName.Name;
                versionedName.Version = new Version(asmVer);
                versionedName.CultureInfo = reqAsmName.CultureInfo;
                versionedName.SetPublicKeyToken(reqAsmName.GetPublicKeyToken());

                // Assembly.Load runs normal binding with the rewritten name, so an assembly
                // already in the GAC at that version can satisfy it.
                return Assembly.Load(versionedName);
            }
            catch (Exception)
            {
                throw;
            }
            
        }        
    }
}
