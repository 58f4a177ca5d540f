/*
 * Code-behind for a settings window whose only action reports true to the ShowDialog caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixmebex.KnxPanel.View
{
    public partial class IxmebexAppConfigurationDialog : Window
    {
        public IxmebexAppConfigurationDialog()
        {
            InitializeComponent();
        }

        private void CloseDialogClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, so no explicit Close is
            // needed.
            this.DialogResult = true;
        }
    }
}
