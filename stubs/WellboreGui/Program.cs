// Stand-in for the wellbore simulator's GUI program, started by CForceCase.tryRunLedaFlowGUI as
// "WellboreGui <case store folder>". It shows the cases of the store (cases.json) and stays open
// until it is closed, as the GUI would.
using System.Text.Json;

string store = args.Length > 0 ? args[0] : ".";
string list = Path.Combine(store, "cases.json");
Console.WriteLine($"Case store: {store}");
if (File.Exists(list))
{
    foreach (JsonElement c in JsonDocument.Parse(File.ReadAllText(list)).RootElement.EnumerateArray())
        Console.WriteLine($"  {c.GetProperty("name").GetString()}  ({c.GetProperty("uuid").GetString()})");
}
else
    Console.WriteLine("  no cases.json");
Thread.Sleep(Timeout.Infinite);
