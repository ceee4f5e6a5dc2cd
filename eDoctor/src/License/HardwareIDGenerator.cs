using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using eDoctor.Common;

namespace eDoctor.License
{
    /// <summary>
    /// The id of this computer that an activation is bound to: a hash of its processor, board and
    /// system disk serial numbers and its name, in groups of four hex digits.
    /// </summary>
    public class HardwareIDGenerator : IHarwareIDGenerator
    {
        public string Generate()
        {
            string source = string.Join("|",
                Query("Win32_Processor", "ProcessorId"),
                Query("Win32_BaseBoard", "SerialNumber"),
                Query("Win32_DiskDrive", "SerialNumber"),
                Environment.MachineName);
            using (SHA256 sha = SHA256.Create())
            {
                string hex = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(source)).Take(10).Select(b => b.ToString("X2")));
                return string.Join("-", Enumerable.Range(0, hex.Length / 4).Select(i => hex.Substring(i * 4, 4)));
            }
        }

        /// <summary>
        /// The first value of the property over the WMI class; empty when there is none.
        /// </summary>
        private static string Query(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        object value = item[property];
                        if (value != null && value.ToString().Trim() != "")
                            return value.ToString().Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
