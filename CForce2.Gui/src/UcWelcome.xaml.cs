/*
 * Code-behind for a WPF user control whose constructor only builds its XAML-defined content; it
 * holds no fields or handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using CForce2.Gui;
using CForce2.ViewModels;
using MahApps.Metro;
using MahApps.Metro.Controls;
using ReactiveUI;
using System.Reactive;
namespace CForce2.Gui
{
    /// <summary>
    /// UcWelcome.xaml 的交互逻辑
    /// </summary>
    public partial class UcWelcome : UserControl
    {
        public UcWelcome()
        {
            // Must run before any code that touches named elements from the markup, since they
            // don't exist until then.
            InitializeComponent();
        }
    }
}
