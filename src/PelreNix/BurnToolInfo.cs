namespace PelreNix_ToolNamespace
{
    /// <summary>
    /// The settings that the host program hands to a burn plug-in's Init.
    /// </summary>
    public class BurnToolInfo
    {
        public bool bIsNeedBurn;
        public bool bIsSerialBurn;
        public bool bIsVersionTool;
        public int nDurationSec;
        public string strBinSource;
        public string strBurnBin;
        public string strBurnExe;
        public string strDllName;
        public string strSerialConfig;
        public string strSerialExe;
    }
}
