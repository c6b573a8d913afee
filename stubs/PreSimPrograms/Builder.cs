// Stands in for the dataset builder (Builder.exe under SYVOLIA_HOME) that RunBuilderProcessor runs
// silently as "-SilentExec -f <input .tmp> -o <output .dat>": it reads the input dataset, opens every
// INCLUDE file it names (beside the input; text from "**" on is a comment), rewrites an include that
// holds lower-case text in upper case, and writes the output dataset; a missing file stops it before
// it writes the output.
static class Builder
{
    public static int Run(string[] args)
    {
        string input = args.After("-f"), output = args.After("-o");
        if (input == null || output == null || !File.Exists(input))
            return Cmd.Fail("Builder: cannot read the input dataset " + input);
        string[] lines = File.ReadAllLines(input);
        foreach (string line in lines.Where(l => l.TrimStart().Split("**")[0].TrimStart('*').StartsWith("INCLUDE", StringComparison.OrdinalIgnoreCase)))
        {
            string include = line.Split('\'', '"')[1], file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(input)), include);
            if (!File.Exists(file))
                return Cmd.Fail("Builder: include file not found: " + include);
            string text = File.ReadAllText(file);
            if (text != text.ToUpperInvariant())
                File.WriteAllText(file, text.ToUpperInvariant());
        }
        File.WriteAllLines(output, lines.Prepend("** Dataset written by Builder from " + Path.GetFileName(input)));
        return 0;
    }
}
