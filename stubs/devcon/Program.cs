// Stand-in for devcon.exe, Microsoft's Device Console from the Windows Driver Kit, which cannot be had here.
// It serves only the call that CmDeviceCheck makes, devcon find "<hardware id>", over the USB devices that
// Linux lists in /sys/bus/usb/devices, or in the folder of that shape that DEVCON_USB_DEVICES names.
using System;
using System.IO;

namespace devcon
{
    internal class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || !args[0].Equals("find", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("This devcon.exe stand-in serves only: devcon find \"<hardware id>\"");
                return 1;
            }

            string devicesFolder = Environment.GetEnvironmentVariable("DEVCON_USB_DEVICES") ?? "/sys/bus/usb/devices";
            int found = 0;
            foreach (string deviceFolder in Directory.Exists(devicesFolder) ? Directory.GetDirectories(devicesFolder) : new string[0])
            {
                string vendorFile = Path.Combine(deviceFolder, "idVendor");
                string productIdFile = Path.Combine(deviceFolder, "idProduct");
                if (!File.Exists(vendorFile) || !File.Exists(productIdFile))
                {
                    continue;
                }

                string hardwareId = ("USB\\VID_" + File.ReadAllText(vendorFile).Trim() + "&PID_" + File.ReadAllText(productIdFile).Trim()).ToUpper();
                // Only an exact whole-ID match counts here, unlike devcon, which also accepts '*'
                // wildcards.
                if (hardwareId.Equals(args[1], StringComparison.OrdinalIgnoreCase))
                {
                    string nameFile = Path.Combine(deviceFolder, "product");
                    string name = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : "USB Device";
                    Console.WriteLine(hardwareId + "\\" + Path.GetFileName(deviceFolder) + " : " + name);
                    found++;
                }
            }

            Console.WriteLine(found == 0 ? "No matching devices found." : found + " matching device(s) found.");
            return 0;
        }
    }
}
