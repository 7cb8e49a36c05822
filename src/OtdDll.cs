/*
 * Wraps the functions of a native library loaded under the name "Otd": enumerating touch screens,
 * opening and closing them, reading a serial number, registering callbacks, and sending device
 * commands for lights, storage, settings, swap sectors, images, image-processor commands, firmware
 * upgrade and parameter blocks. Each public wrapper copies managed arguments into unmanaged memory
 * where needed and calls one delegate field of the nested OtdDllLoader. It frees that memory in a
 * finally or using block and, in most wrappers, turns a nonzero native status into an exception;
 * GetTest and SetTest return false instead. The delegate fields get their values when
 * OtdDllLoader's static constructor runs, and the first access to any of them triggers it.
 * Callback work follows its own order: CreateCallbackManager yields a context, the Register and
 * Unregister wrappers act on that context, and DeleteCallbackManager releases it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardenor.Common.Helpers;

namespace Gardenor.Otd
{
    /// <summary>
    /// Every member is static. OtdDllLoader is nested without an access modifier, which makes it
    /// private, so its delegate fields can be reached only through the wrappers in this class.
    /// </summary>
    static class OtdDll
    {
        /// <summary>
        /// Shape of the per-device callback built inside EnumDevices; it is private because only
        /// that method creates one. path and sn arrive as pointers to native strings, and the
        /// callback body converts them before the native call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void DeviceCallback(IntPtr destination, IntPtr path, IntPtr sn);

        /// <summary>
        /// Shape of the arrival and removal callback handed to RegisterDeviceNotification. The
        /// action byte can be compared with the TouchScreenNotifactionAction constants, and path is
        /// a raw pointer that the handler has to convert itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OtdTouchScreenNotificationCallback(IntPtr destination, Byte action, IntPtr path);

        /// <summary>
        /// Byte values to compare with the action argument of OtdTouchScreenNotificationCallback;
        /// an action byte other than 0 or 1 matches neither constant.
        /// </summary>
        public static class TouchScreenNotifactionAction
        {
            public const byte Arrival = 0;
            public const byte RemoveComplete = 1;
        }


        /// <summary>
        /// Shape shared by the diagnosis, raw-touch, touch and virtual-key callbacks. The Register
        /// wrappers pass a destination pointer alongside the delegate, and ptr carries native data
        /// whose layout is not described here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PtrCallback(IntPtr destination, IntPtr ptr);

        /// <summary>
        /// Lists attached touch screens. A local delegate appends one DeviceDescription per native
        /// callback to a list captured by the closure, and the list becomes an array once
        /// OtdEnumTouchScreens returns. With no screens reported, the result is an empty array, not
        /// null.
        /// </summary>
        public static DeviceDescription[] EnumDevices()
        {
            // Captured by the callback below. ToArray takes a snapshot, so only entries added
            // before OtdEnumTouchScreens returns reach the result.
            List<DeviceDescription> dev = new List<DeviceDescription>();

            // The destination argument is ignored; the list is reached through the closure, so
            // IntPtr.Zero is enough as the destination passed below.
            DeviceCallback callback = delegate(IntPtr destination, IntPtr path, IntPtr sn)
                {
                    // path is decoded with PtrToStringAuto, which uses the platform default
                    // character set (UTF-16 on Windows), while sn is always read as UTF-16. Both
                    // read up to the first null character, so each decoding has to match what the
                    // library writes.
                    dev.Add(DeviceDescription.Create(Marshal.PtrToStringAuto(path), Marshal.PtrToStringUni(sn)));
                };

            // GetFunctionPointerForDelegate produces a native thunk but does not by itself keep
            // the delegate reachable.
            OtdDllLoader.OtdEnumTouchScreens(Marshal.GetFunctionPointerForDelegate(callback), IntPtr.Zero);
            // Keeps the callback delegate alive until the native enumeration has returned. Without
            // it, the collector could reclaim the delegate while native code is still calling
            // through the thunk.
            GC.KeepAlive(callback);

            return dev.ToArray();
        }

        /// <summary>
        /// Opens the device at device.Path and returns its native handle through handle. The path
        /// is copied into an unmanaged string for the call and freed afterwards, whether the open
        /// succeeds or throws. On a nonzero status an OtdException is raised, and handle holds
        /// whatever the native side wrote.
        /// </summary>
        public static void OpenDevice(DeviceDescription device, out IntPtr handle)
        {
            IntPtr pPath = IntPtr.Zero;
            try
            {
                // StringToHGlobalAuto uses the same platform character set as the PtrToStringAuto
                // decoding in EnumDevices, so a path read there is encoded the same way here.
                pPath = Marshal.StringToHGlobalAuto(device.Path);
                // The native status is a uint; zero means success and any other value throws.
                if (OtdDllLoader.OtdOpenTouchScreen(pPath, out handle) != 0)
                    throw new OtdException("Open device failed.");
            }
            finally { if (pPath != IntPtr.Zero) Marshal.FreeHGlobal(pPath); }
        }

        /// <summary>
        /// Passes the handle to OtdCloseTouchScreen and throws OtdException on a nonzero status;
        /// this wrapper does no other cleanup.
        /// </summary>
        public static void CloseDevice(IntPtr handle)
        {
            if (OtdDllLoader.OtdCloseTouchScreen(handle) != 0)
                throw new OtdException("Close device failed.");
        }

        /// <summary>
        /// Reads the serial number in two native calls. The first passes a null buffer and zero
        /// size only to learn the required size, and the second fills a buffer of that size. The
        /// string is decoded as UTF-16 up to its first null character.
        /// </summary>
        public static string GetSerialNumber(IntPtr handle)
        {
            uint requiredSize;
            // The status of this sizing call is not checked; only requiredSize is used from it.
            OtdDllLoader.OtdGetTouchScreenSerialNumber(handle, IntPtr.Zero, 0, out requiredSize);
            IntPtr pSN = IntPtr.Zero;
            try
            {
                // requiredSize is taken as a byte count because AllocHGlobal allocates bytes. For
                // example, a value of 22 gives room for ten UTF-16 characters plus a two-byte
                // terminator.
                pSN = Marshal.AllocHGlobal((int)requiredSize);
                // requiredSize is passed both as the capacity and as the out parameter, so after
                // this call it holds the size the native side reports, which is not read further.
                if (OtdDllLoader.OtdGetTouchScreenSerialNumber(handle, pSN, requiredSize, out requiredSize) != 0)
                    throw new OtdException("Get SN failed.");
                // The buffer is freed in the finally after this string has been built, so the
                // returned string does not depend on unmanaged memory.
                return Marshal.PtrToStringUni(pSN);
            }
            finally { if (pSN != IntPtr.Zero) Marshal.FreeHGlobal(pSN); }
        }

        /// <summary>
        /// Creates a native callback manager for device and returns the context pointer. That
        /// pointer is what the Register, Unregister, UnregisterAllCallback and
        /// DeleteCallbackManager wrappers take as pContext.
        /// </summary>
        public static IntPtr CreateCallbackManager(IntPtr device)
        {
            IntPtr cm;
            if (OtdDllLoader.OtdCreateCallbackManager(out cm, device) != 0)
                throw new OtdException("CreateCallbackManager failed.");

            return cm;
        }

        /// <summary>
        /// Releases a context from CreateCallbackManager; a nonzero status throws OtdException.
        /// </summary>
        public static void DeleteCallbackManager(IntPtr pContext)
        {
            if (OtdDllLoader.OtdDeleteCallbackManager(pContext) != 0)
                throw new OtdException("DeleteCallbackManager failed.");
        }

        /// <summary>
        /// Registers callback for diagnosis data on the context. Only a function pointer crosses to
        /// native code, and GetFunctionPointerForDelegate does not keep the delegate alive. The
        /// caller therefore has to hold a reference to callback until UnregisterDiagnosisCallback
        /// or UnregisterAllCallback has run.
        /// </summary>
        public static void RegisterDiagnosisCallback(IntPtr pContext, PtrCallback callback, IntPtr destination)
        {
            if (OtdDllLoader.OtdRegisterDiagnosisCallback(pContext, Marshal.GetFunctionPointerForDelegate(callback), destination) != 0)
                throw new OtdException("RegisterDiagnosisCallback failed.");
        }

        /// <summary>
        /// Removes the diagnosis registration on the context; a nonzero status throws OtdException.
        /// </summary>
        public static void UnregisterDiagnosisCallback(IntPtr pContext)
        {
            if (OtdDllLoader.OtdUnregisterDiagnosisCallback(pContext) != 0)
                throw new OtdException("UnregisterDiagnosisCallback failed.");
        }

        /// <summary>
        /// Same pattern as RegisterDiagnosisCallback, for raw touch data: the caller keeps callback
        /// referenced for as long as it stays registered.
        /// </summary>
        public static void RegisterRawtouchCallback(IntPtr pContext, PtrCallback callback, IntPtr destination)
        {
            if (OtdDllLoader.OtdRegisterRawtouchCallback(pContext, Marshal.GetFunctionPointerForDelegate(callback), destination) != 0)
                throw new OtdException("RegisterRawtouchCallback failed.");
        }

        /// <summary>
        /// Removes only the raw-touch registration; the other callback kinds on the same context
        /// are untouched by this call.
        /// </summary>
        public static void UnregisterRawtouchCallback(IntPtr pContext)
        {
            if (OtdDllLoader.OtdUnregisterRawtouchCallback(pContext) != 0)
                throw new OtdException("UnregisterRawtouchCallback failed.");
        }

        /// <summary>
        /// Same pattern again, for touch data; the delegate must stay referenced by the caller
        /// while registered.
        /// </summary>
        public static void RegisterTouchCallback(IntPtr pContext, PtrCallback callback, IntPtr destination)
        {
            if (OtdDllLoader.OtdRegisterTouchCallback(pContext, Marshal.GetFunctionPointerForDelegate(callback), destination) != 0)
                throw new OtdException("RegisterTouchCallback failed.");

        }

        /// <summary>
        /// Removes only the touch registration on the context.
        /// </summary>
        public static void UnregisterTouchCallback(IntPtr pContext)
        {
            if (OtdDllLoader.OtdUnregisterTouchCallback(pContext) != 0)
                throw new OtdException("UnregisterTouchCallback failed.");
        }

        /// <summary>
        /// Same pattern, for virtual-key data; the caller keeps callback reachable until it is
        /// unregistered.
        /// </summary>
        public static void RegisterVirtualKeyCallback(IntPtr pContext, PtrCallback callback, IntPtr destination)
        {
            if (OtdDllLoader.OtdRegisterVirtualKeyCallback(pContext, Marshal.GetFunctionPointerForDelegate(callback), destination) != 0)
                throw new OtdException("RegisterVirtualKeyCallback failed.");
        }

        /// <summary>
        /// Removes only the virtual-key registration on the context.
        /// </summary>
        public static void UnregisterVirtualKeyCallback(IntPtr pContext)
        {
            if (OtdDllLoader.OtdUnregisterVirtualKeyCallback(pContext) != 0)
                throw new OtdException("UnregisterVirtualKeyCallback failed.");
        }

        /// <summary>
        /// Clears registrations on the context in one native call, instead of calling the four
        /// individual Unregister wrappers.
        /// </summary>
        public static void UnregisterAllCallback(IntPtr pContext)
        {
            if (OtdDllLoader.OtdUnregisterAllCallback(pContext) != 0)
                throw new OtdException("UnregisterAllCallback failed.");
        }

        /// <summary>
        /// Sends data to the device and checks that what comes back is identical. The payload is
        /// clipped to 255 bytes because the native length parameter is a byte, and a 255-byte reply
        /// buffer is supplied. The result is true only when the call succeeds and the reply has the
        /// same length and the same bytes. Failures return false instead of throwing.
        /// </summary>
        public static bool GetTest(IntPtr handle, DeviceID devId, byte[] data)
        {
            // Both pointers start at IntPtr.Zero so the finally block can tell which buffers were
            // actually allocated.
            IntPtr pDataIn = IntPtr.Zero;
            IntPtr pDataOut = IntPtr.Zero;

            try
            {
                // Stays 0 when data is null; IntPtr.Zero is then sent as the input buffer with
                // length 0.
                byte datalen = 0;
                if (data != null)
                {
                    // Clipping example: a 300-byte array is sent as its first 255 bytes, and only
                    // those 255 are compared later.
                    if (data.Length > 255)
                        datalen = 255;
                    else
                        datalen = (byte)data.Length;

                    // Exactly datalen bytes are allocated and copied, matching the clipped length.
                    pDataIn = Marshal.AllocHGlobal(datalen);
                    Marshal.Copy(data, 0, pDataIn, datalen);
                }

                // bufferlen goes in as the capacity of the reply buffer and comes back, by ref, as
                // the number of bytes the native side reports.
                byte bufferlen = 255;
                pDataOut = Marshal.AllocHGlobal(bufferlen);
                // The native parameter names run the other way round from this method's: pDataIn
                // is passed as dataOut and pDataOut as dataIn, with bufferlen as the ref
                // dataInLength.
                if (OtdDllLoader.OtdGetTest(handle, (byte)devId, pDataIn, datalen, pDataOut, ref bufferlen) != 0)
                    return false;

                // The reply is copied into managed memory before the length comparison; revdata
                // has exactly bufferlen elements.
                byte[] revdata = new byte[bufferlen];
                Marshal.Copy(pDataOut, revdata, 0, bufferlen);

                // Example: sending {1, 2, 3} and getting 4 bytes back returns false here without
                // looking at the contents.
                if (bufferlen != datalen)
                    return false;

                // Here datalen equals bufferlen, so both arrays have at least datalen elements.
                // With null data, datalen is 0, the loop does not run and the method returns true.
                for (int i = 0; i < datalen; i++)
                {
                    if (data[i] != revdata[i])
                        return false;
                }

                return true;
            }
            finally
            {
                // Freed here on every exit path, including the early false returns above.
                if (pDataIn != IntPtr.Zero)
                    Marshal.FreeHGlobal(pDataIn);

                if (pDataOut != IntPtr.Zero)
                    Marshal.FreeHGlobal(pDataOut);
            }
        }

        /// <summary>
        /// Sends data to the device without expecting a reply. Clipping to 255 bytes and null
        /// handling follow GetTest, and a nonzero status returns false rather than throwing.
        /// </summary>
        public static bool SetTest(IntPtr handle, DeviceID devId, byte[] data)
        {
            IntPtr pDataIn = IntPtr.Zero;
            
            try
            {

                byte datalen = 0;
                if (data != null)
                {
                    if (data.Length > 255)
                        datalen = 255;
                    else
                        datalen = (byte)data.Length;

                    // Only the clipped length is allocated and copied, so arrays longer than 255
                    // bytes lose their tail.
                    pDataIn = Marshal.AllocHGlobal(datalen);
                    Marshal.Copy(data, 0, pDataIn, datalen);
                }

                // With null data this passes IntPtr.Zero and length 0.
                if (OtdDllLoader.OtdSetTest(handle, (byte)devId, pDataIn, datalen) != 0)
                    return false;

                return true;
            }
            finally
            {
                if (pDataIn != IntPtr.Zero)
                    Marshal.FreeHGlobal(pDataIn);
            }
        }

        /// <summary>
        /// Device command wrappers such as this one throw OtdProtocolException on a nonzero byte
        /// status. The open, close, callback, notification and Parameter wrappers throw
        /// OtdException instead. ColorRgb is passed by value.
        /// </summary>
        public static void SetColor(IntPtr handle, DeviceID devId, ColorRgb value)
        {
            if (OtdDllLoader.OtdSetColor(handle, (byte)devId, value) != 0)
                throw new OtdProtocolException("OtdSetColor Error.");
        }

        /// <summary>
        /// Counterpart of SetCacheSaveToCcbSetting; both pass just the handle and the device id
        /// narrowed to a byte.
        /// </summary>
        public static void SetCacheLoadFromCcbSetting(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCacheLoadFromCcbSetting(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCacheLoadFromCcbSetting Error.");
        }

        /// <summary>
        /// Passes only the handle and device byte; there is no data argument.
        /// </summary>
        public static void SetCacheSaveToCcbSetting(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCacheSaveToCcbSetting(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCacheSaveToCcbSetting Error.");
        }

        /// <summary>
        /// Reads the Setting variant of the light-source PWM into pwm through the out parameter.
        /// This entry point is distinct from the one behind GetLightSourcePwm.
        /// </summary>
        public static void GetSettingLightSourcePwm(IntPtr handle, DeviceID devId, out LedPwm pwm)
        {
            if (OtdDllLoader.OtdGetSettingLightSourcePwm(handle, (byte)devId, out pwm) != 0)
                throw new OtdProtocolException("OtdGetSettingLightSourcePwm Error.");
        }

        /// <summary>
        /// Writes pwm through the Setting entry point; LedPwm is passed by value.
        /// </summary>
        public static void SetSettingLightSourcePwm(IntPtr handle, DeviceID devId, LedPwm pwm)
        {
            if (OtdDllLoader.OtdSetSettingLightSourcePwm(handle, (byte)devId, pwm) != 0)
                throw new OtdProtocolException("OtdSetSettingLightSourcePwm Error.");
        }

        /// <summary>
        /// Reads the PWM through the OtdGetLightSourcePwm entry point, a separate native function
        /// from OtdGetSettingLightSourcePwm.
        /// </summary>
        public static void GetLightSourcePwm(IntPtr handle, DeviceID devId, out LedPwm pwm)
        {
            if (OtdDllLoader.OtdGetLightSourcePwm(handle, (byte)devId, out pwm) != 0)
                throw new OtdProtocolException("OtdGetLightSourcePwm Error.");
        }

        /// <summary>
        /// Writes pwm through OtdSetLightSourcePwm, not through the Setting entry point.
        /// </summary>
        public static void SetLightSourcePwm(IntPtr handle, DeviceID devId, LedPwm pwm)
        {
            if (OtdDllLoader.OtdSetLightSourcePwm(handle, (byte)devId, pwm) != 0)
                throw new OtdProtocolException("OtdSetLightSourcePwm Error.");
        }

        /// <summary>
        /// PenStatus is passed by value as the third native argument.
        /// </summary>
        public static void SetPenStatus(IntPtr handle, DeviceID devId, PenStatus penStatus)
        {
            if (OtdDllLoader.OtdSetPenStatus(handle, (byte)devId, penStatus) != 0)
                throw new OtdProtocolException("OtdSetPenStatus Error.");
        }

        /// <summary>
        /// Reads a single count byte for the device addressed by devId.
        /// </summary>
        public static void GetCharacteristicCount(IntPtr handle, DeviceID devId, out byte count)
        {
            if (OtdDllLoader.OtdGetCharacteristicCount(handle, (byte)devId, out count) != 0)
                throw new OtdProtocolException("OtdGetCharacteristicCount Error.");
        }

        /// <summary>
        /// Reads one characteristic key as an ANSI string. A 128-byte (0x80) buffer is allocated,
        /// its size goes in through len, and the native side rewrites len with the number of bytes
        /// produced. The string is built from exactly that many bytes, so no null terminator is
        /// needed; for example, len coming back as 5 yields a five-character key.
        /// </summary>
        public static void GetIndexedCharacteristicKey(IntPtr handle, DeviceID devId, byte index, out string key)
        {
            byte len = 0x80;
            IntPtr data = Marshal.AllocHGlobal(len);
            try
            {
                // On failure the exception is thrown inside try, so the finally still frees the
                // buffer. key stays unassigned, which C# allows because the method exits by
                // exception.
                if (OtdDllLoader.OtdGetIndexedCharacteristicKey(handle, (byte)devId, index, data, ref len) != 0)
                    throw new OtdProtocolException("OtdGetIndexedCharacteristicKey Error.");

                // PtrToStringAnsi with an explicit length copies len bytes, including any embedded
                // nulls.
                key = Marshal.PtrToStringAnsi(data, len);
            }
            finally { Marshal.FreeHGlobal(data); }
        }

        /// <summary>
        /// Same buffer handling as GetIndexedCharacteristicKey: 128 bytes go in, and the returned
        /// len decides how many bytes become the value string.
        /// </summary>
        public static void GetIndexedCharacteristicValue(IntPtr handle, DeviceID devId, byte index, out string value)
        {
            byte len = 0x80;
            IntPtr data = Marshal.AllocHGlobal(len);
            try
            {
                if (OtdDllLoader.OtdGetIndexedCharacteristicValue(handle, (byte)devId, index, data, ref len) != 0)
                    throw new OtdProtocolException("OtdGetIndexedCharacteristicValue Error.");

                // Built from the first len bytes of the buffer; the finally then frees the
                // 128-byte block.
                value = Marshal.PtrToStringAnsi(data, len);
            }
            finally { Marshal.FreeHGlobal(data); }
        }

        /// <summary>
        /// Reads an id byte from the device addressed by devId. The id comes back as a plain byte,
        /// not a DeviceID.
        /// </summary>
        public static void GetDeviceID(IntPtr handle, DeviceID devId, out byte id)
        {
            if (OtdDllLoader.OtdGetDeviceID(handle, (byte)devId, out id) != 0)
                throw new OtdProtocolException("OtdGetDeviceID Error.");
        }

        /// <summary>
        /// Writes a new id byte to the device addressed by devId.
        /// </summary>
        public static void SetDeviceID(IntPtr handle, DeviceID devId, byte id)
        {
            if (OtdDllLoader.OtdSetDeviceID(handle, (byte)devId, id) != 0)
                throw new OtdProtocolException("OtdSetDeviceID Error.");
        }

        /// <summary>
        /// FirmwareVersion is filled by the native call through the out parameter.
        /// </summary>
        public static void GetDeviceVersion(IntPtr handle, DeviceID devId, out FirmwareVersion version)
        {
            if (OtdDllLoader.OtdGetDeviceVersion(handle, (byte)devId, out version) != 0)
                throw new OtdProtocolException("OtdGetDeviceVersion Error.");
        }

        /// <summary>
        /// The data-mode and working-mode wrappers address the whole touch screen by handle and
        /// take no DeviceID. Their native entry points return uint rather than byte, but the zero
        /// test is the same.
        /// </summary>
        public static void GetTouchScreenDataMode(IntPtr handle, out byte touchScreenDataMode)
        {
            if (OtdDllLoader.OtdGetTouchScreenDataMode(handle, out touchScreenDataMode) != 0)
                throw new OtdProtocolException("OtdGetTouchScreenDataMode Error");
        }

        /// <summary>
        /// Passes the mode as a raw byte; its values are not checked here.
        /// </summary>
        public static void SetTouchScreenDataMode(IntPtr handle, byte touchScreenDataMode)
        {
            if (OtdDllLoader.OtdSetTouchScreenDataMode(handle, touchScreenDataMode) != 0)
                throw new OtdProtocolException("OtdSetTouchScreenDataMode Error");
        }

        /// <summary>
        /// Reads the working mode as a raw byte.
        /// </summary>
        public static void GetTouchScreenWorkingMode(IntPtr handle, out byte touchScreenWorkingMode)
        {
            if (OtdDllLoader.OtdGetTouchScreenWorkingMode(handle, out touchScreenWorkingMode) != 0)
                throw new OtdProtocolException("OtdGetTouchScreenWorkingMode Error");
        }

        /// <summary>
        /// Writes the working mode as a raw byte.
        /// </summary>
        public static void SetTouchScreenWorkingMode(IntPtr handle, byte touchScreenWorkingMode)
        {
            if (OtdDllLoader.OtdSetTouchScreenWorkingMode(handle, touchScreenWorkingMode) != 0)
                throw new OtdProtocolException("OtdSetTouchScreenWorkingMode Error");
        }

        /// <summary>
        /// DeviceStatus is filled through the out parameter.
        /// </summary>
        public static void GetDeviceStatus(IntPtr handle, DeviceID devId, out DeviceStatus status)
        {
            if (OtdDllLoader.OtdGetDeviceStatus(handle, (byte)devId, out status) != 0)
                throw new OtdProtocolException("OtdGetDeviceStatus Error.");
        }

        /// <summary>
        /// DeviceStatus is passed by value to the native call.
        /// </summary>
        public static void SetDeviceStatus(IntPtr handle, DeviceID devId, DeviceStatus status)
        {
            if (OtdDllLoader.OtdSetDeviceStatus(handle, (byte)devId, status) != 0)
                throw new OtdProtocolException("OtdSetDeviceStatus Error.");
        }

        /// <summary>
        /// ci is assigned only after a successful call. On failure, the exception leaves the
        /// caller's variable unassigned.
        /// </summary>
        public static void GetChipInformation(IntPtr handle, DeviceID devId, out ChipInformation ci)
        {
            ChipInformation pCi = ChipInformation.Empty;
            if (OtdDllLoader.OtdGetChipInformation(handle, (byte)devId, out pCi) != 0)
                throw new OtdProtocolException("OtdGetChipInformation Error.");

            ci = pCi;
        }

        /// <summary>
        /// light is a single byte in both the get and set wrappers.
        /// </summary>
        public static void GetDeviceLight(IntPtr handle, DeviceID devId, out byte light)
        {
            if (OtdDllLoader.OtdGetDeviceLight(handle, (byte)devId, out light) != 0)
                throw new OtdProtocolException("OtdGetDeviceLight Error.");
        }

        /// <summary>
        /// Writes the light byte to the device addressed by devId.
        /// </summary>
        public static void SetDeviceLight(IntPtr handle, DeviceID devId, byte light)
        {
            if (OtdDllLoader.OtdSetDeviceLight(handle, (byte)devId, light) != 0)
                throw new OtdProtocolException("OtdSetDeviceLight Error.");
        }

        /// <summary>
        /// Passes only the handle and device byte.
        /// </summary>
        public static void SetProtectFlash(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetProtectFlash(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetProtectFlash Error.");
        }

        /// <summary>
        /// Packs period and length into a BeepParameter value, which is passed by value to the
        /// native call.
        /// </summary>
        public static void SetBeep(IntPtr handle, DeviceID devId, ushort period, ushort length)
        {
            BeepParameter beepParameter = new BeepParameter { Period = period, Length = length };
            if (OtdDllLoader.OtdSetBeep(handle, (byte)devId, beepParameter) != 0)
                throw new OtdProtocolException("OtdSetBeep Error.");
        }

        /// <summary>
        /// Fetches the ids reported under devId, growing the buffer when the native side asks for
        /// more. The first pass offers a buffer of zero elements with buffer_count 0. If the call
        /// fails and raises buffer_count above the capacity offered, the loop runs again with that
        /// many elements. A successful call builds devIds and returns; a failure that does not
        /// raise the count ends the loop and throws OtdProtocolException.
        /// </summary>
        public static void GetAllSlaveID(IntPtr handle, DeviceID devId, out DeviceID[] devIds)
        {
            // buffer_count is both the capacity passed in and, through ref, the count reported
            // back.
            byte buffer_count = 0x00;
            byte count;
            do
            {
                // count holds the capacity of this pass, so the loop condition can compare it with
                // the count the native side reported.
                count = buffer_count;
                IntPtr pbuffer = IntPtr.Zero;
                try
                {
                    // Each element takes the size of DeviceID's underlying integer type. For
                    // example, with a one-byte underlying type and count 3, three bytes are
                    // allocated.
                    pbuffer = Marshal.AllocHGlobal(Marshal.SizeOf(Enum.GetUnderlyingType(typeof(DeviceID))) * count);
                    // continue in a do-while jumps to the while test, so the finally frees this
                    // pass's buffer before the next pass allocates a new one.
                    if (OtdDllLoader.OtdGetAllSlaveID(handle, (byte)devId, pbuffer, ref buffer_count) != 0)
                        continue;

                    // The array length comes from buffer_count as updated by the successful call.
                    devIds = new DeviceID[buffer_count];
                    // Each element is read at offset i times the element size as the underlying
                    // integer type, then cast to DeviceID.
                    for (int i = 0; i < count; i++)
                        devIds[i] = (DeviceID)Marshal.PtrToStructure(
                            (IntPtr)((long)pbuffer + Marshal.SizeOf(Enum.GetUnderlyingType(typeof(DeviceID))) * i),
                            Enum.GetUnderlyingType(typeof(DeviceID)));

                }
                finally { if (pbuffer != IntPtr.Zero) { Marshal.FreeHGlobal(pbuffer); } }

                // Reached only after a successful native call. Returning here skips the while
                // test, and the finally has already freed the buffer.
                return;

            } while (count < buffer_count);

            // Reached when a failed call leaves buffer_count no larger than the capacity just
            // offered, for example a failure on the first pass that reports 0.
            throw new OtdProtocolException("OtdGetAllSlaveID Error.");
        }

        /// <summary>
        /// Passes only the handle and device byte; this wrapper does not close or change the
        /// handle.
        /// </summary>
        public static void SetResetDevice(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetResetDevice(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetResetDevice Error.");
        }

        /// <summary>
        /// Reads a SectorInfo for the storage area through the out parameter.
        /// </summary>
        public static void GetStorageInfo(IntPtr handle, DeviceID devId, out SectorInfo info)
        {
            if (OtdDllLoader.OtdGetStorageInfo(handle, (byte)devId, out info) != 0)
                throw new OtdProtocolException("OtdGetStorageInfo Error.");
        }

        /// <summary>
        /// sectorIndex is a 16-bit index passed unchanged.
        /// </summary>
        public static void SetStorageErase(IntPtr handle, DeviceID devId, ushort sectorIndex)
        {
            if (OtdDllLoader.OtdSetStorageErase(handle, (byte)devId, sectorIndex) != 0)
                throw new OtdProtocolException("OtdSetStorageErase Error.");
        }

        /// <summary>
        /// Reads one storage block of dataLength bytes at dataIndex. PtrHelper supplies the
        /// unmanaged buffer and its length for the native call, and the using block disposes it on
        /// both the success and the exception path. The bytes are taken out through GetBuffer only
        /// after a zero status.
        /// </summary>
        public static void GetStorageBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte dataLength, out byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(dataLength))
            {
                if (OtdDllLoader.OtdGetStorageBlock(handle, (byte)devId, dataIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdGetStorageBlock Error.");

                // On a nonzero status this line is never reached, so buffer is assigned only on
                // success.
                ph.GetBuffer(out buffer);
            }
        }

        /// <summary>
        /// Writes buffer to the storage block at dataIndex. PtrHelper, built from buffer, supplies
        /// the pointer and byte length passed to the native call, and disposal at the end of the
        /// using block happens whether or not the call throws.
        /// </summary>
        public static void SetStorageBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(buffer))
            {
                if (OtdDllLoader.OtdSetStorageBlock(handle, (byte)devId, dataIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdSetStorageBlock Error.");
            }
        }

        /// <summary>
        /// Settings-area counterpart of GetStorageInfo; the public name GetSettingsInfo calls the
        /// OtdGetSettingInfo entry point.
        /// </summary>
        public static void GetSettingsInfo(IntPtr handle, DeviceID devId, out SectorInfo info)
        {
            if (OtdDllLoader.OtdGetSettingInfo(handle, (byte)devId, out info) != 0)
                throw new OtdProtocolException("OtdGetSettingInfo Error.");
        }

        /// <summary>
        /// Same as SetStorageErase, but against the setting area's entry point.
        /// </summary>
        public static void SetSettingErase(IntPtr handle, DeviceID devId, ushort sectorIndex)
        {
            if (OtdDllLoader.OtdSetSettingErase(handle, (byte)devId, sectorIndex) != 0)
                throw new OtdProtocolException("OtdSetSettingErase Error.");
        }

        /// <summary>
        /// Same PtrHelper pattern as GetStorageBlock, with the setting area's entry point.
        /// </summary>
        public static void GetSettingBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte dataLength, out byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(dataLength))
            {
                if (OtdDllLoader.OtdGetSettingBlock(handle, (byte)devId, dataIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdGetSettingBlock Error.");
                // Reached only on a zero status, so buffer stays unassigned when the call throws.
                ph.GetBuffer(out buffer);
            }
        }

        /// <summary>
        /// Same PtrHelper pattern as SetStorageBlock, with the setting area's entry point.
        /// </summary>
        public static void SetSettingBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(buffer))
            {
                if (OtdDllLoader.OtdSetSettingBlock(handle, (byte)devId, dataIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdSetSettingBlock Error.");
            }
        }

        /// <summary>
        /// sectorIndex is passed as the native swapSectorIndex argument; both indices are 16-bit
        /// and passed unchanged.
        /// </summary>
        public static void SetSwapLoadFromStorage(IntPtr handle, DeviceID devId, ushort sectorIndex, ushort objectSectorIndex)
        {
            if (OtdDllLoader.OtdSetSwapLoadFromStorage(handle, (byte)devId, sectorIndex, objectSectorIndex) != 0)
                throw new OtdProtocolException("OtdSetSwapLoadFromStorage Error.");
        }

        /// <summary>
        /// swapSectorIndex and objectSectorIndex go to the native call in the same order as in
        /// SetSwapLoadFromStorage.
        /// </summary>
        public static void SetSwapSaveToStorage(IntPtr handle, DeviceID devId, ushort swapSectorIndex, ushort objectSectorIndex)
        {
            if (OtdDllLoader.OtdSetSwapSaveToStorage(handle, (byte)devId, swapSectorIndex, objectSectorIndex) != 0)
                throw new OtdProtocolException("OtdSetSwapSaveToStorage Error.");
        }

        /// <summary>
        /// Takes a single 16-bit sector index, like the storage and setting erase wrappers.
        /// </summary>
        public static void SetSwapErase(IntPtr handle, DeviceID devId, ushort sectorIndex)
        {
            if (OtdDllLoader.OtdSetSwapErase(handle, (byte)devId, sectorIndex) != 0)
                throw new OtdProtocolException("OtdSetSwapErase Error.");
        }

        /// <summary>
        /// Same PtrHelper read pattern as GetStorageBlock, with the swap entry point.
        /// </summary>
        public static void GetSwapBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte dataLength, out byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(dataLength))
            {
                if (OtdDllLoader.OtdGetSwapBlock(handle, (byte)devId, dataIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdGetSwapBlock Error.");

                ph.GetBuffer(out buffer);
            }
        }

        /// <summary>
        /// Same PtrHelper write pattern as SetStorageBlock, with the swap entry point.
        /// </summary>
        public static void SetSwapBlock(IntPtr handle, DeviceID devId, DataIndex dataIndex, byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(buffer))
            {
                if (OtdDllLoader.OtdSetSwapBlock(handle, (byte)devId, dataIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdSetSwapBlock Error.");
            }
        }

        /// <summary>
        /// ImageInformation is filled by the native call through the out parameter.
        /// </summary>
        public static void GetImageInformation(IntPtr handle, DeviceID devId, out ImageInformation info)
        {
            if (OtdDllLoader.OtdGetImageInformation(handle, (byte)devId, out info) != 0)
                throw new OtdProtocolException("OtdGetImageInformation Error.");
        }

        /// <summary>
        /// CaptureImageMode is narrowed to a byte before the call.
        /// </summary>
        public static void SetCaptureImage(IntPtr handle, DeviceID devId, CaptureImageMode mode)
        {
            if (OtdDllLoader.OtdSetCaptureImage(handle, (byte)devId, (byte)mode) != 0)
                throw new OtdProtocolException("OtdSetCaptureImage Error.");
        }

        /// <summary>
        /// Passes only the handle and device byte.
        /// </summary>
        public static void SetProcessImage(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetProcessImage(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetProcessImage Error.");
        }

        /// <summary>
        /// Calls the ODT_SetImageDeviceId entry point; imageDeviceId is a plain byte and is not
        /// checked here.
        /// </summary>
        public static void SetImageDeviceId(IntPtr handle, DeviceID devId, byte imageDeviceId)
        {
            if (OtdDllLoader.ODT_SetImageDeviceId(handle, (byte)devId, imageDeviceId) != 0)
                throw new OtdProtocolException("ODT_SetImageDeviceId Error.");
        }

        /// <summary>
        /// Reads image block blockIndex into a PtrHelper buffer of dataLength bytes and copies it
        /// out after a zero status. blockIndex is 16-bit here, unlike the byte block index of the
        /// image-processor cache reads.
        /// </summary>
        public static void GetImageBlock(IntPtr handle, DeviceID devId, UInt16 blockIndex, Byte dataLength, out Byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(dataLength))
            {
                if (OtdDllLoader.OtdGetImageBlock(handle, (byte)devId, blockIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("OtdGetImageBlock Error.");

                ph.GetBuffer(out buffer);
            }
        }

        /// <summary>
        /// On failure throws ExecuteImageProcessorCommandException carrying the device byte and the
        /// command id. The message is formatted from devId (its enum name when the value is
        /// defined) and algCmdId.
        /// </summary>
        public static void GetImageProcessorCommandInformation(IntPtr handle, DeviceID devId, byte algCmdId, out ImageProcessorCommandInformation info)
        {
            if (OtdDllLoader.OtdGetImageProcessorCommandInformation(handle, (byte)devId, algCmdId, out info) != 0)
                throw new ExecuteImageProcessorCommandException((byte)devId, algCmdId,
                    String.Format("GetExecuteImageProcessorCommand(Device:{0},Command:{1}) failed.", devId, algCmdId));
        }

        /// <summary>
        /// Passes cmdId to OtdSetExecuteImageProcessorCommand and reports failure with the same
        /// exception type as GetImageProcessorCommandInformation.
        /// </summary>
        public static void SetExecuteImageProcessorCommand(IntPtr handle, DeviceID devId, byte cmdId)
        {
            if (OtdDllLoader.OtdSetExecuteImageProcessorCommand(handle, (byte)devId, cmdId) != 0)
                throw new ExecuteImageProcessorCommandException((byte)devId, cmdId,
                    String.Format("SetExecuteImageProcessorCommand(Device:{0},Command:{1}) failed.", devId, cmdId));
        }

        /// <summary>
        /// Capacity, in bytes, of the reply buffers in the image-processor read wrappers. It is
        /// also the starting length passed by ref, so a reply has to fit in 60 bytes.
        /// </summary>
        internal static readonly byte MAX_DATA_SIZE = 60;
        /// <summary>
        /// Reads the reply for command algCmdId through the cache-based entry point. A 60-byte
        /// buffer goes in with its length, the native side rewrites byDataLength with the bytes
        /// produced, and exactly that many are copied into data. Example: a 12-byte reply gives a
        /// 12-element array.
        /// </summary>
        public static void GetExecuteImageProcessorCommandByCache(IntPtr handle, DeviceID devId, byte algCmdId, out byte[] data)
        {
            IntPtr pData;
            byte byDataLength = MAX_DATA_SIZE;
            data = null;
            // Allocated before the try; the finally frees it on both the success and the exception
            // path.
            pData = Marshal.AllocHGlobal(MAX_DATA_SIZE);
            try
            {
                if (OtdDllLoader.OtdGetExecuteImageProcessorCommandByCache(handle, (byte)devId, algCmdId, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdGetExecuteImageProcessorCommandByCache Error.");

                // Sized from the length returned by the native call, not from MAX_DATA_SIZE.
                data = new byte[byDataLength];
                Marshal.Copy(pData, data, 0, byDataLength);
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Sends data as input for command algCmdId through the cache-based entry point. Null is
        /// treated as an empty array, and anything longer than 255 bytes is rejected because the
        /// length has to fit the byte passed by ref.
        /// </summary>
        public static void SetExecuteImageProcessorCommandByCache(IntPtr handle, DeviceID devId, byte algCmdId, byte[] data)
        {
            if (data == null)
                data = new byte[0];

            // Checked before any unmanaged allocation, so an oversized array throws without taking
            // memory.
            if (data.Length > 255)
                throw new OtdProtocolException("Array is too large.");

            IntPtr pData;
            // The narrowing keeps the exact value because longer arrays were rejected above; a
            // 200-byte array passes 200.
            byte byDataLength = (byte)data.Length;
            pData = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, pData, data.Length);
            try
            {
                // byDataLength is passed by ref to match the native signature; its value after the
                // call is not read.
                if (OtdDllLoader.OtdSetExecuteImageProcessorCommandByCache(handle, (byte)devId, algCmdId, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdSetExecuteImageProcessorCommandByCache Error.");
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// The four cache wrappers here differ only in entry point: Load or Save, combined with the
        /// image-processor Setting or Context area. None takes data, and each passes just the
        /// handle and device byte.
        /// </summary>
        public static void SetCacheLoadFromImageProcessorSetting(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCacheLoadFromImageProcessorSetting(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCacheLoadFromImageProcessorSetting Error.");
        }

        public static void SetCacheSaveToImageProcessorSetting(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCacheSaveToImageProcessorSetting(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCacheSaveToImageProcessorSetting Error.");
        }

        public static void SetCacheLoadFromImageProcessorContext(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCacheLoadFromImageProcessorContext(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCacheLoadFromImageProcessorContext Error.");
        }

        public static void SetCacheSaveToImageProcessorContext(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCacheSaveToImageProcessorContext(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCacheSaveToImageProcessorContext Error.");
        }

        /// <summary>
        /// Reads result block blockIndex (16-bit) into a MAX_DATA_SIZE buffer. As in
        /// GetExecuteImageProcessorCommandByCache, the returned length decides the array size.
        /// </summary>
        public static void GetImageProcessorCommandResult(IntPtr handle, DeviceID devId, UInt16 blockIndex, out byte[] data)
        {
            byte byDataLength = MAX_DATA_SIZE;
            IntPtr pData = Marshal.AllocHGlobal(MAX_DATA_SIZE);
            try
            {
                if (OtdDllLoader.OtdGetImageProcessorCommandResult(handle, (byte)devId, blockIndex, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdGetImageProcessorCommandResult Error.");

                data = new byte[byDataLength];
                Marshal.Copy(pData, data, 0, byDataLength);
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Sends one parameter block. Null becomes an empty array, so a zero-byte allocation and a
        /// zero length are passed. Arrays over 255 bytes throw before any unmanaged memory is
        /// taken.
        /// </summary>
        public static void SetImageProcessorCommandParam(IntPtr handle, DeviceID devId, UInt16 blockIndex, byte[] data)
        {
            if (data == null)
                data = new byte[0];

            if (data.Length > 255)
                throw new OtdProtocolException("Array is too large.");

            byte datalen = (byte)data.Length;
            // Allocated after the length checks. The copy runs inside try, so the buffer is freed
            // even if copying throws.
            IntPtr pData = Marshal.AllocHGlobal(datalen);
            try
            {
                Marshal.Copy(data, 0, pData, datalen);

                if (OtdDllLoader.OtdSetImageProcessorCommandParam(handle, (byte)devId, blockIndex, pData, datalen) != 0)
                    throw new OtdProtocolException("OtdSetImageProcessorCommandParam Error.");
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Direct-path twin of GetExecuteImageProcessorCommandByCache: same 60-byte buffer and same
        /// use of the returned length.
        /// </summary>
        public static void GetExecuteImageProcessorCommandDirect(IntPtr handle, DeviceID devId, byte algCmdId, out byte[] data)
        {
            IntPtr pData;
            byte byDataLength = MAX_DATA_SIZE;
            data = null;
            pData = Marshal.AllocHGlobal(MAX_DATA_SIZE);
            try
            {
                if (OtdDllLoader.OtdGetExecuteImageProcessorCommandDirect(handle, (byte)devId, algCmdId, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdGetExecuteImageProcessorCommandDirect Error.");

                data = new byte[byDataLength];
                Marshal.Copy(pData, data, 0, byDataLength);
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Direct-path twin of SetExecuteImageProcessorCommandByCache, with the same null and
        /// 255-byte rules; here the copy into unmanaged memory happens inside the try.
        /// </summary>
        public static void SetExecuteImageProcessorCommandDirect(IntPtr handle, DeviceID devId, byte algCmdId, byte[] data)
        {
            if (data == null)
                data = new byte[0];

            if (data.Length > 255)
                throw new OtdProtocolException("Array is too large.");

            IntPtr pData;
            byte byDataLength = (byte)data.Length;
            pData = Marshal.AllocHGlobal(byDataLength);
            try
            {
                Marshal.Copy(data, 0, pData, byDataLength);
                if (OtdDllLoader.OtdSetExecuteImageProcessorCommandDirect(handle, (byte)devId, algCmdId, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdSetExecuteImageProcessorCommandDirect Error.");
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Reads a PacketInformation for the image-processor setting area into adi.
        /// </summary>
        public static void GetImageProcessorSettingInformation(IntPtr handle, DeviceID devId, out PacketInformation adi)
        {
            adi = default(PacketInformation);
            if (OtdDllLoader.OtdGetImageProcessorSettingInformation(handle, (byte)devId, out adi) != 0)
                throw new OtdProtocolException("OtdGetImageProcessorSettingInformation Error.");
        }

        /// <summary>
        /// Reads a PacketInformation for the image-processor context area into adi.
        /// </summary>
        public static void GetImageProcessorContextInformation(IntPtr handle, DeviceID devId, out PacketInformation adi)
        {
            adi = default(PacketInformation);
            if (OtdDllLoader.OtdGetImageProcessorContextInformation(handle, (byte)devId, out adi) != 0)
                throw new OtdProtocolException("OtdGetImageProcessorContextInformation Error.");
        }

        /// <summary>
        /// Reads cache block blockIndex of the image-processor setting area. Unlike the result and
        /// image reads, blockIndex here is a single byte, so 256 blocks can be addressed.
        /// </summary>
        public static void GetCacheOfImageProcessorSetting(IntPtr handle, DeviceID devId, byte blockIndex, out byte[] data)
        {
            IntPtr pData;
            byte byDataLength = MAX_DATA_SIZE;
            pData = Marshal.AllocHGlobal(MAX_DATA_SIZE);
            try
            {
                if (OtdDllLoader.OtdGetCacheOfImageProcessorSetting(handle, (byte)devId, blockIndex, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdGetCacheOfImageProcessorSetting Error.");

                // Sized from the length the native side reports, which starts at MAX_DATA_SIZE.
                data = new byte[byDataLength];
                Marshal.Copy(pData, data, 0, byDataLength);
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Writes data into cache block blockIndex of the setting area. Null becomes an empty
        /// array, and the length handed to the native call is data.Length cast to byte.
        /// </summary>
        public static void SetCacheOfImageProcessorSetting(IntPtr handle, DeviceID devId, byte blockIndex, byte[] data)
        {
            if (data == null)
                data = new byte[0];

            // The allocation matches data.Length, and the copy inside try means the finally frees
            // it if copying throws.
            IntPtr pData = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, pData, data.Length);
                if (OtdDllLoader.OtdSetCacheOfImageProcessorSetting(handle, (byte)devId, blockIndex, pData, (byte)data.Length) != 0)
                    throw new OtdProtocolException("OtdSetCacheOfImageProcessorSetting Error.");
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Context-area counterpart of GetCacheOfImageProcessorSetting, with the same 60-byte
        /// buffer and returned length.
        /// </summary>
        public static void GetCacheOfImageProcessorContext(IntPtr handle, DeviceID devId, byte blockIndex, out byte[] data)
        {
            IntPtr pData;
            byte byDataLength = MAX_DATA_SIZE;
            pData = Marshal.AllocHGlobal(MAX_DATA_SIZE);
            try
            {
                if (OtdDllLoader.OtdGetCacheOfImageProcessorContext(handle, (byte)devId, blockIndex, pData, ref byDataLength) != 0)
                    throw new OtdProtocolException("OtdGetCacheOfImageProcessorContext Error.");

                data = new byte[byDataLength];
                Marshal.Copy(pData, data, 0, byDataLength);
            }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// Context-area counterpart of SetCacheOfImageProcessorSetting, with the same null
        /// handling.
        /// </summary>
        public static void SetCacheOfImageProcessorContext(IntPtr handle, DeviceID devId, byte blockIndex, byte[] data)
        {
            if (data == null)
                data = new byte[0];

            IntPtr pData = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, pData, data.Length);
                if (OtdDllLoader.OtdSetCacheOfImageProcessorContext(handle, (byte)devId, blockIndex, pData, (byte)data.Length) != 0)
                    throw new OtdProtocolException("OtdSetCacheOfImageProcessorContext Error.");
            }
            finally { Marshal.FreeHGlobal(pData); }
        }


        #region 暂时忽略的函数

        /// <summary>
        /// Reads dataLength bytes of block blockIndex through
        /// ODT_Expired_GetAlgorithmBufferFromCache, using the same PtrHelper pattern as
        /// GetImageBlock.
        /// </summary>
        public static void Expired_GetAlgorithmBufferFromCache(IntPtr handle, DeviceID devId, UInt16 blockIndex, Byte dataLength, out Byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(dataLength))
            {
                if (OtdDllLoader.ODT_Expired_GetAlgorithmBufferFromCache(handle, (byte)devId, blockIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("ODT_Expired_GetAlgorithmBufferFromCache Error.");

                ph.GetBuffer(out buffer);
            }
        }

        /// <summary>
        /// Writes buffer to block blockIndex through ODT_Expired_SetAlgorithmBufferToCache, using
        /// the same PtrHelper pattern as SetStorageBlock.
        /// </summary>
        public static void Expired_SetAlgorithmBufferToCache(IntPtr handle, DeviceID devId, UInt16 blockIndex, Byte[] buffer)
        {
            using (PtrHelper ph = PtrHelper.Create(buffer))
            {
                if (OtdDllLoader.ODT_Expired_SetAlgorithmBufferToCache(handle, (byte)devId, blockIndex, ph.Ptr, ph.BufferLength) != 0)
                    throw new OtdProtocolException("ODT_Expired_SetAlgorithmBufferToCache Error.");
            }
        }

        /// <summary>
        /// Uses data in both directions. Its current contents seed the PtrHelper buffer, and a
        /// length copy goes into the native call by ref. After a zero status, data is replaced with
        /// the array GetBuffer produces.
        /// </summary>
        public static void Expired_GetExeAlgorithmBufferByCache(IntPtr handle, DeviceID devId, byte algCmdId, ref byte[] data)
        {
            using (PtrHelper ph = PtrHelper.Create(data))
            {
                // A local is needed because a ref argument cannot be a property such as
                // ph.BufferLength.
                Byte LocalBufferLength = ph.BufferLength;
                if (OtdDllLoader.ODT_Expired_GetExeAlgorithmBufferByCache(handle, (byte)devId, algCmdId, ph.Ptr, ref LocalBufferLength) != 0)
                    throw new OtdProtocolException("ODT_Expired_GetExeAlgorithmBufferByCache Error.");
                ph.GetBuffer(out data);
            }
        }

        #endregion

        /// <summary>
        /// DriverVersion is filled through the out parameter.
        /// </summary>
        public static void GetDriverVersion(IntPtr handle, DeviceID devId, out DriverVersion version)
        {
            if (OtdDllLoader.OtdGetDriverVersion(handle, (byte)devId, out version) != 0)
                throw new OtdProtocolException("OtdGetDriverVersion Error.");
        }

        /// <summary>
        /// The update, CRC and upgrade wrappers that follow each pass only the handle and device
        /// byte, and each throws OtdProtocolException on a nonzero status.
        /// </summary>
        public static void SetDriverUpdate(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetDriverUpdate(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetDriverUpdate Error.");
        }

        public static void SetSetCrc(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetSetCrc(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetSetCrc Error.");
        }

        public static void SetEraseCrc(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetEraseCrc(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetEraseCrc Error.");
        }

        public static void SetCheckCrc(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetCheckCrc(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetCheckCrc Error.");
        }

        /// <summary>
        /// Begin and End are separate native calls, and this class does not check that they are
        /// paired.
        /// </summary>
        public static void SetUpgradeBegin(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetUpgradeBegin(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetUpgradeBegin Error.");
        }

        public static void SetUpgradeEnd(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdSetUpgradeEnd(handle, (byte)devId) != 0)
                throw new OtdProtocolException("OtdSetUpgradeEnd Error.");
        }

        /// <summary>
        /// Reads a PacketInformation for the debug context into pi.
        /// </summary>
        public static void GetDebugContextInformation(IntPtr handle, DeviceID devId, out PacketInformation pi)
        {
            if (OtdDllLoader.OtdGetDebugContextInformation(handle, (byte)devId, out pi) != 0)
                throw new OtdProtocolException("OtdGetDebugContextInformation Error.");
        }

        /// <summary>
        /// Unlike the other block reads, the caller supplies and owns the unmanaged buffer. data
        /// must point to at least dataLength bytes, and dataLength comes back through ref as the
        /// native side sets it.
        /// </summary>
        public static void GetDebugContextBlock(IntPtr handle, DeviceID devId, UInt16 blockIndex, IntPtr data, ref byte dataLength)
        {
            if (OtdDllLoader.OtdGetDebugContextBlock(handle, (byte)devId, blockIndex, data, ref dataLength) != 0)
                throw new OtdProtocolException("OtdGetDebugContextBlock Error.");
        }

        /// <summary>
        /// The Parameter wrappers throw OtdException rather than OtdProtocolException. The CCB
        /// calls take only the handle, while the FCB calls also take a device id.
        /// </summary>
        public static void ParameterCcbGet(IntPtr handle, out CcbParameters param)
        {
            if (OtdDllLoader.OtdParameterCcbGet(handle, out param) != 0)
                throw new OtdException("ParameterCcbGet Failed.");
        }

        /// <summary>
        /// CcbParameters is passed by value.
        /// </summary>
        public static void ParameterCcbSet(IntPtr handle, CcbParameters param)
        {
            if (OtdDllLoader.OtdParameterCcbSet(handle, param) != 0)
                throw new OtdException("ParameterCcbSet Failed.");
        }

        /// <summary>
        /// Takes only the handle; no device is addressed.
        /// </summary>
        public static void ParameterCcbErase(IntPtr handle)
        {
            if (OtdDllLoader.OtdParameterCcbErase(handle) != 0)
                throw new OtdException("ParameterCcbErase Failed.");
        }

        /// <summary>
        /// FcbParameters is filled through the out parameter for the device addressed by devId.
        /// </summary>
        public static void ParameterFcbGet(IntPtr handle, DeviceID devId, out FcbParameters param)
        {
            if (OtdDllLoader.OtdParameterFcbGet(handle, (byte)devId, out param) != 0)
                throw new OtdException("ParameterFcbGet Failed.");
        }

        /// <summary>
        /// FcbParameters is passed by value for the device addressed by devId.
        /// </summary>
        public static void ParameterFcbSet(IntPtr handle, DeviceID devId, FcbParameters param)
        {
            if (OtdDllLoader.OtdParameterFcbSet(handle, (byte)devId, param) != 0)
                throw new OtdException("ParameterFcbSet Failed.");
        }

        /// <summary>
        /// Addresses one device by id, unlike ParameterCcbErase.
        /// </summary>
        public static void ParameterFcbErase(IntPtr handle, DeviceID devId)
        {
            if (OtdDllLoader.OtdParameterFcbErase(handle, (byte)devId) != 0)
                throw new OtdException("ParameterFcbErase Failed.");
        }

        /// <summary>
        /// updateType is passed as a raw byte and is not checked here.
        /// </summary>
        public static void ParameterDriverUpdate(IntPtr handle, byte updateType)
        {
            if (OtdDllLoader.OtdParameterDriverUpdate(handle, updateType) != 0)
                throw new OtdException("ParameterDriverUpdate Failed.");
        }

        /// <summary>
        /// Creates a native notification for screen arrival and removal and returns its handle
        /// through handle. The callback crosses as a function pointer only, so the caller has to
        /// keep the delegate referenced until UnregisterDeviceNotification has run on that handle.
        /// </summary>
        public static void RegisterDeviceNotification(out IntPtr handle, OtdTouchScreenNotificationCallback callback, IntPtr destination)
        {
            if (OtdDllLoader.OtdCreateTouchScreenNotification(out handle, Marshal.GetFunctionPointerForDelegate(callback), destination) != 0)
                throw new OtdException("RegisterDeviceNotification failed.");
        }

        /// <summary>
        /// Deletes the notification created by RegisterDeviceNotification; this handle comes from
        /// that call, not from OpenDevice.
        /// </summary>
        public static void UnregisterDeviceNotification(IntPtr handle)
        {
            if (OtdDllLoader.OtdDeleteTouchScreenNotification(handle) != 0)
                throw new OtdException("UnregisterDeviceNotification failed.");
        }

        /// <summary>
        /// Holds one static delegate field per native entry point. Each field is readonly with no
        /// initializer and is paired with a StdCall delegate type and an UnmanagedDll attribute
        /// naming the export, so any value a field holds comes through the static constructor
        /// below.
        /// </summary>
        static class OtdDllLoader
        {
            /// <summary>
            /// C# runs this constructor once, before the first access to any static field of the
            /// class, so the first wrapper call triggers binding.
            /// </summary>
            static OtdDllLoader()
            {
                // Passes this type and the library name "Otd"; the EntryPoint strings on the
                // attributes below name the exports to bind.
                UnmanagedDllLoader.Assign(typeof(OtdDllLoader), "Otd");
            }

            /// <summary>
            /// Returns void, so EnumDevices has no status to check.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void OtdEnumTouchScreensInvoker(IntPtr callback, IntPtr destination);
            [UnmanagedDll(EntryPoint = "OtdEnumTouchScreens")]
            public static readonly OtdEnumTouchScreensInvoker OtdEnumTouchScreens;


            /// <summary>
            /// The first entries here return uint, while most device commands below return byte;
            /// the wrappers treat zero as success in both cases.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdOpenTouchScreenInvoker(IntPtr path, out IntPtr handle);
            [UnmanagedDll(EntryPoint = "OtdOpenTouchScreen")]
            public static readonly OtdOpenTouchScreenInvoker OtdOpenTouchScreen;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdCloseTouchScreenInvoker(IntPtr handle);
            [UnmanagedDll(EntryPoint = "OtdCloseTouchScreen")]
            public static readonly OtdCloseTouchScreenInvoker OtdCloseTouchScreen;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdGetTouchScreenDataModeInvoker(IntPtr handle, out byte touchScreenDataMode);
            [UnmanagedDll(EntryPoint = "OtdGetTouchScreenDataMode")]
            public static readonly OtdGetTouchScreenDataModeInvoker OtdGetTouchScreenDataMode;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdSetTouchScreenDataModeInvoker(IntPtr handle, byte TouchScreenDataMode);
            [UnmanagedDll(EntryPoint = "OtdSetTouchScreenDataMode")]
            public static readonly OtdSetTouchScreenDataModeInvoker OtdSetTouchScreenDataMode;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdGetTouchScreenWorkingModeInvoker(IntPtr handle, out byte touchScreenWorkingMode);
            [UnmanagedDll(EntryPoint = "OtdGetTouchScreenWorkingMode")]
            public static readonly OtdGetTouchScreenWorkingModeInvoker OtdGetTouchScreenWorkingMode;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdSetTouchScreenWorkingModeInvoker(IntPtr handle, byte TouchScreenWorkingMode);
            [UnmanagedDll(EntryPoint = "OtdSetTouchScreenWorkingMode")]
            public static readonly OtdSetTouchScreenWorkingModeInvoker OtdSetTouchScreenWorkingMode;

            /// <summary>
            /// Taking snSize and reporting snSizeRequired separately is what lets GetSerialNumber
            /// ask for the size first with a null buffer.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdGetTouchScreenSerialNumberInvoker(IntPtr handle, IntPtr sn, uint snSize, out uint snSizeRequired);
            [UnmanagedDll(EntryPoint = "OtdGetTouchScreenSerialNumber")]
            public static readonly OtdGetTouchScreenSerialNumberInvoker OtdGetTouchScreenSerialNumber;

            /// <summary>
            /// pContext comes back through out, and CreateCallbackManager returns it to callers.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdCreateCallbackManagerInvoker(out IntPtr pContext, IntPtr device);
            [UnmanagedDll(EntryPoint = "OtdCreateCallbackManager")]
            public static readonly OtdCreateCallbackManagerInvoker OtdCreateCallbackManager;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdDeleteCallbackManagerInvoker(IntPtr pContext);
            [UnmanagedDll(EntryPoint = "OtdDeleteCallbackManager")]
            public static readonly OtdDeleteCallbackManagerInvoker OtdDeleteCallbackManager;

            /// <summary>
            /// The Register entry points take the callback as a raw IntPtr produced by
            /// GetFunctionPointerForDelegate, not as a delegate.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdRegisterDiagnosisCallbackInvoker(IntPtr cm, IntPtr callback, IntPtr destination);
            [UnmanagedDll(EntryPoint = "OtdRegisterDiagnosisCallback")]
            public static readonly OtdRegisterDiagnosisCallbackInvoker OtdRegisterDiagnosisCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdUnregisterDiagnosisCallbackInvoker(IntPtr cm);
            [UnmanagedDll(EntryPoint = "OtdUnregisterDiagnosisCallback")]
            public static readonly OtdUnregisterDiagnosisCallbackInvoker OtdUnregisterDiagnosisCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdRegisterRawtouchCallbackInvoker(IntPtr cm, IntPtr callback, IntPtr destination);
            [UnmanagedDll(EntryPoint = "OtdRegisterRawtouchCallback")]
            public static readonly OtdRegisterRawtouchCallbackInvoker OtdRegisterRawtouchCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdUnregisterRawtouchCallbackInvoker(IntPtr cm);
            [UnmanagedDll(EntryPoint = "OtdUnregisterRawtouchCallback")]
            public static readonly OtdUnregisterRawtouchCallbackInvoker OtdUnregisterRawtouchCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdRegisterTouchCallbackInvoker(IntPtr cm, IntPtr callback, IntPtr destination);
            [UnmanagedDll(EntryPoint = "OtdRegisterTouchCallback")]
            public static readonly OtdRegisterTouchCallbackInvoker OtdRegisterTouchCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdUnregisterTouchCallbackInvoker(IntPtr cm);
            [UnmanagedDll(EntryPoint = "OtdUnregisterTouchCallback")]
            public static readonly OtdUnregisterTouchCallbackInvoker OtdUnregisterTouchCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdRegisterVirtualKeyCallbackInvoker(IntPtr cm, IntPtr callback, IntPtr destination);
            [UnmanagedDll(EntryPoint = "OtdRegisterVirtualKeyCallback")]
            public static readonly OtdRegisterVirtualKeyCallbackInvoker OtdRegisterVirtualKeyCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdUnregisterVirtualKeyCallbackInvoker(IntPtr cm);
            [UnmanagedDll(EntryPoint = "OtdUnregisterVirtualKeyCallback")]
            public static readonly OtdUnregisterVirtualKeyCallbackInvoker OtdUnregisterVirtualKeyCallback;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdUnregisterAllCallbackInvoker(IntPtr cm);
            [UnmanagedDll(EntryPoint = "OtdUnregisterAllCallback")]
            public static readonly OtdUnregisterAllCallbackInvoker OtdUnregisterAllCallback;

            /// <summary>
            /// GetTest passes its input buffer as dataOut with its length, and its reply buffer as
            /// dataIn with dataInLength by ref. Both lengths are single bytes, which limits GetTest
            /// to 255 bytes each way.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetTestInvoker(
                IntPtr handle,
                byte devId,
                IntPtr dataOut,
                byte dataOutLenght,
                IntPtr dataIn,
                ref byte dataInLength);
            [UnmanagedDll(EntryPoint = "OtdGetTest")]
            public static readonly OtdGetTestInvoker OtdGetTest;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetTestInvoker(
                IntPtr handle,
                byte devId,
                IntPtr dataOut,
                byte dataOutLength);
            [UnmanagedDll(EntryPoint = "OtdSetTest")]
            public static readonly OtdSetTestInvoker OtdSetTest;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetColorInvoker(
                IntPtr handle,
                byte devId,
                ColorRgb value);
            [UnmanagedDll(EntryPoint = "OtdSetColor")]
            public static readonly OtdSetColorInvoker OtdSetColor;


            #region CCB缓存管理函数

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetCacheLoadFromCcbSettingInvoker(
                IntPtr handle,
                byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCacheLoadFromCcbSetting")]
            public static readonly OtdSetCacheLoadFromCcbSettingInvoker OtdSetCacheLoadFromCcbSetting;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetCacheSaveToCcbSettingInvoker(
                IntPtr handle,
                byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCacheSaveToCcbSetting")]
            public static readonly OtdSetCacheSaveToCcbSettingInvoker OtdSetCacheSaveToCcbSetting;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetSettingLightSourcePwmInvoker(
                IntPtr handle,
                byte devId,
                out LedPwm pwm);
            [UnmanagedDll(EntryPoint = "OtdGetSettingLightSourcePwm")]
            public static readonly OtdGetSettingLightSourcePwmInvoker OtdGetSettingLightSourcePwm;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSettingLightSourcePwmInvoker(
                IntPtr handle,
                byte devId,
                LedPwm pwm);
            [UnmanagedDll(EntryPoint = "OtdSetSettingLightSourcePwm")]
            public static readonly OtdSetSettingLightSourcePwmInvoker OtdSetSettingLightSourcePwm;

            #endregion



            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetLightSourcePwmInvoker(
                IntPtr handle,
                byte devId,
                out LedPwm pwm);
            [UnmanagedDll(EntryPoint = "OtdGetLightSourcePwm")]
            public static readonly OtdGetLightSourcePwmInvoker OtdGetLightSourcePwm;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetLightSourcePwmInvoker(
                IntPtr handle,
                byte devId,
                LedPwm pwm);
            [UnmanagedDll(EntryPoint = "OtdSetLightSourcePwm")]
            public static readonly OtdSetLightSourcePwmInvoker OtdSetLightSourcePwm;


            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetPenStatusInvoker(
                IntPtr handle,
                byte devId,
                PenStatus penStatus);
            [UnmanagedDll(EntryPoint = "OtdSetPenStatus")]
            public static readonly OtdSetPenStatusInvoker OtdSetPenStatus;

            /// <summary>
            /// Declared with Byte rather than byte; the two names denote the same type.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetCharacteristicCountInvoker(
                IntPtr handle, 
                Byte devId, 
                out Byte count);
            [UnmanagedDll(EntryPoint = "OtdGetCharacteristicCount")]
            public static readonly OtdGetCharacteristicCountInvoker OtdGetCharacteristicCount;

            /// <summary>
            /// dataOutLength is in/out: the capacity goes in and the produced length comes out, as
            /// the characteristic wrappers use it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetIndexedCharacteristicKeyInvoker(
                IntPtr handle,
                Byte devId,
                Byte index,
                IntPtr dataOut,
                ref Byte dataOutLength);
            [UnmanagedDll(EntryPoint = "OtdGetIndexedCharacteristicKey")]
            public static readonly OtdGetIndexedCharacteristicKeyInvoker OtdGetIndexedCharacteristicKey;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetIndexedCharacteristicValueInvoker(
                IntPtr handle,
                Byte devId,
                Byte index,
                IntPtr dataOut,
                ref Byte dataOutLength);
            [UnmanagedDll(EntryPoint = "OtdGetIndexedCharacteristicValue")]
            public static readonly OtdGetIndexedCharacteristicValueInvoker OtdGetIndexedCharacteristicValue;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetDeviceIDInvoker(IntPtr handle, byte devId, out byte id);
            [UnmanagedDll(EntryPoint = "OtdGetDeviceID")]
            public static readonly OtdGetDeviceIDInvoker OtdGetDeviceID;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetDeviceIDInvoker(IntPtr handle, byte devId, byte id);
            [UnmanagedDll(EntryPoint = "OtdSetDeviceID")]
            public static readonly OtdSetDeviceIDInvoker OtdSetDeviceID;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetDeviceVersionInvoker(IntPtr handle, byte devId, out FirmwareVersion version);
            [UnmanagedDll(EntryPoint = "OtdGetDeviceVersion")]
            public static readonly OtdGetDeviceVersionInvoker OtdGetDeviceVersion;
            /// <summary>
            /// The attribute applies to the delegate declaration below, even though a blank line
            /// separates them.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]

            public delegate byte OtdGetDeviceStatusInvoker(IntPtr handle, byte devId, out DeviceStatus status);
            [UnmanagedDll(EntryPoint = "OtdGetDeviceStatus")]
            public static readonly OtdGetDeviceStatusInvoker OtdGetDeviceStatus;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetDeviceStatusInvoker(IntPtr handle, byte devId, DeviceStatus status);
            [UnmanagedDll(EntryPoint = "OtdSetDeviceStatus")]
            public static readonly OtdSetDeviceStatusInvoker OtdSetDeviceStatus;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetChipInformationInvoker(IntPtr handle,
                byte devId,
                out ChipInformation ci);
            [UnmanagedDll(EntryPoint = "OtdGetChipInformation")]
            public static readonly OtdGetChipInformationInvoker OtdGetChipInformation;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetDeviceLightInvoker(
                IntPtr handle,
                byte devId,
                out byte light);
            [UnmanagedDll(EntryPoint = "OtdGetDeviceLight")]
            public static readonly OtdGetDeviceLightInvoker OtdGetDeviceLight;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetDeviceLightInvoker(
                IntPtr handle,
                byte devId,
                byte light);
            [UnmanagedDll(EntryPoint = "OtdSetDeviceLight")]
            public static readonly OtdSetDeviceLightInvoker OtdSetDeviceLight;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetProtectFlashInvoker(
                IntPtr handle,
                byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetProtectFlash")]
            public static readonly OtdSetProtectFlashInvoker OtdSetProtectFlash;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetBeepInvoker(
                IntPtr handle,
                byte devId,
                BeepParameter beepParameter);
            [UnmanagedDll(EntryPoint = "OtdSetBeep")]
            public static readonly OtdSetBeepInvoker OtdSetBeep;

            /// <summary>
            /// count is in/out: the capacity offered in devIds goes in, and GetAllSlaveID reads the
            /// value that comes back to decide whether to retry.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetAllSlaveIDInvoker(
                IntPtr handle,
                byte devId,
                IntPtr devIds,
                ref Byte count);
            [UnmanagedDll(EntryPoint = "OtdGetAllSlaveID")]
            public static readonly OtdGetAllSlaveIDInvoker OtdGetAllSlaveID;


            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetResetDeviceInvoker(
                IntPtr handle,
                byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetResetDevice")]
            public static readonly OtdSetResetDeviceInvoker OtdSetResetDevice;


            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetStorageInfoInvoker(
                IntPtr handle,
                byte devId,
                out SectorInfo info);
            [UnmanagedDll(EntryPoint = "OtdGetStorageInfo")]
            public static readonly OtdGetStorageInfoInvoker OtdGetStorageInfo;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetStorageEraseInvoker(
                IntPtr handle,
                byte devId,
                ushort sectorIndex);
            [UnmanagedDll(EntryPoint = "OtdSetStorageErase")]
            public static readonly OtdSetStorageEraseInvoker OtdSetStorageErase;

            /// <summary>
            /// bufferLength is passed by value, so unlike the image-processor reads, the native
            /// side cannot report a shorter length back.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetStorageBlockInvoker(
                IntPtr handle,
                byte devId,
                DataIndex dataIndex,
                IntPtr buffer,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdGetStorageBlock")]
            public static readonly OtdGetStorageBlockInvoker OtdGetStorageBlock;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetStorageBlockInvoker(
                IntPtr handle,
                byte devId,
                DataIndex dataIndex,
                IntPtr buffer,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdSetStorageBlock")]
            public static readonly OtdSetStorageBlockInvoker OtdSetStorageBlock;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetSettingInfoInvoker(
                IntPtr handle,
                byte devId,
                out SectorInfo info);
            [UnmanagedDll(EntryPoint = "OtdGetSettingInfo")]
            public static readonly OtdGetSettingInfoInvoker OtdGetSettingInfo;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSettingEraseInvoker(
                IntPtr handle,
                byte devId,
                ushort sectorIndex);
            [UnmanagedDll(EntryPoint = "OtdSetSettingErase")]
            public static readonly OtdSetSettingEraseInvoker OtdSetSettingErase;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetSettingBlockInvoker(
                IntPtr handle,
                byte devId,
                DataIndex dataIndex,
                IntPtr buffer,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdGetSettingBlock")]
            public static readonly OtdGetSettingBlockInvoker OtdGetSettingBlock;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSettingBlockInvoker(
                IntPtr handle,
                byte devId,
                DataIndex dataIndex,
                IntPtr buffer,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdSetSettingBlock")]
            public static readonly OtdSetSettingBlockInvoker OtdSetSettingBlock;

            /// <summary>
            /// Both indices are 16-bit; OtdDll.SetSwapLoadFromStorage passes its sectorIndex
            /// argument as swapSectorIndex.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSwapLoadFromStorageInvoker(
                IntPtr handle,
                byte devId,
                ushort swapSectorIndex,
                ushort objectSectorIndex);
            [UnmanagedDll(EntryPoint = "OtdSetSwapLoadFromStorage")]
            public static readonly OtdSetSwapLoadFromStorageInvoker OtdSetSwapLoadFromStorage;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSwapSaveToStorageInvoker(
                IntPtr handle,
                byte devId,
                ushort swapSectorIndex,
                ushort objectSectorIndex);
            [UnmanagedDll(EntryPoint = "OtdSetSwapSaveToStorage")]
            public static readonly OtdSetSwapSaveToStorageInvoker OtdSetSwapSaveToStorage;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSwapEraseInvoker(
                IntPtr handle,
                byte devId,
                ushort sectorIndex);
            [UnmanagedDll(EntryPoint = "OtdSetSwapErase")]
            public static readonly OtdSetSwapEraseInvoker OtdSetSwapErase;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdGetSwapBlockInvoker(
                IntPtr handle,
                byte devId,
                DataIndex dataIndex,
                IntPtr buffer,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdGetSwapBlock")]
            public static readonly OtdGetSwapBlockInvoker OtdGetSwapBlock;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate byte OtdSetSwapBlockInvoker(
                IntPtr handle,
                byte devId,
                DataIndex dataIndex,
                IntPtr buffer,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdSetSwapBlock")]
            public static readonly OtdSetSwapBlockInvoker OtdSetSwapBlock;

            /// <summary>
            /// The delegate type is named OtdGetImageInfoInvoker, while the field and the export
            /// are both OtdGetImageInformation.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetImageInfoInvoker(
                IntPtr handle,
                Byte devId,
                out ImageInformation info);
            [UnmanagedDll(EntryPoint = "OtdGetImageInformation")]
            public static readonly OtdGetImageInfoInvoker OtdGetImageInformation;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCaptureImageInvoker(
                IntPtr handle,
                Byte devId,
                byte mode);
            [UnmanagedDll(EntryPoint = "OtdSetCaptureImage")]
            public static readonly OtdSetCaptureImageInvoker OtdSetCaptureImage;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetProcessImageInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetProcessImage")]
            public static readonly OtdSetProcessImageInvoker OtdSetProcessImage;

            /// <summary>
            /// This export uses the ODT_ prefix, and the field name matches the EntryPoint string.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte ODT_SetImageDeviceIdInvoker(
                IntPtr handle,
                Byte devId,
                byte imageDeviceId);
            [UnmanagedDll(EntryPoint = "ODT_SetImageDeviceId")]
            public static readonly ODT_SetImageDeviceIdInvoker ODT_SetImageDeviceId;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetImageBlockInvoker(
                IntPtr handle,
                Byte devId,
                UInt16 blockIndex,
                IntPtr buffer,
                Byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdGetImageBlock")]
            public static readonly OtdGetImageBlockInvoker OtdGetImageBlock;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetImageProcessorCommandInformationInvoker(
                IntPtr handle,
                Byte devId,
                byte cmdId,
                out ImageProcessorCommandInformation info);
            [UnmanagedDll(EntryPoint = "OtdGetImageProcessorCommandInformation")]
            public static readonly OtdGetImageProcessorCommandInformationInvoker OtdGetImageProcessorCommandInformation;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetExecuteImageProcessorCommandInvoker(
                IntPtr handle,
                Byte devId,
                byte cmdId);
            [UnmanagedDll(EntryPoint = "OtdSetExecuteImageProcessorCommand")]
            public static readonly OtdSetExecuteImageProcessorCommandInvoker OtdSetExecuteImageProcessorCommand;

            /// <summary>
            /// dataLength is by ref: the wrapper passes the buffer capacity in and reads the
            /// produced length back.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetExecuteImageProcessorCommandByCacheInvoker(
                IntPtr handle,
                Byte devId,
                byte algCmdId,
                IntPtr data,
                ref byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdGetExecuteImageProcessorCommandByCache")]
            public static readonly OtdGetExecuteImageProcessorCommandByCacheInvoker OtdGetExecuteImageProcessorCommandByCache;
            /// <summary>
            /// The Set variant also takes dataLength by ref; OtdDll does not read its value after
            /// the call.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetExecuteImageProcessorCommandByCacheInvoker(
                IntPtr handle,
                Byte devId,
                byte algCmdId,
                IntPtr data,
                ref byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdSetExecuteImageProcessorCommandByCache")]
            public static readonly OtdSetExecuteImageProcessorCommandByCacheInvoker OtdSetExecuteImageProcessorCommandByCache;
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCacheLoadFromImageProcessorSettingInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCacheLoadFromImageProcessorSetting")]
            public static readonly OtdSetCacheLoadFromImageProcessorSettingInvoker OtdSetCacheLoadFromImageProcessorSetting;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCacheSaveToImageProcessorSettingInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCacheSaveToImageProcessorSetting")]
            public static readonly OtdSetCacheSaveToImageProcessorSettingInvoker OtdSetCacheSaveToImageProcessorSetting;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCacheLoadFromImageProcessorContextInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCacheLoadFromImageProcessorContext")]
            public static readonly OtdSetCacheLoadFromImageProcessorContextInvoker OtdSetCacheLoadFromImageProcessorContext;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCacheSaveToImageProcessorContextInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCacheSaveToImageProcessorContext")]
            public static readonly OtdSetCacheSaveToImageProcessorContextInvoker OtdSetCacheSaveToImageProcessorContext;

            /// <summary>
            /// blockIndex is 16-bit here, while the cache-of-setting and cache-of-context reads use
            /// a byte index.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetImageProcessorCommandResultInvoker(
                IntPtr handle,
                Byte devId,
                UInt16 blockIndex,
                IntPtr data,
                ref byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdGetImageProcessorCommandResult")]
            public static readonly OtdGetImageProcessorCommandResultInvoker OtdGetImageProcessorCommandResult;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetImageProcessorCommandParamInvoker(
                IntPtr handle,
                Byte devId,
                UInt16 blockIndex,
                IntPtr data,
                byte bufferLength);
            [UnmanagedDll(EntryPoint = "OtdSetImageProcessorCommandParam")]
            public static readonly OtdSetImageProcessorCommandParamInvoker OtdSetImageProcessorCommandParam;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetExecuteImageProcessorCommandDirectInvoker(
                IntPtr handle,
                Byte devId,
                byte algCmdId,
                IntPtr data,
                ref byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdGetExecuteImageProcessorCommandDirect")]
            public static readonly OtdGetExecuteImageProcessorCommandDirectInvoker OtdGetExecuteImageProcessorCommandDirect;
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetExecuteImageProcessorCommandDirectInvoker(
                IntPtr handle,
                Byte devId,
                byte algCmdId,
                IntPtr data,
                ref byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdSetExecuteImageProcessorCommandDirect")]
            public static readonly OtdSetExecuteImageProcessorCommandDirectInvoker OtdSetExecuteImageProcessorCommandDirect;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetImageProcessorSettingInformationInvoker(
                IntPtr handle,
                Byte devId,
                out PacketInformation adi);
            [UnmanagedDll(EntryPoint = "OtdGetImageProcessorSettingInformation")]
            public static readonly OtdGetImageProcessorSettingInformationInvoker OtdGetImageProcessorSettingInformation;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetImageProcessorContextInformationInvoker(
                IntPtr handle,
                Byte devId,
                out PacketInformation adi);
            [UnmanagedDll(EntryPoint = "OtdGetImageProcessorContextInformation")]
            public static readonly OtdGetImageProcessorContextInformationInvoker OtdGetImageProcessorContextInformation;

            /// <summary>
            /// Byte blockIndex and in/out dataLength, used by GetCacheOfImageProcessorSetting with
            /// a 60-byte buffer.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetCacheOfImageProcessorSettingInvoker(
                IntPtr handle,
                Byte devId,
                Byte blockIndex,
                IntPtr data,
                ref Byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdGetCacheOfImageProcessorSetting")]
            public static readonly OtdGetCacheOfImageProcessorSettingInvoker OtdGetCacheOfImageProcessorSetting;

            /// <summary>
            /// dataLength is passed by value for the cache writes.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCacheOfImageProcessorSettingInvoker(
                IntPtr handle,
                Byte devId,
                Byte blockIndex,
                IntPtr data,
                byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdSetCacheOfImageProcessorSetting")]
            public static readonly OtdSetCacheOfImageProcessorSettingInvoker OtdSetCacheOfImageProcessorSetting;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetCacheOfImageProcessorContextInvoker(
                IntPtr handle,
                Byte devId,
                Byte blockIndex,
                IntPtr data,
                ref Byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdGetCacheOfImageProcessorContext")]
            public static readonly OtdGetCacheOfImageProcessorContextInvoker OtdGetCacheOfImageProcessorContext;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCacheOfImageProcessorContextInvoker(
                IntPtr handle,
                Byte devId,
                Byte blockIndex,
                IntPtr data,
                byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdSetCacheOfImageProcessorContext")]
            public static readonly OtdSetCacheOfImageProcessorContextInvoker OtdSetCacheOfImageProcessorContext;

            /// <summary>
            /// The ODT_Expired_ entries back the three Expired_ wrappers in OtdDll.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte ODT_Expired_GetAlgorithmBufferFromCacheInvoker(
                IntPtr handle,
                Byte devId,
                UInt16 blockIndex,
                IntPtr buffer,
                Byte bufferLength);
            [UnmanagedDll(EntryPoint = "ODT_Expired_GetAlgorithmBufferFromCache")]
            public static readonly ODT_Expired_GetAlgorithmBufferFromCacheInvoker ODT_Expired_GetAlgorithmBufferFromCache;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte ODT_Expired_SetAlgorithmBufferToCacheInvoker(
                IntPtr handle,
                Byte devId,
                UInt16 blockIndex,
                IntPtr buffer,
                Byte bufferLength);
            [UnmanagedDll(EntryPoint = "ODT_Expired_SetAlgorithmBufferToCache")]
            public static readonly ODT_Expired_SetAlgorithmBufferToCacheInvoker ODT_Expired_SetAlgorithmBufferToCache;

            /// <summary>
            /// dataLength is by ref, so Expired_GetExeAlgorithmBufferByCache passes a local copy of
            /// the helper's length.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte ODT_Expired_GetExeAlgorithmBufferByCacheInvoker(
                IntPtr handle,
                Byte devId,
                byte cmdId,
                IntPtr data,
                ref Byte dataLength);
            [UnmanagedDll(EntryPoint = "ODT_Expired_GetExeAlgorithmBufferByCache")]
            public static readonly ODT_Expired_GetExeAlgorithmBufferByCacheInvoker ODT_Expired_GetExeAlgorithmBufferByCache;


            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetDriverVersionInvoker(
                 IntPtr handle,
                 Byte devId,
                 out DriverVersion version);
            [UnmanagedDll(EntryPoint = "OtdGetDriverVersion")]
            public static readonly OtdGetDriverVersionInvoker OtdGetDriverVersion;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetDriverUpdateInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetDriverUpdate")]
            public static readonly OtdSetDriverUpdateInvoker OtdSetDriverUpdate;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetSetCrcInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetSetCrc")]
            public static readonly OtdSetSetCrcInvoker OtdSetSetCrc;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetEraseCrcInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetEraseCrc")]
            public static readonly OtdSetEraseCrcInvoker OtdSetEraseCrc;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetCheckCrcInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetCheckCrc")]
            public static readonly OtdSetCheckCrcInvoker OtdSetCheckCrc;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetUpgradeBeginInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetUpgradeBegin")]
            public static readonly OtdSetUpgradeBeginInvoker OtdSetUpgradeBegin;


            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdSetUpgradeEndInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdSetUpgradeEnd")]
            public static readonly OtdSetUpgradeEndInvoker OtdSetUpgradeEnd;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetDebugContextInformationInvoker(
                IntPtr handle,
                Byte devId,
                out PacketInformation pi);
            [UnmanagedDll(EntryPoint = "OtdGetDebugContextInformation")]
            public static readonly OtdGetDebugContextInformationInvoker OtdGetDebugContextInformation;

            /// <summary>
            /// Backs GetDebugContextBlock, which forwards the caller's pointer and ref length
            /// unchanged.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdGetDebugContextBlockInvoker(
                IntPtr handle,
                Byte devId,
                UInt16 blockIndex,
                IntPtr data,
                ref Byte dataLength);
            [UnmanagedDll(EntryPoint = "OtdGetDebugContextBlock")]
            public static readonly OtdGetDebugContextBlockInvoker OtdGetDebugContextBlock;


            /// <summary>
            /// The Ccb parameter entries take no device byte.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterCcbGetInvoker(
                IntPtr handle,
                out CcbParameters param);
            [UnmanagedDll(EntryPoint = "OtdParameterCcbGet")]
            public static readonly OtdParameterCcbGetInvoker OtdParameterCcbGet;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterCcbSetInvoker(
                IntPtr handle,
                CcbParameters param);
            [UnmanagedDll(EntryPoint = "OtdParameterCcbSet")]
            public static readonly OtdParameterCcbSetInvoker OtdParameterCcbSet;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterCcbEraseInvoker(
                IntPtr handle);
            [UnmanagedDll(EntryPoint = "OtdParameterCcbErase")]
            public static readonly OtdParameterCcbEraseInvoker OtdParameterCcbErase;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterFcbGetInvoker(
                IntPtr handle,
                Byte devId,
                out FcbParameters param);
            [UnmanagedDll(EntryPoint = "OtdParameterFcbGet")]
            public static readonly OtdParameterFcbGetInvoker OtdParameterFcbGet;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterFcbSetInvoker(
                IntPtr handle,
                Byte devId,
                FcbParameters param);
            [UnmanagedDll(EntryPoint = "OtdParameterFcbSet")]
            public static readonly OtdParameterFcbSetInvoker OtdParameterFcbSet;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterFcbEraseInvoker(
                IntPtr handle,
                Byte devId);
            [UnmanagedDll(EntryPoint = "OtdParameterFcbErase")]
            public static readonly OtdParameterFcbEraseInvoker OtdParameterFcbErase;

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Byte OtdParameterDriverUpdateInvoker(
                IntPtr handle,
                byte updateType);
            [UnmanagedDll(EntryPoint = "OtdParameterDriverUpdate")]
            public static readonly OtdParameterDriverUpdateInvoker OtdParameterDriverUpdate;

            /// <summary>
            /// Returns uint; the handle comes back through out, and the callback arrives as a raw
            /// function pointer.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdCreateTouchScreenNotificationInvoker(out IntPtr pHandle, IntPtr callback, IntPtr destination);
            [UnmanagedDll(EntryPoint = "OtdCreateTouchScreenNotification")]
            public static readonly OtdCreateTouchScreenNotificationInvoker OtdCreateTouchScreenNotification;

            /// <summary>
            /// Takes the notification handle produced by OtdCreateTouchScreenNotification.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate uint OtdDeleteTouchScreenNotificationInvoker(IntPtr handle);
            [UnmanagedDll(EntryPoint = "OtdDeleteTouchScreenNotification")]
            public static readonly OtdDeleteTouchScreenNotificationInvoker OtdDeleteTouchScreenNotification;

        }
    }
}
