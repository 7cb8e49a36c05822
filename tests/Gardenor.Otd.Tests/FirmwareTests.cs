/*
 * Tests the firmware upgrade steps, reading the debug context, and setting and erasing the Ccb and
 * Fcb parameters. The upgrade steps are kept in one array of Action<IntPtr, DeviceID>. The same
 * list runs on Slave1, where no step may throw, and on Unknown, where each step must throw
 * OtdProtocolException. The debug context test writes a block through the image processor context
 * cache and reads it back block by block through unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Gardenor.Otd.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void FirmwareUpgradeStepsRunOnKnownBoardsOnly()
        {
            using (StandIn device = new StandIn("upgrade-1"))
            {
                DriverVersion version;
                OtdDll.GetDriverVersion(device.Handle, StandIn.Slave1, out version);
                // The test sets no driver version, so 2.4 is what the device reports.
                Assert.Equal(new byte[] { 2, 4 }, new[] { version.Major, version.Minor });

                Action<IntPtr, DeviceID>[] steps =
                    {
                        OtdDll.SetUpgradeBegin, OtdDll.SetEraseCrc, OtdDll.SetSetCrc,
                        OtdDll.SetCheckCrc, OtdDll.SetUpgradeEnd, OtdDll.SetDriverUpdate
                    };
                foreach (Action<IntPtr, DeviceID> step in steps)
                    step(device.Handle, StandIn.Slave1);
                // ParameterDriverUpdate takes no board; it only has to complete without throwing.
                OtdDll.ParameterDriverUpdate(device.Handle, 2);

                foreach (Action<IntPtr, DeviceID> step in steps)
                    Assert.Throws<OtdProtocolException>(() => step(device.Handle, StandIn.Unknown));
                Assert.Throws<OtdProtocolException>(() => OtdDll.GetDriverVersion(device.Handle, StandIn.Unknown, out version));
            }
        }

        [Fact]
        public void DebugContextReadsTheSavedImageProcessorContext()
        {
            using (StandIn device = new StandIn("debug-1"))
            {
                byte[] saved = FlashAndImageTests.Bytes(60, 8);
                // Only block 2 of the context cache is written before the cache is saved.
                OtdDll.SetCacheOfImageProcessorContext(device.Handle, StandIn.Slave2, 2, saved);
                OtdDll.SetCacheSaveToImageProcessorContext(device.Handle, StandIn.Slave2);

                PacketInformation info;
                OtdDll.GetDebugContextInformation(device.Handle, StandIn.Slave2, out info);
                Assert.Equal(new ushort[] { 4, 60 }, new[] { info.BlockCount, info.BlockSize });

                // One block-sized buffer is reused for every block and freed in the finally block.
                IntPtr data = Marshal.AllocHGlobal(info.BlockSize);
                try
                {
                    byte[] block = new byte[info.BlockSize];
                    for (ushort index = 0; index < info.BlockCount; index++)
                    {
                        // length goes in as the buffer size and comes back as the number of bytes
                        // written, which must be a whole block.
                        byte length = info.BlockSize;
                        OtdDll.GetDebugContextBlock(device.Handle, StandIn.Slave2, index, data, ref length);
                        Assert.Equal(info.BlockSize, length);
                        Marshal.Copy(data, block, 0, length);
                        // Block 2 holds the saved bytes; blocks that were never written read as 60
                        // zero bytes.
                        Assert.Equal(index == 2 ? saved : new byte[60], block);
                    }

                    byte past = info.BlockSize;
                    // Index BlockCount is one past the last block, so the call must throw.
                    Assert.Throws<OtdProtocolException>(() => OtdDll.GetDebugContextBlock(device.Handle, StandIn.Slave2, info.BlockCount, data, ref past));
                }
                finally { Marshal.FreeHGlobal(data); }
            }
        }

        [Fact]
        public void CcbParametersAreSetAndErased()
        {
            using (StandIn device = new StandIn("ccb-1"))
            {
                CcbParameters param;
                OtdDll.ParameterCcbSet(device.Handle, new CcbParameters { Value = 0x12345678 });
                OtdDll.ParameterCcbGet(device.Handle, out param);
                Assert.Equal(0x12345678u, param.Value);

                // After an erase, the Ccb reads back as 0.
                OtdDll.ParameterCcbErase(device.Handle);
                OtdDll.ParameterCcbGet(device.Handle, out param);
                Assert.Equal(0u, param.Value);
            }
        }

        [Fact]
        public void FcbParametersAreKeptPerBoard()
        {
            using (StandIn device = new StandIn("fcb-1"))
            {
                FcbParameters first, second;
                OtdDll.ParameterFcbSet(device.Handle, StandIn.Slave1, new FcbParameters { Value = 11 });
                OtdDll.ParameterFcbSet(device.Handle, StandIn.Slave2, new FcbParameters { Value = 22 });
                // Only Slave1 is erased, so it reads 0 while Slave2 keeps 22.
                OtdDll.ParameterFcbErase(device.Handle, StandIn.Slave1);

                OtdDll.ParameterFcbGet(device.Handle, StandIn.Slave1, out first);
                OtdDll.ParameterFcbGet(device.Handle, StandIn.Slave2, out second);
                Assert.Equal(new uint[] { 0, 22 }, new[] { first.Value, second.Value });
            }
        }
    }
}
