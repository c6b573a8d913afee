/*
 * Base for view models built on VmMain, reaching the case and its controller through it. The
 * controller's status is mirrored into ControllerStatus on the scheduler registered with Splat.
 * Subscriptions go into one CompositeDisposable, which Dispose releases and subclasses also use.
 */
using CForce2.Engine;
using ReactiveUI;
using Splat;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;

namespace CForce2.ViewModels;

public abstract class VmBase : ReactiveUI.ReactiveObject
{
    public VmMain VmMain { get; init; }

    public CForceCase Cfc => VmMain.CfCase;
    public CForceController Controller => VmMain.CfCase.Controller;

    //convenient observables 
    readonly ControllerStatus dftControllerStatus = ControllerStatus.NotYetStarted;
    [Reactive] public bool HasPendingSideEffects { get; protected set; } = false;


    [ObservableAsProperty]
    public ControllerStatus ControllerStatus { get; } = default;

    // 統一管理訂閱生命周期的容器
    protected readonly CompositeDisposable disposables = new();


    protected VmBase(VmMain vmMain)
    {
        VmMain = vmMain;
        var scheduler = Splat.Locator.Current.GetService<IScheduler>();


        // VmMain must already be set here, because Controller reads through it. The Select rereads
        // Controller.Status on the scheduler at delivery time, and the initial value is taken at
        // construction.
        this.WhenAnyValue(x => x.Controller.Status).ObserveOn(scheduler).Select(_ => Controller.Status).ToPropertyEx(this, vm => vm.ControllerStatus, initialValue: Controller.Status).DisposeWith(disposables);




    }
    public virtual void Dispose()
    {
        disposables?.Dispose();
    }

    //For the selectition changed on sth's list
    public virtual void ExecuteSideEffects()
    {

    }
}
