/*
 * Code-behind for a WPF user control that manages the SYVOLIA datasets and LedaFlow cases held by
 * the current CForceCase. On activation it binds the two grids to the case's model lists and sets
 * each add button from a count limit. Each add or remove handler then edits those lists directly,
 * asks the case to recouple or drop well couplings, and recomputes the button state. Adding a
 * LedaFlow case first asks the simulator over gRPC for well and component names, and falls back to
 * the adapter's file cache. Every handler relies on _cfc, which is set only when the view
 * activates.
 */
using CForce2.Engine;
using CForce2.ViewModels;
using Microsoft.Win32;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CForce2.Gui
{
    public partial class UcModels : ReactiveUserControl<VmModels>
    {
        /// <summary>
        /// Upper bounds on list sizes: an add button stays enabled only while its count is below
        /// these. For example, with three SYVOLIA models, 3 &lt; 3 is false and the button turns
        /// off.
        /// </summary>
        private static int maxSYVOLIAModels = 3;
        private static int maxLFModels = 9;
        private CForceCase _cfc;

        public UcModels()
        {
            InitializeComponent();
            this.WhenActivated(x => activateView(x));
        }

        private void activateView(CompositeDisposable disposables)
        {
            // Cached so the click handlers can reach the case directly; the grids bind straight to
            // the case's BindingLists, so later Add and Remove calls show in the UI without
            // rebinding.
            _cfc = ViewModel?.Cfc;
            DgSyvoliaModels.ItemsSource = _cfc.SyvoliaModels;
            DgLedaFlowModels.ItemsSource = _cfc.LedaFlowModels;
            ButtonAddSyvolia.IsEnabled = _cfc.SyvoliaModels.Count < maxSYVOLIAModels;
            ButtonAddLedaFlow.IsEnabled = _cfc.LedaFlowModels.Count < maxLFModels;

        }
        private void ButtonAddSyvolia_Click(object sender, RoutedEventArgs e)
        {
            var syvoliaModels = _cfc.SyvoliaModels;
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select SYVOLIA Dataset",
                Filter = "SYVOLIA Dataset (*.dat)|*.dat|All Files(*.*)|*.*",
                Multiselect = false
            };

            if (dlg.ShowDialog() == true)
            {
                var datPath = dlg.FileName;
                // Compares full paths by plain string equality before anything is loaded, so the
                // same path is never parsed twice.
                if (syvoliaModels.Any(x => x.SyvoliaDatPath == datPath))
                {
                    MessageBox.Show("Selected dataset already included in CO2LINK.", "CO2LINK");
                    return;
                }
                // The wait cursor covers only the dataset parse and is cleared before any message
                // box appears.
                Mouse.OverrideCursor = Cursors.Wait;
                var model = SyvoliaAdapter.GetSyvoliaModel(datPath);
                Mouse.OverrideCursor = null;

                // Two checks run in order: the dataset must have an OUTBOARD setting with
                // LedaFlow, and then it must output well IPR tables. Either failure returns before
                // the list is touched.
                if (!model.isValid())
                {
                    MessageBox.Show("Selected dataset \"" + datPath + "\" doesn't contain *OUTBOARD setting with LedaFlow.", "CO2LINK");
                    return;
                }
                if (!model.obWellIPR())                {
                    MessageBox.Show("Selected dataset \"" + datPath + "\" doesn't output well IPR tables in OUTBOARD data.", "CO2LINK");
                    return;
                }
                syvoliaModels.Add(model);
                // Coupling runs after the add so that the new model's wells take part in name
                // matching.
                _cfc.AutoCoupleWellsByName();
            }
            // Runs after success or cancel; the early returns skip it, and the count is unchanged
            // on those paths.
            ButtonAddSyvolia.IsEnabled = syvoliaModels.Count < maxSYVOLIAModels;
        }

        /// <summary>
        /// Starts the adapter's gRPC server, points the model's client at it, reads well and
        /// component names, then kills the service. A list comes back null when the client is
        /// missing, and the caller treats null the same as empty.
        /// </summary>
        private (List<string>, List<string>) getWellComponentListsViagRPC(LedaFlowModel lm)
        {
            var wellNames = new List<string>();
            var components = new List<string>();

            LedaFlowAdapter lfAdapter = _cfc.LedaFlowAdapter;

            // The same port is passed to both the server start and the client, so the two sides
            // meet.
            int portnum = 50051;
            lfAdapter.tryToStart_gRPCServer(portnum);
            lm.creategRPCClient(lfAdapter.gRPCServerIP, portnum);

            wellNames = lm.gRPCClient?.runLFCase_getWellnames();
            components = lm.gRPCClient?.runLFCase_getComponents();
            lfAdapter.killMyLedaFlowgRPCService();

            return (wellNames, components);
        }
        private void ButtonAddLedaFlow_Click(object sender, RoutedEventArgs e)
        {
            LedaFlowAdapter lfAdapter = _cfc.LedaFlowAdapter;
            var ldfModels = _cfc.LedaFlowModels;

            Mouse.OverrideCursor = Cursors.Wait;
            var ldfModelList = lfAdapter.GetVisibleCases();
            Mouse.OverrideCursor = null;
            //find the LedaFlow cases from current project that are not added yet
            var dlg = new DlgLedaFlowCases();
            foreach (var case_ in ldfModelList)
            {
                // Only cases whose uuid is not already among the loaded models are offered, so a
                // case cannot be added twice.
                if (!ldfModels.Any(x => x.Uuid == case_.uuid))
                {
                    dlg.ListBoxCases.Items.Add(case_);
                }
            }            
            if (dlg.ShowDialog() == true)
            {
                LedaFlowCase? selectedCase = dlg.ListBoxCases.SelectedItem as LedaFlowCase;

                if (selectedCase != null)
                {
                    //will run ledaflow to load the requested case and pull well names from there
                    Mouse.OverrideCursor = Cursors.Wait;
                    List<string> wellNames = null;
                    List<string> components = null;
                    var newLM = new LedaFlowModel
                    {
                        Uuid = selectedCase.uuid,
                        CaseName = selectedCase.name
                    };

                    // gRPC is tried only for versions the adapter reports as supporting it, and
                    // the flag set here stays on the shared adapter.
                    if (lfAdapter.gRPCEnabledVersion()) //query from LedaFlow using gRPC if this is possible
                    {
                        lfAdapter.isGRPCEnabled = true;
                        (wellNames, components) = getWellComponentListsViagRPC(newLM);
                    }
                    // The two fallbacks are independent: if gRPC returns wells but no components,
                    // only the component names come from the cache.
                    if (wellNames == null || wellNames.Count() <= 0)
                    {                    //if not able to communicate with LF via gRPC or it's old version, pull data from file cache
                        wellNames = lfAdapter.GetWellNames(selectedCase.uuid).ToList();
                    }

                    if (components == null || components.Count() <= 0)
                    {                    //if not able to communicate with LF via gRPC or it's old version, pull data from file cache
                        components = lfAdapter.GetComponentNames(selectedCase.uuid).ToList();
                    }

                    Mouse.OverrideCursor = null;
                    // Names are copied into the model before it joins the list, so
                    // AutoCoupleWellsByName sees them.
                    wellNames.ForEach(x => newLM.WellNames.Add(x));
                    components.ForEach(x => newLM.ComponentNames.Add(x));
                    ldfModels.Add(newLM);
                    _cfc.AutoCoupleWellsByName();
                }
            }
            ButtonAddLedaFlow.IsEnabled = ldfModels.Count < maxLFModels;
        }

        private void ButtonLedaFlowSettings_Click(object sender, RoutedEventArgs e)
        {
            LedaFlowAdapter lfAdapter = _cfc.LedaFlowAdapter;
            if (lfAdapter != null)
            {
                var dlg = new DlgLedaFlowSetting(lfAdapter);
                // The dialog result is not acted on here; the dialog works on the adapter instance
                // it was given.
                if (dlg.ShowDialog() == true)
                {
                }
            }
        }

        private void ButtonSyvoliaSettings_Click(object sender, RoutedEventArgs e)
        {
            SyvoliaAdapter syvoliaAdapter = _cfc.SyvoliaAdapter;
            if (syvoliaAdapter != null)
            {
                // The simulator dialog also receives the controller's PerLayerZone setting.
                var dlg = new DlgSimulatorSetting(syvoliaAdapter, _cfc.Controller.Settings.PerLayerZone);
                if (dlg.ShowDialog() == true)
                {
                }

          }
        }
        private void BtnRemoveSyvolia_Click(object sender, RoutedEventArgs e)
        {
            BindingList<SyvoliaModel> syvoliaModels = _cfc.SyvoliaModels;
            // Walks the selection from the end, so the indexes still to visit stay valid if
            // removing an item also drops it from SelectedItems.
            for (int i = DgSyvoliaModels.SelectedItems.Count -1; i >= 0; i--)
            {
                var toRemove = DgSyvoliaModels.SelectedItems[i];
                // Couplings that reference the model are removed before the model itself, and the
                // summary is rebuilt after each removal.
                _cfc.RemoveCoupleBySyvoliaModel((SyvoliaModel)toRemove);
                syvoliaModels.Remove((SyvoliaModel)toRemove);

                _cfc.InitializeModelSummary();
            }
            ButtonAddSyvolia.IsEnabled = syvoliaModels.Count < maxSYVOLIAModels;
        }
        private void ButtonResults_Click(object sender, RoutedEventArgs e)
        {
            string errMsg = "";
            // On failure, the case supplies the message text through errMsg.
            if (!_cfc.startSYVOLIAResultGraph(out errMsg))
            {
                MessageBox.Show(errMsg, "CO2LINK");
            }
        }
        private void ButtonRunLedaFlow_Click(object sender, RoutedEventArgs e)
        {
            _cfc.tryRunLedaFlowGUI();
        }

        private void BtnRemoveLdf_Click(object sender, RoutedEventArgs e)
        {
            BindingList<LedaFlowModel> ldfModels = _cfc.LedaFlowModels;
            // Always takes the last selected item. The loop depends on removing that item from the
            // bound list also removing it from the grid's selection, so the count falls to zero.
            while (DgLedaFlowModels.SelectedItems.Count > 0)
            {
                int idx = DgLedaFlowModels.SelectedItems.Count - 1;
                var toRemove = DgLedaFlowModels.SelectedItems[idx];
                _cfc.RemoveCoupleByLdfModel((LedaFlowModel)toRemove);
                ldfModels.Remove((LedaFlowModel)toRemove);

                _cfc.InitializeModelSummary();
            }
            ButtonAddLedaFlow.IsEnabled = ldfModels.Count < maxLFModels;

        }

    }
}
