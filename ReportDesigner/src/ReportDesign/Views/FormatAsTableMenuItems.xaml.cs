using System.Windows.Controls;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for FormatAsTableMenuItems.xaml
    /// </summary>
    internal partial class FormatAsTableMenuItems : UserControl
    {
        public FormatAsTableMenuItems()
        {
            InitializeComponent();

        }
    }
}
