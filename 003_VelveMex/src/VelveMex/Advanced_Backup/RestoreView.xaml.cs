using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for SQLRestoreView.xaml
    /// </summary>
    public partial class RestoreView : Window
    {
        /// <summary>
        /// Only builds the controls. Every handler below is empty, and the window keeps standard
        /// chrome, so closing works through its title bar.
        /// </summary>
        public RestoreView()
        {
            InitializeComponent();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BrowseResotreExSDB_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SQLDBRestoreListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void BrowseExSDB_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void ExSDBRestoreListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
