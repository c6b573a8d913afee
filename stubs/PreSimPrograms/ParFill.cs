// Stands in for a user's own program named in a GenericPreSimulationCommand, run as
// "-p <parameter file .par> -t <template> -o <output>": it reads the "name   value" lines of the
// parameter file and writes the template to the output with each $name replaced by its value.
static class ParFill
{
    public static int Run(string[] args)
    {
        string par = args.After("-p"), template = args.After("-t"), output = args.After("-o");
        if (!File.Exists(par) || !File.Exists(template) || output == null)
            return Cmd.Fail("parfill: usage -p <.par> -t <template> -o <output>");
        var values = File.ReadLines(par).Select(l => l.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries))
            .Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1].Trim());
        File.WriteAllText(output, Cmd.Fill(File.ReadAllText(template), values));
        return 0;
    }
}
