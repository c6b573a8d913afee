/*
 * Dialog that shows the adapter's case store folder, server executable path and server IP in text
 * boxes, and on OK writes the trimmed texts back to the adapter.
 */
using System.Windows;

using CForce2.Engine;

namespace CForce2.Gui
{
    /// <summary>
    /// Edits the wellbore settings of the case's LedaFlowAdapter; they are written back only on
    /// OK.
    /// </summary>
    public partial class DlgLedaFlowSetting : Window
    {
        private readonly LedaFlowAdapter adapter;

        public DlgLedaFlowSetting(LedaFlowAdapter adapter)
        {
            InitializeComponent();
            // Owning the dialog by the main window keeps it above that window.
            Owner = Application.Current.MainWindow;
            this.adapter = adapter;
            txtCaseStoreDir.Text = adapter.CaseStoreDir;
            txtServerExePath.Text = adapter.ServerExePath;
            txtServerIP.Text = adapter.gRPCServerIP;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Trimming keeps stray spaces around a path or address out of the adapter.
            adapter.CaseStoreDir = txtCaseStoreDir.Text.Trim();
            adapter.ServerExePath = txtServerExePath.Text.Trim();
            adapter.gRPCServerIP = txtServerIP.Text.Trim();
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
