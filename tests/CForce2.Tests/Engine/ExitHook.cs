using System.Reactive.Disposables;
using System.Reactive.Linq;
using CForce2.Tests.Engine;
using CForce2.ViewModels;

/// <summary>
/// Runs in a child process started by CaseTests.ExitInChildProcess (and only there): opens
/// the case, changes it and exits through VmMain.
/// </summary>
internal static class StartupHook
{
    public const string CaseVariable = "CFORCE2_TEST_EXIT_CASE";

    public static void Initialize()
    {
        string path = Environment.GetEnvironmentVariable(CaseVariable);
        if (path == null)
            return;
        CaseTests.Handlers(new CompositeDisposable(), new List<string>(), () => path);
        var vm = new VmMain();
        vm.OpenCommand.Execute().Wait();
        vm.CfCase.Controller.Settings.MaxTimeSteps++;
        vm.ExitCommand.Execute().Wait();
    }
}
