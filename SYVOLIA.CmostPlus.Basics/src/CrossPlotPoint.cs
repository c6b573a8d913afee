/*
 * Immutable record pairing an experiment ID with X and Y values, both kept as strings.
 */
namespace SYVOLIA.CmostPlus.Basics;

public record CrossPlotPoint(int ExperimentID, string X, string Y);
