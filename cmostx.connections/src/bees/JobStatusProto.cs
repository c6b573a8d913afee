namespace cmostx.connections.bees
{
    /// <summary>
    /// A job's state as the Nest service reports it in JobStatusResponse.Status (an int32 on the
    /// wire).
    /// </summary>
    public enum JobStatusProto
    {
        Queued = 0,
        Started = 1,
        Killed = 2,
        Finished = 3,
        Failed = 4,
        Error = 5
    }
}
