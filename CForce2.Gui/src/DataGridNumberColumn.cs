using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CForce2.Gui
{
    /// <summary>
    /// A text column for whole numbers: its edit box takes digits only.
    /// </summary>
    public class DataGridNumberColumn : DataGridTextColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var box = (TextBox)base.GenerateEditingElement(cell, dataItem);
            box.PreviewTextInput += (s, e) => e.Handled = !e.Text.All(char.IsDigit);
            return box;
        }
    }
}
