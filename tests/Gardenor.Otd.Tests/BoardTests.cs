/*
 * Checks the board-level calls of OtdDll against a device that each test plugs and opens through
 * StandIn, under a path no other test uses. A test writes values with the Set calls, reads them
 * back with the matching Get calls and compares them, so the device has to keep each value per
 * handle and per DeviceID. Main, Slave1 and Slave2 address boards the device knows. Unknown shows
 * how a call reports a board it does not know: GetTest returns false, and the other calls throw
 * OtdProtocolException. Disposing the StandIn unplugs the device at the end of each test.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Gardenor.Otd.Tests
{
    public class BoardTests
    {
        [Fact]
        public void LinkTestIsTrueWhenTheBoardEchoesTheBytes()
        {
            using (StandIn device = new StandIn("link-1"))
            {
                // The first call sends three bytes, including 0xFE, to Slave1 and expects true;
                // the second shows that null data sent to Main also counts as an echo.
                Assert.True(OtdDll.GetTest(device.Handle, StandIn.Slave1, new byte[] { 1, 2, 0xFE }));
                Assert.True(OtdDll.GetTest(device.Handle, StandIn.Main, null));
                // An unknown board makes GetTest return false instead of throwing, unlike the
                // other board calls in these tests.
                Assert.False(OtdDll.GetTest(device.Handle, StandIn.Unknown, new byte[] { 1 }));
                // SetTest only has to return true for a single byte sent to Main.
                Assert.True(OtdDll.SetTest(device.Handle, StandIn.Main, new byte[] { 0xA5 }));
            }
        }

        [Fact]
        public void TouchScreenModesAreKeptPerTouchScreen()
        {
            // Two devices are open together and given different values, so modes stored globally
            // instead of per handle would make the first pair read back 4 and 5.
            using (StandIn first = new StandIn("mode-1"))
            using (StandIn second = new StandIn("mode-2"))
            {
                OtdDll.SetTouchScreenDataMode(first.Handle, 2);
                OtdDll.SetTouchScreenWorkingMode(first.Handle, 3);
                OtdDll.SetTouchScreenDataMode(second.Handle, 4);
                OtdDll.SetTouchScreenWorkingMode(second.Handle, 5);

                byte dataMode, workingMode;
                OtdDll.GetTouchScreenDataMode(first.Handle, out dataMode);
                OtdDll.GetTouchScreenWorkingMode(first.Handle, out workingMode);
                // Both modes are compared in one assertion, so a failure shows the pair as it was
                // read.
                Assert.Equal(new byte[] { 2, 3 }, new[] { dataMode, workingMode });
                OtdDll.GetTouchScreenDataMode(second.Handle, out dataMode);
                OtdDll.GetTouchScreenWorkingMode(second.Handle, out workingMode);
                Assert.Equal(new byte[] { 4, 5 }, new[] { dataMode, workingMode });
            }
        }

        [Fact]
        public void BoardIdentityGivesIdsSlavesVersionAndChip()
        {
            using (StandIn device = new StandIn("identity-1"))
            {
                OtdDll.SetDeviceID(device.Handle, StandIn.Slave1, 0x21);
                OtdDll.SetDeviceID(device.Handle, StandIn.Slave2, 0x22);
                byte id;
                // Slave2 is read after both ids are written, which shows the write to Slave1 did
                // not overwrite it.
                OtdDll.GetDeviceID(device.Handle, StandIn.Slave2, out id);
                Assert.Equal(0x22, id);

                DeviceID[] slaves;
                // Asked of Main, GetAllSlaveID lists the slaves in board order with the ids just
                // set.
                OtdDll.GetAllSlaveID(device.Handle, StandIn.Main, out slaves);
                Assert.Equal(new[] { (DeviceID)0x21, (DeviceID)0x22 }, slaves);

                FirmwareVersion version;
                // The test sets no version or chip data, so 3.7, the chip id and the flash size
                // are what the device reports by itself.
                OtdDll.GetDeviceVersion(device.Handle, StandIn.Slave1, out version);
                Assert.Equal(new byte[] { 3, 7 }, new[] { version.Major, version.Minor });
                ChipInformation chip;
                OtdDll.GetChipInformation(device.Handle, StandIn.Main, out chip);
                Assert.Equal(0x0D7D0001u, chip.Id);
                // The expected flash size is 3 * 4 * 256 = 3072.
                Assert.Equal(3u * 4 * 256, chip.FlashSize);
            }
        }

        [Fact]
        public void DeviceStatusIsKeptPerBoardAndAnUnknownBoardThrows()
        {
            using (StandIn device = new StandIn("status-1"))
            {
                OtdDll.SetDeviceStatus(device.Handle, StandIn.Main, (DeviceStatus)1);
                // Main and Slave2 get different values, so a status shared between boards would
                // fail one of the two asserts below.
                OtdDll.SetDeviceStatus(device.Handle, StandIn.Slave2, (DeviceStatus)5);

                DeviceStatus main, slave;
                OtdDll.GetDeviceStatus(device.Handle, StandIn.Main, out main);
                OtdDll.GetDeviceStatus(device.Handle, StandIn.Slave2, out slave);
                Assert.Equal((DeviceStatus)1, main);
                Assert.Equal((DeviceStatus)5, slave);

                // Reading the status of an unknown board throws OtdProtocolException instead of
                // returning a default.
                Assert.Throws<OtdProtocolException>(() => OtdDll.GetDeviceStatus(device.Handle, StandIn.Unknown, out main));
            }
        }

        [Fact]
        public void CharacteristicsAreTheTouchScreensAndTheBoards()
        {
            using (StandIn device = new StandIn("characteristic-1"))
            {
                // 0x31 is 49 in decimal, and the DeviceID characteristic is expected to hold it as
                // the decimal string "49".
                OtdDll.SetDeviceID(device.Handle, StandIn.Slave1, 0x31);
                byte count;
                OtdDll.GetCharacteristicCount(device.Handle, StandIn.Slave1, out count);

                Dictionary<string, string> characteristics = new Dictionary<string, string>();
                // Keys and values are read by the same index, from 0 to count - 1. Dictionary.Add
                // throws on a repeated key, so two characteristics with one name fail the test.
                for (byte index = 0; index < count; index++)
                {
                    string key, value;
                    OtdDll.GetIndexedCharacteristicKey(device.Handle, StandIn.Slave1, index, out key);
                    OtdDll.GetIndexedCharacteristicValue(device.Handle, StandIn.Slave1, index, out value);
                    characteristics.Add(key, value);
                }

                // The serial number is "SN-" plus the path, which is how StandIn plugs the device.
                Assert.Equal("SN-characteristic-1", characteristics["SerialNumber"]);
                Assert.Equal("49", characteristics["DeviceID"]);
                string past;
                // Index count is one past the last characteristic, so the call must throw.
                Assert.Throws<OtdProtocolException>(() => OtdDll.GetIndexedCharacteristicKey(device.Handle, StandIn.Slave1, count, out past));
            }
        }

        [Fact]
        public void IndicatorsTakeTheirValues()
        {
            using (StandIn device = new StandIn("indicator-1"))
            {
                OtdDll.SetDeviceLight(device.Handle, StandIn.Slave1, 0x0F);
                byte light;
                OtdDll.GetDeviceLight(device.Handle, StandIn.Slave1, out light);
                Assert.Equal(0x0F, light);

                // Color, beep and pen status are not read back here; these calls pass as long as
                // they do not throw.
                OtdDll.SetColor(device.Handle, StandIn.Main, new ColorRgb { R = 1, G = 2, B = 3 });
                OtdDll.SetBeep(device.Handle, StandIn.Main, 500, 120);
                OtdDll.SetPenStatus(device.Handle, StandIn.Main, (PenStatus)2);
            }
        }

        [Fact]
        public void LightSourcePwmIsLiveAndTheSettingIsSavedToTheCcb()
        {
            using (StandIn device = new StandIn("pwm-1"))
            {
                LedPwm pwm;
                // The live value is set and read first, so it can be checked again after the saved
                // setting is changed below.
                OtdDll.SetLightSourcePwm(device.Handle, StandIn.Slave2, new LedPwm { Value = 700 });
                OtdDll.GetLightSourcePwm(device.Handle, StandIn.Slave2, out pwm);
                Assert.Equal(700, pwm.Value);

                // Trace: the setting is 300 when it is saved to the Ccb, it is then changed to 400
                // in the cache, and loading from the Ccb brings back 300.
                OtdDll.SetSettingLightSourcePwm(device.Handle, StandIn.Slave2, new LedPwm { Value = 300 });
                OtdDll.SetCacheSaveToCcbSetting(device.Handle, StandIn.Slave2);
                OtdDll.SetSettingLightSourcePwm(device.Handle, StandIn.Slave2, new LedPwm { Value = 400 });
                OtdDll.GetSettingLightSourcePwm(device.Handle, StandIn.Slave2, out pwm);
                Assert.Equal(400, pwm.Value);
                OtdDll.SetCacheLoadFromCcbSetting(device.Handle, StandIn.Slave2);
                OtdDll.GetSettingLightSourcePwm(device.Handle, StandIn.Slave2, out pwm);
                Assert.Equal(300, pwm.Value);
                // The live value is still 700 after the setting was saved, changed and loaded, so
                // the setting and the live value are kept apart.
                OtdDll.GetLightSourcePwm(device.Handle, StandIn.Slave2, out pwm);
                Assert.Equal(700, pwm.Value);
            }
        }

        [Fact]
        public void FlashProtectionAndResetSucceed()
        {
            using (StandIn device = new StandIn("protect-1"))
            {
                // Both calls pass if they do not throw; nothing is read back.
                OtdDll.SetProtectFlash(device.Handle, StandIn.Slave1);
                OtdDll.SetResetDevice(device.Handle, StandIn.Slave1);
            }
        }
    }
}
