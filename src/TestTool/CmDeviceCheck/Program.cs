/*
 * Checks whether a USB device matching a driver package is present and records the answer in
 * CmDeviceCheck.ini. Main finds the driver folder relative to the executable, reads the first .inf
 * file there and collects each distinct USB\VID_ hardware ID it contains. Each ID goes to
 * CheckDeviceIDExist, which runs devcon.exe through GetOutputFromDevcon and scans its output. The
 * loop stops at the first match, and the ini receives 1 on a match and 0 otherwise. Any earlier
 * failure returns with only a trace message and leaves the ini unwritten.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static Helper.Tools;

namespace CmDeviceCheck
{
    internal class Program
    {
        /// <summary>
        /// Prefixes every message with a fixed tag so these lines can be picked out among other
        /// Trace listener output.
        /// </summary>
        static void DebugMessageWriteLine(string message)
        {
            Trace.WriteLine("[CM][CmDeviceCheck] " + message);
        }
        static void Main(string[] args)
        {
            string DriverFolder;
            string exePath = AppDomain.CurrentDomain.BaseDirectory;
            // With a base directory ending in a separator, the first cut only drops that trailing
            // separator and the second drops the last folder. For example, C:\A\CmApp\Debug\
            // becomes C:\A\CmApp\Debug, then C:\A\CmApp, giving C:\A\CmApp\ApoDriver\Driver.
            exePath = exePath.Substring(0, exePath.LastIndexOf(Path.DirectorySeparatorChar));//debug folder
            exePath = exePath.Substring(0, exePath.LastIndexOf(Path.DirectorySeparatorChar));//CmApp folder
                                                                      //CmApp/ApoDriver/Driver
            DriverFolder = Path.Combine(exePath, "ApoDriver", "Driver");
            string apoDriverFolder = DriverFolder;
            // When ApoDriver\Driver is missing, the same parent folder is used instead, with a
            // Driver\WIN11 or Driver\WIN10 subfolder chosen by build number.
            if (!Directory.Exists(DriverFolder))
            {
                exePath = AppDomain.CurrentDomain.BaseDirectory;
                exePath = exePath.Substring(0, exePath.LastIndexOf(Path.DirectorySeparatorChar));//debug folder
                exePath = exePath.Substring(0, exePath.LastIndexOf(Path.DirectorySeparatorChar));//cmapp folder

                if (Helper.Tools.IsWin11OrAbove())
                {
                    DriverFolder = Path.Combine(exePath, "Driver", "WIN11");
                }
                else
                {
                    DriverFolder = Path.Combine(exePath, "Driver", "WIN10");
                }

                if (!Directory.Exists(DriverFolder))
                {
                    DebugMessageWriteLine("Apo Driver Folder Not Found: " + apoDriverFolder);
                    DebugMessageWriteLine("Win10/Win11 Driver Folder Not Found: " + DriverFolder);
                    return;
                }
            }
            else
            {
                DebugMessageWriteLine("Driver Folder Found: " + DriverFolder);
            }
            // The relative name is resolved against the current working directory, not the
            // executable's folder.
            if (!File.Exists("devcon.exe"))
            {
                DebugMessageWriteLine("devcon.exe Not Found!");
                return;
            }
            string[] infFiles = null;
            try
            {
                infFiles = Directory.GetFiles(DriverFolder, "*.inf", SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                DebugMessageWriteLine("Driver Folder Not Exist: " + DriverFolder);
                return;
            }

            if (infFiles == null || infFiles.Length == 0)
            {
                DebugMessageWriteLine("No driver inf file found. Driver Folder: " + DriverFolder);
                return;
            }

            // Only the first .inf returned by the recursive search is read; any others are
            // ignored.
            string[] lines = File.ReadAllLines(infFiles[0]);
            if (lines == null || lines.Length == 0)
            {
                DebugMessageWriteLine("Driver file is empty. Driver File: " + infFiles[0]);
                return;
            }

            List<string> deviceID_VID_PID_List = new List<string>();
            foreach (string str in lines)
            {
                // Takes 21 characters from where USB\VID_ starts, the length of an ID of the form
                // USB\VID_xxxx&PID_yyyy. For example, a line ending in USB\VID_1234&PID_5678&MI_00
                // yields USB\VID_1234&PID_5678, and lines with a shorter tail are skipped.
                if (str.Contains("USB\\VID_") && str.Length - str.IndexOf("USB\\VID_") >= 21)
                {
                    string deviceStr = str.Substring(str.IndexOf("USB\\VID_"), 21);
                    deviceID_VID_PID_List.Add(deviceStr);
                }
            }
            if (deviceID_VID_PID_List.Count() == 0)
            {
                DebugMessageWriteLine("Unable to find DeviceID!");
                return;
            }
            //remove duplicate
            deviceID_VID_PID_List = deviceID_VID_PID_List.Distinct().ToList();

            // Each CheckDeviceIDExist call resets deviceExist. After the loop it holds the result
            // for the last ID tried, which is true only if the loop broke on a match.
            bool deviceExist = false;
            Helper.IniFile iniFile = new Helper.IniFile("CmDeviceCheck.ini");
            foreach (string str in deviceID_VID_PID_List)
            {
                
                CheckDeviceIDExist(str, ref deviceExist);
                if (deviceExist)
                {
                    iniFile.Write("DEVICE", "1", "SETUP");
                    DebugMessageWriteLine("Device Found: " + str);
                    break;
                }
                else
                {
                    DebugMessageWriteLine("Device Not Found: " + str);
                }
            }
            if (!deviceExist)
            {
                iniFile.Write("DEVICE", "0", "SETUP");
            }
        }

        /// <summary>
        /// Always returns 0 and passes the answer back through deviceExist. The flag is set false
        /// first, then true once any output line contains the ID, compared case-insensitively by
        /// upper-casing both sides. Double quotes are stripped from the ID so it stays inside the
        /// quoted devcon argument.
        /// </summary>
        static int CheckDeviceIDExist(string deviceID, ref bool deviceExist)
        {
            StreamReader streamReader = GetOutputFromDevcon("find \"" + deviceID.Replace("\"", "") + "\"");
            deviceExist = false;
            string deviceIdStrLine;
            while ((deviceIdStrLine = streamReader.ReadLine()) != null)
            {
                if (deviceIdStrLine.ToUpper().Contains(deviceID.ToUpper()))
                {
                    deviceExist = true;
                    break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Output redirection requires UseShellExecute to be false. The returned reader is the
        /// process's standard output, which the caller reads line by line until it ends.
        /// </summary>
        static StreamReader GetOutputFromDevcon(string arguments)
        {
            Process process = new Process();

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "devcon.exe";
            process.StartInfo.Arguments = arguments;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;

            process.Start();
            StreamReader stringStreamReader = process.StandardOutput;
            process.Close();
            return stringStreamReader;
        }
    }
}
