/*
 * A plain container of ten settable string properties; it does no work itself, and nothing in it
 * checks the values or ties them together.
 */
using System.ServiceProcess;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace VelveMex.Advanced_Backup
{
    public class DBProperties
    {
        public string FilePath { get; set; }
        /// <summary>
        /// Size and date are kept as text, so sorting or arithmetic must parse them first; any
        /// property never set stays null.
        /// </summary>
        public string Size { get; set; }
        public string ModifiedDate { get; set; }
        public string Status { get; set; }
        public string DMPFilename { get; set; }
        public string DataFileTB { get; set; }
        public string LogfileTB { get; set; }
        public string SQLDBName { get; set; }
        public string DataFileLocationTB { get; set; }
        public string TransactionLogTB { get; set; }
    }
}
