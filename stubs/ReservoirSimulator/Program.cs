// Stands in for the reservoir simulator executable (gm202420.exe under SYVOLIA_HOME) that
// SyvoliaModel.StartGEMThread starts with the command line of SyvoliaAdapter.CreateGEMExeArgs
// (-f dataset, -wd working folder; -r/-parent are checked, the others accepted). It reads the dataset
// keywords of SyvoliaDataset and its own (STANDIN-RES, OB-FILES, OB-IPR-TABLE, OB-WAIT), runs a plain
// material-balance model (one tank per perforation whose pressure rises with the mass injected into
// it), speaks the outboard exchange protocol (the .gem2lf and .lf2gem files and their signal files)
// and writes its results file <base>.sr3 beside its output in the plain-text format of
// stubs/ResultsApi/ResultsFileWriter.cs (FIELD units).
using System.Globalization;
using CForce2.Engine;
using ResultsApiCS;

string dat = null, wd = null;
var notes = new List<string>();
for (int a = 0; a < args.Length; a++)
{
    switch (args[a])
    {
        case "-f": dat = args[++a]; break;
        case "-wd": wd = args[++a]; break;
        case "-r": if (!File.Exists(args[++a])) notes.Add("parent file not found: " + args[a]); break;
        case "-parent": a++; break;
        case "-parasol": a++; break;
        case "-doms": case "-obup_debug": case "-log": case "-wait": case "-layer_ipr": break;
        default: notes.Add("unknown option ignored: " + args[a]); break;
    }
}
if (dat == null || wd == null)
{
    Console.Error.WriteLine("usage: gm202420.exe -wd <folder> -f <dataset> [-r <parent> -parent <name>]");
    return 2;
}
string name = Path.GetFileNameWithoutExtension(dat);
string log = Path.Combine(wd, name + ".log");
File.WriteAllLines(log, notes);
var ds = SyvoliaDataset.Read(dat);
var standIn = new Dictionary<string, double>();
var obFiles = new List<string>();
int iprRows = 11;
double iprMaxDP = 500, obWaitSeconds = 3600;
foreach (var x in ds.Lines.Select(SyvoliaDataset.Tokens).Where(x => x.Count > 0))
    switch (x[0])
    {
        case "STANDIN-RES": for (int k = 1; k + 1 < x.Count; k += 2) standIn[x[k]] = SyvoliaDataset.Num(x[k + 1]); break;
        case "OB-FILES": obFiles = x.Skip(1).ToList(); break;
        case "OB-IPR-TABLE": iprRows = (int)SyvoliaDataset.Num(x[1]); iprMaxDP = SyvoliaDataset.Num(x[2]); break;
        case "OB-WAIT": obWaitSeconds = SyvoliaDataset.Num(x[1]); break;
    }
string ob = Path.Combine(wd, obFiles.Count > 0 ? obFiles[0] : name + ".gem2lf");
string lf = Path.Combine(wd, obFiles.Count > 1 ? obFiles[1] : name + ".lf2gem");
string F(double v) => v.ToString("R", CultureInfo.InvariantCulture);

// The reservoir: per perforation a tank of pore volume V with pressure P (kPa) and temperature T (C).
var perfs = ds.Wells.ToDictionary(w => w, w => ds.Perfs.GetValueOrDefault(w, new()).Select(r => new Tank
{ MD = r[0], J = r[2], V = r[3], P = standIn.GetValueOrDefault("PINIT", 10000), T = standIn.GetValueOrDefault("TINIT", 50) }).ToList());
var wells = ds.Wells.ToDictionary(w => w, w => new WellState());
double ct = standIn.GetValueOrDefault("CT", 1e-6), z = standIn.GetValueOrDefault("ZRES", 0.7);
int co2 = ds.Components.FindIndex(c => c.ToUpperInvariant() == "CO2");
double mw = ds.MWs[Math.Max(co2, 0)];
double rhoSc() => mw / 28.97 * 1.2232; // as the controller takes it from the reported gas gravity
double rhoRes(Tank k) => k.P * mw / (z * 8.314 * (k.T + 273.15));
double t = (ds.CouplingStart - ds.Zero).TotalDays;
// A date card after the coupling start ends the run there, as a simulator ends at its last time card.
double tEnd = ds.Lines.Select(SyvoliaDataset.Tokens).Where(x => x.Count > 3 && x[0] == "DATE")
    .Select(x => (new DateTime((int)SyvoliaDataset.Num(x[1]), (int)SyvoliaDataset.Num(x[2]), (int)SyvoliaDataset.Num(x[3])) - ds.Zero).TotalDays).Append(0).Max();
