namespace PelreNix_ToolNamespace
{
    /// <summary>
    /// The result of a burn step, returned to the host as an int.
    /// </summary>
    public enum BurnInState
    {
        eNotStart = -1,
        eBurning = 0,
        eSuccess = 1,
    }
}
