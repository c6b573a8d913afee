/*
 * Workspace view model that swaps the page view model shown for the selected tree node. Each
 * change of SelectedNodeTag first runs the current page's pending side effects on a worker thread
 * and disposes that page. It then builds a new page from the tag's value or type against the
 * shared VmMain, or none when no case is open.
 */
using CForce2.Engine;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CForce2.ViewModels;

public class VmWorkspace : ReactiveObject
{

   
	private readonly System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();
	public VmMain VmMain { get; init; }  

    public CForceCase? Cfc => this.VmMain.CfCase;
    


    [Reactive]
		public object? SelectedNodeTag { get; set; }

		
		[Reactive]
        public VmBase? VmPage { get; private set; }

        public VmWorkspace(VmMain vmMain)
    {
				this.VmMain = vmMain;
            // Also fires at construction with the initial null tag, which leaves VmPage null.
            this.WhenAnyValue(x => x.SelectedNodeTag).Subscribe(async _ =>
            {
                await changeVmPage();

            }).DisposeWith(disposables);

        }

    private async Task executeSideEffects()
    {
        var hasPending = VmPage?.HasPendingSideEffects ?? false;
        if (hasPending)
        {
            // The page change waits for these side effects before the page is disposed.
            await Task.Run(() => VmPage.ExecuteSideEffects());
        }

    }

    private async Task changeVmPage()
    {

		await executeSideEffects();
		VmPage?.Dispose();
        if (Cfc is null || SelectedNodeTag is null)
        {
            VmPage = null;
            return;
        }

        // Tags are matched by the string "SyvoliaAndLedaFlowModels" or by object type, with the
        // time series handed to its page; any other tag shows no page.
        VmPage = SelectedNodeTag switch
        {
            "SyvoliaAndLedaFlowModels" => new VmModels(this.VmMain),
            BindingList<WellCoupling> _ => new VmWells(this.VmMain),
            CForceController _ => new VmController(this.VmMain),
            CoupledTimeSeries cts => new VmCoupledTimeSeries(this.VmMain,cts),
            _ => null
        };
    }

}
