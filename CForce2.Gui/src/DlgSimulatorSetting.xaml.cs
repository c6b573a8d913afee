using System;
using System.Linq;
using System.Windows;

using CForce2.Engine;

namespace CForce2.Gui
{
    /// <summary>
    /// Edits the reservoir simulator settings of the case's SyvoliaAdapter; they are written back
    /// only on OK.
    /// </summary>
    public partial class DlgSimulatorSetting : Window
    {
        private readonly SyvoliaAdapter adapter;

        public DlgSimulatorSetting(SyvoliaAdapter adapter, bool perLayerZone)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            this.adapter = adapter;
            // The simulators installed under SYVOLIA_HOME; none when it is unset.
            cboExePath.ItemsSource = SyvoliaAdapter.getInstalledGEMs();
            cboExePath.Text = adapter.ExePathName;
            txtNumThreads.Text = adapter.NumThreads.ToString();
            var options = (adapter.StrOtherOptions ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            // -layer_ipr is offered only with per-layer matching; otherwise it stays in the text.
            if (perLayerZone)
                chkLayerIPR.IsChecked = options.Remove(SyvoliaAdapter.syvoliaLayerIPR);
            else
                chkLayerIPR.Visibility = Visibility.Collapsed;
            txtOtherOptions.Text = string.Join(" ", options);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            adapter.ExePathName = cboExePath.Text.Trim();
            // A thread count that is not a positive whole number leaves the old one.
            if (int.TryParse(txtNumThreads.Text, out int n) && n > 0)
                adapter.NumThreads = n;
            adapter.StrOtherOptions = (txtOtherOptions.Text.Trim() +
                (chkLayerIPR.IsChecked == true ? " " + SyvoliaAdapter.syvoliaLayerIPR : "")).Trim();
            DialogResult = true;
        }
    }
}
