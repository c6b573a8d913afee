/*
 * A single log entry stamped with the current UTC time when created, carrying a level, source and
 * description, plus read-only text properties that present the time and level for display.
 */
using System.ComponentModel;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;

public class CmostEvent
{
    /// <summary>
    /// Converts the stored UTC time to local time only when read, so the stored value itself stays
    /// in UTC.
    /// </summary>
    [ReadOnly(true)]
    [DisplayName("Time")]
    [NeedDataGridViewColumn(20)]
    public string CreateTimeString => CreateTimeUtc.ToLocalTime().CmostToIsoFormat(true);

    [ReadOnly(true)]
    [DisplayName("Level")]
    [NeedDataGridViewColumn(15)]
    public string LevelDisplay => Level.ToString();

    public DateTime CreateTimeUtc { get; set; } = Constants.VeryOldDateTimeUtc;

    public CmostEventLevel Level { get; set; } = CmostEventLevel.Information;

    [ReadOnly(true)]
    [DisplayName("Source")]
    [NeedDataGridViewColumn(20)]
    public string Source { get; set; } = string.Empty;

    [ReadOnly(true)]
    [DisplayName("Description")]
    [NeedDataGridViewColumn(100)]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Outside this class, events can be built only through CreateEvent.
    /// </summary>
    private CmostEvent() {
        // serialization
    }

    public static CmostEvent CreateEvent(CmostEventLevel level, string source, string description) {
        return new CmostEvent {
            CreateTimeUtc = DateTime.UtcNow,
            Level = level,
            Source = source,
            Description = description
        };
    }
}
