// Stand-in for the maker's UVC camera control library, which is not on these machines. The
// connected UVC devices are the lines of UVCDevices.txt in the current directory (no file: no
// device), each "<display name>|<unit id>=<bytes in hex, space-separated>|...".
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UVCDeviceControl
{
    public class CUVCDeviceControl
    {
        private const string DEVICE_FILE = "UVCDevices.txt";

        public bool GetDeviceCount(ref int nCount)
        {
            nCount = ReadDevices().Length;
            return true;
        }

        public bool GetDeviceDisplayName(int nIndex, StringBuilder strDisplayName)
        {
            string[] strDevices = ReadDevices();
            if (nIndex < 0 || nIndex >= strDevices.Length)
                return false;

            strDisplayName.Clear().Append(strDevices[nIndex].Split('|')[0]);
            return true;
        }

        /// <summary>
        /// Copies the stored bytes of the unit into Data; nCount is 0 when the unit has none.
        /// </summary>
        public bool GetExtensionUnit(StringBuilder strDevice, int nUnitID, byte[] Data, ref int nCount)
        {
            nCount = 0;
            string[] strDevices = ReadDevices();
            int nDevice = FindDevice(strDevices, strDevice.ToString());
            if (nDevice < 0)
                return false;

            string strPrefix = nUnitID + "=";
            string strUnit = strDevices[nDevice].Split('|').Skip(1).FirstOrDefault(x => x.StartsWith(strPrefix));
            if (strUnit == null)
                return true;

            foreach (string strByte in strUnit.Substring(strPrefix.Length).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Data[nCount++] = Convert.ToByte(strByte, 16);
            }
            return true;
        }

        /// <summary>
        /// Stores the first nCount bytes of Data as the unit's bytes in UVCDevices.txt.
        /// </summary>
        public bool SetExtensionUnit(StringBuilder strDevice, int nUnitID, byte[] Data, int nCount)
        {
            string[] strDevices = ReadDevices();
            int nDevice = FindDevice(strDevices, strDevice.ToString());
            if (nDevice < 0)
                return false;

            string strPrefix = nUnitID + "=";
            string strUnit = strPrefix + string.Join(" ", Data.Take(nCount).Select(x => x.ToString("X2")));
            var strParts = strDevices[nDevice].Split('|').ToList();
            int nUnit = strParts.FindIndex(1, x => x.StartsWith(strPrefix));
            if (nUnit < 0)
                strParts.Add(strUnit);
            else
                strParts[nUnit] = strUnit;
            strDevices[nDevice] = string.Join("|", strParts);
            File.WriteAllLines(DEVICE_FILE, strDevices);
            return true;
        }

        private string[] ReadDevices()
        {
            if (!File.Exists(DEVICE_FILE))
                return new string[0];

            return File.ReadAllLines(DEVICE_FILE).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
        }

        private int FindDevice(string[] strDevices, string strDisplayName)
        {
            return Array.FindIndex(strDevices, x => x.Split('|')[0] == strDisplayName);
        }
    }
}
