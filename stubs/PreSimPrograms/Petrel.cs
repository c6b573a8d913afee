// Stands in for Petrel as RunPetrelProcessor runs it: "-runWorkflow <name> | -runAllworkflows
// [-licensePackage <p>] <project> -exit -quiet [switches] -sparm "<name=value,...>"". The project holds
// workflows: a line "workflow <name>", then blocks each opened by "export <parameter>", whose lines, with
// every $name replaced by its value, are written to the file that parameter names (in the working folder).
// An unknown switch prints "Invalid switch!"; an unknown workflow is an error; neither writes anything.
static class Petrel
{
    public static int Run(string[] args)
    {
        string[] valued = { "-runWorkflow", "-licensePackage", "-sparm" };
        string project = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (valued.Contains(args[i])) i++;
            else if (!args[i].StartsWith('-')) project = args[i];
            else if (args[i] is not ("-runAllworkflows" or "-exit" or "-quiet")) return Cmd.Fail("Invalid switch! " + args[i]);
        }
        var values = (args.After("-sparm") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        string workflow = args.After("-runWorkflow"), current = null;
        if (project == null || !File.Exists(project))
            return Cmd.Fail("Petrel: project not found: " + project);
        string[] lines = File.ReadAllLines(project);
        if (workflow != null && !lines.Contains("workflow " + workflow))
            return Cmd.Fail("Petrel: workflow not found: " + workflow);
        var files = new Dictionary<string, List<string>>();
        List<string> block = null;
        foreach (string line in lines)
        {
            if (line.StartsWith("workflow ")) { current = line[9..]; block = null; }
            else if (workflow != null && current != workflow) continue;
            else if (line.StartsWith("export ")) files[values[line[7..].Trim()]] = block = new List<string>();
            else block?.Add(Cmd.Fill(line, values));
        }
        foreach (var file in files)
            File.WriteAllLines(file.Key, file.Value);
        return 0;
    }
}
