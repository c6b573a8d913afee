/*
 * Bundles the inputs of one named derived case: parameters and their values keyed by Guid and by
 * name, path variables, pre-simulation commands, well events, a formula language, unit flag and
 * the simulation window. Only the name is set at construction; the collections stay null until
 * assigned, and both methods need them filled first.
 */
using System.Text;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;
public class DerivedCaseInstructions
{
    public string DerivedCaseName { get; }

    public List<Parameter> Parameters { get; set; }

    public Dictionary<Guid, string> ParGuidParValueDictionary { get; set; }
    public Dictionary<string, string> ParNameParValueDictionary { get; set; }

    public Dictionary<string, string> PathVariablesDictionary { get; set; }
    public List<PreSimulationCommand> PresimulationCommands { get; set; }
    public List<WellRecurrentEvent> WellEvents { get; set; }

    public FormulaLanguages ParFormulaLanguage { get; set; }

    public DateTime SimulationStart { get; set; }
    public DateTime SimulationEnd { get; set; }

    public bool IsLabUnit { get; set; }

    public DerivedCaseInstructions(string derivedCaseName) {
        DerivedCaseName = derivedCaseName;
    }

    /// <summary>
    /// Writes one line per parameter with its name left-aligned in 20 characters, then its value.
    /// For example, header "H", name "poro" and value "0.2" give "H   poro", padded to 20, then "
    /// 0.2". Values over 255 characters or spanning lines are skipped, and a parameter missing from
    /// ParGuidParValueDictionary makes the lookup throw.
    /// </summary>
    public string GetParValuesInMultiLineText(string header) {
        var stringBuilder = new StringBuilder();
        foreach (var p in Parameters) {
            var parValue = ParGuidParValueDictionary[p.Guid];
            if (parValue.Length > 255) {
                continue;
            }

            if (parValue.Contains(Environment.NewLine)) {
                continue;
            }

            var line = string.IsNullOrEmpty(header) ? $"{p.Name,-20}   {parValue}" : $"{header}   {p.Name,-20}   {parValue}";
            stringBuilder.AppendLine(line);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Starts from a copy of the name-to-value map and adds the path variables; a path variable
    /// whose key already exists makes Add throw.
    /// </summary>
    public Dictionary<string, string> GetCombinedDictionary() {
        var mix = new Dictionary<string, string>(ParNameParValueDictionary);
        foreach (var variableValue in PathVariablesDictionary) {
            mix.Add(variableValue.Key, variableValue.Value);
        }
        return mix;
    }
}
