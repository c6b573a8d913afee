/*
 * Immutable record pairing an experiment ID with one value kept as a string.
 */
namespace SYVOLIA.CmostPlus.Basics
{
    public record ProgressPoint(int ExperimentID, string Value);
}
