/*
 * Tests BurnIn through IBurnMethod, each in a fresh working folder. LayBinSource places the tools,
 * Serial.cfg and firmware files in RESOURCE/01. UVCDevices.txt lists the devices that
 * CUVCDeviceControl reports. CreateBurnIn repeats the host's Init. Results are compared as ints
 * with BurnInState, and every failing case expects eBurning (0) rather than a separate failure
 * value.
 */
using System.IO;
using System.Threading.Tasks;
using PelreNix_ToolNamespace;
using Xunit;

namespace FenveVio.Tests
{
    public class BurnInTests : WorkFolderTest
    {
        /// <summary>
        /// Two bin names separated by '|'. The tests below show that the chosen one is the bin
        /// whose suffix matches a device's vid/pid pair, e.g. "vid_abcd&amp;pid_ef01" selects
        /// GC573_abcd-ef01.bin.
        /// </summary>
        private const string PNP_BINS = "GC573_1234-5678|GC573_abcd-ef01";

        /// <summary>
        /// Sets BurnIn up as the host does, with the tool names of stubs/tools.
        /// </summary>
        private static IBurnMethod CreateBurnIn(string strBinSource, string strBurnBin)
        {
            IBurnMethod oBurnMethod = new BurnIn();
            oBurnMethod.Init(new BurnToolInfo
            {
                strBinSource = strBinSource,
                strBurnBin = strBurnBin,
                strBurnExe = "GC573Burn",
                strSerialExe = "GC573Serial",
                strSerialConfig = "Serial.cfg",
            });
            return oBurnMethod;
        }

        [Fact]
        public void Init_CreatesTheTestLogOnlyWithVerinfo()
        {
            CreateBurnIn(BIN_SOURCE, "GC573_FW");
            Assert.Empty(Directory.GetFiles(".", "Test_*_GC573.txt"));

            // Without verinfo.xml, Init leaves no test log. With a TestInfo named X, it creates
            // Test_X_GC573.txt in the current folder.
            File.WriteAllText("verinfo.xml", "<FWUPdate><TestInfo Name=\"X\" /></FWUPdate>");
            CreateBurnIn(BIN_SOURCE, "GC573_FW");
            Assert.True(File.Exists("Test_X_GC573.txt"));
        }

        [Fact]
        public void StartBurn_WithOneBinName_Succeeds()
        {
            LayBinSource("GC573_FW.bin");
            // The tool prints the image in hex, more than a pipe holds.
            File.WriteAllBytes(Path.Combine(BIN_SOURCE, "GC573_FW.bin"), new byte[100000]);
            IBurnMethod oBurnMethod = CreateBurnIn(BIN_SOURCE, "GC573_FW");

            // A successful burn also leaves nProcessPersent at 100.
            Assert.Equal((int)BurnInState.eSuccess, oBurnMethod.StartBurn());
            Assert.Equal(100, oBurnMethod.nProcessPersent);
        }

        [Fact]
        public void StartBurn_WithPnpNames_NeedsAMatchingDevice()
        {
            LayBinSource("GC573_1234-5678.bin", "GC573_abcd-ef01.bin");
            // vid_1234&pid_5678 matches the first bin name, so the burn succeeds. At the next
            // step, vid_9999&pid_0000 matches neither name and StartBurn returns eBurning.
            File.WriteAllText("UVCDevices.txt", "Capture (vid_1234&pid_5678)|11=00 01\n");
            Assert.Equal((int)BurnInState.eSuccess, CreateBurnIn(BIN_SOURCE, PNP_BINS).StartBurn());

            File.WriteAllText("UVCDevices.txt", "Capture (vid_9999&pid_0000)|11=00 01\n");
            Assert.Equal((int)BurnInState.eBurning, CreateBurnIn(BIN_SOURCE, PNP_BINS).StartBurn());
        }

