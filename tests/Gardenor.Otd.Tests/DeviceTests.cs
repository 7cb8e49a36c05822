/*
 * Covers how the driver finds devices, opens and closes a handle, reports plugging and unplugging,
 * and passes reports to registered callbacks. Where a test needs to control when a device appears
 * and disappears, it calls OtdStandInPlug and OtdStandInUnplug directly instead of using a
 * StandIn. Callbacks reach native code as delegates, so each test keeps its delegate alive with
 * GC.KeepAlive until after the last event that could call it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

namespace Gardenor.Otd.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void EnumDevicesFindsEveryPluggedTouchScreen()
        {
            // Both devices stay plugged during enumeration. Contains also lets the list hold other
            // devices.
            using (new StandIn("enum-1"))
            using (new StandIn("enum-2"))
            {
                DeviceDescription[] devices = OtdDll.EnumDevices();

                Assert.Contains(devices, d => d.Path == "enum-1" && d.SerialNumber == "SN-enum-1");
                Assert.Contains(devices, d => d.Path == "enum-2" && d.SerialNumber == "SN-enum-2");
            }
        }

        [Fact]
        public void OpenReadsTheSerialNumberAndCloses()
        {
            // The device is plugged without StandIn so the test can close the handle itself; the
            // finally block unplugs it even when an assertion fails.
            StandIn.OtdStandInPlug("open-1", "SN-0001");
            try
            {
                IntPtr handle;
                OtdDll.OpenDevice(Array.Find(OtdDll.EnumDevices(), d => d.Path == "open-1"), out handle);
                Assert.Equal("SN-0001", OtdDll.GetSerialNumber(handle));
                OtdDll.CloseDevice(handle);

                // Closing a handle a second time, or opening a path that is not plugged, throws
                // OtdException.
                Assert.Throws<OtdException>(() => OtdDll.CloseDevice(handle));
                Assert.Throws<OtdException>(() => OtdDll.OpenDevice(DeviceDescription.Create("not-plugged", "SN"), out handle));
            }
            finally { StandIn.OtdStandInUnplug("open-1"); }
        }

        [Fact]
        public void DeviceNotificationReportsArrivalAndRemovalUntilUnregistered()
        {
            List<string> calls = new List<string>();
            // Each call is recorded as the action, the path and the destination pointer given at
            // registration.
            OtdDll.OtdTouchScreenNotificationCallback callback = delegate(IntPtr destination, byte action, IntPtr path)
                {
                    calls.Add(action + " " + Marshal.PtrToStringAuto(path) + " " + destination);
                };

            IntPtr handle;
            OtdDll.RegisterDeviceNotification(out handle, callback, (IntPtr)42);
            StandIn.OtdStandInPlug("watch-1", "SN");
            StandIn.OtdStandInUnplug("watch-1");
            OtdDll.UnregisterDeviceNotification(handle);
            // Events that come after UnregisterDeviceNotification must not reach the callback, so
            // the expected list holds only the first arrival and removal.
            StandIn.OtdStandInPlug("watch-1", "SN");
            StandIn.OtdStandInUnplug("watch-1");
            GC.KeepAlive(callback);

            Assert.Equal(new[]
                {
                    OtdDll.TouchScreenNotifactionAction.Arrival + " watch-1 42",
                    OtdDll.TouchScreenNotifactionAction.RemoveComplete + " watch-1 42"
                }, calls);
        }

        [Fact]
        public void CallbacksReceiveTheirReportsUntilUnregistered()
        {
            using (StandIn device = new StandIn("report-1"))
            {
                List<string> reports = new List<string>();
                // Copies three bytes, which is the length every report below sends, and records
                // them after the destination so the callbacks can be told apart.
                OtdDll.PtrCallback callback = delegate(IntPtr destination, IntPtr ptr)
                    {
                        byte[] data = new byte[3];
                        Marshal.Copy(ptr, data, 0, data.Length);
                        reports.Add(destination + ":" + BitConverter.ToString(data));
                    };
                Action reportEveryKind = delegate
                    {
                        reports.Clear();
                        // Kind k is sent with data whose first byte is k. The expected lists show
                        // that kinds 0 to 3 reach the diagnosis, raw touch, touch and virtual key
                        // callbacks, at destinations 10 to 13. Each report must return 0.
                        for (byte kind = 0; kind < 4; kind++)
                            Assert.Equal(0u, StandIn.OtdStandInReport(device.Path, kind, new byte[] { kind, 0xA5, 0x5A }, 3));
                    };

                IntPtr cm = OtdDll.CreateCallbackManager(device.Handle);
                OtdDll.RegisterDiagnosisCallback(cm, callback, (IntPtr)10);
                OtdDll.RegisterRawtouchCallback(cm, callback, (IntPtr)11);
                OtdDll.RegisterTouchCallback(cm, callback, (IntPtr)12);
                OtdDll.RegisterVirtualKeyCallback(cm, callback, (IntPtr)13);
                reportEveryKind();
                Assert.Equal(new[] { "10:00-A5-5A", "11:01-A5-5A", "12:02-A5-5A", "13:03-A5-5A" }, reports);

                // Removing the touch callback drops only the kind 2 report.
                OtdDll.UnregisterTouchCallback(cm);
                reportEveryKind();
                Assert.Equal(new[] { "10:00-A5-5A", "11:01-A5-5A", "13:03-A5-5A" }, reports);

                OtdDll.UnregisterAllCallback(cm);
                reportEveryKind();
                Assert.Empty(reports);

                // Once the manager is deleted, registering on it throws OtdException, and the
                // message names the call that failed.
                OtdDll.DeleteCallbackManager(cm);
                OtdException e = Assert.Throws<OtdException>(() => OtdDll.RegisterDiagnosisCallback(cm, callback, IntPtr.Zero));
                Assert.Equal("RegisterDiagnosisCallback failed.", e.Message);
                GC.KeepAlive(callback);
            }
        }
    }
}
