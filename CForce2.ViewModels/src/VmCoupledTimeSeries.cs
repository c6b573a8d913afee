/*
 * Holds one CoupledTimeSeries given at construction, alongside the case and controller status
 * state inherited from VmBase.
 */
using CForce2.Engine;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace CForce2.ViewModels;

public class VmCoupledTimeSeries : VmBase
{
  

    public CoupledTimeSeries CoupledTs { get; }


    public VmCoupledTimeSeries(VmMain vmMain, CoupledTimeSeries cts) : base(vmMain)
    {
        this.CoupledTs = cts;
    }
}
