using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using L2AutoTradeBootstrap;
using Microsoft.Win32;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class ExcelAsmResolverTests
    {
        private const string ADDIN_NAME = "L2AutoTrade.Tests.Addin";
        private const string OFFICE_KEY = @"SOFTWARE\Microsoft\Office";
        private const string OPTIONS_KEY = @"Software\Microsoft\Office\12.0\Excel\Options";

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // ExcelAsmResolver caches what it detects, so each case runs in an app domain of its own.
        private static AppDomain RunInNewDomain(CrossAppDomainDelegate action)
        {
            var domain = AppDomain.CreateDomain("ExcelAsmResolverCase", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(action);
            return domain;
        }

        private static void LoadAddinThroughResolver()
        {
            var current = AppDomain.CurrentDomain;
            current.AssemblyResolve += ExcelAsmResolver.OnAsmResolve;
            current.SetData("location", Assembly.Load(ADDIN_NAME).Location);
            current.SetData("version", ExcelAsmResolver.ExcelVersion);
            current.SetData("path", ExcelAsmResolver.ExcelPath);
        }

        private static void ResolveWithoutOffice()
        {
            try
            {
                ExcelAsmResolver.OnAsmResolve(null, new ResolveEventArgs(ADDIN_NAME));
            }
            catch (Exception ex)
            {
                AppDomain.CurrentDomain.SetData("error", ex.GetType());
            }
        }

        [Fact]
        public void AddinAssemblyLoadsFromTheFolderOfExcelsOpenAddin()
        {
            string excelFolder = NewFolder();
            string addinFolder = NewFolder();
            string excelExe = Path.Combine(excelFolder, "excel.exe");
            File.WriteAllBytes(excelExe, new byte[0]);
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(ADDIN_NAME), AssemblyBuilderAccess.Save, addinFolder);
            builder.DefineDynamicModule(ADDIN_NAME, ADDIN_NAME + ".dll");
            builder.Save(ADDIN_NAME + ".dll");

            using (var installRoot = Registry.LocalMachine.CreateSubKey(OFFICE_KEY + @"\12.0\Common\InstallRoot"))
            using (var options = Registry.CurrentUser.CreateSubKey(OPTIONS_KEY))
            {
                installRoot.SetValue("Path", excelFolder);
                options.SetValue("OPEN", "\"" + Path.Combine(addinFolder, "L2AutoTrade.xll") + "\"");
            }
            AppDomain domain = null;
            try
            {
                domain = RunInNewDomain(LoadAddinThroughResolver);
                Assert.Equal(Path.Combine(addinFolder, ADDIN_NAME + ".dll"), domain.GetData("location"));
                Assert.Equal(ExcelVer.v2007, domain.GetData("version"));
                Assert.Equal(excelExe, domain.GetData("path"));
            }
            finally
            {
                if (domain != null) AppDomain.Unload(domain);
                Registry.LocalMachine.DeleteSubKeyTree(OFFICE_KEY);
                Registry.CurrentUser.DeleteSubKeyTree(OFFICE_KEY);
                Directory.Delete(excelFolder, true);
                Directory.Delete(addinFolder, true);
            }
        }

        [Fact]
        public void WithoutOfficeKeyResolveThrows()
        {
            var domain = RunInNewDomain(ResolveWithoutOffice);
            try
            {
                Assert.Equal(typeof(InvalidOperationException), domain.GetData("error"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
