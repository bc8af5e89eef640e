// Replacement for the outside HardwareHelperLib (a wrapper of the Windows device installer API; not
// served). Only the called member: GetAll lists the descriptions of the machine's Plug and Play
// devices, read here through WMI (Win32_PnPEntity.Description is the device description the
// installer API reports). Where WMI is not available the list is empty.
using System;
using System.Collections.Generic;
using System.Management;

namespace HardwareHelperLib
{
    public class HH_Lib
    {
        /// <summary>
        /// The description of every device present, e.g. "USB 2861 Device".
        /// </summary>
        public string[] GetAll()
        {
            List<string> devices = new List<string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Description FROM Win32_PnPEntity"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        string description = device["Description"] as string;
                        if (!string.IsNullOrEmpty(description))
                            devices.Add(description);
                    }
                }
            }
            catch (Exception)
            {
            }
            return devices.ToArray();
        }
    }
}
