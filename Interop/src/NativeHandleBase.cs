using System;
using System.Runtime.InteropServices;

namespace b
{
    /// <summary>
    /// Owns a block from the native heap; zero is invalid, and the block is freed once on release.
    /// </summary>
    internal abstract class NativeHandleBase : SafeHandle
    {
        protected NativeHandleBase(UIntPtr handle) : base(IntPtr.Zero, true)
        {
            SetHandle(new IntPtr((long)handle.ToUInt64()));
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
