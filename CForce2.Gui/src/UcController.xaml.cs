/*
 * Hosts the controller panel for a coupled simulation case. It binds start, stop and refresh
 * buttons, edits the ControllerSettings, draws one summary row per model run and keeps the log
 * grid scrolled to the newest message. Each activation builds all bindings and subscriptions into
 * the CompositeDisposable handed to activateView, so they are released together on deactivation.
 * Three triggers run the handlers: ControllerStatus changes lock or unlock the settings editors,
 * ModelChangeCount changes rebuild the summary bars, and any settings property change re-applies
 * the fixed or variable time-step layout.
 */
using CForce2;
using CForce2.Engine;
using CForce2.Gui;
using CForce2.ViewModels;
using SYVOLIA.CmostPlus.Basics;
using ReactiveUI;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for UcController.xaml
    /// </summary>
    public partial class UcController : ReactiveUserControl<VmController>
    {
        public UcController()    {
            InitializeComponent();  

            _numLogItems = 0;
            EditDuration.TextBoxEdit.FontWeight = FontWeights.Bold;
            EditDuration.TextBoxEdit.FontSize = 12;
            // sbDefault is static, so every new instance overwrites it with its own fixed-step
            // text box background. switchBetweenAdaptiveAndFixed puts this brush back when a field
            // becomes editable again.
            sbDefault = EditFixedTimeStep.TextBoxEdit.Background;
            this.WhenActivated(x => activateView(x));
        }

        /// <summary>
        /// Reads ViewModel.Settings on every access, so it always follows the view model's current
        /// settings object.
        /// </summary>
        private ControllerSettings settings { get { return ViewModel.Settings; } }

         static Brush sbReadOnly = new SolidColorBrush(Colors.LightGray);
         static Brush sbDefault = null;

        /// <summary>
        /// Message count last seen by the log grid; DgLogs_LoadingRow compares against it to detect
        /// newly added messages.
        /// </summary>
        int _numLogItems;

        void activateView(System.Reactive.Disposables.CompositeDisposable disposables) {
            initializeSummaryGrid();

            //Bind control commands.
            this.BindCommand(ViewModel, vm => vm.StartCommand, v => v.ButtonStart).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.StopCommand, v => v.ButtonStop).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.RefreshCommand, v => v.ButtonRefresh).DisposeWith(disposables);
            // WhenAnyValue also emits the current status when it subscribes, so the editors are
            // locked or unlocked right at activation.
            this.WhenAnyValue(x => x.ViewModel.ControllerStatus).Subscribe(enableDisableControllerSettings).DisposeWith(disposables);


            // Fill in summary table.
            var scheduler = Splat.Locator.Current.GetService<System.Reactive.Concurrency.IScheduler>();
            // ObserveOn hands each rebuild to the scheduler resolved from the Splat locator
            // instead of the thread that raised the count change.
            this.WhenAnyValue(x => x.ViewModel.Controller.ModelChangeCount).ObserveOn(scheduler)
               .Subscribe(_ => refreshSummaryGrid()).DisposeWith(disposables);

            //Controller Settings binding
            EditVariable.BindToProperty(settings, "VariableTimeStepping");
            EditFixedTimeStep.BindToProperty(settings, "FixedTimeStepSize");
            EditNumTimeSteps.BindToProperty(settings, "MaxTimeSteps");
            EditDuration.BindToProperty(settings, "CouplingDuration");
            EditZonePerf.BindToProperty(settings, "PerLayerZone");
            EditZonePerfCenter.BindToProperty(settings, "CenterTolerence");

            // The instance is captured so that unsubscribing targets the same object that was
            // subscribed, even if ViewModel.Settings is replaced later.
            var theSettings = settings;
            // Any settings property change re-runs the layout, not only a change to
            // VariableTimeStepping.
            System.ComponentModel.PropertyChangedEventHandler onSettingChanged = (o, e) => switchBetweenAdaptiveAndFixed();
            theSettings.PropertyChanged += onSettingChanged;
            Disposable.Create(() => theSettings.PropertyChanged -= onSettingChanged).DisposeWith(disposables);
            // Applied once here so the editors match the current settings before any change event
            // arrives.
            switchBetweenAdaptiveAndFixed();

            // WPF refuses to set ItemsSource while Items still holds entries, so clear it first
            // (after an earlier activation's ItemsSource is let go).
            DgLogs.ItemsSource = null;
            DgLogs.Items.Clear();
            DgLogs.ItemsSource = ViewModel.MessagesToShow;
            DgLogs.SelectedIndex = -1;
            // Baseline count, so the rows loaded for messages that already exist do not trigger
            // auto-selection.
            _numLogItems= ViewModel.MessagesToShow.Count;
        }

        private void initializeSummaryGrid() {
            var theCase = ViewModel.Cfc;
            sumGrid.ColumnDefinitions.Clear();
            sumGrid.RowDefinitions.Clear();
            // Five columns: model name, model type, run status, elapsed time and progress bar.
            for (int i = 0; i < 5; i++) {
                sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            // One row per model, counting both SyvoliaModels and LedaFlowModels.
            int numSims = theCase.SyvoliaModels.Count + theCase.LedaFlowModels.Count;
            for (int i = 0; i < numSims; i++) {
                RowDefinition theRow = new RowDefinition();
                theRow.Height = GridLength.Auto;
                sumGrid.RowDefinitions.Add(theRow);
            }
            refreshSummaryGrid();
        }

        private TextBlock createTextBlock(string text) {
            return new TextBlock { Text = text, Margin = new Thickness(2), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        }

        private void addUIElement(UIElement UIele, Grid theGrid, int row, int col) {
            Grid.SetRow(UIele, row);
            Grid.SetColumn(UIele, col);
            theGrid.Children.Add(UIele);
        }

        /// <summary>
        /// Clears the cells but keeps the rows created by initializeSummaryGrid. maxTDone is the
        /// largest estimated time plus 10 seconds, or 1 when there are no runs, so the ratio below
        /// never divides by zero. Example: a largest estimate of 50 gives maxTDone 60, which is not
        /// under 59 but is under 3599, so elapsed times use the minutes-seconds format.
        /// </summary>
        private void refreshSummaryGrid() {
            sumGrid.Children.Clear();
            CForceResult runResult = ViewModel.Cfc.Result;
            double maxTDone = 1;
            if (runResult.RunSummaryList.Count > 0) {
                maxTDone = runResult.RunSummaryList.Select(x => x.EstimedMaxTimeS + 10).Max();
            }

            for (int i = 0; i < runResult.RunSummaryList.Count; i++) {
                ModelRunSummary run = runResult.RunSummaryList[i];
                addUIElement(createTextBlock(run.ModelName), sumGrid, i, 0);
                addUIElement(createTextBlock(run.ModelType), sumGrid, i, 1);
                addUIElement(createTextBlock(run.RunStatus.ToString()), sumGrid, i, 2);
                string tElapsed = run.RunTimeDisplay_HMS;
                if (maxTDone < 59) {
                    tElapsed = run.RunTimeDisplay_Sms;
                } else if (maxTDone < 3599) {
                    tElapsed = run.RunTimeDisplay_MSms;
                }

                addUIElement(createTextBlock(tElapsed), sumGrid, i, 3);
                // Bars scale to 90% of the panel width. With a width of 500 and maxTDone of 60, a
                // run time of 20 s gives 450 / 60 × 20 = 150 px.
                double possibleMaxLen = PanelStatus.ActualWidth * 0.9;
                double ratio = possibleMaxLen / maxTDone;
                Color theColor = (run.RunStatus == ModelRunStatus.Running) ? Colors.ForestGreen : Colors.DarkBlue;
                double tDoneLen = run.RunTime.TotalSeconds * ratio;
                // Keeps every bar at least 1 px wide, for example when ActualWidth is still 0
                // before layout.
                if (tDoneLen < 1) tDoneLen = 1;
                Rectangle rectBar = new Rectangle() {
                    Height = 20,
                    Width = tDoneLen,
                    Fill = new SolidColorBrush(theColor),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                addUIElement(rectBar, sumGrid, i, 4);
            }
        }

        void enableDisableControllerSettings(ControllerStatus status) {
            // The settings are locked only while a run goes on (a case starts Stopped).
            if (status == ControllerStatus.Running) {
                foreach (var child in PanelSettings.Children) {
                    var editor = child as CmostPropertyEditor;
                    if (editor != null)
                        editor.SetCanEdit(false);
                }

            } else {
                foreach (var child in PanelSettings.Children) {
                    var editor = child as CmostPropertyEditor;
                    if (editor != null)
                        editor.SetCanEdit(true);
                }
                // Unlocking enables every editor, so this call locks again the editors that the
                // time-step mode or zone option keeps read-only.
                switchBetweenAdaptiveAndFixed();

            }
        }
        /// <summary>
        /// Recomputes MaxTimeSteps from TimeStepCount and then the duration through SetTimeDuration
        /// on every call, in both modes. Because these assignments can raise PropertyChanged, they
        /// also pass through the activation handler.
        /// </summary>
        private void switchBetweenAdaptiveAndFixed() {
            ButtonVariableSettings.IsEnabled = settings.VariableTimeStepping;
            EditFixedTimeStep.SetCanEdit(!settings.VariableTimeStepping);
            EditNumTimeSteps.SetCanEdit(!settings.VariableTimeStepping);

            settings.MaxTimeSteps = settings.TimeStepCount();
            settings.SetTimeDuration();
            if (settings.VariableTimeStepping) {
                EditFixedTimeStep.TextBoxEdit.Background = sbReadOnly;
                EditNumTimeSteps.TextBlockLabel.Text = @"Total number of time steps:";
                EditNumTimeSteps.TextBlockToolTip.Text = "Controller will stop when reaching this number of time steps.";
            } else {
                EditFixedTimeStep.TextBoxEdit.Background = sbDefault;
                EditNumTimeSteps.TextBlockLabel.Text = @"Maximum number of time steps:";
                EditNumTimeSteps.TextBlockToolTip.Text = "This is a safety cap. Controller will stop when reaching this maximum number of time steps.";
            }

            // The center tolerance is editable only when per-layer zoning is on.
            EditZonePerfCenter.SetCanEdit(settings.PerLayerZone);
            EditZonePerfCenter.TextBoxEdit.Background = settings.PerLayerZone ? sbDefault : sbReadOnly;
        }

        /// <summary>
        /// Runs as rows are realized. When the message count differs from the last seen count (for
        /// example 11 against 10), it selects the last message and scrolls to it, then stores the
        /// new count so the next rows do not repeat this.
        /// </summary>
        private void DgLogs_LoadingRow(object sender, DataGridRowEventArgs e) {
            if (ViewModel.MessagesToShow.Count != _numLogItems) {
                _numLogItems = ViewModel.MessagesToShow.Count;
                DgLogs.SelectedIndex = ViewModel.MessagesToShow.Count - 1;
                DgLogs.ScrollIntoView(DgLogs.SelectedItem);
            }
        }

        private void DgLogs_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (DgLogs.SelectedItem != null) {
                DgLogs.ScrollIntoView(DgLogs.SelectedItem);
            }
        }

        /// <summary>
        /// The dialog works on settings.lstTSEntry. OK updates the duration first and then the step
        /// count, the reverse of the order in switchBetweenAdaptiveAndFixed. Any other result
        /// replaces lstTSEntry with a new collection built from the dialog's lstTSs.
        /// </summary>
        private void ButtonVariableSettings_Click(object sender, RoutedEventArgs e) {
            DateTime startTime = DateTime.Now;
            // Without SYVOLIA models, the dialog starts from the current time.
            if (ViewModel.Cfc.SyvoliaModels.Count > 0)
                startTime = ViewModel.Cfc.SyvoliaModels[0].CouplingStartDateTime;
            DlgVariableTimeSetting tsWin = new DlgVariableTimeSetting(settings.lstTSEntry, startTime);
            bool? dialogResult = tsWin.ShowDialog();
            if (dialogResult == true) {
                settings.SetTimeDuration();
                settings.MaxTimeSteps = settings.TimeStepCount();
            } else {
                settings.lstTSEntry = new ObservableCollection<TSEntry>(tsWin.lstTSs);
            }
        }
    }



}
