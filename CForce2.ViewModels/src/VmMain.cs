/*
 * Main-window view model that holds the open case and derives the case's controller and that
 * controller's status as reactive properties. It exposes file and run commands whose availability
 * follows those values. The controller property follows CfCase. The status property follows the
 * controller's Status, is delivered on the scheduler taken from the Splat locator, and falls back
 * to Stopped when there is no controller. Open, save, save-as, validate and close are enabled only
 * while the controller is stopped (open also when there is none), and start, stop and refresh also
 * need the case to own its file lock. A case file's lock is a sibling file with the .lck
 * extension, checked when opening and when saving under a chosen name.
 */
using CForce2.Engine;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using SYVOLIA.CmostPlus.Basics;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CForce2.ViewModels;

public class VmMain : ReactiveObject
{

    /// <summary>
    /// Holds the property helpers and subscriptions set up in the constructor.
    /// </summary>
    private readonly System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();
    private readonly CForceController _controller;

    [Reactive]
    public string Title { get; private set; }

    [Reactive]
    public CForceCase CfCase { get; private set; }

    /// <summary>
    /// Set from CfCase.Controller by the first pipeline in the constructor; null while no case is
    /// open.
    /// </summary>
    [ObservableAsProperty]
    public CForceController Controller { get; }


    private readonly ControllerStatus _cStatus;

    /// <summary>
    /// Stopped when there is no controller; otherwise the controller's current Status, delivered on
    /// the located scheduler.
    /// </summary>
    [ObservableAsProperty]
    public ControllerStatus ControllerStatus { get; }

    public VmMain()
    {
        Title = "CO2LINK";
        var scheduler = Splat.Locator.Current.GetService<IScheduler>();
        this.WhenAnyValue(x => x.CfCase)
            .Select(_ => CfCase?.Controller)
            .ToPropertyEx(this,VM => VM.Controller)
            .DisposeWith(disposables);

        // Watching the nested Controller.Status path re-evaluates both when the case (and with it
        // the controller) is replaced and when the current controller's status changes.
        this.WhenAnyValue(x => x.Controller, x => x.Controller.Status)
            .ObserveOn(scheduler)
            .Select(_ => Controller?.Status ?? ControllerStatus.Stopped)
            .ToPropertyEx(this, vm => vm.ControllerStatus, ControllerStatus.Stopped)
            .DisposeWith(disposables);

        // The title is rebuilt when the case is replaced, when its path changes after a save under
        // a new name, or when it gains or loses its lock.
        this.WhenAnyValue(x => x.CfCase, x => x.CfCase.CfcPath, x => x.CfCase.OwnsLock)
            .Subscribe(_ => updateTitle()).DisposeWith(disposables);

        // The libraries' messages (a case file that cannot be read or written) go to the window.
        CmostRootObject.CustomMessageRequested -= showCustomMessage;
        // The event is reached through the type rather than an instance, so removing the handler
        // first keeps it attached only once even if more than one VmMain is built.
        CmostRootObject.CustomMessageRequested += showCustomMessage;

        CreateNewCommand = ReactiveCommand.Create(createNew);

        // Opening is allowed with no controller or a stopped one, so a running coupling is never
        // replaced by a new case.
        var canOpen = this.WhenAnyValue(x => x.Controller, x => x.ControllerStatus,
                        (x1, x2) => x1 == null ||
                                    x2 == ControllerStatus.Stopped);

        OpenCommand = ReactiveCommand.CreateFromTask(open, canOpen);

        // Save needs a case that is either unsaved (empty path, which routes to the save-as
        // dialog) or holds its lock; a read-only case can only be saved elsewhere with Save As.
        var canSave = this.WhenAnyValue(x => x.CfCase, x => x.CfCase.CfcPath, x => x.CfCase.OwnsLock, x => x.ControllerStatus,
                        (x1, _, _, x2) => x1 is not null && (string.IsNullOrEmpty(x1.CfcPath) || x1.OwnsLock) &&
                                    x2 == ControllerStatus.Stopped);
        SaveCommand = ReactiveCommand.CreateFromTask(save, canSave);

        var canSaveAs = this.WhenAnyValue(x => x.CfCase, x => x.ControllerStatus,
                (x1, x2) => x1 is not null && x2 == ControllerStatus.Stopped);
        SaveAsCommand = ReactiveCommand.CreateFromTask(saveAs, canSaveAs);

        var canValidate = this.WhenAnyValue(x => x.CfCase, x => x.ControllerStatus,
                (x1, x2) => x1 is not null && x2 == ControllerStatus.Stopped);
        ValidateCommand = ReactiveCommand.Create(validate, canValidate);

        var canClose = this.WhenAnyValue(x => x.CfCase, x => x.ControllerStatus,
                (x1, x2) => x1 is not null && x2 == ControllerStatus.Stopped);
        CloseCommand = ReactiveCommand.Create(close, canClose);

        ExitCommand = ReactiveCommand.Create(exit);

        // Start also needs at least one well couple, and the status must be anything other than
        // Running.
        var canStart = this.WhenAnyValue(x => x.CfCase, x => x.CfCase.OwnsLock, x => x.ControllerStatus, x => x.CfCase.WellCoupleCount,
            (y1, y2, y3, y4) => y1 is not null && y2 && y3 != ControllerStatus.Running && y4 > 0);

        // Stop and refresh are enabled in any status other than Stopped, as long as the case holds
        // its lock.
        var canStop = this.WhenAnyValue(x => x.CfCase, x => x.CfCase.OwnsLock, x => x.ControllerStatus,
            (y1, y2, y3) => y1 is not null && y2 && y3 != ControllerStatus.Stopped);

        var canRefresh = this.WhenAnyValue(x => x.CfCase, x => x.CfCase.OwnsLock, x => x.ControllerStatus,
            (y1, y2, y3) => y1 is not null && y2 && y3 != ControllerStatus.Stopped);

        StartCommand = ReactiveCommand.Create(StartController, canStart);

        StopCommand = ReactiveCommand.Create(StopController, canStop);

        RefreshCommand = ReactiveCommand.Create(RefreshController, canRefresh);

    }

