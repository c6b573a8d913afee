/*
 * Maps a case's derived result status to three flags saying whether its dat file, its log file and
 * its other output files should be deleted. Callers ask for each flag separately, passing the same
 * status each time.
 */
using cmostx.connections.shared;

namespace cmostx.connections.legacy;

public static class DeleteFileInstruction
{
    public static bool GetDeleteDat(DerivedCaseResultStatus status)
    {
        // The dat file is removed only for Failed and NormalTermination; abnormal or warning runs
        // keep it, as do unlisted statuses.
        return status switch
        {
            DerivedCaseResultStatus.Failed => true,
            DerivedCaseResultStatus.AbnormalTermination => false,
            DerivedCaseResultStatus.Warnings => false,
            DerivedCaseResultStatus.NormalTermination => true,
            _ => false
        };
    }

    public static bool GetDeleteLog(DerivedCaseResultStatus status)
    {
        // Only Failed drops the log; every other listed status keeps it.
        return status switch
        {
            DerivedCaseResultStatus.Failed => true,
            DerivedCaseResultStatus.AbnormalTermination => false,
            DerivedCaseResultStatus.Warnings => false,
            DerivedCaseResultStatus.NormalTermination => false,
            _ => false
        };
    }

    public static bool GetDeleteOtherFiles(DerivedCaseResultStatus status)
    {
        // Every listed status deletes the other files; only an unlisted value keeps them.
        return status switch
        {
            DerivedCaseResultStatus.Failed => true,
            DerivedCaseResultStatus.AbnormalTermination => true,
            DerivedCaseResultStatus.Warnings => true,
            DerivedCaseResultStatus.NormalTermination => true,
            _ => false
        };
    }
}
