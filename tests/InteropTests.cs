/*
 * Checks that a zero handle reads as invalid, and that a handle over a real HGlobal block is
 * closed after Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Interop;
using Xunit;

public class InteropTests
{
    [Fact]
    public void Handle_is_invalid_at_zero_and_released_on_dispose()
    {
        Assert.True(new NativeHandle().IsInvalid);

        var handle = new NativeHandle(new UIntPtr((ulong)Marshal.AllocHGlobal(16).ToInt64()));
        Assert.False(handle.IsInvalid);
        handle.Dispose();
        Assert.True(handle.IsClosed);
    }
}