int step = 0;
var results = new ResultsFileWriter("GEM", "FIELD", ds.Zero, 1, 1, 1, 1, 1, 1, 0);
foreach (var (v, u) in new[] { ("Gas Rate SC", "ft3/day"), ("Well Block Pressure", "psi"), ("Well bottom hole temperature", "F"),
                               ("Gas phase well index SC", "ft3/day/psi"), ("Average Temperature SCTR", "F") })
    results.Variable("Foundation_Property", v, u);

try
{
    if (!ds.HasOutboard || ds.InUnit != "SI" || ds.OutUnit != "SI")
        throw new InvalidDataException("the stand-in runs datasets with *OUTBOARD in SI units only");
    // Nothing flows before the coupling starts, so the first data is the initial state at its date.
    Write(1);
    while (true)
    {
        var waited = System.Diagnostics.Stopwatch.StartNew();
        int seq, code;
        while (!SyvoliaDataset.ReadSignal(lf + ".signal", out seq, out code) || (seq != step && code > 0))
        {
            if (waited.Elapsed.TotalSeconds > obWaitSeconds)
            {
                File.AppendAllText(log, "outboard wait expired\n");
                SyvoliaDataset.WriteSignal(ob + ".signal", step + 1, -300);
                return 0;
            }
            Thread.Sleep(5);
        }
        if (code != 1 && code != 9)
        {
            File.AppendAllText(log, $"stopped by the controller ({code})\n");
            return 0;
        }
        March(File.ReadAllLines(lf).Select(SyvoliaDataset.Tokens).Where(x => x.Count > 0).ToList());
        bool end = code == 9 || (tEnd > (ds.CouplingStart - ds.Zero).TotalDays && t >= tEnd);
        Write(end ? -100 : 1);
        if (end)
            return 0;
    }
}
catch (Exception e)
{
    File.AppendAllText(log, e + "\n");
    SyvoliaDataset.WriteSignal(ob + ".signal", step + 1, -900);
    return 1;
}

// Applies one .lf2gem file: injection rates (standard m3/day), temperatures, the composition and the
// on-time, advanced to its TIME. The well's bottom-hole pressure solves sum J (BHP - P) = mass rate.
void March(List<List<string>> lines)
{
    var temp = new Dictionary<string, double>();
    var rate = new Dictionary<string, double>();
    double onTime = 1, tNew = t;
    for (int i = 0; i < lines.Count; i++)
    {
        var k = lines[i];
        var v = i + 1 < lines.Count ? lines[i + 1] : k;
        switch (k[0])
        {
            case "INJ-TEMP": for (int n = 1; n < k.Count; n++) temp[k[n]] = SyvoliaDataset.Num(v[n - 1]); break;
            case "TARGET": for (int n = 2; n < k.Count; n++) rate[k[n]] = SyvoliaDataset.Num(v[n - 2]); break;
            case "INCOMPWL":
                var y = v.Select(SyvoliaDataset.Num).ToList();
                mw = y.Select((f, n) => f * ds.MWs[n]).Sum() / y.Sum();
                break;
            case "ON-TIME": onTime = SyvoliaDataset.Num(v[0]); break;
            case "TIME": tNew = SyvoliaDataset.Num(k[1]); break;
        }
    }
    double dt = tNew - t;
    foreach (var (w, s) in wells)
    {
        var ks = perfs[w];
        s.Qgas = rate.GetValueOrDefault(w) * onTime;
        s.Mdot = s.Qgas * rhoSc();
        s.OnTime = onTime;
        s.Tinj = temp.GetValueOrDefault(w, s.Tinj);
        double bhp = (s.Mdot + ks.Sum(k => k.J * k.P)) / ks.Sum(k => k.J);
        foreach (var k in ks)
        {
            k.Q = k.J * (bhp - k.P);
            double m = k.Q * dt, inPlace = rhoRes(k) * k.V;
            k.P += m / (rhoRes(k) * k.V * ct);
            if (m > 0)
                k.T = (k.T * inPlace + s.Tinj * m) / (inPlace + m);
            k.Cum += k.Q / rhoSc() * dt;
        }
        s.Cum += s.Qgas * dt;
    }
    t = tNew;
}

