/*
 * Holds a device path and serial number, which can only be set through Create.
 */
namespace Gardenor.Otd
{
    public class DeviceDescription
    {
        public string Path { get; private set; }

        public string SerialNumber { get; private set; }

        public static DeviceDescription Create(string path, string sn)
        {
            return new DeviceDescription { Path = path, SerialNumber = sn };
        }
    }
}
