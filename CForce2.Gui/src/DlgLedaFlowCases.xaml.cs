/*
 * A modal dialog, owned by the main window, for picking one LedaFlowCase from ListBoxCases. OK is
 * enabled, and a double-click accepts, only while the selection is a LedaFlowCase. The sort button
 * alternates the name order, and the filter box narrows the list by name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using CForce2.Engine;


namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for DlgLedaFlowCases.xaml
    /// </summary>
    public partial class DlgLedaFlowCases : MahApps.Metro.Controls.MetroWindow
    {
        public DlgLedaFlowCases()
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;
        }

        private void ButtonOK_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
        }

        private void ListBoxCases_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            ButtonOK.IsEnabled = ListBoxCases.SelectedItem is LedaFlowCase;
        }

        private void ListBoxCases_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(ListBoxCases.SelectedItem is LedaFlowCase)
            { 
                DialogResult = true;
            }
        }

        /// <summary>
        /// Holds the direction the next click applies, so the first click sorts ascending and the
        /// second descending.
        /// </summary>
        private ListSortDirection _nextDirection = System.ComponentModel.ListSortDirection.Ascending;
        private void BtnSort_Click( object sender, RoutedEventArgs e )
        {
            // Clearing first keeps exactly one sort description, so repeated clicks replace the
            // order instead of adding tie-breakers.
            ListBoxCases.Items.SortDescriptions.Clear();
            ListBoxCases.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("name", _nextDirection));
            if(_nextDirection == ListSortDirection.Ascending)
            {
                _nextDirection = System.ComponentModel.ListSortDirection.Descending;
            }
            else if (_nextDirection == ListSortDirection.Descending)
            {
                _nextDirection = System.ComponentModel.ListSortDirection.Ascending;
            }
        }

        private void filterChange(object sender, RoutedEventArgs e)
        {
            // Change the value of the filter string 
            // and update the filter predicate.
            string searchText = filterBox.Text;
            // The predicate is replaced on each change with the current text. An empty search
            // matches every item that has a name, since IndexOf of an empty string returns 0.
            // Items whose name is null or empty are always hidden.
            ListBoxCases.Items.Filter = obj =>
            {
                string name = ((LedaFlowCase)obj).name;
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }

                return name.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase) > -1;
            };

        }
    }

}