// Writes the outboard data of the next step (to a temporary name, then renamed), its signal, and the
// results file.
void Write(int sig2)
{
    step++;
    var o = new List<string> { "*OBDATA 1", $"*STEP {step}  *TIME {F(t)}", "*UNITS" };
    string[] dims = { "TIME", "TEMPERATURE", "PRESSURE", "LENGTH", "MASS", "WELL-GAS-VOLUME", "WELL-RATE-TIME" };
    string[] units = SyvoliaDataset.UnitsOf("SI");
    for (int n = 0; n < dims.Length; n++)
        o.Add($"   *{dims[n]} '{units[n]}' '{units[n]}'");
    o.Add($"*COMPONENTS {ds.Components.Count}");
    o.AddRange(ds.Components.Select((c, n) => $"   '{c}' {F(ds.MWs[n])}"));
    results.AddTime(t);
    double psi = 6.894757, ft3 = 35.3146667, poreVol = 0, poreT = 0;
    foreach (var (w, s) in wells)
    {
        var ks = perfs[w];
        double sJ = ks.Sum(k => k.J), pw = ks.Sum(k => k.J * k.P) / sJ, tw = ks.Sum(k => k.J * k.T) / sJ;
        double bhp = (s.Mdot + ks.Sum(k => k.J * k.P)) / sJ, tsf = s.Mdot > 0 ? s.Tinj : tw, rho = pw * mw / (z * 8.314 * (tw + 273.15));
        o.Add($"*WELL '{w}'  *PERFS {ks.Count}");
        o.Add($"   *II {F(sJ)} 'kg/m/day/kPa'");
        o.Add($"   *GRAVITY 0 1 {F(mw / 28.97)}");
        o.Add(Props(0, tsf, bhp, pw, tw, s.Qgas, s.Cum, s.Mdot, rho, sJ, ks.Count > 0 ? ks[0].MD : 0, s.OnTime));
        for (int n = 0; n < ks.Count; n++)
            o.Add(Props(n + 1, ks[n].T, bhp, ks[n].P, ks[n].T, ks[n].Q / rhoSc(), ks[n].Cum, ks[n].Q, rhoRes(ks[n]), ks[n].J, ks[n].MD, s.OnTime));
        // IPR rows: BHP from the reservoir pressure up by the maximum overpressure, and the rates there.
        for (int id = 0; id <= (ds.LayerIPR ? ks.Count : 0); id++)
        {
            if (id == 0 && !ds.WellIPR)
                continue;
            var tk = id == 0 ? ks : new List<Tank> { ks[id - 1] };
            double p0 = id == 0 ? pw : ks[id - 1].P;
            o.Add($"   *IPR {id} {iprRows}");
            for (int j = 0; j < iprRows; j++)
            {
                double p = p0 + j * iprMaxDP / (iprRows - 1), q = tk.Sum(k => k.J * (p - k.P));
                o.Add($"      {F(p)} {F(q / rhoSc())} {F(q)}");
            }
        }
        o.Add("*END-WELL");
        results.Set("Foundation_Property", w, "Gas Rate SC", s.Qgas * ft3);
        results.Set("Foundation_Property", w, "Well Block Pressure", pw / psi);
        results.Set("Foundation_Property", w, "Well bottom hole temperature", tsf * 1.8 + 32);
        results.Set("Foundation_Property", w, "Gas phase well index SC", sJ / rhoSc() * ft3 * psi);
        poreVol += ks.Sum(k => k.V);
        poreT += ks.Sum(k => k.V * k.T);
    }
    o.Add("*END-OBDATA");
    results.Set("Foundation_Property", "FIELD", "Average Temperature SCTR", poreT / poreVol * 1.8 + 32);
    results.Save(Path.Combine(wd, name + ".sr3"));
    File.WriteAllLines(ob + ".tmp", o);
    File.Move(ob + ".tmp", ob, true);
    SyvoliaDataset.WriteSignal(ob + ".signal", step, sig2);
}

// One record of 14 columns: sandface T, sandface P, reservoir P, reservoir T, oil and water rates,
// gas rate SC, cumulative gas SC, mass rate, in-situ density, injectivity, MD, on-time, reservoir T.
string Props(int id, double tsf, double psf, double pres, double tres, double qg, double cum, double qm, double rho, double j, double md, double on) =>
    $"   *PROPS {id} " + string.Join(" ", new[] { tsf, psf, pres, tres, 0, 0, qg, cum, qm, rho, j, md, on, tres }.Select(F));

class Tank { public double MD, J, V, P, T, Q, Cum; }

class WellState { public double Qgas, Mdot, Cum, Tinj, OnTime = 1; }
