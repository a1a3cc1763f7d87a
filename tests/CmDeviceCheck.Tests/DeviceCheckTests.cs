using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CmDeviceCheck.Tests
{
    public class DeviceCheckTests : IDisposable
    {
        /// <summary>
        /// Of the two ids, only the second shares vendor 0BDA and product 4014 with the fake device
        /// that Run creates.
        /// </summary>
        const string TwoIds = "[Devices]\n%Dev1% = Install, USB\\VID_0BDA&PID_1111\n%Dev2% = Install, USB\\VID_0BDA&PID_4014&MI_00\n";

        /// <summary>
        /// Random per instance, and xUnit builds a new instance for each test, so tests share no
        /// files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        string IniPath => Path.Combine(root, "CmApp", "Tool", "CmDeviceCheck.ini");

        public void Dispose()
        {
            // Recursive, because Run fills the tree with copied executables, the usb folder and
            // the registry folder.
            Directory.Delete(root, true);
        }

        // Lays out CmApp/Tool with the built tool, the driver .inf, the USB devices and the Windows build, then runs the tool there.
        string Run(string infFolder, string inf, bool devicePresent, string buildNumber = "19045", bool withDevcon = true)
        {
            string tool = Directory.CreateDirectory(Path.Combine(root, "CmApp", "Tool")).FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "CmDeviceCheck.exe"), Path.Combine(tool, "CmDeviceCheck.exe"));
            if (withDevcon)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "devcon.exe"), Path.Combine(tool, "devcon.exe"));
            }
            if (infFolder != null)
            {
                // Written as x.inf under CmApp/<infFolder>; a null infFolder leaves no driver
                // folder at all, which the "Driver Folder Not Found" case relies on.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "CmApp", infFolder)).FullName, "x.inf"), inf);
            }
            string device = Directory.CreateDirectory(Path.Combine(root, "usb", "1-1")).FullName;
            if (devicePresent)
            {
                File.WriteAllText(Path.Combine(device, "idVendor"), "0bda\n");
                File.WriteAllText(Path.Combine(device, "idProduct"), "4014\n");
            }
            // Registry tree for Mono, which MONO_REGISTRY_PATH below points at, so the tool reads
            // CurrentBuildNumber as buildNumber.
            string registry = Directory.CreateDirectory(Path.Combine(root, "registry", "LocalMachine", "software", "microsoft", "windows nt", "currentversion")).FullName;
            File.WriteAllText(Path.Combine(registry, "values.xml"), "<values><value name=\"CurrentBuildNumber\" type=\"string\">" + buildNumber + "</value></values>");

            // MONO_TRACE_LISTENER sends Trace output to stdout, so the tool's trace messages end
            // up in the returned string.
            ProcessStartInfo start = new ProcessStartInfo("mono", "CmDeviceCheck.exe")
            {
                WorkingDirectory = tool,
                RedirectStandardOutput = true,
                Environment =
                {
                    ["DEVCON_USB_DEVICES"] = Path.Combine(root, "usb"),
                    ["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry"),
                    ["MONO_TRACE_LISTENER"] = "Console.Out",
                },
            };
            using (Process process = Process.Start(start))
            {
                // Reading stdout to the end before WaitForExit keeps the child from blocking on a
                // full pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PresentSecondIdWritesDeviceOne()
        {
            string output = Run("ApoDriver/Driver", TwoIds, true);

            Assert.Contains("Device Found: USB\\VID_0BDA&PID_4014", output);
            Assert.Equal("[SETUP]\nDEVICE=1\n", File.ReadAllText(IniPath));
        }

        [Fact]
        public void LineWithShortVendorMarkerIsSkipped()
        {
            Run("ApoDriver/Driver", "; Realtek USB\\VID_0BDA\n" + TwoIds, true);

            Assert.Equal("[SETUP]\nDEVICE=1\n", File.ReadAllText(IniPath));
        }

        [Fact]
        public void NoDeviceReplacesDeviceOneWithZeroAndKeepsOtherLines()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IniPath));
            // Pre-seeded file: the other section and the blank line must survive, and DEVICE=1
            // must be replaced in place.
            File.WriteAllText(IniPath, "[OTHER]\nKEY=2\n\n[SETUP]\nDEVICE=1\n");

            Run("ApoDriver/Driver", TwoIds, false);

            Assert.Equal("[OTHER]\nKEY=2\n\n[SETUP]\nDEVICE=0\n", File.ReadAllText(IniPath));
        }

        [Theory]
        [InlineData("22631", "WIN11", "WIN10")]
        [InlineData("19045", "WIN10", "WIN11")]
        public void WithoutApoDriverTheWindowsBuildPicksTheDriverFolder(string buildNumber, string taken, string other)
        {
            // The folder for the other build is created empty, so choosing it would find no .inf.
            Directory.CreateDirectory(Path.Combine(root, "CmApp", "Driver", other));

            Run("Driver/" + taken, TwoIds, true, buildNumber);

            Assert.Equal("[SETUP]\nDEVICE=1\n", File.ReadAllText(IniPath));
        }

        /// <summary>
        /// Each failure must leave no ini behind; withDevcon false leaves devcon.exe out of the
        /// tool folder.
        /// </summary>
        [Theory]
        [InlineData(null, "", true, "Win10/Win11 Driver Folder Not Found")]
        [InlineData("ApoDriver/Driver", TwoIds, false, "devcon.exe Not Found!")]
        [InlineData("ApoDriver/Driver", "[Devices]\n%Dev1% = Install, PCI\\VEN_8086\n", true, "Unable to find DeviceID!")]
        [InlineData("ApoDriver/Driver", "", true, "Driver file is empty")]
        public void ErrorPathsWriteNoIni(string infFolder, string inf, bool withDevcon, string message)
        {
            string output = Run(infFolder, inf, true, withDevcon: withDevcon);

            Assert.Contains(message, output);
            Assert.False(File.Exists(IniPath));
        }
    }
}
