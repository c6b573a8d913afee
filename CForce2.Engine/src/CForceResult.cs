using ReactiveUI;
using System.Collections.Generic;
using System.Linq;

namespace CForce2.Engine;

// This reactive class holds the main results of the model execution
//
public class CForceResult : CForceRoot
{
    /// <summary>
    /// Entries are matched by ModelId in FindSummary; with duplicate ids, only the first one added
    /// is returned.
    /// </summary>
    public List<ModelRunSummary> RunSummaryList { get; set; } = new List<ModelRunSummary>();
    public List<CoupledTimeSeries> CtsList { get; set; } = new List<CoupledTimeSeries>();

    // these lists are for plotting the value-time curves for the CTS wells
    public List<double> SyvoliaTimesDay { get; set; } = new List<double>();
    public List<double> LedaFlowTimesDay { get; set; } = new List<double>();
    public List<bool> LedaFlowValueFlags { get; set; } = new List<bool>();


    public CForceResult()
    {
    }

    public ModelRunSummary FindSummary(string modelId)
    {
        // List.Find returns null when no summary has this id, so callers must check for it.
        return RunSummaryList.Find(x => x.ModelId == modelId);
    }

    public List<CoupledTimeSeries> FindSyvoliaModelCtsList(string syvoliaDatPath)
    {
        return CtsList.Where(x => x.WellCouple.SyvoliaDatPath == syvoliaDatPath).ToList();
    }

    public List<CoupledTimeSeries> FindCtsListBySYVOLIAWellName(string syvoliaWell)
    {
        return CtsList.Where(x => x.WellCouple.SyvoliaWellName == syvoliaWell).ToList();
    }

    public List<CoupledTimeSeries> FindCtsListByLFWellName(string lfWell)
    {
        return CtsList.Where(x => x.WellCouple.LedaFlowWellName == lfWell).ToList();
    }

    public List<CoupledTimeSeries> FindCtsListByWellCouple(WellCoupling couple)
    {
        // Uses == on WellCoupling, which is reference equality unless that type overloads it, so
        // an equal but separate couple may match nothing.
        return CtsList.Where(x => x.WellCouple == couple).ToList();
    }

    public List<CoupledTimeSeries> FindCtsListForLFModel(string uuid, string lfWell)
    {
        // Both the well name and the model uuid must match, since one well name can occur in
        // several LedaFlow models.
        return CtsList.Where(x => x.WellCouple.LedaFlowWellName == lfWell && x.WellCouple.LedaFlowUuid == uuid).ToList();
    }

    // Returns: (Total SYVOLIA Run Time in MS, Total LedaFlow Run Time in MS)
    //
    public (double, double) totalRunTime_MS()
    {
        var resultSYVOLIA = 0.0;
        var resultLedaFlow = 0.0;

        foreach (var s in RunSummaryList)
        {
            // Any type other than exactly "LedaFlow" counts as SYVOLIA, including misspelled or
            // differently cased names.
            if (s.ModelType != "LedaFlow")
            {
                resultSYVOLIA += s.RunTime.TotalMilliseconds;
            }
            else
            {
                resultLedaFlow += s.RunTime.TotalMilliseconds;
            }
        }

        return (resultSYVOLIA, resultLedaFlow);
    }
}
