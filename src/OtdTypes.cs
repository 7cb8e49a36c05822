/*
 * Declares byte-sized enums and sequential-layout structs, whose field order and field types set
 * the layout used when they are marshalled to native code. The enums declare no named members, so
 * values are handled as raw bytes cast to the enum type.
 */
using System.Runtime.InteropServices;

namespace Gardenor.Otd
{
    public enum DeviceID : byte
    {
    }

    public enum CaptureImageMode : byte
    {
    }

    public enum PenStatus : byte
    {
    }

    public enum DeviceStatus : byte
    {
    }

    /// <summary>
    /// With sequential layout, reordering or retyping a field changes the native layout, and values
    /// would then be read from the wrong offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorRgb
    {
        public byte R;
        public byte G;
        public byte B;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LedPwm
    {
        public ushort Value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FirmwareVersion
    {
        public byte Major;
        public byte Minor;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DriverVersion
    {
        public byte Major;
        public byte Minor;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ChipInformation
    {
        /// <summary>
        /// Empty is the default value, with both fields set to zero.
        /// </summary>
        public static readonly ChipInformation Empty = new ChipInformation();

        public uint Id;
        public uint FlashSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BeepParameter
    {
        public ushort Period;
        public ushort Length;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SectorInfo
    {
        public ushort SectorCount;
        public ushort SectorSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DataIndex
    {
        public ushort SectorIndex;
        public ushort Offset;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ImageInformation
    {
        public ushort Width;
        public ushort Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ImageProcessorCommandInformation
    {
        public ushort ParamLength;
        public ushort ResultLength;
    }

    /// <summary>
    /// A ushort followed by a byte gets trailing padding under the default packing, so the
    /// marshalled size is 4 bytes and not 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PacketInformation
    {
        public ushort BlockCount;
        public byte BlockSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CcbParameters
    {
        public uint Value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FcbParameters
    {
        public uint Value;
    }
}
