/*
 * Lists the touch screens found, prints each path and serial number, then opens the first device
 * and prints its serial number as read through the handle. Returns 1 when the list is empty and 0
 * otherwise.
 */
using System;

namespace Gardenor.Otd.Example
{
    static class Program
    {
        static int Main()
        {
            DeviceDescription[] devices = OtdDll.EnumDevices();
            if (devices.Length == 0)
            {
                Console.WriteLine("No touch screen found.");
                return 1;
            }

            foreach (DeviceDescription device in devices)
                Console.WriteLine("{0} {1}", device.Path, device.SerialNumber);

            IntPtr handle;
            OtdDll.OpenDevice(devices[0], out handle);
            try
            {
                Console.WriteLine("Opened {0}, serial number {1}", devices[0].Path, OtdDll.GetSerialNumber(handle));
            }
            finally { OtdDll.CloseDevice(handle); }

            return 0;
        }
    }
}
