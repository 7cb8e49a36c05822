/*
 * Marks a static delegate field with the native export name that binds it.
 */
using System;

namespace Gardenor.Common.Helpers
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UnmanagedDllAttribute : Attribute
    {
        public string EntryPoint { get; set; }
    }
}
