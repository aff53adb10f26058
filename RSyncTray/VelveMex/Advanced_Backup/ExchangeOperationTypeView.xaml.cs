using System.Windows;
using System.Windows.Controls;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Asks whether an Exchange backup or restore is full server or brick level. The choice is
    /// handed back in App.BackupType as the chosen button's text (which holds "Full server" or
    /// "Brick level"); closing without a choice leaves it empty.
    /// </summary>
    public partial class ExchangeOperationTypeView : Window
    {
        public ExchangeOperationTypeView()
        {
            InitializeComponent();
            // Cleared first, so a choice made in an earlier opening is not read as this one's.
            RSyncTray.App.BackupType = string.Empty;
        }

        private void Choice_Click(object sender, RoutedEventArgs e)
        {
            RSyncTray.App.BackupType = ((ContentControl)sender).Content.ToString();
            base.Close();
        }
    }
}
