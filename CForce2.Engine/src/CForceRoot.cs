using ReactiveUI;
using System.Reactive.Disposables;

namespace CForce2.Engine;

// This is the root reactive object to subclass all CForce types
//
public abstract class CForceRoot : ReactiveObject
{
    /// <summary>
    /// Does nothing by default; subclasses override it to wire their handlers.
    /// </summary>
    public virtual void AttachEventHandlers()
    {
    }
}
