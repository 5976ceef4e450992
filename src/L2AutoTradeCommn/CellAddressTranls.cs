/*
 * Splits and joins cell addresses of the form cell:worksheet:workbook, for example
 * "$A$1:Sheet1:Book1".
 */
using System;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// Parse cell address in the form of "$cell:worksheet:workbook", used in quotes and trade blotter file.
    /// </summary>
    public static class CellAddressTranls
    {
        private const String SEP = ":";
        public static String ExtractCellNoDollar(String fullAddr)
        {
            // Null or empty input gives the "??" placeholder; otherwise "$A$1:Sheet1:Book1" yields
            // "A1", with every dollar sign removed.
            if (String.IsNullOrEmpty(fullAddr)) return "??";
            var tks = fullAddr.Split(new[] { SEP }, StringSplitOptions.None);
            return tks[0].Replace("$", "");
        }

        public static void ExtractParts(String value, out String cell, out String worksheet, out String workbook)
        {
            if (String.IsNullOrEmpty(value))
            {
                cell = worksheet = workbook = null;
                return;
            }
            var tks = value.Split(new[] { SEP }, StringSplitOptions.None);
            // Exactly three parts are required, so a sheet or book name containing a colon makes
            // this throw; the cell keeps its dollar signs.
            if (tks.Length != 3)
            {
                throw new ArgumentException("The value cannot be parsed");
            }
            cell = tks[0];
            worksheet = tks[1];
            workbook = tks[2];
        }

        public static String ComposeParts(String cell, String worksheet, String workbook)
        {
            // This is the inverse of ExtractParts when no part contains a colon.
            return string.Join(SEP, new[] { cell, worksheet, workbook });
        }
    }
}
