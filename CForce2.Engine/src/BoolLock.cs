/*
 * Bundles a lock object with a stop flag that threads share.
 */
namespace CForce2.Engine;

public class BoolLock
{
    private readonly object _lockObject = new object();
    /// <summary>
    /// Volatile makes a write visible to reads on other threads without taking Lock.
    /// </summary>
    private volatile bool stopFlag;

    public object Lock
    {
        get { return _lockObject; }
    }

    public bool StopFlag
    {
        get { return this.stopFlag; }
        set { this.stopFlag = value; }
    }
}
