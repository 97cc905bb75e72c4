/*
 * Builds handles by passing a pointer-sized value to the base constructor.
 */
using System;

namespace Interop
{
    internal class NativeHandle : b.NativeHandleBase
    {
        /// <summary>
        /// Without an argument, the handle starts as UIntPtr.Zero.
        /// </summary>
        public NativeHandle() : base(UIntPtr.Zero)
        {
        }

        public NativeHandle(UIntPtr handle) : base(handle)
        {
        }
    }
}
