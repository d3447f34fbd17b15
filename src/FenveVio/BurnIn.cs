/*
 * Drives a firmware burn and serial-number handling for a device by starting external tools found
 * in a configured directory and watching what they report. Init copies the settings and picks the
 * source directory. StartBurn then finds the config, image and burn tool, starts the tool, and
 * follows its progress through INI files under .\RESOURCE\01, updating the percentage that
 * nProcessPersent exposes. BurnSerialNumberFailCover hands the same files plus a serial tool to a
 * batch file, GetSerialNumber reads a serial from a tool's standard output with a cached copy in
 * Temp.txt, and GetVersion asks a native library for the version and busy state. Logging to a test
 * file happens only while verinfo.xml holds TestInfo, and StartBurn and BurnSerialNumberFailCover
 * catch their errors, log them and return a failure code instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using System.Diagnostics;
using System.Security.Principal;
using System.Text.RegularExpressions;

using System.Threading;
using System.Runtime.InteropServices;
using PelreNix_ToolNamespace;
using PelreNix.UVCExtension;

using System.Xml;

namespace FenveVio
{
    /// <summary>
    /// Init and the burn methods return a BurnInState cast to int; between calls the instance keeps
    /// the settings from Init, the progress value and the logging settings.
    /// </summary>
    public class BurnIn : IBurnMethod
    {
        /// <summary>
        /// Progress in percent: Init and StartBurn reset it to 0, StartBurn raises it from the
        /// tool's progress file, and BurnSerialNumberFailCover sets it to 95 or 0.
        /// </summary>
        private double m_nProcessPersent = 0;
        /// <summary>
        /// Private copy of the settings given to Init; every search for tools, images and configs
        /// lists its strBinSource.
        /// </summary>
        private BurnToolInfo m_DLLInfo = new BurnToolInfo();
        /// <summary>
        /// Opened by StartBurn on the detail file whose name Result.ini supplies, then polled for
        /// the Progress entry.
        /// </summary>
        private IniFile m_ProgressIni;
        /// <summary>
        /// Opened by StartBurn on .\RESOURCE\01\Result.ini to learn the name of the detail file.
        /// </summary>
        private IniFile m_ResultIni;
        /// <summary>
        /// Logging settings from verinfo.xml; Init, StartBurn and GetSerialNumber reload them, so
        /// LogFile follows the file as it stands at that moment.
        /// </summary>
        private BurnTestInfo m_BurnTestInfo = new BurnTestInfo();

        /// <summary>
        /// Fills sVersion for the given device type; GetVersion passes type 1 and a buffer of
        /// capacity 16.
        /// </summary>
        [DllImport("DeviceInfoGC573.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetFWVersion(StringBuilder sVersion, int nDeviceType);

        /// <summary>
        /// Reports through bIsRunning whether the device is busy; the bool return says whether the
        /// query itself worked.
        /// </summary>
        [DllImport("DeviceInfoGC573.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsDeviceRunning(ref bool bIsRunning, int nDeviceType);

        /// <summary>
        /// Exposes m_nProcessPersent without letting callers set it.
        /// </summary>
        public double nProcessPersent
        {
            get { return m_nProcessPersent; }
        }

        /// <summary>
        /// Returns eSuccess only when the progress file reports burn pass or a progress of 100 or
        /// more; every timeout and exception yields eBurning, which the final log line reports as
        /// Fail.
        /// </summary>
        public int StartBurn()
        {
            // Budget of blank Progress reads, one second apart, before giving up.
            const int DEFAULT_WAIT_SEC = 10;

            BurnInState nResult = BurnInState.eBurning;

            Process oProcess = null;

            m_BurnTestInfo = GetFWBurnTestInfo();

            try
            {
                // Deleted first so the polling below can't pick up a filename left by an earlier
                // run.
                string strResultFile = ".\\RESOURCE\\01\\Result.ini";
                if (File.Exists(strResultFile))
                    File.Delete(strResultFile);

                m_nProcessPersent = 0;

                // Every lookup below lists this directory, so a missing one fails early.
                if (!Directory.Exists(m_DLLInfo.strBinSource))
                {
                    throw new Exception("Wrong directory input.");
                }

                // Find config file
                var oFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                // Matching is a case-insensitive substring test on the full path and the first
                // listed match wins; the config only has to exist here and is not passed to the
                // tool.
                var oConfigFiles = from x in oFileCollections where x.ToLower().Contains(m_DLLInfo.strSerialConfig.ToLower()) select x;
                if (oConfigFiles.Count() <= 0) throw new Exception("Error: ConfigFile count == 0");

                // Find bin file
                var strBinFile = "";
                // A blank or null name from GetBinFileNameWithPnpID, including a device with no
                // matching entry, stops the burn.
                if (string.IsNullOrWhiteSpace(strBinFile = GetBinFileNameWithPnpID(m_DLLInfo.strBurnBin))) throw new Exception("Error: Bin count == 0");

                // Find exe file
                var oExeFiles = from x in Directory.GetFiles(m_DLLInfo.strBinSource) where x.ToLower().Contains(m_DLLInfo.strBurnExe.ToLower()) select x;
                if (oExeFiles.Count() <= 0) throw new Exception("Error: Exe count == 0");
                var oExecuteProgram = GetFileInfo(oExeFiles.First());
                var oBurnBin = GetFileInfo(strBinFile);

                var oConfig = GetFileInfo(oConfigFiles.First());

                if (oExecuteProgram == null) throw new Exception("Error: oExecuteProgram == null");

                // Kills other running processes with the burn tool's name before starting a new
                // one; the current process is skipped.
                KillProcess(oExecuteProgram.Name);
                LogFile("Start Burn ========================");
                // The tool starts with no arguments in its own folder; this method follows it only
                // through the INI files under .\RESOURCE\01.
                oProcess = CreateProcess(oExecuteProgram, null);
                if (oProcess == null)
                {
                    throw new Exception("Null process.");
                }
                // Reads the redirected output asynchronously so the pipe keeps draining while the
                // loops below sleep.
                oProcess.BeginOutputReadLine();

                m_ResultIni = new IniFile(strResultFile);

                // The tool writes the name of its detail file into Result.ini; an empty read means
                // it hasn't done so yet.
                string strPath = m_ResultIni.Read("filename", "GC573");
                // nCount 6 allows five one-second waits: it drops through 5, 4, 3, 2, 1 with a
                // sleep and re-read each time, and reaching 0 breaks without sleeping, about 5
                // seconds in all.
                int nCount = 6;
                while (strPath.Length == 0)
                {
                    nCount--;
                    if (nCount == 0)
                        break;

                    Thread.Sleep(1000);
                    strPath = m_ResultIni.Read("filename", "GC573");
                }

                if (strPath.Length == 0)
                {
                    LogFile("Current =>[File] Failed to get running time result file!");
                    throw new Exception("Null process.");
                }

                // Substring(2) drops the first two characters, so a value like .\abc.ini becomes
                // .\RESOURCE\01\abc.ini; a one-character value throws and the burn fails through
                // the catch.
                string strResultFileDetail = ".\\RESOURCE\\01\\" + strPath.Substring(2);
                m_ProgressIni = new IniFile(strResultFileDetail);

                int nDefaultTimes = DEFAULT_WAIT_SEC;
                // Allowed repeats of one progress value, each followed by 500 ms: 20 (about 10 s)
                // until the value first changes, then 100 (about 50 s) after each change.
                int nStallTimes = 20;
                // The digit parse never yields -1, so the first progress line always counts as a
                // change.
                int nOldPersent = -1;
                while (true)
                {
                    // Checked at the top so a burn pass or a progress of 100 or more from the
                    // previous pass ends the loop as success before another read.
                    if (m_nProcessPersent >= 100)
                    {
                        nResult = BurnInState.eSuccess;
                        break;
                    }

                    string strReadContent = m_ProgressIni.Read("Progress", "GC573");

                    // nDefaultTimes is never refilled, so blank reads draw on one budget of 10 for
                    // the whole run, not only before the first value; the tenth ends the burn as
                    // failed.
                    if (string.IsNullOrWhiteSpace(strReadContent))
                    {
                        nDefaultTimes--;
                        if (nDefaultTimes > 0)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        
                        LogFile("Current =>[TimeOut] Failed to get first persent value!");
                        nResult = BurnInState.eBurning;
                        break;
                    }

                    // Lower-casing makes each test below case-insensitive; the order decides mixed
                    // text, so burn pass with fail counts as a pass, and fail with progress:
                    // counts as a failure.
                    strReadContent = strReadContent.ToLower();
                    Console.WriteLine(strReadContent);

                    LogFile("StartBurn => " + strReadContent);

                    // Setting 100 lets the check at the top of the next pass end the loop, with no
                    // sleep in between.
                    if (strReadContent.Contains("burn pass"))
                    {
                        m_nProcessPersent = 100;
                        nResult = BurnInState.eSuccess;
                    }
                    else if (strReadContent.Contains("fail") || strReadContent.Contains("faield"))
                    {
                        // Any text containing fail or faield aborts; the catch turns this into
                        // eBurning.
                        throw new Exception("GC573 burn failed.");
                    }
                    else if (strReadContent.Contains("progress:"))
                    {
                        // Takes the first run of digits anywhere in the text, so progress: 42%
                        // gives 42; no digits gives an empty string, and a number too big for int
                        // fails TryParse, both aborting the burn.
                        string strPersent = Regex.Match(strReadContent, @"\d+").Value;
                        int nValuePersent = 0;
                        if (!int.TryParse(strPersent, out nValuePersent))
                        {
                            throw new Exception("Fail");
                        }

                        // Stored as reported, without clamping, so 100 or more ends the loop on
                        // the next pass.
                        m_nProcessPersent = nValuePersent;
                        LogFile("Current =>" + m_nProcessPersent + "%");

                        // An unchanged value spends one stall step and waits 500 ms before
                        // re-reading.
                        if (nOldPersent == nValuePersent)
                        {
                            nStallTimes--;
                            if (nStallTimes == 0)
                            {
                                LogFile("Current =>[Tiemout] Failed to get new persent value! (the same value at 10s)");
                                nResult = BurnInState.eBurning;
                                break;
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                        }
                        else
                        {
                            // A new value refills the stall budget to 100 and loops again without
                            // sleeping.
                            nOldPersent = nValuePersent;
                            nStallTimes = 100;
                        }
                    }
                    else if (strReadContent.Contains("cannot find device"))
                    {
                        // Checked after the fail test, so text containing both is reported as a
                        // plain burn failure.
                        throw new Exception("GC573 burn failed, because there is no device.");
                    }
                    else
                    {
                        // Any other status counts as an unchanged value, against the same
                        // stall limit.
                        nStallTimes--;
                        if (nStallTimes == 0)
                        {
                            LogFile("Current =>[Tiemout] Failed to get new persent value! (unknown status)");
                            nResult = BurnInState.eBurning;
                            break;
                        }
                        Thread.Sleep(500);
                    }
                }
            }
            catch (Exception oExp)
            {
                // Every failure, thrown above or by the file and process calls, ends here and
                // leaves eBurning, the failing return value.
                DebugView(oExp.Message);
                LogFile("StartBurn occur error, " + oExp.Message);
                nResult = BurnInState.eBurning;
            }
            
            // The tool gets up to 5 seconds to exit; it is not killed afterwards and the wait does
            // not change the result.
            if (oProcess != null)
            {
                if (!oProcess.WaitForExit(5000))
                {
                } 
            }

            LogFile("StartBurn Finished. Result: " + (nResult == BurnInState.eSuccess ? "Success" : "Fail") + " ========================");
            return (int)nResult;
        }

        /// <summary>
        /// Always reports eNotStart without doing any work.
        /// </summary>
        public int BurnFailCover()
        {
            return (int)BurnInState.eNotStart;
        }

        /// <summary>
        /// Always reports eSuccess without starting any tool.
        /// </summary>
        public int BurnSerialNumber()
        {
            return (int)BurnInState.eSuccess;
        }

        /// <summary>
        /// Reports eSuccess once the batch file is launched, without reading its output or exit
        /// code; only a missing file, a failed start or another exception gives eBurning.
        /// </summary>
        public int BurnSerialNumberFailCover()
        {
            BurnInState nResult = BurnInState.eNotStart;
            Process oProcess = null;
            try
            {
                // 95 when bIsNeedBurn is set, otherwise 0; nothing below changes it.
                m_nProcessPersent = (m_DLLInfo.bIsNeedBurn) ? 95 : 0;

                if (!Directory.Exists(m_DLLInfo.strBinSource))
                {
                    throw new Exception("Wrong directory input.");
                }

                // Find exe
                var oFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                // The serial tool, config, batch file, image and burn tool are all found by
                // case-insensitive substring match on the full path, first match wins, and any
                // missing one throws before a process starts.
                var oSerialExeFiles = from x in oFileCollections where x.ToLower().Contains(m_DLLInfo.strSerialExe.ToLower()) select x;
                if (oSerialExeFiles.Count() <= 0) throw new Exception("Error: Exe count == 0");

                // Find config file
                var oConfigFiles = from x in oFileCollections where x.ToLower().Contains(m_DLLInfo.strSerialConfig.ToLower()) select x;
                if (oConfigFiles.Count() <= 0) throw new Exception("Error: ConfigFile count == 0");

                FileInfo oSerialExeFile = GetFileInfo(oSerialExeFiles.First());
                FileInfo oConfigFile = GetFileInfo(oConfigFiles.First());

                // Find bat file
                var oBatFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                // The batch file is the first path containing batchtool in any letter case.
                var batFiles = from x in oBatFileCollections where x.ToLower().Contains("batchtool") select x;
                if (batFiles.Count() <= 0) throw new Exception("Error: BatchFile count == 0");

                FileInfo batFile = GetFileInfo(batFiles.First());

                // Find config file
                var oConfigFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                var oConfigFile2Files = from x in oConfigFileCollections where x.ToLower().Contains(m_DLLInfo.strSerialConfig.ToLower()) select x;
                if (oConfigFile2Files.Count() <= 0) throw new Exception("Error: ConfigFile count == 0");

                // fin bin file
                var strBinFile = "";
                // Picks the image the same way StartBurn does, by device match when strBurnBin
                // lists several entries.
                if (string.IsNullOrWhiteSpace(strBinFile = GetBinFileNameWithPnpID(m_DLLInfo.strBurnBin))) throw new Exception("Error: Bin count == 0");

                // Find exe
                var oBurnExeFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                var oBurnExeFiles = from x in oBurnExeFileCollections where x.ToLower().Contains(m_DLLInfo.strBurnExe.ToLower()) select x;
                if (oBurnExeFiles.Count() <= 0) throw new Exception("Error: Exe count == 0");

                FileInfo oBurnExeFile = GetFileInfo(oBurnExeFiles.First());
                FileInfo oBurnBin = GetFileInfo(strBinFile);

                LogFile("BurnSerialNumberFailCover start ========================");

                // The batch file gets the burn tool, the firmware image, the config and the serial
                // tool as four quoted file names separated by spaces.
                // The names are relative, so they resolve against the batch file's directory,
                // which is its working directory.
                oProcess = CreateProcess(batFile, "\"" + oBurnExeFile.Name + "\"" + " \"" + oBurnBin.Name + "\"" + " \"" + oConfigFile.Name + "\"" + " \"" + oSerialExeFile.Name + "\"");
                if (oProcess == null)
                {
                    throw new Exception("Null process.");
                }
                // Drains the redirected output asynchronously; nothing is read from it here.
                oProcess.BeginOutputReadLine();
            }
            catch (Exception oExp)
            {
                DebugView(oExp.Message);
                LogFile("BurnSerialNumberFailCover occur error, " + oExp.Message);
                nResult = BurnInState.eBurning;
            }

            // Waits up to 5 seconds, then moves on whether or not the batch file has finished.
            if (oProcess != null)
                oProcess.WaitForExit(5000);

            // Only the catch sets eBurning, so reaching here without it turns the initial
            // eNotStart into eSuccess.
            if (nResult != BurnInState.eBurning)
                nResult = BurnInState.eSuccess;
            
            LogFile("BurnSerialNumberFailCover Finished. Result: " + (nResult == BurnInState.eSuccess ? "Success" : "Fail") + " ========================");
            return (int)nResult;
        }

        /// <summary>
        /// Runs the serial tool and returns the serial it prints; when none is read it uses the
        /// copy cached in Temp.txt, and as a last resort a fixed string of fourteen nines, so it
        /// never returns blank.
        /// </summary>
        private string GetSerialNumber()
        {
            string strSerialNumber = "";
            Process oProcess = null;

            // Reloads verinfo.xml so the log calls below use the current settings.
            m_BurnTestInfo = GetFWBurnTestInfo();

            try
            {
                if (!Directory.Exists(m_DLLInfo.strBinSource))
                {
                    strSerialNumber = "";
                    throw new Exception("Wrong directory input.");
                }
                LogFile("GetSerialNumber m_DLLInfo.strBinSource, " + m_DLLInfo.strBinSource);

                // Find exe
                var oFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                var oExeFiles = from x in oFileCollections where x.ToLower().Contains(m_DLLInfo.strSerialExe.ToLower()) select x;
                // First() on an empty match throws before the count check below; either way the
                // catch leaves the serial empty.
                LogFile("GetSerialNumber oExeFile, " + oExeFiles.First());
                if (oExeFiles == null || oExeFiles.Count() <= 0) throw new Exception("Error: Exe count == 0");

                // Find config file
                var oConfigFiles = from x in oFileCollections where x.ToLower().Contains(m_DLLInfo.strSerialConfig.ToLower()) select x;
                LogFile("GetSerialNumber oConfigFile, " + oConfigFiles.First());
                if (oConfigFiles == null || oConfigFiles.Count() <= 0) throw new Exception("Error: ConfigFile count == 0");

                FileInfo oExeInfo = GetFileInfo(oExeFiles.First());
                FileInfo oConfigInfo = GetFileInfo(oConfigFiles.First());

                LogFile("GetSerialNumber oExeInfo, " + oExeInfo.FullName);
                LogFile("GetSerialNumber oConfigInfo, " + oConfigInfo.FullName);

                // The tool gets the command word GSER and the quoted config name, which is
                // relative and resolves in the tool's own folder, its working directory.
                oProcess = CreateProcess(oExeInfo, "GSER  \"" + oConfigInfo.Name +"\"");
                if (oProcess == null)
                {
                    throw new Exception("Null process.");
                }

                LogFile("GetSerialNumber start ========================");

                // Reads standard output synchronously to its end, so this continues only once the
                // tool closes its output; a later serial line replaces an earlier one.
                while (!oProcess.StandardOutput.EndOfStream)
                {
                    string strROW = oProcess.StandardOutput.ReadLine();
                    Console.Out.WriteLine(strROW);
                    LogFile("GetSerialNumber => " + strROW);

                    if (strROW.Contains("The Serial Number :"))
                    {
                        // Removes the label and any NUL characters; the rest of the line,
                        // including a leading space, is kept as the serial.
                        strSerialNumber = strROW.Replace("The Serial Number :", "").Replace("\0", "");
                    }
                    else if (strROW.Contains("Cannot find device"))
                    {
                        // These error lines throw at once, ending the read and discarding any
                        // serial already found.
                        throw new Exception("GC573 burn failed, because there is no device.");
                    }
                    else if (strROW.Contains("Cannot open Config")) 
                    {
                        throw new Exception("GC573 burn failed, because config can not open or path is wrong.");
                    }
                }
            }
            catch (Exception oExp)
            {
                DebugView(oExp.Message);
                LogFile("GetSerialNumber occur error, " + oExp.Message);
                strSerialNumber = "";
            }

            if (oProcess != null)
            {
                oProcess.WaitForExit(5000);
            }

            LogFile("GetSerialNumber Finished. strSerialNumber : " + strSerialNumber + " =============================");

            // Temp.txt caches the last good serial number. A fresh read overwrites it, and an
            // empty read falls back to it when it holds a non-blank value.
            string str = "";
            // The cache read always runs first and loads str, even when a fresh serial exists; the
            // branch runs when the cache holds a value or the fresh read succeeded.
            if(ReadWriteSerilNumber(ref str, false) || !string.IsNullOrWhiteSpace(strSerialNumber))
            {
                if (string.IsNullOrWhiteSpace(strSerialNumber))
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        // Rewrites the cached value unchanged; for example a blank read with
                        // Temp.txt holding 123 returns 123 and leaves the file holding 123.
                        ReadWriteSerilNumber(ref str, true); 
                        strSerialNumber = str;
                        LogFile("GetSerialNumber Finished. strSerialNumber get from file: " + strSerialNumber + " =============================");
                    }
                }   
                else
                    ReadWriteSerilNumber(ref strSerialNumber, true);
            }

            // A blank value here means both the tool and the cache gave nothing.
            if (string.IsNullOrWhiteSpace(strSerialNumber)) strSerialNumber = "99999999999999";

            // strSerialNumber can't be blank at this point, so this always logs Success.
            LogFile("GetSerialNumber Finished. Result: " + (string.IsNullOrWhiteSpace(strSerialNumber) ? "Fail" : "Success") + " ========================");
            
            return strSerialNumber;
        }

        /// <summary>
        /// Copies the settings field by field instead of keeping the caller's object, so later
        /// changes to oInfo don't reach this instance; always returns eSuccess.
        /// </summary>
        public int Init(BurnToolInfo oInfo)
        {
            m_nProcessPersent = 0;

            m_DLLInfo.bIsNeedBurn = oInfo.bIsNeedBurn;
            m_DLLInfo.bIsSerialBurn = oInfo.bIsSerialBurn;
            m_DLLInfo.bIsVersionTool = oInfo.bIsVersionTool;
            m_DLLInfo.nDurationSec = oInfo.nDurationSec;
            m_DLLInfo.strBinSource = oInfo.strBinSource;
            m_DLLInfo.strBurnBin = oInfo.strBurnBin;
            m_DLLInfo.strBurnExe = oInfo.strBurnExe;
            m_DLLInfo.strDllName = oInfo.strDllName;
            m_DLLInfo.strSerialConfig = oInfo.strSerialConfig;
            m_DLLInfo.strSerialExe = oInfo.strSerialExe;

            // An empty source directory means the process's current directory at the time of Init.
            if (string.IsNullOrEmpty(m_DLLInfo.strBinSource))
            {
                m_DLLInfo.strBinSource = Directory.GetCurrentDirectory();
            }

            DebugView("Init SUCCESS");

            // When verinfo.xml has TestInfo, an empty log file named after its Name attribute is
            // created so later LogFile calls append to it.
            m_BurnTestInfo = GetFWBurnTestInfo();
            if (m_BurnTestInfo.bExist && !File.Exists("Test_" + m_BurnTestInfo.strDllName + "_GC573.txt"))
            {
                using (var file = new StreamWriter("Test_" + m_BurnTestInfo.strDllName + "_GC573.txt"))
                {}
            }
            return (int)BurnInState.eSuccess;
        }

        /// <summary>
        /// Returns DeviceBusy only when the running query succeeds and reports the device running;
        /// otherwise it returns whatever the buffer holds, whether or not GetFWVersion succeeded.
        /// </summary>
        public string GetVersion()
        {
            StringBuilder strDeviceVersion = new StringBuilder(16);
            strDeviceVersion.Clear();

            if (GetFWVersion(strDeviceVersion, 1))
            {
            }

            bool bIsRunning = true;
            bool bResult = IsDeviceRunning(ref bIsRunning, 1);

            if (bResult)
            {
                if (bIsRunning)
                {
                    return "DeviceBusy";
                }
            }

            return strDeviceVersion.ToString();
        }

        /// <summary>
        /// Returns the full path of the image to burn, an empty string on any failure, or null when
        /// a matched entry has no file; callers treat blank or null as no image.
        /// </summary>
        private string GetBinFileNameWithPnpID(string strTag)
        {
            string strBinFile = "";
            try
            {
                LogFile("GetBinFileNameWithPnpID : " + strTag);

                // A tag with | lists several images; the connected device's display name chooses
                // among them.
                if (strTag.Contains("|"))
                {
                    LogFile("GetBinFileNameWithPnpID : multi file");
                    string[] strFileNameArray = strTag.Split('|');
                    if (strFileNameArray == null || strFileNameArray.Count() == 0)
                    {
                        throw new Exception("strFileNameArray == null");
                    }

                    // Needs an initialized UVC extension and at least one device; otherwise it
                    // throws and the method returns an empty string.
                    var oUVCExtension = new UVCExtensionMethod();
                    if(!oUVCExtension.Init()) throw new Exception("UVC init fail.");
                    if (!oUVCExtension.bIsAnyDeviceExist()) throw new Exception("Not found any device.");
                    
                    string strDisplayName="";
                    // Without a non-blank display name no entry can match, so the result stays
                    // empty.
                    if (oUVCExtension.GetDisplayName(out strDisplayName) && !string.IsNullOrWhiteSpace(strDisplayName))
                    {
                        LogFile("GetBinFileNameWithPnpID : Found device [" + (( strDisplayName == null) ? "" : strDisplayName)+ "]");
                        foreach (var fileName in strFileNameArray)
                        {
                            // A failure on one entry is swallowed and the loop moves to the next.
                            try
                            {
                                // Each entry must split into exactly two parts on _ and its second
                                // part into exactly two on -; other shapes are skipped.
                                var strNameParts = fileName.Split('_');
                                if (strNameParts == null || strNameParts.Count() != 2 || strNameParts[1] == null) continue;

                                var strIdParts = strNameParts[1].Split('-');
                                if (strIdParts == null || strIdParts.Count() != 2 || strIdParts[0] == null || strIdParts[1] == null) continue;

                                // For an entry img_ab-cd this builds ab&pid_cd, which must appear
                                // in the display name in any letter case.
                                var strItem = strIdParts[0] + "&pid_" + strIdParts[1];

                                // Length over 5 rejects an entry whose two id parts are both
                                // empty, since &pid_ alone is five characters.
                                if (!string.IsNullOrWhiteSpace(strItem) && strItem.Length > 5 && strDisplayName.ToLower().Contains(strItem.ToLower()))
                                {
                                    var oFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                                    // The whole entry is then searched as a substring of the file
                                    // paths; the first matched entry ends the loop even when no
                                    // file matches, leaving null.
                                    var oBinFiles = from x in oFileCollections where x.ToLower().Contains(fileName.ToLower()) select x;
                                    if (oBinFiles == null) continue;

                                    strBinFile = oBinFiles.FirstOrDefault();
                                    LogFile("GetBinFileNameWithPnpID : Found device Path [" + ((strBinFile == null) ? "" : strBinFile) + "]");
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // A plain tag is matched against m_DLLInfo.strBurnBin, which is what both
                    // callers pass, and the first matching path is taken.
                    LogFile("GetBinFileNameWithPnpID : single file ");
                    // Find bin file
                    var oFileCollections = Directory.GetFiles(m_DLLInfo.strBinSource);
                    var oBinFiles = from x in oFileCollections where x.ToLower().Contains(m_DLLInfo.strBurnBin.ToLower()) select x;
                    if (oBinFiles.Count() <= 0) throw new Exception("Error: Bin count == 0");
                    strBinFile = oBinFiles.FirstOrDefault();
                }
            }
            catch (Exception oExp)
            {
                DebugView(oExp.Message);
                LogFile("GetBinFileNameWithPnpID occur error, " + oExp.Message);
                strBinFile = "";
            }
            return strBinFile;
        }

        /// <summary>
        /// Throws for a blank path or a file that doesn't exist, so callers can use the result
        /// without further checks.
        /// </summary>
        private FileInfo GetFileInfo(string strPath)
        {
            if (string.IsNullOrWhiteSpace(strPath))
            {
                throw new Exception("Path is null or empty.");
            }

            var fileInfo = new FileInfo(strPath);
            if (fileInfo == null)
            {
                throw new Exception("FileInfo is null.");
            }

            // check file if exist
            if (!fileInfo.Exists)
            {
                throw new Exception("File is not exists.");
            }
            return fileInfo;
        }

        /// <summary>
        /// Kills every process whose name is ProcessName without its extension, for example
        /// tool.exe becomes tool; a failed kill is only passed to DebugView.
        /// </summary>
        private void KillProcess(String ProcessName)
        {

            FileInfo aFile = new FileInfo(ProcessName);
            if (!string.IsNullOrEmpty(aFile.Extension)) ProcessName = aFile.Name.Replace(aFile.Extension,"");            
            
            Process thisProcess = Process.GetCurrentProcess();
            Process[] oProcess = Process.GetProcessesByName(ProcessName);
            for (int i = 0; i < oProcess.Length; i++)
            {
                try
                {
                    if (oProcess[i].Id != thisProcess.Id)
                    {
                        oProcess[i].Kill();
                    }
                }
                catch (Exception oExp)
                {
                    DebugView("ProcessName :" + oProcess[i].ProcessName + ", Error: " + oExp.Message);
                }
            }
        }

        /// <summary>
        /// Calls compile only in builds that define DEBUG or TRACE, and when they are left out
        /// their arguments aren't evaluated; the body is empty, so no output results either way.
        /// </summary>
        [Conditional("DEBUG"), Conditional("TRACE")]
        private void DebugView(string strDebug, params Object[] args)
        {
        }

        /// <summary>
        /// Standard output is always redirected, so each caller reads it: GetSerialNumber line by
        /// line, StartBurn and BurnSerialNumberFailCover by discarding it. When bIsTest is set,
        /// nothing is started and null is returned, which callers treat as a failure.
        /// </summary>
        private Process CreateProcess(FileInfo oFileInfo, string strArguments, bool bIsTest = false)
        {
            // The working directory is the program's own folder, so relative names in strArguments
            // resolve there; UseShellExecute must be false for RedirectStandardOutput to work.
            Process oProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = oFileInfo.FullName,
                    WorkingDirectory = oFileInfo.DirectoryName,
                    Arguments = strArguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,                 
                }
            };

            LogFile("CreateProcess [FileName]: " + oProcess.StartInfo.FileName);
            LogFile("CreateProcess [WorkingDirectory]: " + oProcess.StartInfo.WorkingDirectory);
            LogFile("CreateProcess [Arguments]: " + oProcess.StartInfo.Arguments);
            LogFile("CreateProcess [UseShellExecute]: " + oProcess.StartInfo.UseShellExecute);
            LogFile("CreateProcess [RedirectStandardOutput]: " + oProcess.StartInfo.RedirectStandardOutput);
            LogFile("CreateProcess [CreateNoWindow]: " + oProcess.StartInfo.CreateNoWindow);

            // Start throws when the program can't be launched; callers catch that like any other
            // failure.
            if (!bIsTest)
                oProcess.Start();
            else
                return null;

            return oProcess;
        }

        /// <summary>
        /// Reads verinfo.xml from the current directory; bExist ends true only when the file parses
        /// and has at least one FWUPdate/TestInfo node.
        /// </summary>
        private BurnTestInfo GetFWBurnTestInfo()
        {
            BurnTestInfo oBurnTestInfo = new BurnTestInfo();
            oBurnTestInfo.bExist = true;

            try
            {
                string strPath = "verinfo.xml";
                // A missing file goes through the catch, which marks the info absent and so turns
                // logging off.
                if (!File.Exists(strPath))
                    throw new Exception("Can't find Version Info");

                XmlReaderSettings oXmlSettings = new XmlReaderSettings();
                oXmlSettings.IgnoreComments = true;
                oXmlSettings.IgnoreProcessingInstructions = true;
                oXmlSettings.IgnoreWhitespace = true;
                XmlDocument oXmlDoc = new XmlDocument();

                using (XmlReader oReader = XmlReader.Create(strPath, oXmlSettings))
                {
                    oReader.MoveToContent();
                    oXmlDoc.Load(oReader);
                    XmlNode oElemRoot = oXmlDoc.SelectSingleNode("FWUPdate");
                    // A missing FWUPdate root leaves oElemRoot null, and the resulting exception
                    // also marks the info absent.
                    XmlNodeList oNodes = oElemRoot.SelectNodes("TestInfo");
                    if (oNodes.Count == 0)
                    {
                        oBurnTestInfo.bExist = false;

                        return oBurnTestInfo;
                    }
                    // With several TestInfo nodes each attribute keeps the value from the last
                    // node that has it.
                    foreach (XmlNode oNode in oNodes)
                    {
                        var oTimes = oNode.Attributes["Times"];
                        if (oTimes != null)
                        {
                            var strTimes = oTimes.Value;
                            // A non-numeric Times parses to 0 and, like any value of 0 or less,
                            // becomes 1; Times="abc" gives 1, Times="3" gives 3.
                            int.TryParse(strTimes, out oBurnTestInfo.nTimes);

                            if (oBurnTestInfo.nTimes <= 0)
                                oBurnTestInfo.nTimes = 1;
                        }

                        var oDelaySec = oNode.Attributes["DelaySec"];
                        if (oDelaySec != null)
                        {
                            var strDelaySec = oDelaySec.Value;
                            // A value that doesn't parse leaves 0; negative values are kept.
                            int.TryParse(strDelaySec, out oBurnTestInfo.nDelaySec);
                        }

                        var oName = oNode.Attributes["Name"];
                        if (oName != null)
                        {
                            oBurnTestInfo.strDllName = oName.Value;
                        }

                        var oLog = oNode.Attributes["Log"];
                        if (oLog != null)
                        {
                            string strLog = oLog.Value;
                            // Only true or false in any letter case parse; anything else gives
                            // false.
                            bool.TryParse(strLog, out oBurnTestInfo.bWriteLog);
                        }
                    }
                }
            }
            catch (Exception)
            {
                oBurnTestInfo.bExist = false;
            }

            return oBurnTestInfo;
        }

        /// <summary>
        /// Writes to Test_&lt;Name&gt;_GC573.txt only while m_BurnTestInfo.bExist is set, stamping
        /// lines with a 12-hour time and no date; any I/O error is swallowed so logging never
        /// breaks the caller.
        /// </summary>
        private void LogFile(string strLog, bool bIsWriteLine = true)
        {
            try
            {
                if (m_BurnTestInfo.bExist)
                {
                    // Creates the file on first use; with bIsWriteLine false the text goes out
                    // raw, with no timestamp or newline.
                    if (!File.Exists("Test_" + m_BurnTestInfo.strDllName + "_GC573.txt"))
                        using (var swWrite = new StreamWriter("Test_" + m_BurnTestInfo.strDllName + "_GC573.txt"))
                        {

                            if (bIsWriteLine)
                                swWrite.WriteLine(DateTime.Now.ToString("h:mm:ss tt") + ": " + strLog);
                            else
                                swWrite.Write(strLog);
                        }
                    else
                        using (var swWrite = File.AppendText("Test_" + m_BurnTestInfo.strDllName + "_GC573.txt"))
                        {
                            if (bIsWriteLine)
                                swWrite.WriteLine(DateTime.Now.ToString("h:mm:ss tt") + ": " + strLog);
                            else
                                swWrite.Write(strLog);
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Temp.txt in the current directory holds one serial line; a write replaces the file and
        /// returns true, a read returns true only for a non-blank first line and leaves
        /// strSerialNumber untouched when the file is missing.
        /// </summary>
        private Boolean ReadWriteSerilNumber(ref string strSerialNumber, bool bIsWrite)
        {
            bool bIsSuccess = false;
            string strPath = "Temp.txt";
            try
            {
                if (bIsWrite)
                {
                    using (var swWrite = new StreamWriter(strPath))
                    {
                        swWrite.WriteLine(strSerialNumber); 
                        bIsSuccess = true;
                        LogFile("ReadWriteSerilNumber (" + ((bIsWrite) ? "Write": "Read") + ") strSerialNumber=> " + strSerialNumber);
                    }
                }
                else
                {
                    if (File.Exists(strPath))
                    {
                        using (var swRead = new StreamReader(strPath))
                        {
                            // ReadLine gives null on an empty file, which counts as a failed read
                            // and hands null back through the ref.
                            strSerialNumber = swRead.ReadLine();
                            bIsSuccess = !string.IsNullOrWhiteSpace(strSerialNumber);
                            LogFile("ReadWriteSerilNumber (" + ((bIsWrite) ? "Write" : "Read") + ") strSerialNumber=> " + strSerialNumber);
                        }
                    }
                }
            }
            catch (Exception oExp)
            {
                // Any I/O error is logged and reported as false.
                LogFile("ReadWriteSerilNumber (" + ((bIsWrite) ? "Write" : "Read") + ") occur error, " + oExp.Message);
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Value type, so each GetFWBurnTestInfo result replaces m_BurnTestInfo whole; bExist says
        /// whether TestInfo was found, and the other fields come from its Name, Times, Log and
        /// DelaySec attributes.
        /// </summary>
        struct BurnTestInfo
        {
            public bool bExist;
            /// <summary>
            /// Name attribute; it also forms the log file name Test_&lt;Name&gt;_GC573.txt.
            /// </summary>
            public string strDllName;
            public int nTimes;
            public bool bWriteLog;
            public int nDelaySec;
        }
    }
}
