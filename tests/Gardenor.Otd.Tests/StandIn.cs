/*
 * StandIn plugs a device into the Otd library under the given path, with "SN-" plus the path as
 * its serial number. It then opens the device and keeps the handle. Every test that needs a device
 * uses its own path. Dispose only unplugs the device; it does not close the handle.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

// The stand-in is one process-wide device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gardenor.Otd.Tests
{
    // A touch screen plugged into the driver stand-in and opened; unplugged when disposed.
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// In the tests, Unknown is a board the device rejects.
        /// </summary>
        public static readonly DeviceID Main = (DeviceID)0, Slave1 = (DeviceID)1, Slave2 = (DeviceID)2, Unknown = (DeviceID)3;

        [DllImport("Otd")]
        public static extern void OtdStandInPlug(string path, string serial);

        [DllImport("Otd")]
        public static extern void OtdStandInUnplug(string path);

        /// <summary>
        /// The tests expect 0 when a report is delivered.
        /// </summary>
        [DllImport("Otd")]
        public static extern uint OtdStandInReport(string path, byte kind, byte[] data, uint length);

        public readonly string Path;
        public readonly IntPtr Handle;

        public StandIn(string path)
        {
            Path = path;
            OtdStandInPlug(path, "SN-" + path);
            // The description carries only the path, with a null serial number.
            OtdDll.OpenDevice(DeviceDescription.Create(path, null), out Handle);
        }

        public void Dispose()
        {
            OtdStandInUnplug(Path);
        }
    }
}
