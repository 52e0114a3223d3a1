using System.Collections.Generic;

namespace Kassa
{
    /// <summary>
    /// Counterpart of the binary journal functions for month files kept as CSV text (older
    /// registers). Layout as FileBon.sBonKopf, one line per Bon.
    /// </summary>
    public static class FileBonCSV
    {
        /// <summary>
        /// Returns the last numbered total line of the given journal lines, chosen by the same rule
        /// as the binary search with LastFilter.BelegNr: it is what the next receipt is numbered
        /// and chained after. Without such a line a none-kind default Bon is returned, never null.
        /// </summary>
        public static Bon LastBon(List<string> lines)
        {
            Bon retBon = new Bon(Bon.BonArt.none, Bon.Zeile.BonZeile, "", 0);
            // A header line in the list maps the columns, as in FileBon.readBonFile.
            int[] CSVoffsets = null;
            string strKopf = lines.FindLast(l => l.StartsWith("KassenID;"));
            if (strKopf != null)
                CSV.CSV_offsets(FileBon.sBonKopf, strKopf, out CSVoffsets);
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                if (!AbrFilter.IsData(lines[i]))
                    continue;
                string[] parts = lines[i].Split(';');
                Bon bon = new Bon();
                try
                {
                    bon.fromCSV(parts, 0, CSVoffsets);
                }
                catch
                {
                    continue;
                }
                if (bon.BelegNummer == 0)
                    continue;
                if (!FileBon.IsSummenZeile(bon.bonArt, bon.ZeileArt))
                {
                    if (bon.ZeileArt == Bon.Zeile.TextMono || bon.ZeileArt == Bon.Zeile.ECR_TxId)
                        continue;
                    if (bon.bonArt != Bon.BonArt.Tag && bon.bonArt != Bon.BonArt.TagUnbar &&
                        bon.ZeileArt != Bon.Zeile.AbrSum && bon.ZeileArt != Bon.Zeile.Gutschein)
                        continue;
                }
                return bon;
            }
            return retBon;
        }
    }
}
