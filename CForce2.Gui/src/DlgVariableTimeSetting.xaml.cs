/*
 * Lets the user edit a list of time-setting entries in a data grid, keeping each entry's ID, run
 * start and running totals current as cells and rows change. The constructor binds the caller's
 * collection directly and also copies it into lstTSs. setEntryIDs recomputes numbering and totals,
 * and hardRefresh also rebinds the grid so the new values appear. Edit and key handlers enable OK
 * and call one of the two, while Space is swallowed in grids of two rows or fewer.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using CForce2.Engine;

namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for DlgVariableTimeSetting.xaml
    /// </summary>
    public partial class DlgVariableTimeSetting : Window
    {
        ObservableCollection<TSEntry> refItemsSource;
        public ObservableCollection<TSEntry> lstTSs;
        public DlgVariableTimeSetting(ObservableCollection<TSEntry> lstEntry, DateTime runStart)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // Set before setEntryIDs, which copies this value into every entry.
            RunStartDate.StaticRunStart = runStart;
            TimeEntry.ItemsSource = lstEntry;
            refItemsSource = lstEntry;
            setEntryIDs();
            // A copy of each entry, so that Cancel also undoes edits to existing rows.
            lstTSs = new ObservableCollection<TSEntry>(lstEntry.Select(t => new TSEntry { Steps = t.Steps, Sizes = t.Sizes, FastForward = t.FastForward }));
        }
        /// <summary>
        /// Numbers entries from 1 and gives each the cumulative totals up to itself, FastForward
        /// ones counted in uTotal and the rest in fTotal; e.g. totals 10, 5 (FastForward), 20 give
        /// sums (10,0), (10,5), (30,5).
        /// </summary>
        private void setEntryIDs()
        {
            int i = 1;
            int fTotal = 0;
            int uTotal = 0;
            foreach (TSEntry ts in refItemsSource)
            {
                ts.RunStart = RunStartDate.StaticRunStart;
                ts.ID = i++;
                ts.setTotal();
                if (ts.FastForward)
                {
                    uTotal += ts.Total;
                }
                else
                {
                    fTotal += ts.Total;
                }
                ts.setSumTotal(fTotal, uTotal);
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }
        private int hardRefresh()
        {
            setEntryIDs();
            int i = TimeEntry.SelectedIndex;
            if (i < 0) { i = 0; }
            // Clearing the source forces the grid to rebuild its rows so renumbered values show;
            // this drops the selection, hence the saved index.
            TimeEntry.ItemsSource = null;
            TimeEntry.ItemsSource = refItemsSource;
            return i;
        }

        private void TimeEntry_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {//SpaceBar in a cell => refresh and re-number
            if (e.Key == System.Windows.Input.Key.Space && e.Device.Target.GetType().Name == "DataGridCell" && TimeEntry.Items.Count > 2)
            {
                btnOK.IsEnabled = true;
                TimeEntry.SelectedIndex = hardRefresh();
            }
        }
        private void TimeEntry_CellEditEnding(object sender, EventArgs e)
        {//edit complete => enable [OK]
            btnOK.IsEnabled = true;
            setEntryIDs();//only setEntryIDs()
        }
        private void TimeEntry_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {//confirm row => commit => re-number
            if (TimeEntry.SelectedItem != null)
            {
                // CommitEdit raises RowEditEnding again, so the handler is detached around it to
                // avoid re-entering itself.
                TimeEntry.RowEditEnding -= TimeEntry_RowEditEnding;
                TimeEntry.CommitEdit();
                int i = hardRefresh();
                TimeEntry.RowEditEnding += TimeEntry_RowEditEnding;
                TimeEntry.SelectedIndex = i;
            }
        }
        private void TimeEntry_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //SpaceBar in a cell is swallowed while the grid holds two rows or fewer
            if (e.Key == System.Windows.Input.Key.Space && e.Device.Target.GetType().Name == "DataGridCell" && TimeEntry.Items.Count <= 2)
            {
                e.Handled = true;
            }
        }
    }
}
