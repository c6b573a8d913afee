using CForce2.Engine;
using CForce2.ViewModels;
using ReactiveUI;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CForce2.Gui
{
    /// <summary>
    /// The case's node tree and the page of the selected node. Each node's Tag is what
    /// VmWorkspace switches on to pick the page.
    /// </summary>
    public partial class UcWorkspace : ReactiveUserControl<VmWorkspace>
    {
        /// <summary>
        /// The series shown under the Results node, to tell when Result.CtsList was rebuilt.
        /// </summary>
        private List<CoupledTimeSeries> shownCts = new List<CoupledTimeSeries>();

        public UcWorkspace()
        {
            InitializeComponent();
            this.WhenActivated(x => activateView(x));
        }

        private void activateView(CompositeDisposable disposables)
        {
            NodeWells.Tag = ViewModel.Cfc.WellCouplings;
            NodeController.Tag = ViewModel.Cfc.Controller;
            this.OneWayBind(ViewModel, vm => vm.VmPage, v => v.PageHost.ViewModel).DisposeWith(disposables);

            // The list is rebuilt at run start (models change next) and when the well pairs change
            // (the coupling count changed just before); a page change also checks it.
            var scheduler = Splat.Locator.Current.GetService<System.Reactive.Concurrency.IScheduler>();
            this.WhenAnyValue(x => x.ViewModel.Cfc.Controller.ModelChangeCount, x => x.ViewModel.Cfc.WellCoupleCount,
                              x => x.ViewModel.Cfc.Result.CtsList, x => x.ViewModel.VmPage)
                .ObserveOn(scheduler)
                .Subscribe(_ => refreshCtsNodes()).DisposeWith(disposables);
            NodeModels.IsSelected = true;
        }

        private void refreshCtsNodes()
        {
            var ctsList = ViewModel.Cfc?.Result.CtsList;
            if (ctsList == null || ctsList.SequenceEqual(shownCts))
                return;
            // A selected series is selected again in the new list by its name, so its page shows
            // the new object.
            string selectedName = (TreeViewNodes.SelectedItem as TreeViewItem)?.Tag is CoupledTimeSeries sel ? sel.DisplayName : null;
            shownCts = ctsList.ToList();
            NodeResults.Items.Clear();
            foreach (var cts in shownCts)
            {
                var node = new TreeViewItem { Header = cts.DisplayName, Tag = cts };
                NodeResults.Items.Add(node);
                node.IsSelected = cts.DisplayName == selectedName;
            }
        }

        private void TreeViewNodes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel.SelectedNodeTag = (e.NewValue as TreeViewItem)?.Tag;
        }
    }
}
