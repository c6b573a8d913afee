// Stands in for the dataset builder (Builder.exe under SYVOLIA_HOME) that RunBuilderProcessor runs
// silently as "-SilentExec -f <input .tmp> -o <output .dat>": it reads the input dataset, opens every
// INCLUDE file it names (beside the input), and writes the output dataset; a missing file stops it
// before it writes anything.
static class Builder
{
    public static int Run(string[] args)
    {
        string input = args.After("-f"), output = args.After("-o");
        if (input == null || output == null || !File.Exists(input))
            return Cmd.Fail("Builder: cannot read the input dataset " + input);
        string[] lines = File.ReadAllLines(input);
        foreach (string line in lines.Where(l => l.TrimStart().TrimStart('*').StartsWith("INCLUDE", StringComparison.OrdinalIgnoreCase)))
        {
            string include = line.Split('\'', '"')[1];
            if (!File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(input)), include)))
                return Cmd.Fail("Builder: include file not found: " + include);
        }
        File.WriteAllLines(output, lines.Prepend("** Dataset written by Builder from " + Path.GetFileName(input)));
        return 0;
    }
}