    private static void showCustomMessage(object sender, CustomMessageBoxEventArgs e)
    {
        // Subscribing fires the interaction; the handler does not wait for the message to be
        // dismissed.
        Interactions.ShowMessage.Handle(e.Message).Subscribe();
    }

    /// <summary>
    /// Example: a case saved at a.cfc without its lock gives "CO2LINK -- a.cfc [Read-Only]", a new
    /// case with no path gives "CO2LINK -- New", and no case gives just "CO2LINK".
    /// </summary>
    private void updateTitle()
    {
        var title = "CO2LINK";
        if(CfCase is not null)
        {
            if (string.IsNullOrEmpty(CfCase.CfcPath))
            {
                title = "CO2LINK -- New";
            }
            else
            {
                title = "CO2LINK -- " + CfCase.CfcPath;
                if (!CfCase.OwnsLock)
                {
                    title += " [Read-Only]";
                }
            }
        }
        Title = title;
    }

    public ReactiveCommand<Unit, Unit> CreateNewCommand { get; private set; }
    void createNew()
    {
        // The replaced case's lock is released before the new, pathless case takes its place.
        CfCase?.ReleaseFileLock();
        CfCase = new CForceCase();
    }

    public ReactiveCommand<Unit, Unit> OpenCommand { get; private set; }
    async Task open()
    {


        SelectFileOptions ops = new SelectFileOptions("Open CO2LINK File", "CO2LINK File (*.cfc)|*.cfc|All Files (*.*)|*.*", null);
        string selectedFile = await Interactions.OpenFile.Handle(ops);
        // An empty result leaves the current case open and its lock untouched.
        if (!string.IsNullOrEmpty(selectedFile))
        {
            // The old case's lock is released before the lock check, so reopening the same file
            // does not find its own lock still held.
            CfCase?.ReleaseFileLock();
            string lockFilePath = System.IO.Path.ChangeExtension(selectedFile, ".lck");
            // A lock file that no running instance holds open is deleted before loading, so a lock
            // left by an earlier session does not block the case; a held one stays (read-only).
            if (File.Exists(lockFilePath))
            {
                // Opening with FileShare.None throws IOException while another handle has the file
                // open; if it succeeds, DeleteOnClose removes the file when the stream is
                // disposed.
                try { new FileStream(lockFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose).Dispose(); }
                catch (IOException) { }
            }
            // The loaded case's OwnsLock drives the read-only title and the save, start, stop and
            // refresh guards.
            CfCase = CForceCase.CreateFromFile(selectedFile);
        }
    }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; private set; }
    async Task save()
    {
        // Reached only while canSave holds, so CfCase is not null and a non-empty path means the
        // case owns its lock.
        var path = CfCase.CfcPath;
        if (!string.IsNullOrEmpty(path))
        {
            CfCase.Save(path);
        }
        else
        {
            //prompt for save as
            await saveAs();
        }

    }

    public ReactiveCommand<Unit, Unit> SaveAsCommand { get; private set; }
    async Task saveAs()
    {
        // The dialog title tells a first save apart from saving an already named case under
        // another name.
        SelectFileOptions ops = new SelectFileOptions(string.IsNullOrEmpty(CfCase.CfcPath) ? 
            "Save CO2LINK File" : "Save CO2LINK File As",
            "CO2LINK File (*.cfc)|*.cfc|All Files (*.*)|*.*", null);
        var filepath = await Interactions.SaveFile.Handle(ops);

        if(!string.IsNullOrEmpty(filepath))
        {
            var lockfile = System.IO.Path.ChangeExtension(filepath, ".lck");
            // Any existing .lck beside the target refuses the save; unlike open, no attempt is
            // made to delete it.
            if (File.Exists(lockfile))
            {
                await Interactions.ShowMessage.Handle("Cannot save to: " + filepath + " because it is locked by another process.");
            }
            else
            {
                CfCase.Save(filepath);
            }
        }
    }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; private set; }
    void close()
    {
        CfCase?.ReleaseFileLock();
        CfCase = null;
    }


    public ReactiveCommand<Unit, Unit> ExitCommand { get; private set; }
    /// <summary>
    /// Not guarded by a can-execute condition, so it runs in any state and always ends the process
    /// with exit code 0.
    /// </summary>
    public void exit()
    {
        if (Controller?.Status == ControllerStatus.Running)
        {
            StopController();
            // Status is set to Stopped right after the stop signal rather than waiting for the
            // controller to report it.
            Controller.Status = ControllerStatus.Stopped;
        }

        // Only a named case that holds its lock is saved; new and read-only cases are dropped
        // without saving.
        if (CfCase?.CfcPath is string fpath && ! string.IsNullOrEmpty(fpath) && CfCase.OwnsLock)
        {
                CfCase?.Save(fpath);
        }
        CfCase?.ReleaseFileLock();
        CfCase?.LedaFlowAdapter.killMyLedaFlowgRPCService();
        CfCase = null;
        Environment.Exit(0);
    }

    public ReactiveCommand<Unit, Unit> ValidateCommand { get; private set; }
    /// <summary>
    /// Runs only while canValidate holds, so CfCase is not null; e.g. a case with no couplings,
    /// variable time stepping on and an empty table reports two lines.
    /// </summary>
    void validate()
    {
        // The checks that would stop a run or refuse a dataset, reported together.
        var problems = new List<string>();
        foreach (var m in CfCase.SyvoliaModels)
        {
            // The IPR output check runs only on datasets that pass isValid, so each dataset adds
            // at most one message.
            if (!m.isValid())
                problems.Add("Selected dataset \"" + m.SyvoliaDatPath + "\" doesn't contain *OUTBOARD setting with LedaFlow.");
            else if (!m.obWellIPR())
                problems.Add("Selected dataset \"" + m.SyvoliaDatPath + "\" doesn't output well IPR tables in OUTBOARD data.");
        }
        if (CfCase.WellCouplings.Count == 0)
            problems.Add("No well is coupled.");
        foreach (var wc in CfCase.WellCouplings)
        {
            // A pair is invalid if either side is missing: the Syvolia side is matched by dataset
            // path and well name, the LedaFlow side by model Uuid and well name.
            if (!CfCase.SyvoliaModels.Any(m => m.SyvoliaDatPath == wc.SyvoliaDatPath && m.WellNames.Contains(wc.SyvoliaWellName)) ||
                !CfCase.LedaFlowModels.Any(m => m.Uuid == wc.LedaFlowUuid && m.WellNames.Contains(wc.LedaFlowWellName)))
                problems.Add("Invalid well-pair: " + wc.SyvoliaWellName + "/" + wc.LedaFlowWellName);
        }
        if (CfCase.Controller.Settings.VariableTimeStepping && CfCase.Controller.Settings.lstTSEntry.Count == 0)
            problems.Add("The variable time-step table is empty.");
        Interactions.ShowMessage.Handle(problems.Count == 0 ? "The case is valid." : string.Join("\n", problems)).Subscribe();
    }
    

    public ReactiveCommand<Unit, Unit> StartCommand { get; private set; }


    public ReactiveCommand<Unit, Unit> StopCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; private set; }

    /// <summary>
    /// Controller is the case's controller as tracked by the Controller property, and Start
    /// receives the case it belongs to.
    /// </summary>
    public void StartController()
    {
        Controller.Start(CfCase);
    }

    public void StopController()
    {
        // Only signals the controller; ControllerStatus and the command guards change when the
        // controller's Status does.
        Controller.StopSignal();
    }
    public void RefreshController()
    {
        Controller?.RaiseChangeCounters();
    }

}
