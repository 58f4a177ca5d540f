/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Ixmebex.KnxPanel.View
{
    public partial class IxmebexAppUi : UserControl
    {
        public IxmebexAppUi()
        {
            
            InitializeComponent();
        }
    }
}
