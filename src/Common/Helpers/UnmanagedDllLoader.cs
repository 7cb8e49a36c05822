/*
 * Loads a native library and fills a type's marked static delegate fields with its exports.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Gardenor.Common.Helpers
{
    public static class UnmanagedDllLoader
    {
        /// <summary>
        /// The library is resolved relative to the type's assembly, with default search paths. Each
        /// field type must be a delegate type for GetDelegateForFunctionPointer.
        /// </summary>
        public static void Assign(Type type, string dllName)
        {
            IntPtr library = NativeLibrary.Load(dllName, type.Assembly, null);

            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                UnmanagedDllAttribute attribute = (UnmanagedDllAttribute)Attribute.GetCustomAttribute(field, typeof(UnmanagedDllAttribute));
                IntPtr export;
                // If an export is missing, its field keeps its current value, and no error is
                // raised.
                if (attribute != null && NativeLibrary.TryGetExport(library, attribute.EntryPoint, out export))
                    field.SetValue(null, Marshal.GetDelegateForFunctionPointer(export, field.FieldType));
            }
        }
    }
}
