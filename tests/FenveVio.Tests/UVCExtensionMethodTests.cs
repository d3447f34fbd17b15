/*
 * Tests UVCExtensionMethod against two devices that the constructor writes to UVCDevices.txt.
 * Results are read back through CUVCDeviceControl.GetExtensionUnit.
 */
using System;
using System.IO;
using System.Text;
using PelreNix.UVCExtension;
using UVCDeviceControl;
using Xunit;

namespace FenveVio.Tests
{
    public class UVCExtensionMethodTests : WorkFolderTest
    {
        private const string DEVICE_A = "Capture A (vid_1234&pid_5678)";
        private const string DEVICE_B = "Capture B (vid_abcd&pid_ef01)";

        /// <summary>
        /// Each line holds a display name, unit 11 with three bytes and unit 12 with 26 bytes. Only
        /// unit 12's last four bytes, indices 22 to 25, are nonzero.
        /// </summary>
        public UVCExtensionMethodTests()
        {
            File.WriteAllLines("UVCDevices.txt", new[]
            {
                DEVICE_A + "|11=0A 01 FF|12=00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 01 02 0A FF",
                DEVICE_B + "|11=05 07 09|12=00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 03 04 05 06",
            });
        }

        private static string ReadUnit(string strDevice, int nUnitID)
        {
            byte[] Data = new byte[1024];
            int nCount = 0;
            new CUVCDeviceControl().GetExtensionUnit(new StringBuilder(strDevice), nUnitID, Data, ref nCount);
            // The bytes are joined as decimal numbers, so hex 0A 00 FF reads back as "10 0 255".
            return string.Join(" ", new ArraySegment<byte>(Data, 0, nCount));
        }

        [Fact]
        public void SetLedControll2Nuc100_ZeroesByteOneOfUnit11OnEveryDevice()
        {
            var oUVCExtension = new UVCExtensionMethod();
            Assert.True(oUVCExtension.Init());

            oUVCExtension.SetLedControll2Nuc100();

            // Only byte 1 changes: 0A 01 FF becomes 10 0 255, and 05 07 09 becomes 5 0 9.
            Assert.Equal("10 0 255", ReadUnit(DEVICE_A, 11));
            Assert.Equal("5 0 9", ReadUnit(DEVICE_B, 11));
        }

        [Fact]
        public void GetUpdateVersion_GivesBytes22To25OfUnit12OfEachDeviceOnce()
        {
            var oUVCExtension = new UVCExtensionMethod();
            string strDisplayName;
            // Even after Init is called twice and GetDisplayName once, each device appears only
            // once in the result. For example, 01 02 0A FF gives 1.2.10.255.
            oUVCExtension.Init();
            oUVCExtension.Init();
            oUVCExtension.GetDisplayName(out strDisplayName);

            Assert.Equal("1.2.10.255,3.4.5.6", oUVCExtension.GetUpdateVersion());
        }

        [Fact]
        public void bIsAnyDeviceExist_IsFalseWithNoDeviceFile()
        {
            // With no device file, the device list is empty, so the device count is 0.
            File.Delete("UVCDevices.txt");

            Assert.False(new UVCExtensionMethod().bIsAnyDeviceExist());
        }
    }
}
