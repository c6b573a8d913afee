/*
 * Adds nothing to VmBase beyond a constructor passing VmMain through.
 */
namespace CForce2.ViewModels;

public class VmModels : VmBase
{
    public VmModels(VmMain vmMain) : base(vmMain)
    {
    }


}
