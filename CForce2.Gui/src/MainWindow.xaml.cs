/*
 * Hosts the main application window. It restores and persists its bounds through application
 * settings, and registers the scheduler, views and interaction handlers with the service locator
 * before the view model is created. On activation it binds toolbar buttons and File menu items to
 * the view model's commands. Whenever the view model's case changes, the central content area is
 * rebuilt: a welcome control when there is no case, and a fresh workspace view otherwise. The view
 * model is created once in the constructor and cannot be replaced from outside.
 */
using System;
using System.Linq.Expressions;

using Microsoft.Win32;
using Splat;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ReactiveUI;
using System.Reflection;

using System.Xaml;
using System.Windows.Markup;

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;


using CForce2.ViewModels;
using CForce2.Engine;

using SYVOLIA.CmostPlus.Basics;

namespace CForce2.Gui
{
    public partial class MainWindow : MetroWindow, IViewFor<VmMain>
    {
        /// <summary>
        /// Created once in the constructor; every binding and both ViewModel properties read this
        /// instance.
        /// </summary>
        private readonly VmMain vmMain;

        public MainWindow()
        {
            InitializeComponent();

            // Restores the bounds written by saveWindowPositionSize when the window last closed.
            setWindowPositionSize();

            // Runs before VmMain is constructed, so any interaction raised from then on already
            // has a handler and a scheduler to use.
            registerServices();

            this.Title = App.AssemblyName.Name;

            vmMain = new VmMain();

            // Bindings are made each time the view activates and are disposed together through the
            // CompositeDisposable when it deactivates.
            this.WhenActivated(x => activateView(x));
        }

        private void setWindowPositionSize()
        {
            Width = Properties.Settings.Default.Width;
            Height = Properties.Settings.Default.Height;
            Top = Properties.Settings.Default.Top;
            Left = Properties.Settings.Default.Left;
        }

        private void saveWindowPositionSize()
        {
            // A maximized or minimized window keeps its normal bounds in RestoreBounds.
            Rect bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            Properties.Settings.Default.Width = bounds.Width;
            Properties.Settings.Default.Height = bounds.Height;
            Properties.Settings.Default.Top = bounds.Top;
            Properties.Settings.Default.Left = bounds.Left;
            Properties.Settings.Default.Save();
        }

        private static void registerServices()
        {
            // Captures the dispatcher of the thread building the window, so anything resolving
            // IScheduler from the locator schedules work onto that thread.
            Locator.CurrentMutable.RegisterConstant(
                new System.Reactive.Concurrency.DispatcherScheduler(System.Windows.Threading.Dispatcher.CurrentDispatcher),
                typeof(System.Reactive.Concurrency.IScheduler));

            // Lets ReactiveUI find view types in the assembly returned by GetCallingAssembly when
            // resolving views for view models.
            Locator.CurrentMutable.RegisterViewsForViewModels
                (Assembly.GetCallingAssembly());

            // Connects the shared interactions to the WPF dialogs in InteractionHandlers.
            Interactions.ShowMessage.RegisterHandler
                (InteractionHandlers.ShowMessage);
            Interactions.SaveFile.RegisterHandler
                (InteractionHandlers.SaveFile);
            Interactions.OpenFile.RegisterHandler
                (InteractionHandlers.OpenFile);
        }

        private void activateView(CompositeDisposable disposables)
        {
            AppNameStatusBarItem.Content = 
                        SYVOLIA.CmostPlus.Basics.Constants.ProductNameWithVersion +
                        " Build Time: " +
                        SYVOLIA.CmostPlus.Basics.Constants.ProductBuildTime;

            this.Bind(ViewModel, x => x.Title, x => x.Title)
                .DisposeWith(disposables);


            // Toolbar buttons and File menu items are bound to the same commands, so their enabled
            // state follows the same CanExecute.
            this.BindCommand(ViewModel, x => x.CreateNewCommand, x => x.ButtonNew)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.OpenCommand, x => x.ButtonOpen)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.SaveCommand, x => x.ButtonSave)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.ValidateCommand, x => x.ButtonValidation)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.ButtonClose)
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, x => x.CreateNewCommand, x => x.MenuFileNew)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.OpenCommand, x => x.MenuFileOpen)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.SaveCommand, x => x.MenuFileSave)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.SaveAsCommand, x => x.MenuFileSaveAs)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.MenuFileClose)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.ExitCommand, x => x.MenuFileExit)
                .DisposeWith(disposables);

            // WhenAnyValue emits the current value at once and then on every change, so the
            // content area is already filled on first activation.
            this.WhenAnyValue(x => x.vmMain.CfCase)
                .Subscribe(x => updateMainContentControl())
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, x => x.StartCommand, x => x.ButtonStart)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.StopCommand, x => x.ButtonStop)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, x => x.RefreshCommand, x => x.ButtonRefresh)
                .DisposeWith(disposables);

        }

        private void updateMainContentControl()
        {

            // With no open case, the welcome control is shown instead of a workspace.
            if (vmMain.CfCase == null)
            {
                MainContentControl.Content = new UcWelcome();
                return;

            }

            // A new workspace view and view model are built on each case change, so nothing held
            // by the previous workspace is carried over.
            UcWorkspace ucWorkspace = new UcWorkspace();

            VmWorkspace vmWorkspace = new VmWorkspace(vmMain);

            ucWorkspace.ViewModel = vmWorkspace;

            MainContentControl.Content = ucWorkspace;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Bounds are saved first, then the view model is told to exit, before the base class
            // raises Closing.
            saveWindowPositionSize();
            vmMain.exit();

            base.OnClosing(e);
        }

        private void exit_clicked(object sender, RoutedEventArgs e)
        {
            // Bounds are saved here as well as in OnClosing.
            saveWindowPositionSize();
        }

        private void aboutMe_Clicked(object sender, RoutedEventArgs e)
        {
            // Shown modally, with this window as its owner.
            Window dlg = new DlgAbout();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        public VmMain ViewModel
        {
            // Assignments from ReactiveUI or XAML are discarded; the view always reports the
            // instance created in the constructor.
            get => vmMain;
            set {}
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set {}
        }
    }
}
