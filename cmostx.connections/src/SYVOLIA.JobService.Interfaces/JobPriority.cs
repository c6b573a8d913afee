/*
 * Declared lowest first, so Low is 0 and High is 2.
 */
namespace SYVOLIA.JobService.Interfaces;

public enum JobPriority
{
    Low,
    Normal,
    High
}
