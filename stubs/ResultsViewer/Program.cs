// Stands in for the results viewer program (results.exe under SYVOLIA_HOME) that
// CForceCase.startSYVOLIAResultGraph starts on the models' results files. For each file (the
// plain-text format of stubs/ResultsApi/ResultsFileWriter.cs) it shows the wells and their series
// with units, values and last value, and keeps that view as the session file <file>.results.
foreach (string file in args)
{
    var lines = File.ReadAllLines(file).Select(l => l.Split('\t')).ToList();
    var units = lines.Where(f => f[0] == "VAR").ToDictionary(f => f[2], f => f[3]);
    var view = new List<string> { file };
    foreach (var origin in lines.Where(f => f[0] == "SERIES").GroupBy(f => f[2]))
    {
        view.Add("  " + origin.Key);
        view.AddRange(origin.Select(f => $"    {f[3]} ({units.GetValueOrDefault(f[3])}): {f.Length - 6} values, last {f[^1]}"));
    }
    view.ForEach(Console.WriteLine);
    File.WriteAllLines(Path.ChangeExtension(file, ".results"), view);
}
