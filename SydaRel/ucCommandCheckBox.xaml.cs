using System.Windows;
using System.Windows.Controls;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucCommandCheckBox.xaml
    /// </summary>
    public partial class ucCommandCheckBox : UserControl
    {
        /// <summary>
        /// Only loads the empty grid layout; there are no properties or handlers.
        /// </summary>
        public ucCommandCheckBox()
        {
            this.InitializeComponent();
        }

    }
}
