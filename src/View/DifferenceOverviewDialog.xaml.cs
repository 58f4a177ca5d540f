/*
 * Shows a modal list of difference entries taken from a dictionary keyed by uint, sorted ascending
 * by their "key" property. The caller reads ShowDialog's result: true from the Yes button, false
 * from the No button.
 */
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;

using System.Windows.Controls;
using Ixmebex.KnxPanel.Model;

namespace Ixmebex.KnxPanel.View
{
    public partial class DifferenceOverviewDialog : Window
    {
        public Dictionary<uint, ETS_Diff_Object> diff_New_ActiveComObjects;
        /// <summary>
        /// Leaves the list unbound and diff_New_ActiveComObjects null.
        /// </summary>
        public DifferenceOverviewDialog()
        {
            InitializeComponent();
        }
        public DifferenceOverviewDialog(Dictionary<uint, ETS_Diff_Object> _diff_New_ActiveComObjects)
        {
            InitializeComponent();

            diff_New_ActiveComObjects = _diff_New_ActiveComObjects;

            ListViewDiff.DataContext = this;
            // Only the dictionary's values are shown. The uint keys are used only through the
            // items' own "key" property in the sort.
            ListViewDiff.ItemsSource = diff_New_ActiveComObjects.Values;

            ListViewDiff.Items.SortDescriptions.Add(new SortDescription("key", ListSortDirection.Ascending));

            // The window grows to fit the list and buttons instead of using a fixed size.
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }


        private void ButtonDebug_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
