/*
 * Describes one scheduler by name, type and address, with extra submit switches and a
 * ManagedByQueen flag.
 */
namespace SYVOLIA.JobService.Interfaces;

public class SchedulerInfo
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string Address { get; set; }
    public string AddlSubmitSwitches { get; set; }
    public bool ManagedByQueen { get; set; }
}
