/*
 * Tests the flash areas (storage, setting and swap), image capture and processing, and the image
 * processor caches and commands. At builds the DataIndex of a sector and offset, and Read fetches
 * blocks, always from Slave1. Image calls go to Slave2 and image processor calls go to Main. Bytes
 * makes repeatable patterns of any length. Result derives a command's expected output from the
 * lengths the device reports for that command, so the tests compare against computed values rather
 * than written-out ones.
 */
using System;
using Xunit;

namespace Gardenor.Otd.Tests
{
    public class FlashAndImageTests
    {
        /// <summary>
        /// Named delegates are needed because the getters return through out parameters, which
        /// Action and Func cannot express.
        /// </summary>
        delegate void GetInfo(IntPtr handle, DeviceID devId, out SectorInfo info);
        delegate void GetBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte dataLength, out byte[] buffer);

        static DataIndex At(ushort sector, ushort offset)
        {
            return new DataIndex { SectorIndex = sector, Offset = offset };
        }

        /// <summary>
        /// Always reads from Slave1, for storage, setting and swap blocks alike.
        /// </summary>
        static byte[] Read(GetBlock get, IntPtr handle, DataIndex at, byte length)
        {
            byte[] buffer;
            get(handle, StandIn.Slave1, at, length, out buffer);
            return buffer;
        }

        // Blocks written in two sectors read back; an erased sector reads 0xFF; a block past its sector throws.
        static void FlashRoundTrip(string path, GetInfo info, GetBlock get, Action<IntPtr, DeviceID, DataIndex, byte[]> set, Action<IntPtr, DeviceID, ushort> erase)
        {
            using (StandIn device = new StandIn(path))
            {
                SectorInfo sectors;
                info(device.Handle, StandIn.Slave1, out sectors);
                // Each area has 4 sectors, numbered 0 to 3, of 256 bytes each.
                Assert.Equal(new ushort[] { 4, 256 }, new[] { sectors.SectorCount, sectors.SectorSize });

                set(device.Handle, StandIn.Slave1, At(1, 250), new byte[] { 1, 2, 3, 4, 5, 6 });
                set(device.Handle, StandIn.Slave1, At(3, 0), new byte[] { 7, 8 });
                // Six bytes at offset 250 fill offsets 250 to 255, the last bytes of sector 1, so
                // the block fits exactly.
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Read(get, device.Handle, At(1, 250), 6));

                // Erasing sector 1 turns its offsets 252 to 254 into 0xFF, while the block in
                // sector 3 is kept.
                erase(device.Handle, StandIn.Slave1, 1);
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, Read(get, device.Handle, At(1, 252), 3));
                Assert.Equal(new byte[] { 7, 8 }, Read(get, device.Handle, At(3, 0), 2));

