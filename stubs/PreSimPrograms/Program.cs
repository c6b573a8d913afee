// Stands in for the programs that cmostx.connections' pre-simulation processors start: the build installs
// this one program under each of their names, and it does the work of the one it is started as.
return Path.GetFileNameWithoutExtension(Environment.ProcessPath).ToLowerInvariant() switch
{
    "builder" => Builder.Run(args),
    "gocad_run" => Gocad.Run(args),
    "petrel" => Petrel.Run(args),
    _ => ParFill.Run(args),
};

static class Cmd
{
    /// <summary>The value after a switch, or null.</summary>
    public static string After(this string[] args, string name)
    {
        int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    /// <summary>Prints the error and returns a failing exit code; the program then writes nothing.</summary>
    public static int Fail(string message)
    {
        Console.WriteLine(message);
        return 1;
    }

    /// <summary>Each $name replaced by its value, longer names first.</summary>
    public static string Fill(string text, Dictionary<string, string> values) =>
        values.OrderByDescending(v => v.Key.Length).Aggregate(text, (t, v) => t.Replace("$" + v.Key, v.Value));
}
