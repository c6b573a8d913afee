/*
 * Code-behind for a WPF user control that only loads its XAML markup and adds no state.
 */
using System.Windows.Controls;

namespace CForce2.Gui {
    /// <summary>
    /// UcUnderConstruction.xaml 的交互逻辑
    /// </summary>
    public partial class UcUnderConstruction : UserControl {
        public UcUnderConstruction() {
            // Builds the element tree declared in the XAML markup; without this call the control
            // would render empty.
            InitializeComponent();
        }
    }
}
