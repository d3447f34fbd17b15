using System;
using System.IO;

namespace PelreNix_ToolNamespace
{
    /// <summary>
    /// Reads keys of an INI file. The file is parsed anew on every call, since a burn tool
    /// rewrites it while it is polled, and it is opened so that a writer is not blocked.
    /// </summary>
    public class IniFile
    {
        private string m_strPath;

        public IniFile(string strPath)
        {
            m_strPath = strPath;
        }

        /// <summary>
        /// Returns the value of strKey in [strSection], or "" when the file, the section or the
        /// key is missing. Names are matched case-insensitively.
        /// </summary>
        public string Read(string strKey, string strSection)
        {
            try
            {
                if (!File.Exists(m_strPath))
                    return "";

                string strCurrentSection = "";
                using (var oStream = new FileStream(m_strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var srRead = new StreamReader(oStream))
                {
                    string strLine;
                    while ((strLine = srRead.ReadLine()) != null)
                    {
                        strLine = strLine.Trim();
                        if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                        {
                            strCurrentSection = strLine.Substring(1, strLine.Length - 2).Trim();
                            continue;
                        }

                        int nIndex = strLine.IndexOf('=');
                        if (nIndex > 0 && string.Equals(strCurrentSection, strSection, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(strLine.Substring(0, nIndex).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                        {
                            return strLine.Substring(nIndex + 1).Trim();
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The file was removed or replaced between the check and the read.
            }
            return "";
        }
    }
}
