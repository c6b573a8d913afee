/*
 * Collects events from any thread under one lock and hands out filtered copies for display. Adding
 * an event, or clearing a non-empty list, increments ChangeCount, so a reader can compare the
 * count with an earlier value to see whether anything changed. ChangeCount is excluded from XML
 * serialization.
 */
using System.Xml.Serialization;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;

public class CmostEventManager
{
    private readonly object myLocker = new();

    [XmlIgnore]
    public long ChangeCount { get; private set; }

    public List<CmostEvent> Events { get; } = new();

    public ShowEventOptions ShowEventOption { get; set; } = ShowEventOptions.ShowAll;

    public void AddEventThreadSafe(CmostEventLevel level, string source, string description) {
        lock (myLocker) {
            var e = CmostEvent.CreateEvent(level, source, description);

            Events.Add(e);

            ChangeCount++;
        }
    }

    /// <summary>
    /// Every branch returns a new list, so the caller can enumerate it without holding the lock.
    /// Any option other than the three single-level ones, such as ShowAll, yields all events.
    /// </summary>
    public List<CmostEvent> GetEventsToShow() {
        List<CmostEvent> eventsToShow;
        lock (myLocker) {
            switch (ShowEventOption) {
                case ShowEventOptions.ShowError:
                    eventsToShow = Events.FindAll(x => x.Level == CmostEventLevel.Error);
                    break;
                case ShowEventOptions.ShowWarning:
                    eventsToShow = Events.FindAll(x => x.Level == CmostEventLevel.Warning);
                    break;
                case ShowEventOptions.ShowInformation:
                    eventsToShow = Events.FindAll(x => x.Level == CmostEventLevel.Information);
                    break;
                default:
                    eventsToShow = new List<CmostEvent>(Events);
                    break;
            }
        }

        return eventsToShow;
    }

    public void ClearAllEventsThreadSafe() {
        lock (myLocker) {
            // Clearing an empty list leaves ChangeCount unchanged, so no change is reported.
            if (Events is { Count: > 0 }) {
                Events.Clear();

                ChangeCount++;
            }
        }
    }
}
