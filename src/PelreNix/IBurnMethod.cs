namespace PelreNix_ToolNamespace
{
    /// <summary>
    /// The contract through which the host program sets up a burn plug-in and runs its steps.
    /// </summary>
    public interface IBurnMethod
    {
        double nProcessPersent { get; }

        int Init(BurnToolInfo oInfo);

        int StartBurn();

        int BurnFailCover();

        int BurnSerialNumber();

        int BurnSerialNumberFailCover();

        string GetVersion();
    }
}
