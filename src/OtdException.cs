/*
 * Defines exception types that callers can catch at three levels of detail.
 */
using System;

namespace Gardenor.Otd
{
    public class OtdException : Exception
    {
        public OtdException(string message)
            : base(message)
        {
        }
    }

    public class OtdProtocolException : OtdException
    {
        public OtdProtocolException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Holds the device and command bytes of a failed image-processor command, so handlers can tell
    /// which call failed.
    /// </summary>
    public class ExecuteImageProcessorCommandException : OtdProtocolException
    {
        public ExecuteImageProcessorCommandException(byte devId, byte cmdId, string message)
            : base(message)
        {
            DevId = devId;
            CmdId = cmdId;
        }

        public byte DevId { get; private set; }

        public byte CmdId { get; private set; }
    }
}
