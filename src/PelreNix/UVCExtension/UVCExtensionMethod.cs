/*
 * Wraps a CUVCDeviceControl instance to list UVC devices by display name, read and write their
 * extension units, and report firmware versions. Init or GetDisplayName fills strDeviceList, which
 * SetLedControll2Nuc100 and GetUpdateVersion then walk device by device. Both go through
 * GetExtensionUnit, which turns raw bytes into a space-separated hex string that the callers split
 * and parse back into numbers. Every public method swallows any exception, and those that return a
 * value report failure as false or an empty string.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UVCDeviceControl;
using System.Diagnostics;
using System.Linq;

namespace PelreNix.UVCExtension
{
    public class UVCExtensionMethod
    {
        /// <summary>
        /// A single control object shared by every method, so all device calls go through the same
        /// instance.
        /// </summary>
        private CUVCDeviceControl UVCDeviceControl = new CUVCDeviceControl();
        /// <summary>
        /// Init lists the devices afresh, and GetDisplayName adds the first one unless it is listed.
        /// </summary>
        List<string> strDeviceList = new List<string>();

        public bool Init()
        {
            try
            {
                int nCount = 0;
                // nCount starts at 0, so the loop below does not run if the call reports no
                // devices.
                UVCDeviceControl.GetDeviceCount(ref nCount);
                // Clearing first drops devices that have gone since the last call. Names that
                // GetDeviceDisplayName cannot read are skipped, so the list can be shorter than
                // nCount.
                strDeviceList.Clear();
                for (int i = 0; i < nCount; ++i)
                {
                    StringBuilder pStrDisplayName = new StringBuilder(1024);
                    if (UVCDeviceControl.GetDeviceDisplayName(i, pStrDisplayName))
                        strDeviceList.Add(pStrDisplayName.ToString());
                }

                // True even when no device was found; only an exception gives false.
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
        public Boolean GetDisplayName(out string DisplayName)
        {
            DisplayName = "";
            try
            {
                int nCount = 0;
                UVCDeviceControl.GetDeviceCount(ref nCount);
                // Stops at the first device whose name can be read. With no such device,
                // DisplayName stays empty and the method still returns true.
                for (int i = 0; i < nCount; ++i)
                {
                    StringBuilder pStrDisplayName = new StringBuilder(1024);
                    if (UVCDeviceControl.GetDeviceDisplayName(i, pStrDisplayName))
                    {
                        if (!strDeviceList.Contains(pStrDisplayName.ToString()))
                            strDeviceList.Add(pStrDisplayName.ToString());
                        DisplayName = pStrDisplayName.ToString();
                        break;
                    }
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
        public bool bIsAnyDeviceExist()
        {
            try
            {
                int nCount = 0;
                UVCDeviceControl.GetDeviceCount(ref nCount);
                DebugView("nCount:" + nCount);
                if (nCount > 0)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        public void SetLedControll2Nuc100()
        {
            try
            {

                foreach (string strDevice in strDeviceList)
                {
                    if (string.IsNullOrEmpty(strDevice))
                        continue;
                    // Reads extension unit 11 and writes it back with the second byte set to 0.
                    // For example, "1 5 A" becomes the bytes 0x01, 0x00, 0x0A, sent with count 3.
                    String strExtension = GetExtensionUnit(strDevice, 11);
                    var parts = strExtension.Split(' ');
                    if (parts.Length < 2)
                        continue;
                    parts[1] = "0";
                    Byte[] Data = new Byte[1024];
                    int count = 0;
                    foreach (var part in parts)
                    {
                        // Empty parts are skipped. Split never yields null, so only the length
                        // test matters here.
                        if (part.Length <= 0 || null == part)
                            continue;
                        var value = Convert.ToInt32(part, 16);
                        Data[count] = Convert.ToByte(value);

                        count++;
                    }
                    StringBuilder strTmp = new StringBuilder(strDevice.Length);
                    strTmp.Append(strDevice);
                    UVCDeviceControl.SetExtensionUnit(strTmp, 11, Data, count);
                    // Waits half a second between devices.
                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (Exception)
            {
            }
        }

        public String GetUpdateVersion()
        {
            String strVersion = "";
            try
            {

                foreach (string strDevice in strDeviceList)
                {
                    if (string.IsNullOrEmpty(strDevice))
                        continue;
                    String strExtension = GetExtensionUnit(strDevice, 12);
                    var parts = strExtension.Split(' ');
                    // At least 26 bytes are needed because bytes 22 to 25 hold the four version
                    // fields.
                    if (parts.Length < 26)
                        continue;


                    int nValue = Convert.ToInt32(parts[22], 16);
                    // The versions of several devices are separated by commas.
                    strVersion += ((strVersion.Length > 0) ? "," : "") + nValue;

                    nValue = Convert.ToInt32(parts[23], 16);
                    strVersion += "." + nValue;

                    nValue = Convert.ToInt32(parts[24], 16);
                    strVersion += "." + nValue;

                    nValue = Convert.ToInt32(parts[25], 16);
                    strVersion += "." + nValue;
                    DebugView("strVersion" + strVersion);

                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (Exception)
            {
                // A parse failure on any device also discards the versions already collected from
                // earlier devices.
                strVersion = "";
            }
            return strVersion;
        }

       

        /// <summary>
        /// The body is empty, and calls to it are compiled only when TRACE or DEBUG is defined.
        /// </summary>
        [Conditional("TRACE"), Conditional("DEBUG")]
        void DebugView(string strDebug, params object[] args)
        {
        }
        private string GetExtensionUnit(string CurrentDevice, int nExtensionID)
        {
            try
            {
                string strExtension = "";
                if (string.IsNullOrEmpty(CurrentDevice))
                    return "";

                // The control calls take the device name as a StringBuilder.
                StringBuilder  strTmp = new StringBuilder(CurrentDevice.Length);
                strTmp.Append(CurrentDevice);

                Byte[] Data = new Byte[1024];
                int DataCount = 0;
                UVCDeviceControl.GetExtensionUnit(strTmp, nExtensionID, Data, ref DataCount);
                for (int i = 0; i < DataCount; ++i)
                {
                    // "X" gives uppercase hex without padding, so 0x0A becomes "A" and 0x00
                    // becomes "0". The callers parse it back in base 16.
                    string Value = Data[i].ToString("X");
                    // The first value starts the string and later ones follow after one space, so
                    // there is no leading or trailing space.
                    if (!string.IsNullOrWhiteSpace(strExtension))
                    {
                        strExtension = string.Format("{0} {1}", strExtension, Value);
                    }
                    else
                        strExtension = Value;


                }
                DebugView("strExtension" + strExtension);
                return strExtension;
            }
            catch (Exception)
            {
            }
            // An empty result makes Split return one element, which fails both callers' length
            // checks, so the device is skipped.
            return "";
        }
    }

}
