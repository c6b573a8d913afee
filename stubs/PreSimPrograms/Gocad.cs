// Stands in for Gocad, the process gocad_run that RunGocadProcessor waits for, run as
// "[switches] <project> -run-script <script> -working-directory <folder>". The project holds a grid,
// a line "SGrid <name> <ni> <nj> <nk>". The script's "set_property <name> <value>" sets a property on
// every cell, and "write_sgrid_as_SYVOLIA_ascii_file File_name "<file>"" writes the grid's properties
// to that file in the working folder.
static class Gocad
{
    public static int Run(string[] args)
    {
        string script = args.After("-run-script"), folder = args.After("-working-directory") ?? ".";
        string project = args.FirstOrDefault(a => !a.StartsWith('-') && a != script && a != folder);
        string grid = project != null && File.Exists(project) ? File.ReadLines(project).FirstOrDefault(l => l.StartsWith("SGrid")) : null;
        if (grid == null || script == null || !File.Exists(script))
            return Cmd.Fail("gocad_run: cannot open the project or the script");
        string[] dims = grid.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int cells = int.Parse(dims[2]) * int.Parse(dims[3]) * int.Parse(dims[4]);
        var properties = new Dictionary<string, string>();
        foreach (string line in File.ReadLines(script))
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int set = Array.IndexOf(words, "set_property");
            if (set >= 0 && set + 2 < words.Length)
                properties[words[set + 1]] = words[set + 2];
            string file = line.Contains("write_sgrid_as_SYVOLIA_ascii_file") ? line.Split('"')[1] : null;
            if (file != null)
                File.WriteAllLines(Path.Combine(folder, file), properties.SelectMany(p => new[] { p.Key, cells + "*" + p.Value })
                    .Prepend("** SGrid " + dims[1] + " written by gocad_run from " + Path.GetFileName(project)));
        }
        return 0;
    }
}
