using System;
using System.Collections.Generic;
using L2AutoTradeCommn;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void CellAddressIsSplitAndComposed()
        {
            string cell, worksheet, workbook;
            CellAddressTranls.ExtractParts("$A$1:Sheet1:Book1.xls", out cell, out worksheet, out workbook);
            Assert.Equal(new[] { "$A$1", "Sheet1", "Book1.xls" }, new[] { cell, worksheet, workbook });
            Assert.Equal("$A$1:Sheet1:Book1.xls", CellAddressTranls.ComposeParts(cell, worksheet, workbook));
            Assert.Equal("A1", CellAddressTranls.ExtractCellNoDollar("$A$1:Sheet1:Book1.xls"));
            Assert.Equal("??", CellAddressTranls.ExtractCellNoDollar(""));

            CellAddressTranls.ExtractParts(null, out cell, out worksheet, out workbook);
            Assert.Equal(new string[] { null, null, null }, new[] { cell, worksheet, workbook });
            Assert.Throws<ArgumentException>(() => CellAddressTranls.ExtractParts("$A$1:Sheet1", out cell, out worksheet, out workbook));
        }

        [Fact]
        public void CollectionFunctionsDoWhatTheirNamesSay()
        {
            var numbers = new List<int> { 3, 9, 4, 1 };
            Assert.Equal(9, Collection.Find<int>(numbers, n => n > 3));
            Assert.Equal(0, Collection.Find<int>(numbers, n => n > 10));
            Assert.Equal(new[] { 9, 4 }, Collection.FindAll(numbers, n => n > 3));
            Assert.Equal(9, Collection.Max(numbers));
            Assert.Throws<InvalidOperationException>(() => Collection.Max(new int[0]));
            Assert.Equal(new[] { 1, 4, 9, 3 }, Collection.Reverse(numbers));
            Assert.Equal(new[] { 3, 9, 4, 1, 7 }, Collection.Concat(numbers, new[] { 7 }));
            Assert.Equal(new[] { 4, 1 }, Collection.TrimStart(numbers, 2));
            Assert.Equal(numbers, Collection.TrimStart(numbers, 10));
            Assert.Throws<ArgumentException>(() => Collection.TrimStart(numbers, -1));
            Assert.Equal(new[] { "3", "9", "4", "1" }, Collection.Map(numbers, (int n) => n.ToString()));
            Assert.Equal(new[] { 18, 8 }, Collection.MapFilter(numbers, n => n > 3, (int n) => n * 2));
            Assert.Equal(new[] { 3, 10, 6, 4 }, Collection.MapIndexed(numbers, (int n, int i) => n + i));
            Assert.Equal(4, Collection.Count(numbers));
            Assert.Equal(new[] { "3a", "9b" }, Collection.Map(new[] { 3, 9 }, new[] { "a", "b" }, (int n, string s) => n + s));
            Assert.Throws<InvalidOperationException>(() => Collection.Map(numbers, new[] { "a" }, (int n, string s) => s));
            var dict = Collection.ToDictionary(new[] { new KeyValuePair<string, int>("a", 1) });
            Assert.Equal(1, dict["a"]);
        }

        [Fact]
        public void SetAddsRemovesAndCopies()
        {
            var set = new Set<string>(new[] { "a", "b", "a" });
            set.Add("c");
            set.Add("c");
            Assert.Equal(3, set.Count);
            Assert.Contains("b", set);
            Assert.True(set.Remove("b"));
            Assert.False(set.Remove("b"));
            set.RemoveAll(item => item == "c");
            var copy = new string[3];
            set.CopyTo(copy, 1);
            Assert.Equal(new[] { null, "a", null }, copy);
            Assert.Equal(new[] { "x" }, new Set<string>("x"));
        }

        [Fact]
        public void WeakRefTypedGivesTargetWhileItLives()
        {
            var target = new List<int> { 1 };
            var reference = new WeakRefTyped<List<int>>(target);
            Assert.Same(target, reference.Target);
            GC.KeepAlive(target);
        }

        private static void StoreIsL2AppDomain()
        {
            AppDomain.CurrentDomain.SetData("IsL2AppDomain", new ProcessQuery().IsL2AppDomain);
        }

        [Fact]
        public void IsL2AppDomainOnlyInLauncherDomain()
        {
            Assert.False(new ProcessQuery().IsL2AppDomain);
            var domain = AppDomain.CreateDomain("L2DotNetLauncher.exe", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(StoreIsL2AppDomain);
                Assert.True((bool)domain.GetData("IsL2AppDomain"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
