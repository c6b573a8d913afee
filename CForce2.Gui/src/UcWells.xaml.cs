/*
 * Code-behind for a WPF user control that shows the case's well couplings, split between an
 * automatically coupled grid and a manually coupled grid. setViewData builds both lists on
 * activation and again after the well-matching dialog is accepted; only after that rebuild is the
 * case told that the pairs changed.
 */
using CForce2.Engine;
using CForce2.ViewModels;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;

namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for UcWells.xaml
    /// </summary>
    public partial class UcWells : ReactiveUserControl<VmWells>
    {
        /// <summary>
        /// These are filtered copies made by ToList, so the grids show a snapshot and pick up later
        /// changes to WellCouplings only when setViewData runs again.
        /// </summary>
        private List<WellCoupling> wellsAutoCoupledByName;
        private List<WellCoupling> wellsManualCoupledByName;

        public UcWells()
        {
            InitializeComponent();
            this.WhenActivated(x => activateView(x));
        }

        private void setViewData()
        {
            var cfc = ViewModel.Cfc;
            wellsAutoCoupledByName = cfc.WellCouplings.Where(x => x.AutoCoupled).ToList();
            DgWellsAutoCoupledByName.ItemsSource = wellsAutoCoupledByName;
            wellsManualCoupledByName = cfc.WellCouplings.Where(x => !x.AutoCoupled).ToList();
            DgWellsManualCoupledByName.ItemsSource = wellsManualCoupledByName;
            var nSingleCmgs = wellsAutoCoupledByName.Count;

            var n_totalLFWellNames = 0;
            var n_totalSYVOLIAWellNames = 0;
            foreach (var ldfModel in cfc.LedaFlowModels)
            {
                n_totalLFWellNames += ldfModel.WellNames.Count;
            }
            foreach (var syvoliaModel in cfc.SyvoliaModels)
            {
                n_totalSYVOLIAWellNames += syvoliaModel.WellNames.Count;
            }

            btnPairWell.IsEnabled = true;

        }

        private void activateView(CompositeDisposable disposables)
        {
            setViewData();
        }

        private void btnPairWell_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new DlgWellMatching(ViewModel.Cfc);
            // Cancelling the dialog leaves both the grids and the case untouched.
            if (dlg.ShowDialog() == true)
            {
                // The grids are rebuilt from the case before the change notice goes out.
                setViewData();
                ViewModel.Cfc.WellPairsChanged();   // notify the wellpairs have changed so updates in plots and syvolia files would happen
            }
        }
    }
}
