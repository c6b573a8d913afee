using System.ComponentModel;

namespace SYVOLIA.CmostPlus.DataStructures
{
    /// <summary>
    /// A BindingList whose items the editors may reorder. Nothing here swaps items yet, so only
    /// the BindingList behaviour (ListChanged) is used.
    /// </summary>
    public class AllowSwapBindingList<T> : BindingList<T>
    {
    }
}