                // Six bytes at offset 251 would end at 257, past the 256-byte sector, so the write
                // throws instead of running into the next sector. Sector 4 is past the last
                // sector, so reading it also throws.
                Assert.Throws<OtdProtocolException>(() => set(device.Handle, StandIn.Slave1, At(1, 251), new byte[6]));
                Assert.Throws<OtdProtocolException>(() => Read(get, device.Handle, At(4, 0), 1));
            }
        }

        [Fact]
        public void StorageBlocksRoundTrip()
        {
            // The OtdDll method groups convert to GetInfo, GetBlock and the Action types, so one
            // routine covers both areas.
            FlashRoundTrip("storage-1", OtdDll.GetStorageInfo, OtdDll.GetStorageBlock, OtdDll.SetStorageBlock, OtdDll.SetStorageErase);
        }

        [Fact]
        public void SettingBlocksRoundTrip()
        {
            FlashRoundTrip("setting-1", OtdDll.GetSettingsInfo, OtdDll.GetSettingBlock, OtdDll.SetSettingBlock, OtdDll.SetSettingErase);
        }

        [Fact]
        public void SwapLoadsFromAndSavesToStorage()
        {
            using (StandIn device = new StandIn("swap-1"))
            {
                OtdDll.SetStorageBlock(device.Handle, StandIn.Slave1, At(0, 16), new byte[] { 1, 2, 3 });
                // Loads storage sector 0 into swap sector 2, so the bytes at storage offset 16
                // appear at swap offset 16.
                OtdDll.SetSwapLoadFromStorage(device.Handle, StandIn.Slave1, 2, 0);
                Assert.Equal(new byte[] { 1, 2, 3 }, Read(OtdDll.GetSwapBlock, device.Handle, At(2, 16), 3));

                OtdDll.SetSwapBlock(device.Handle, StandIn.Slave1, At(2, 17), new byte[] { 9 });
                // Trace: swap sector 2 holds 1, 9, 3 after its middle byte changes. Saving it to
                // storage sector 3 copies those bytes, and storage sector 0 still holds 1, 2, 3.
                OtdDll.SetSwapSaveToStorage(device.Handle, StandIn.Slave1, 2, 3);
                Assert.Equal(new byte[] { 1, 9, 3 }, Read(OtdDll.GetStorageBlock, device.Handle, At(3, 16), 3));
                Assert.Equal(new byte[] { 1, 2, 3 }, Read(OtdDll.GetStorageBlock, device.Handle, At(0, 16), 3));

                // An erased swap sector reads 0xFF, like the other areas.
                OtdDll.SetSwapErase(device.Handle, StandIn.Slave1, 2);
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, Read(OtdDll.GetSwapBlock, device.Handle, At(2, 16), 3));
            }
        }

        [Fact]
        public void CapturedImageIsComputedFromModeAndPwmAndProcessedToItsNegative()
        {
            using (StandIn device = new StandIn("image-1"))
            {
                OtdDll.SetLightSourcePwm(device.Handle, StandIn.Slave2, new LedPwm { Value = 800 });
                OtdDll.SetCaptureImage(device.Handle, StandIn.Slave2, (CaptureImageMode)3);
                OtdDll.SetImageDeviceId(device.Handle, StandIn.Slave2, 7);
                ImageInformation info;
                OtdDll.GetImageInformation(device.Handle, StandIn.Slave2, out info);
                Assert.Equal(new ushort[] { 64, 16 }, new[] { info.Width, info.Height });

                byte[] frame = new byte[info.Width * info.Height];
                for (int i = 0; i < frame.Length; i++)
                    frame[i] = (byte)(3 * 40 + 800 / 8 + i % info.Width * 3 + i / info.Width * 5);
                Assert.Equal(frame, ReadImage(device.Handle, info));

                OtdDll.SetProcessImage(device.Handle, StandIn.Slave2);
                // Processing leaves the negative image: each pixel p becomes 255 - p.
                Assert.Equal(Array.ConvertAll(frame, p => (byte)(255 - p)), ReadImage(device.Handle, info));
            }
        }

        /// <summary>
        /// Reads one image row per block, with the block index as the row number, and copies each
        /// row to offset row * Width. The length is passed as a byte, so this reads whole rows only
        /// for widths up to 255.
        /// </summary>
        static byte[] ReadImage(IntPtr handle, ImageInformation info)
        {
            byte[] image = new byte[info.Width * info.Height];
            for (ushort block = 0; block < info.Height; block++)
            {
                byte[] buffer;
                OtdDll.GetImageBlock(handle, StandIn.Slave2, block, (byte)info.Width, out buffer);
                buffer.CopyTo(image, block * info.Width);
            }
            return image;
        }

        [Fact]
        public void ImageProcessorSettingAndContextAreSavedAndLoadedThroughTheirCaches()
        {
            using (StandIn device = new StandIn("ip-area-1"))
            {
                PacketInformation setting, context;
                OtdDll.GetImageProcessorSettingInformation(device.Handle, StandIn.Main, out setting);
                OtdDll.GetImageProcessorContextInformation(device.Handle, StandIn.Main, out context);
                // Both areas are 4 blocks of 60 bytes.
                Assert.Equal(new ushort[] { 4, 60, 4, 60 }, new[] { setting.BlockCount, setting.BlockSize, context.BlockCount, context.BlockSize });

                byte[] saved = Bytes(60, 1), other = Bytes(60, 2);
                // Trace: saved goes into setting-cache block 3 and context-cache block 1, and both
                // caches are saved. Both are then overwritten with other. Loading must bring saved
                // back, which shows a load replaces the cache with what was saved.
                OtdDll.SetCacheOfImageProcessorSetting(device.Handle, StandIn.Main, 3, saved);
                OtdDll.SetCacheOfImageProcessorContext(device.Handle, StandIn.Main, 1, saved);
                OtdDll.SetCacheSaveToImageProcessorSetting(device.Handle, StandIn.Main);
                OtdDll.SetCacheSaveToImageProcessorContext(device.Handle, StandIn.Main);
                OtdDll.SetCacheOfImageProcessorSetting(device.Handle, StandIn.Main, 3, other);
                OtdDll.SetCacheOfImageProcessorContext(device.Handle, StandIn.Main, 1, other);
                OtdDll.SetCacheLoadFromImageProcessorSetting(device.Handle, StandIn.Main);
                OtdDll.SetCacheLoadFromImageProcessorContext(device.Handle, StandIn.Main);

                byte[] data;
                OtdDll.GetCacheOfImageProcessorSetting(device.Handle, StandIn.Main, 3, out data);
                Assert.Equal(saved, data);
                OtdDll.GetCacheOfImageProcessorContext(device.Handle, StandIn.Main, 1, out data);
                Assert.Equal(saved, data);
            }
        }

        /// <summary>
        /// Byte i is seed * 31 + i * 7, kept to a byte. For seed 1 this starts 31, 38, 45, and i =
        /// 33 gives 262, which wraps to 6.
        /// </summary>
        internal static byte[] Bytes(int length, int seed)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = (byte)(seed * 31 + i * 7);
            return bytes;
        }

        // The stand-in's command cmdId gives r[i] = cmdId + i + p[i % ParamLength].
        static byte[] Result(IntPtr handle, byte cmdId, byte[] param)
        {
            // Asks the device for the command's parameter and result lengths. When the result is
            // longer than the parameters, the parameters repeat through i % ParamLength.
            ImageProcessorCommandInformation info;
            OtdDll.GetImageProcessorCommandInformation(handle, StandIn.Main, cmdId, out info);
            byte[] result = new byte[info.ResultLength];
            for (int i = 0; i < result.Length; i++)
                result[i] = (byte)(cmdId + i + param[i % info.ParamLength]);
            return result;
        }

        [Fact]
        public void ImageProcessorCommandsRunThreeWays()
        {
            using (StandIn device = new StandIn("ip-command-1"))
            {
                // The 120 parameter bytes go in as two 60-byte blocks, 0 and 1. The result comes
                // back as two blocks, which are joined and compared with Result over all 120
                // bytes.
                byte[] param = Bytes(120, 3), first, second;
                OtdDll.SetImageProcessorCommandParam(device.Handle, StandIn.Main, 0, new ArraySegment<byte>(param, 0, 60).ToArray());
                OtdDll.SetImageProcessorCommandParam(device.Handle, StandIn.Main, 1, new ArraySegment<byte>(param, 60, 60).ToArray());
                OtdDll.SetExecuteImageProcessorCommand(device.Handle, StandIn.Main, 3);
                OtdDll.GetImageProcessorCommandResult(device.Handle, StandIn.Main, 0, out first);
                OtdDll.GetImageProcessorCommandResult(device.Handle, StandIn.Main, 1, out second);
                Assert.Equal(Result(device.Handle, 3, param), Concat(first, second));

                byte[] data;
                // The direct calls pass the parameters and take the result without using cache
                // blocks.
                OtdDll.SetExecuteImageProcessorCommandDirect(device.Handle, StandIn.Main, 1, Bytes(8, 4));
                OtdDll.GetExecuteImageProcessorCommandDirect(device.Handle, StandIn.Main, 1, out data);
                Assert.Equal(Result(device.Handle, 1, Bytes(8, 4)), data);

                OtdDll.SetExecuteImageProcessorCommandByCache(device.Handle, StandIn.Main, 2, Bytes(60, 5));
                OtdDll.GetExecuteImageProcessorCommandByCache(device.Handle, StandIn.Main, 2, out data);
                Assert.Equal(Result(device.Handle, 2, Bytes(60, 5)), data);

                // Command 9 is not known. Running it and asking for its information both throw
                // ExecuteImageProcessorCommandException, which carries the command id.
                ExecuteImageProcessorCommandException e = Assert.Throws<ExecuteImageProcessorCommandException>(
                    () => OtdDll.SetExecuteImageProcessorCommand(device.Handle, StandIn.Main, 9));
                Assert.Equal(9, e.CmdId);
                ImageProcessorCommandInformation info;
                Assert.Throws<ExecuteImageProcessorCommandException>(
                    () => OtdDll.GetImageProcessorCommandInformation(device.Handle, StandIn.Main, 9, out info));
            }
        }

        /// <summary>
        /// Joins the two arrays, first then second.
        /// </summary>
        static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] both = new byte[first.Length + second.Length];
            first.CopyTo(both, 0);
            second.CopyTo(both, first.Length);
            return both;
        }

        [Fact]
        public void ExpiredCallsReachTheSettingCacheAndItsCommand()
        {
            using (StandIn device = new StandIn("expired-1"))
            {
                byte[] data;
                // The Expired calls share the image processor setting cache. What the first call
                // writes to block 1 is read back with GetCacheOfImageProcessorSetting, and the
                // second call reads block 0 as SetCacheOfImageProcessorSetting wrote it.
                OtdDll.Expired_SetAlgorithmBufferToCache(device.Handle, StandIn.Main, 1, Bytes(60, 6));
                OtdDll.GetCacheOfImageProcessorSetting(device.Handle, StandIn.Main, 1, out data);
                Assert.Equal(Bytes(60, 6), data);

                OtdDll.SetCacheOfImageProcessorSetting(device.Handle, StandIn.Main, 0, Bytes(60, 7));
                OtdDll.Expired_GetAlgorithmBufferFromCache(device.Handle, StandIn.Main, 0, 60, out data);
                Assert.Equal(Bytes(60, 7), data);

                // The four-byte array is passed by ref. It must come back equal to Result for
                // command 2, whose parameters are Bytes(60, 7), the bytes now in setting-cache
                // block 0.
                data = new byte[4];
                OtdDll.Expired_GetExeAlgorithmBufferByCache(device.Handle, StandIn.Main, 2, ref data);
                Assert.Equal(Result(device.Handle, 2, Bytes(60, 7)), data);
            }
        }
    }
}
