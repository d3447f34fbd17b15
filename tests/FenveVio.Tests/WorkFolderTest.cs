using System;
using System.IO;

namespace FenveVio.Tests
{
    /// <summary>
    /// Runs each test in a fresh working folder, since BurnIn and the stand-ins work in the
    /// current directory.
    /// </summary>
    public abstract class WorkFolderTest : IDisposable
    {
        protected const string BIN_SOURCE = "RESOURCE/01";
        private readonly string m_strOldDirectory = Environment.CurrentDirectory;
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected WorkFolderTest()
        {
            Directory.CreateDirectory(m_strFolder);
            Environment.CurrentDirectory = m_strFolder;
        }

        /// <summary>
        /// Lays RESOURCE/01 with the tools from stubs/tools, a Serial.cfg and the firmware files.
        /// </summary>
        protected void LayBinSource(params string[] strBins)
        {
            string strTools = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "tools");
            Directory.CreateDirectory(BIN_SOURCE);
            foreach (string strTool in Directory.GetFiles(strTools))
                File.Copy(strTool, Path.Combine(BIN_SOURCE, Path.GetFileName(strTool)));
            File.WriteAllText(Path.Combine(BIN_SOURCE, "Serial.cfg"), "GC573SN0001\n");
            foreach (string strBin in strBins)
                File.WriteAllText(Path.Combine(BIN_SOURCE, strBin), "FIRMWARE");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_strOldDirectory;
            Directory.Delete(m_strFolder, true);
        }
    }
}
