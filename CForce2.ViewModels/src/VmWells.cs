/*
 * Adds nothing to VmBase beyond a constructor passing VmMain through.
 */
namespace CForce2.ViewModels;

public class VmWells : VmBase
{
    public VmWells(VmMain vmMain) : base(vmMain)
    {
    }


}
