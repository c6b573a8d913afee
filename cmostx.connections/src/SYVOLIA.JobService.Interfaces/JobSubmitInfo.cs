namespace SYVOLIA.JobService.Interfaces;

/// <summary>
/// What a job submission asks for: the simulator exe file name (such as "gm202310.exe"), the
/// dataset, the processors and extra command-line switches.
/// </summary>
public class JobSubmitInfo
{
    public string ExeFile { get; set; }
    public string InputFile { get; set; }
    public int ProcessorsRequired { get; set; }
    public string AddlCmdLineSwitches { get; set; }
}
