namespace PelreNix_ToolNamespace
{
    /// <summary>
    /// The result of a burn step, returned to the host as an int. The values match the plain
    /// numbers that BurnIn returns: -1 from BurnFailCover and 1 from BurnSerialNumber.
    /// </summary>
    public enum BurnInState
    {
        eNotStart = -1,
        eBurning = 0,
        eSuccess = 1,
    }
}
