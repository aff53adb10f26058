// Stand-in for ExchDBBkp.dll, the in-process Exchange 2010/2013 database backup/restore library.
// It works on the stand-in "Exchange" folder (EXCHANGE_STANDIN_DIR, see StandInExchange.cs).
using System.IO;
using System.Linq;

namespace ExchDBBkp
{
    public class Exch_db
    {
        /// <summary>
        /// Backs up the databases listed in setFile (names separated by '\b') into destFolder, one
        /// folder each, and writes the names backed up ('#'-separated) to
        /// IBCOMMON\exchange_bkpstatus.txt. Stops when the cancel file sch_term_exch.txt reads "3".
        /// </summary>
        public void ExchangeDatabaseBackup(string setFile, string destFolder)
        {
            string cancelFile = Path.Combine(StandInExchange.LocalPath(), "sch_term_exch.txt");
            if (File.Exists(cancelFile)) File.Delete(cancelFile);
            string[] names = File.ReadAllText(StandInExchange.Norm(setFile)).Split('\b');
            var done = StandInExchange.Backup(names, destFolder, StandInExchange.RegistryVersion() == 2013 ? 2013 : 2010, cancelFile);
            File.WriteAllText(StandInExchange.Common("exchange_bkpstatus.txt"), string.Join("", done.Select(n => n + "#")));
        }

        /// <summary>
        /// Restores the databases listed in infoFile (names separated by '\b') from the backup in
        /// dest. A database that cannot be restored leaves IBCOMMON\restorefailure.txt.
        /// </summary>
        public void ExchangeRestore(string dest, string infoFile)
        {
            string[] names = File.ReadAllText(StandInExchange.Norm(infoFile)).Split('\b');
            StandInExchange.Restore(names, dest, null, 2010, StandInExchange.Common("restorefailure.txt"));
        }
    }
}
