namespace ReleaseTools
{
    /// <summary>
    /// The group a fault log is listed under in FaultLogsControl.
    /// </summary>
    public enum FaultLogType
    {
        DCB,
        IGBT,
        SW
    }
}