        [Fact]
        public void StartBurn_Fails_OnBurnFailMissingFolderNoResultFileOrUnknownStatus()
        {
            LayBinSource("GC573_FW.bin");
            // An empty firmware file is the first failing case.
            File.WriteAllText(Path.Combine(BIN_SOURCE, "GC573_FW.bin"), "");
            Assert.Equal((int)BurnInState.eBurning, CreateBurnIn(BIN_SOURCE, "GC573_FW").StartBurn());

            // RESOURCE/02 is never created, so this run has a missing bin source folder.
            Assert.Equal((int)BurnInState.eBurning, CreateBurnIn("RESOURCE/02", "GC573_FW").StartBurn());

            // The serial tool in place of the burn tool runs but writes no Result.ini.
            File.Copy(Path.Combine(BIN_SOURCE, "GC573Serial"), Path.Combine(BIN_SOURCE, "GC573Burn"), true);
            Assert.Equal((int)BurnInState.eBurning, CreateBurnIn(BIN_SOURCE, "GC573_FW").StartBurn());

            // This script leaves a Result.ini that points to a Progress.ini whose Progress is
            // "Erasing". The test expects BurnIn not to count that status as a result.
            File.WriteAllText(Path.Combine(BIN_SOURCE, "GC573Burn"), "#!/bin/bash\ncd \"$(dirname \"$0\")\"\n"
                + "printf '[GC573]\\nfilename=./Progress.ini\\n' > Result.ini\nprintf '[GC573]\\nProgress=Erasing\\n' > Progress.ini\n");
            // Running StartBurn on a task with a 30-second Wait makes a call that never returns
            // fail the test instead of hanging it.
            var oBurn = Task.Run(() => CreateBurnIn(BIN_SOURCE, "GC573_FW").StartBurn());
            Assert.True(oBurn.Wait(30000));
            Assert.Equal((int)BurnInState.eBurning, oBurn.Result);
        }

        [Fact]
        public void BurnSerialNumberFailCover_HandsTheBatchToolFourNames()
        {
            LayBinSource("GC573_1234-5678.bin", "GC573_abcd-ef01.bin");
            File.WriteAllText("UVCDevices.txt", "Capture (vid_abcd&pid_ef01)|11=00 01\n");

            // Only vid_abcd&pid_ef01 is listed, so the second bin is chosen. The batch tool's log
            // must show the burn tool, that bin, the serial config and the serial tool, plus the
            // serial number taken from Serial.cfg.
            Assert.Equal((int)BurnInState.eSuccess, CreateBurnIn(BIN_SOURCE, PNP_BINS).BurnSerialNumberFailCover());
            string strLog = File.ReadAllText(Path.Combine(BIN_SOURCE, "BatchTool.log"));
            Assert.Contains("Arguments: 4\nArgument: GC573Burn\nArgument: GC573_abcd-ef01.bin\nArgument: Serial.cfg\nArgument: GC573Serial\n", strLog);
            Assert.Contains("The Serial Number :GC573SN0001", strLog);

            // With the batch tool gone, the step returns eBurning.
            File.Delete(Path.Combine(BIN_SOURCE, "BatchTool"));
            File.Delete(Path.Combine(BIN_SOURCE, "BatchTool.log"));
            Assert.Equal((int)BurnInState.eBurning, CreateBurnIn(BIN_SOURCE, PNP_BINS).BurnSerialNumberFailCover());
        }

        [Fact]
        public void GetVersion_ReadsTheCard()
        {
            // The first line of GC573.txt is the version. A second line of 0 returns the version,
            // 1 returns "DeviceBusy", and no file returns "".
            File.WriteAllText("GC573.txt", "1.0.2.7\n0\n");
            Assert.Equal("1.0.2.7", new BurnIn().GetVersion());

            File.WriteAllText("GC573.txt", "1.0.2.7\n1\n");
            Assert.Equal("DeviceBusy", new BurnIn().GetVersion());

            File.Delete("GC573.txt");
            Assert.Equal("", new BurnIn().GetVersion());
        }
    }
}
